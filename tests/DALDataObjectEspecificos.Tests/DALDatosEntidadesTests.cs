/*
 * Integration tests run DALDatosEntidades against a live PostgreSQL database over ODBC. Most tests
 * clear and reinsert their own fixture rows, usually keyed by a prefix such as E1R1 or E7B so
 * tests do not touch each other's data, then open a connection and check each reader method
 * against those rows. One DALDatosEntidades field built for PostgreSql serves every call in a
 * test. Most calls take a ConnectionClass, some take its OdbcConn, and the last test opens a raw
 * OdbcConnection so the probe can run in a session of its own.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using ConnectionUtils;
using DALDataObject;
using DALDataObjectEspecificos;
using DBClases;
using PSIGContracts;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  /// <summary>
  /// Jobs E1-E8 of DALDatosEntidades: master records behind the permission check and the cache,
  /// company parameters, attributes, links, units and texts of codes and articles, paging objects,
  /// amounts due and the truc probe.
  /// </summary>
  public class DALDatosEntidadesTests
  {
    /// <summary>
    /// Built for PostgreSql, the same type the database reports in E2. xUnit constructs the class
    /// afresh for each test, so no state carries between tests through this field.
    /// </summary>
    private readonly DALDatosEntidades gDal = new DALDatosEntidades(TipoBD.PostgreSql);

    [Fact]
    public void E1_GetRubro_ConPermisoSinPermisoYDesconocido()
    {
      // E1A has no rule, while E1B has a PLACUE Consulta rule naming E1R1, so the same key is
      // readable for one company and refused for the other.
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro = 'E1R1'",
        "DELETE FROM permisos_datos WHERE empresa IN ('E1A', 'E1B')",
        "INSERT INTO plan_de_cuentas (rubro, nombre, moneda) VALUES ('E1R1', 'Caja E1', 'MN')",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('E1B', 'PLACUE', 'Consulta', 'E1R1')");
      ConnectionClass vConexion = Db.Conectar();
      bool vPermiso;
      // With no matching rule the record comes back and the out flag is true.
      DBRubro vRubro = gDal.GetRubro("E1R1", vConexion, Db.Llamada("E1A"), out vPermiso);
      Assert.True(vPermiso);
      Assert.Equal("Caja E1", vRubro.Nombre.Value);
      // A rule whose value equals the key yields null and a false flag rather than an exception.
      Assert.Null(gDal.GetRubro("E1R1", vConexion, Db.Llamada("E1B"), out vPermiso));
      Assert.False(vPermiso);
      // An unknown key throws RubroException even for a company with no rules, so a miss is kept
      // apart from a refusal.
      Assert.Throws<RubroException>(() => gDal.GetRubro("E1NO", vConexion, Db.Llamada("E1A"), out vPermiso));
    }

    [Fact]
    public void E1_ReglasDePermisoPorValorYEnBlanco()
    {
      // E1P has a CODIGOS rule for value E1P1 and a blank-value rule on ARTICULO; E1Q has a
      // blank-value rule on CODIGOS.
      Db.Ejecutar("DELETE FROM codigos WHERE codigo IN ('E1P1', 'E1P2')",
        "DELETE FROM permisos_datos WHERE empresa IN ('E1P', 'E1Q')",
        "INSERT INTO codigos (codigo, nombre) VALUES ('E1P1', 'Uno'), ('E1P2', 'Dos')",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('E1P', 'CODIGOS', 'Consulta', 'E1P1'), "
        + "('E1P', 'ARTICULO', 'Consulta', ''), ('E1Q', 'CODIGOS', 'Consulta', '')");
      ConnectionClass vConexion = Db.Conectar();
      bool vPermiso;
      // E1P2 is not the value in E1P's CODIGOS rule, and the blank ARTICULO rule does not reach
      // codes, so the read succeeds.
      Assert.Equal("Dos", gDal.GetCodigo("E1P2", vConexion, Db.Llamada("E1P"), out vPermiso).Nombre.Value);
      Assert.True(vPermiso);
      // The value named in the rule is refused.
      Assert.Null(gDal.GetCodigo("E1P1", vConexion, Db.Llamada("E1P"), out vPermiso));
      Assert.False(vPermiso);
      // A blank value covers every key of its entity, so E1Q is refused E1P2 even though no rule
      // names it.
      Assert.Null(gDal.GetCodigo("E1P2", vConexion, Db.Llamada("E1Q"), out vPermiso));
      Assert.False(vPermiso);
    }

    [Fact]
    public void E1_CadaMaestroSeLeeDeSuTablaPorSuClave()
    {
      // Each table gets an E1M1 row and a decoy E1M2 row, so a lookup that ignored its key or read
      // the wrong table would return Otro or a wrong value.
      Db.Ejecutar("DELETE FROM codigos WHERE codigo LIKE 'E1M%'",
        "DELETE FROM articulos WHERE articulo LIKE 'E1M%'",
        "DELETE FROM familias WHERE familia LIKE 'E1M%'",
        "DELETE FROM lista_precios WHERE lista LIKE 'E1M%'",
        "DELETE FROM paramdoc WHERE tipodoc LIKE 'E1M%'",
        "DELETE FROM cuentas_auxiliares WHERE cuenta LIKE 'E1M%'",
        "DELETE FROM analisis_estad WHERE analisis LIKE 'E1M%'",
        "DELETE FROM monedas WHERE moneda LIKE 'E1M%'",
        "DELETE FROM bases WHERE base LIKE 'E1M%'",
        "DELETE FROM plan_de_cuentas_vistas WHERE rubro LIKE 'E1M%'",
        "INSERT INTO codigos (codigo, nombre) VALUES ('E1M1', 'Cliente'), ('E1M2', 'Otro')",
        "INSERT INTO articulos (articulo, nombre) VALUES ('E1M1', 'Tornillo'), ('E1M2', 'Otro')",
        "INSERT INTO familias (familia, nombre) VALUES ('E1M1', 'Ferreteria'), ('E1M2', 'Otro')",
        "INSERT INTO lista_precios (lista, decimales) VALUES ('E1M1', 3), ('E1M2', 1)",
        "INSERT INTO paramdoc (tipodoc, nombre) VALUES ('E1M1', 'Factura'), ('E1M2', 'Otro')",
        "INSERT INTO cuentas_auxiliares (cuenta, nombre) VALUES ('E1M1', 'Clientes'), ('E1M2', 'Otro')",
        "INSERT INTO analisis_estad (analisis, nombre) VALUES ('E1M1', 'Ventas'), ('E1M2', 'Otro')",
        "INSERT INTO monedas (moneda, nombre) VALUES ('E1M1', 'Peso'), ('E1M2', 'Otro')",
        "INSERT INTO bases (base, nombre) VALUES ('E1M1', 'Balance'), ('E1M2', 'Otro')",
        "INSERT INTO plan_de_cuentas_vistas (rubro, vista) VALUES ('E1M1', 'V1'), ('E1M2', 'V2')");
      ConnectionClass vConexion = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("E1M");
      bool vPermiso;
      Assert.Equal("Cliente", gDal.GetCodigo("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Tornillo", gDal.GetArticulo("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Ferreteria", gDal.GetFamilia("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      // The price list carries decimals rather than a name: 3 for E1M1 against 1 for the decoy.
      Assert.Equal(3, gDal.GetLisPre("E1M1", vConexion, vLlamada, out vPermiso).Decimales.Value);
      Assert.Equal("Factura", gDal.GetParamDoc("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Clientes", gDal.GetCuentaAuxiliar("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Ventas", gDal.GetEstadistica("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Peso", gDal.GetMoneda("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("Balance", gDal.GetBase("E1M1", vConexion, vLlamada, out vPermiso).Nombre.Value);
      Assert.Equal("V1", gDal.GetRubroVista("E1M1", vConexion, vLlamada, out vPermiso).Vista.Value);
      // Misses on the first five masters each throw their own exception type; no miss is asserted
      // for the remaining masters.
      Assert.Throws<CodigoException>(() => gDal.GetCodigo("E1NO", vConexion, vLlamada, out vPermiso));
      Assert.Throws<ArticuloException>(() => gDal.GetArticulo("E1NO", vConexion, vLlamada, out vPermiso));
      Assert.Throws<FamiliaException>(() => gDal.GetFamilia("E1NO", vConexion, vLlamada, out vPermiso));
      Assert.Throws<LisPreException>(() => gDal.GetLisPre("E1NO", vConexion, vLlamada, out vPermiso));
      Assert.Throws<ParamDocException>(() => gDal.GetParamDoc("E1NO", vConexion, vLlamada, out vPermiso));
    }

    [Fact]
    public void E2_TipoBDYParametrosDeLaEmpresa()
    {
      // Both parameter tables are emptied whole and left with a single row each, so the values
      // read back can only come from these inserts.
      Db.Ejecutar("DELETE FROM param_sistema", "DELETE FROM param_control",
        "INSERT INTO param_sistema (monesis, mmmejer) VALUES ('MN', 4)",
        "INSERT INTO param_control (aaaejer) VALUES (2024)");
      ConnectionClass vConexion = Db.Conectar();
      // The connection must report PostgreSql.
      Assert.Equal(TipoBD.PostgreSql, gDal.GetTipoBD(vConexion, "E2", true));
      DBParam_Sistema vSistema = gDal.GetParamSistema(vConexion, "E2", true);
      Assert.Equal("MN", vSistema.MoneSis.Value);
      Assert.Equal(4, vSistema.MMMEjer.Value);
      Assert.Equal(2024, gDal.GetParamControl(vConexion, "E2", true).AAAEjer.Value);
    }

    [Fact]
    public void E3_AtributosVinculosYUnidadesPorPosicion()
    {
      // Every list gets rows at positions 1 and 2, so asking for position 2 shows that the
      // position, not the first row, picks the result.
      Db.Ejecutar("DELETE FROM codigos_atributos WHERE codigo = 'E3C'",
        "DELETE FROM codigos_vinculos WHERE codigo = 'E3C'",
        "DELETE FROM articulos_atributos WHERE articulo = 'E3A'",
        "DELETE FROM articulos_vinculos WHERE articulo = 'E3A'",
        "DELETE FROM articulos_unids WHERE articulo = 'E3A'",
        "INSERT INTO codigos_atributos (codigo, posicion, atributo) VALUES ('E3C', 1, 'CA1'), ('E3C', 2, 'CA2')",
        "INSERT INTO codigos_vinculos (codigo, posicion, vinculo) VALUES ('E3C', 1, 'CV1'), ('E3C', 2, 'CV2')",
        "INSERT INTO articulos_atributos (articulo, posicion, atributo) VALUES ('E3A', 1, 'AA1'), ('E3A', 2, 'AA2')",
        "INSERT INTO articulos_vinculos (articulo, posicion, vinculo) VALUES ('E3A', 1, 'AV1'), ('E3A', 2, 'AV2')",
        "INSERT INTO articulos_unids (articulo, posicion, unidad, conver, decimales) VALUES ('E3A', 1, 'UN', 1, 0), ('E3A', 2, 'CAJA', 12.5, 2)");
      ConnectionClass vConexion = Db.Conectar();
      Assert.Equal("CA2", gDal.GetAtributoCodificadoCodigo("E3C", 2, vConexion, "E3", true));
      Assert.Equal("CV2", gDal.GetVinculoAdicionalCodigo("E3C", 2, vConexion, "E3", true));
      Assert.Equal("AA2", gDal.GetAtributoCodificadoArticulo("E3A", 2, vConexion, "E3", true));
      Assert.Equal("AV2", gDal.GetVinculoAdicionalArticulo("E3A", 2, vConexion, "E3", true));
      Assert.Equal("CAJA", gDal.GetUnidadArticulo("E3A", 2, vConexion, "E3", true));
      // Decimals and the conversion factor come back as strings. The expected factor is built with
      // 12.5.ToString(), so it follows the current culture's decimal separator rather than a fixed
      // literal.
      Assert.Equal("2", gDal.GetDecimalesUnidadArticulo("E3A", 2, vConexion, "E3", true));
      Assert.Equal(12.5.ToString(), gDal.GetFactorConverUnidadArticulo("E3A", 2, vConexion, "E3", true));
      // A missing position gives null for a unit.
      Assert.Null(gDal.GetUnidadArticulo("E3A", 3, vConexion, "E3", true));
      // A missing position on a code attribute throws instead. Assert.Throws demands exactly
      // System.Exception, not a subclass.
      Assert.Throws<Exception>(() => gDal.GetAtributoCodificadoCodigo("E3C", 3, vConexion, "E3", true));
    }

    [Fact]
    public void E3_ListasDeConfiguracion()
    {
      // Positions 31 and 32 are cleared and reused so the test owns them in tables that may hold
      // other configuration rows.
      Db.Ejecutar("DELETE FROM codigos_cfg WHERE posicion IN (31, 32)", "DELETE FROM param_adic_codigos WHERE posicion = 31",
        "DELETE FROM parstk_atributos WHERE posicion = 31", "DELETE FROM parstk_adic WHERE posicion = 31",
        "INSERT INTO codigos_cfg (posicion, nombre) VALUES (31, 'Zona'), (32, 'Ramo')",
        "INSERT INTO param_adic_codigos (posicion, nombre) VALUES (31, 'Vendedor')",
        "INSERT INTO parstk_atributos (posicion, nombre) VALUES (31, 'Color')",
        "INSERT INTO parstk_adic (posicion, nombre) VALUES (31, 'Marca')");
      ConnectionClass vConexion = Db.Conectar();
      // Only positions 31 and 32 are kept and sorted before comparing, so neither other rows nor
      // the order the method returns affect the check.
      Assert.Equal(new[] { "Zona", "Ramo" }, gDal.GetAtributosCodificablesCodigo(vConexion, "E3L", true)
        .Where(c => c.Posicion.Value >= 31 && c.Posicion.Value <= 32).OrderBy(c => c.Posicion.Value).Select(c => c.Nombre.Value));
      // The other three lists are only checked to contain the inserted row.
      Assert.Contains(gDal.GetVinculosAdicionalesCodigo(vConexion, "E3L", true), c => c.Posicion.Value == 31 && c.Nombre.Value == "Vendedor");
      Assert.Contains(gDal.GetAtributosCodificablesArticulo(vConexion, "E3L", true), c => c.Posicion.Value == 31 && c.Nombre.Value == "Color");
      Assert.Contains(gDal.GetVinculosAdicionalesArticulo(vConexion, "E3L", true), c => c.Posicion.Value == 31 && c.Nombre.Value == "Marca");
    }

    [Fact]
    public void E4_DatosExtraDeUnCodigo()
    {
      // Rows are inserted out of position order and include blank values, so both the sorting and
      // the skipping are tested.
      Db.Ejecutar("DELETE FROM codigos_atributos WHERE codigo = 'E4C'",
        "DELETE FROM codigos_vinculos WHERE codigo = 'E4C'",
        "DELETE FROM codigos_txt WHERE codigo = 'E4C'",
        "INSERT INTO codigos_atributos (codigo, posicion, atributo) VALUES ('E4C', 3, 'A3'), ('E4C', 1, 'A1'), ('E4C', 2, '')",
        "INSERT INTO codigos_vinculos (codigo, posicion, vinculo) VALUES ('E4C', 4, 'V4'), ('E4C', 1, ''), ('E4C', 2, 'V2')",
        "INSERT INTO codigos_txt (codigo, posicion, texto) VALUES ('E4C', 2, 'segunda'), ('E4C', 1, 'primera')");
      ConnectionClass vConexion = Db.Conectar();
      // The dictionary is keyed by position, with A3 at 3 and A1 at 1; position 2, whose value is
      // blank, is left out.
      var vDiccionario = gDal.GetAtributosCodificablesCliente("E4C", vConexion.OdbcConn);
      Assert.Equal(new[] { 1, 3 }, vDiccionario.Keys.OrderBy(k => k));
      Assert.Equal("A3", vDiccionario[3]);
      // Texts come back ordered by position, primera before segunda although it was inserted after
      // it. Each line, the last included, is closed by Environment.NewLine.
      string vTexto = "primera" + Environment.NewLine + "segunda" + Environment.NewLine;
      // The ConnectionClass and OdbcConn variants must give identical text.
      Assert.Equal(vTexto, gDal.GetDatosAdicionalesCodigo("E4C", vConexion));
      Assert.Equal(vTexto, gDal.GetTxtDatosCodigo("E4C", vConexion.OdbcConn));
      // Position and value are concatenated. 1A1 then 3A3 means blank position 2 is dropped and
      // A3, inserted first, is sorted after A1.
      Assert.Equal(new[] { "1A1", "3A3" }, gDal.GetAtributosDeCodigo("E4C", vConexion.OdbcConn).Select(a => a.Posicion + a.Valor));
      // For links, blank position 1 is dropped and V4, inserted first, comes last.
      Assert.Equal(new[] { "2V2", "4V4" }, gDal.GetVinculosDeCodigo("E4C", vConexion.OdbcConn).Select(v => v.Posicion + v.Valor));
      // With this data the Null variants return the same items as the plain ones.
      Assert.Equal(new[] { "1A1", "3A3" }, gDal.GetAtributosNullDeCodigo("E4C", vConexion.OdbcConn).Select(a => a.Posicion + a.Valor));
      Assert.Equal(new[] { "2V2", "4V4" }, gDal.GetVinculosNullDeCodigo("E4C", vConexion.OdbcConn).Select(v => v.Posicion + v.Valor));
    }

    [Fact]
    public void E5_DatosExtraDeUnArticulo()
    {
      // Each list holds one real and one blank entry, so every read must yield exactly one item,
      // which Single enforces.
      Db.Ejecutar("DELETE FROM articulos_atributos WHERE articulo = 'E5A'",
        "DELETE FROM articulos_vinculos WHERE articulo = 'E5A'",
        "DELETE FROM articulo_txt WHERE articulo = 'E5A'",
        "DELETE FROM articulos_ubicacion WHERE articulo = 'E5A'",
        "INSERT INTO articulos_atributos (articulo, posicion, atributo) VALUES ('E5A', 1, 'A1'), ('E5A', 2, '')",
        "INSERT INTO articulos_vinculos (articulo, posicion, vinculo) VALUES ('E5A', 1, ''), ('E5A', 2, 'V2')",
        "INSERT INTO articulo_txt (articulo, texto) VALUES ('E5A', 'linea uno')",
        "INSERT INTO articulos_ubicacion (articulo, ubicacion, local) VALUES ('E5A', 'EST-3', 'L1'), ('E5A', '', 'L2')");
      ConnectionClass vConexion = Db.Conectar();
      string vTexto = "linea uno" + Environment.NewLine;
      // A single text row still ends with Environment.NewLine.
      Assert.Equal(vTexto, gDal.GetDatosAdicionalesArticulo("E5A", vConexion));
      Assert.Equal(vTexto, gDal.GetTextoArticulo("E5A", vConexion.OdbcConn));
      Assert.Equal("1A1", gDal.GetAtributosDeArticulo("E5A", vConexion.OdbcConn).Select(a => a.Posicion + a.Valor).Single());
      Assert.Equal("2V2", gDal.GetVinculosDeArticulo("E5A", vConexion.OdbcConn).Select(v => v.Posicion + v.Valor).Single());
      Assert.Equal("1A1", gDal.GetAtributosNullDeArticulo("E5A", vConexion.OdbcConn).Select(a => a.Posicion + a.Valor).Single());
      Assert.Equal("2V2", gDal.GetVinculosNullDeArticulo("E5A", vConexion.OdbcConn).Select(v => v.Posicion + v.Valor).Single());
      // Location L2 has a blank ubicacion and is dropped; the remaining one concatenates local
      // then ubicacion into L1EST-3.
      Assert.Equal("L1EST-3", gDal.GetUbicacionesNullDeArticulo("E5A", vConexion).Select(u => u.Local + u.Ubicacion).Single());
    }

    [Fact]
    public void E6_ObjetosDePaginacion()
    {
      Db.Ejecutar("DELETE FROM monedas WHERE moneda = 'E6M'", "INSERT INTO monedas (moneda, nombre) VALUES ('E6M', 'Dolar')");
      ConnectionClass vConexion = Db.Conectar();
      // A simple entity maps straight to its table name.
      Assert.Equal("monedas", gDal.GetDBDataObjectFromEntidadPaginar(EntidadPaginar.MONEDA, TipoBD.PostgreSql).TableName);
      // The price-list object is complex, its key is lista alone, and it exposes a decimales
      // property.
      DBDataObject vCompleja = gDal.GetDBDataObjectFromEntidadPaginar(EntidadPaginar.ARTICULOPRECIOLISTA, TipoBD.PostgreSql);
      Assert.True(vCompleja.Complejo);
      Assert.Equal(new[] { "lista" }, vCompleja.PK);
      Assert.True(vCompleja.ExistePropertieName("decimales"));
      // A complex entity expands into its component objects in a fixed order, articulo_proveedor
      // first.
      Assert.Equal(new[] { "articulo_proveedor", "articulos" },
        gDal.GetDBDataObjectsFromEntidadPaginarCompleja(EntidadPaginar.ARTICULOPROVEEDORARTICULO, vConexion, true).Select(e => e.TableName));
      using (OdbcCommand vComando = new OdbcCommand("SELECT * FROM monedas WHERE moneda = 'E6M'", vConexion.OdbcConn))
      using (OdbcDataReader vLector = vComando.ExecuteReader())
      {
        // The reader must be positioned on the row before conversion, because ADO.NET readers
        // throw on field access before Read.
        Assert.True(vLector.Read());
        // The cast requires the MONEDA conversion to return a DBMoneda; any other type throws
        // InvalidCastException.
        DBMoneda vMoneda = (DBMoneda)gDal.GetDataObjectFromDataReader(EntidadPaginar.MONEDA, vLector, null, Db.Cadena, true);
        Assert.Equal("Dolar", vMoneda.Nombre.Value);
      }
    }

    [Fact]
    public void E7_VencimientosPendientesEnElRango()
    {
      // Document 7 has two rows in March and one in May; document 8 shares the rubro and code, so
      // both the date range and the document filter matter.
      Db.Ejecutar("DELETE FROM vencimientos WHERE rubrolv = 'E7R'",
        "INSERT INTO vencimientos (rubrolv, codigolv, documentolv, fvto, altamn, bajamn, altame, bajame) VALUES "
        + "('E7R', 'E7C', 7, '2024-03-10', 100, 30, 10, 3), ('E7R', 'E7C', 7, '2024-03-20', 50, 0, 5, 0), "
        + "('E7R', 'E7C', 7, '2024-05-01', 999, 0, 99, 0), ('E7R', 'E7C', 8, '2024-03-15', 777, 0, 77, 0)");
      ConnectionClass vConexion = Db.Conectar();
      DateTime vDesde = new DateTime(2024, 3, 1), vHasta = new DateTime(2024, 3, 31);
      // CONTMN takes altamn minus bajamn: 100-30=70 on 10 March plus 50-0=50 on 20 March gives
      // 120. The May row falls outside the range and document 8 is another document. The trailing
      // 4 is the comparison's decimal precision.
      Assert.Equal(120, gDal.Vencimientos("E7R", "E7C", "7", "CONTMN", vDesde, vHasta, vConexion), 4);
      // CONTME uses the foreign-currency columns: (10-3)+(5-0)=12.
      Assert.Equal(12, gDal.Vencimientos("E7R", "E7C", "7", "CONTME", vDesde, vHasta, vConexion), 4);
    }

    [Fact]
    public void E7_DocumentoEnBlancoYVencimientoSinFecha()
    {
      Db.Ejecutar("DELETE FROM vencimientos WHERE rubrolv = 'E7B'",
        "INSERT INTO vencimientos (rubrolv, codigolv, documentolv, fvto, altamn, bajamn, altame, bajame) VALUES "
        + "('E7B', 'E7C', 7, '2024-03-10', 100, 30, 10, 3), ('E7B', 'E7C', 8, '2024-03-15', 777, 0, 77, 0), "
        + "('E7B', 'E7D', 9, NULL, 500, 40, 50, 4), ('E7B', 'E7D', 9, '2024-03-15', 1, 0, 1, 0)");
      ConnectionClass vConexion = Db.Conectar();
      DateTime vDesde = new DateTime(2024, 3, 1), vHasta = new DateTime(2024, 3, 31);
      // A blank document takes every document of the code: 70 from document 7 plus 777 from
      // document 8 gives 847.
      Assert.Equal(847, gDal.Vencimientos("E7B", "E7C", "", "CONTMN", vDesde, vHasta, vConexion), 4);
      // The expected -40 and -4 equal the undated row's bajamn and bajame negated.
      Assert.Equal(-40, gDal.Vencimientos("E7B", "E7D", "9", "CONTMN", vDesde, vHasta, vConexion), 4);
      Assert.Equal(-4, gDal.Vencimientos("E7B", "E7D", "9", "CONTME", vDesde, vHasta, vConexion), 4);
    }

    [Fact]
    public void E8_ExisteTRuc()
    {
      // On the regular connection the probe returns true.
      Assert.True(gDal.ExisteTRuc(Db.Conectar().OdbcConn));
      // A separate OdbcConnection is opened so the temporary table exists only in its own session,
      // not in the connection used above.
      using (OdbcConnection vConexion = new OdbcConnection(Db.Cadena))
      {
        vConexion.Open();
        // In PostgreSQL a temporary table shadows a permanent table of the same name for that
        // session, so here codigos has only a codigo column.
        new OdbcCommand("CREATE TEMP TABLE codigos (codigo char(15))", vConexion).ExecuteNonQuery();
        // With the shadowing table in place the probe returns false, so its answer depends on the
        // shape of the codigos table.
        Assert.False(gDal.ExisteTRuc(vConexion));
      }
    }
  }
}
