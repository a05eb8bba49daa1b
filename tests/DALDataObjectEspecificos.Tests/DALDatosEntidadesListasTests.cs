/*
 * Integration tests of DALDatosEntidades list methods on PostgreSql. Each test deletes and
 * reinserts rows under its own prefix, calls a Get method with a sample object whose set fields
 * act as filters, and asserts both the rows selected and how columns are decoded. xUnit builds one
 * instance per test, so every test opens its own connection and Dispose releases it. Helpers build
 * codigos and usuarios inserts, hash text as uppercase MD5 hex, and replace the single parstk row
 * before clearing its BufferPSIG entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ConnectionUtils;
using DALDataObject;
using PSIGContracts;
using PSIGContractsNull;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  /// <summary>
  /// Jobs E9-E23 of DALDatosEntidades: lists by sample, read from rows each test inserts.
  /// </summary>
  public class DALDatosEntidadesListasTests : IDisposable
  {
    /// <summary>
    /// The connection is opened per test instance and passed to every DAL call in that test.
    /// </summary>
    private readonly ConnectionClass gConn = Db.Conectar();
    /// <summary>
    /// The DAL is built for PostgreSql; E10 shows this choice changes the result of
    /// NecesitoCodigos.
    /// </summary>
    private readonly DALDatosEntidades gDal = new DALDatosEntidades(TipoBD.PostgreSql);

    public void Dispose()
    {
      gConn.OdbcConn.Dispose();
    }

    // A codigos row: every text column blank, every number 0, born 1990-01-01.
    private static string Codigo(string pCodigo, string pGrupo, string pHabilitado, string pFechaAlta)
    {
      // The row has 41 values in table column order. The code is value 1, the name value 2, the
      // group value 17 after 14 blanks, and habilitado value 30 after 10 more blanks and two 'N'.
      // The alta date is value 36, right before the 1990-01-01 birth date.
      return "INSERT INTO codigos VALUES ('" + pCodigo + "','Nombre " + pCodigo + "'," + string.Concat(Enumerable.Repeat("'',", 14))
        + "'" + pGrupo + "'," + string.Concat(Enumerable.Repeat("'',", 10)) + "'N','N','" + pHabilitado + "',0,0,0,0,0,'"
        + pFechaAlta + "','1990-01-01',0,0,0,0)";
    }

    // A user whose password1..3 hold, negated, each pair of characters as a big-endian 16-bit number.
    private static string Usuario(string pUsuario, string pClave)
    {
      // Padding to six characters fills the last pair with '\0'. Only the first six characters are
      // read, so any longer key is cut.
      string vClave = pClave.PadRight(6, '\0');
      // Worked example for "clave" padded to "clave\0": 'c'=99 and 'l'=108 give 99*256+108 =
      // 25452, 'a','v' give 24950, and 'e','\0' give 25856. The three stored values are therefore
      // -25452, -24950 and -25856.
      IEnumerable<string> vPares = Enumerable.Range(0, 3).Select(i => (-((vClave[2 * i] << 8) | vClave[2 * i + 1])).ToString());
      return "INSERT INTO usuarios VALUES ('" + pUsuario + "',''," + string.Join(",", vPares) + ")";
    }

    private static string Md5(string pTexto)
    {
      // Convert.ToHexString gives uppercase digits, the same form as Util.GetStr(byte[]).
      return Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(pTexto)));
    }

    private static void ParStk(string pUbicacion, string pCarpeta)
    {
      // Deleting first keeps exactly one parstk row. The values 2, 3 and 4 are the lengths E11
      // reads back, and the last two values are what E11 and E16 pass in.
      Db.Ejecutar("DELETE FROM parstk", "INSERT INTO parstk VALUES (2,3,4,'" + pUbicacion + "','" + pCarpeta + "')");
      // Clearing the parstk entry is done so that later reads are expected to see the row just
      // inserted.
      BufferPSIG.Instance(true, true).BorrarBuffer("parstk");
    }

    [Fact]
    public void E09_GetCodigos_PorMuestraGrupoAtributoYVinculo()
    {
      // E09A is enabled with 'S', E09B has a blank flag and E09C has 'N' and a 2021 alta date. The
      // texts of E09A are inserted as position 2 before position 1, and all three codes share
      // group GE09.
      Db.Ejecutar("DELETE FROM codigos WHERE codigo LIKE 'E09%'", "DELETE FROM codigos_atributos WHERE codigo LIKE 'E09%'",
        "DELETE FROM codigos_vinculos WHERE codigo LIKE 'E09%'", "DELETE FROM codigos_txt WHERE codigo LIKE 'E09%'",
        "DELETE FROM codigos_por_grupo WHERE codigo LIKE 'E09%'",
        Codigo("E09A", "G1", "S", "2020-01-01"), Codigo("E09B", "G1", "", "2020-01-01"), Codigo("E09C", "G1", "N", "2021-01-01"),
        "INSERT INTO codigos_atributos VALUES ('E09A',1,'ROJO'),('E09B',1,'AZUL')",
        "INSERT INTO codigos_vinculos VALUES ('E09A',2,'V1')",
        "INSERT INTO codigos_txt VALUES ('E09A',2,'dos'),('E09A',1,'uno')",
        "INSERT INTO codigos_por_grupo VALUES ('E09A','GE09'),('E09B','GE09'),('E09C','GE09')");

      // DatoCodigo's numbers and dates always filter: the date of E09C leaves it out
      List<DatoCodigo> vCodigos = gDal.GetCodigos(new DatoCodigo() { Codigo = "E09%", FechaAlta = new DateTime(2020, 1, 1), FechaNac = new DateTime(1990, 1, 1) },
        new DatoCodigoProyeccion() { Atributos = true, Vinculos = true, Texto = true }, gConn);
      Assert.Equal(new[] { "E09A", "E09B" }, vCodigos.Select(c => c.Codigo).OrderBy(c => c));
      DatoCodigo vA = vCodigos.Single(c => c.Codigo == "E09A");
      Assert.Equal("ROJO", vA.ListaAtributos.Single().Valor);
      Assert.Equal(2, vA.ListaVinculos.Single().Posicion);
      // The texts come back ordered by position, not by insertion, with a newline after each one,
      // the last included.
      Assert.Equal("uno" + Environment.NewLine + "dos" + Environment.NewLine, vA.Datos);

      // Habilitado true takes 'S' and blank; attribute filter; negated link filter takes codes without links
      DatoCodigoProyeccion vNada = new DatoCodigoProyeccion();
      AtributoNull[] vRojo = { new AtributoNull() { Posicion = 1, Valor = "ROJO" } };
      VinculoNull[] vSinV1 = { new VinculoNull() { Posicion = 2, Valor = "V1", ValorNegado = true } };
      // With ROJO as the attribute, the blank-flagged E09B is dropped by the attribute while E09C
      // is dropped by Habilitado.
      Assert.Equal(new[] { "E09A" }, gDal.GetCodigosNull("GE09", new DatoCodigoNull() { Habilitado = true, ListaAtributos = vRojo }, vNada, gConn).Select(c => c.Codigo));
      // E09A has link V1 at position 2, so the negated filter leaves only E09B, since E09C is
      // disabled.
      Assert.Equal(new[] { "E09B" }, gDal.GetCodigosNull("GE09", new DatoCodigoNull() { Habilitado = true, ListaVinculos = vSinV1 }, vNada, gConn).Select(c => c.Codigo));
      // Habilitado false takes only 'N': the blank E09B is not treated as disabled.
      Assert.Equal(new[] { "E09C" }, gDal.GetCodigosNull("GE09", new DatoCodigoNull() { Habilitado = false }, vNada, gConn).Select(c => c.Codigo));
    }

    [Fact]
    public void E10_GetCodigosFromCuentaAuxiliar_UneCodigosSoloSiHaceFalta()
    {
      // E10A and E10B are under account CTA10 but in different groups, and E10C is under OTRA. The
      // account rows carry names ("Cuenta A") that differ from the codigos names ("Nombre E10A"),
      // and their fourth value is the one filtered as Cedula.
      Db.Ejecutar("DELETE FROM codigos WHERE codigo LIKE 'E10%'", "DELETE FROM codigos_por_cuenta WHERE codigo LIKE 'E10%'",
        Codigo("E10A", "G10", "S", "2020-01-01"), Codigo("E10B", "G99", "S", "2020-01-01"), Codigo("E10C", "G10", "S", "2020-01-01"),
        "INSERT INTO codigos_por_cuenta VALUES ('E10A','CTA10','Cuenta A','1','RA','R1'),('E10B','CTA10','Cuenta B','2','RB','R2'),"
        + "('E10C','OTRA','Cuenta C','3','RC','R3')");
      DatoCodigoProyeccion vNada = new DatoCodigoProyeccion();

      // With an empty projection, the names are expected to come from codigos_por_cuenta.
      Assert.Equal(new[] { "Cuenta A", "Cuenta B" }, gDal.GetCodigosFromCuentaAuxiliar("CTA10", vNada, gConn).Select(c => c.Nombre).OrderBy(n => n));
      List<DatoCodigo> vConGrupo = gDal.GetCodigosFromCuentaAuxiliar("CTA10", new DatoCodigoProyeccion() { Grupo = true }, gConn);
      // Asking for Grupo brings the group, and with it the codigos name, as the next assert shows.
      Assert.Equal(new[] { "G10", "G99" }, vConGrupo.Select(c => c.Grupo).OrderBy(g => g));
      Assert.Equal("Nombre E10A", vConGrupo.Single(c => c.Grupo == "G10").Nombre);

      // Cedula "2" matches B's account row, and the name stays the account's.
      Assert.Equal(new[] { "Cuenta B" }, gDal.GetCodigosFromCuentaAuxiliarFiltrado("CTA10", new DatoCodigoNull() { Cedula = "2" }, vNada, gConn).Select(c => c.Nombre));
      // A group filter takes the codigos name. E10C is also in G10 but is excluded because its
      // account is OTRA.
      Assert.Equal(new[] { "Nombre E10A" }, gDal.GetCodigosFromCuentaAuxiliarFiltrado("CTA10", new DatoCodigoNull() { Grupo = "G10" }, vNada, gConn).Select(c => c.Nombre));
      DatoCodigoProyeccion vRuc = new DatoCodigoProyeccion() { Ruc = true };
      // A Ruc projection is expected to need the codigos table on SqlServer but not on PostgreSql.
      Assert.False(gDal.NecesitoCodigos(vRuc, TipoBD.PostgreSql, null, null, "codigos"));
      Assert.True(gDal.NecesitoCodigos(vRuc, TipoBD.SqlServer, null, null, "codigos"));
    }

    [Fact]
    public void E11_GetFamilias01_YLargos()
    {
      // Both families repeat V1 in the fourth and fifth values; the unit column tells them apart.
      Db.Ejecutar("DELETE FROM familias WHERE familia LIKE 'E11%'",
        "INSERT INTO familias VALUES ('E11A','Fam A','KG','V1','V1','VIN'),('E11B','Fam B','UN','V2','V2','')");
      ParStk("", "");

      DatoFamilia vFamilia = gDal.GetFamilias01(new DatoFamilia() { Familia = "E11%", Unidad = "KG" }, gConn).Single();
      Assert.Equal(("E11A", "Fam A", "V1", "VIN"), (vFamilia.Familia, vFamilia.Nombre, vFamilia.TipoVariedad, vFamilia.Vinculo));
      // The lengths 2, 3 and 4 are the first three parstk values written by ParStk.
      FamiliaGrupoSubGrupo vLargos = gDal.ObtenerLargoFamiliaGrupoSubGrupo(gConn, true);
      Assert.Equal((2, 3, 4), (vLargos.Familia, vLargos.Grupo, vLargos.SubGrupo));
    }

    [Fact]
    public void E12_GetHorarios_FiltraPorLasColumnasQueLee()
    {
      Db.Ejecutar("DELETE FROM horarios WHERE tipohora LIKE 'E12%'",
        "INSERT INTO horarios VALUES ('E12A','Comun',800,1200,1300,1800,2000),('E12B','Corto',900,1300,1400,1700,1900)");

      // E12A is the row with end 1800 and lunch start 1200. The columns run as start, lunch start,
      // lunch end, end and limit.
      DatoHorario vHorario = gDal.GetHorarios(new DatoHorario() { TipoHora = "E12%", FinJornada = 1800, AlmuerzoInicio = 1200 }, gConn).Single();
      Assert.Equal(("E12A", 800, 1200, 1300, 1800, 2000), (vHorario.TipoHora, (int)vHorario.InicioJornada, (int)vHorario.AlmuerzoInicio,
        (int)vHorario.AlmuerzoFin, (int)vHorario.FinJornada, (int)vHorario.HoraTope));
      // AlmuerzoFin 1400 is only E12B's lunch end, so the filter reads that column too.
      Assert.Single(gDal.GetHorarios(new DatoHorario() { TipoHora = "E12%", AlmuerzoFin = 1400 }, gConn));
    }

    [Fact]
    public void E13_GetEscalDtn_VigentesConSusLineas()
    {
      // The 2024 header with criterio 'I' is in force on June 1; the 2023 header is not. Two lines
      // have a NULL condition and the third has condition OTRA.
      Db.Ejecutar("DELETE FROM escaldt2_cab WHERE codigo = 'E13C'", "DELETE FROM escaldt2_lin WHERE codigo = 'E13C'",
        "INSERT INTO escaldt2_cab VALUES ('E13C','A','E13ART','2024-01-01','2024-12-31',NULL,'I','UN','S',NULL),"
        + "('E13C','A','E13VIEJO','2023-01-01','2023-12-31',NULL,'A','UN','N',NULL)",
        "INSERT INTO escaldt2_lin VALUES ('A','E13ART','E13C','2024-01-01',NULL,10,5,0,0,0),('A','E13ART','E13C','2024-01-01',NULL,20,8,1,0,0),"
        + "('A','E13ART','E13C','2024-01-01','OTRA',30,9,0,0,0)");

      DatoEscalDtResponse vEscala = gDal.GetEscalDtn(new DatoEscalDtRequest() { Codigo = "E13C", Fecha = new DateTime(2024, 6, 1) }, gConn).Single();
      Assert.Equal(("E13ART", "Independiente", "UN", "S"), (vEscala.ArticuloFamilia, vEscala.Criterio, vEscala.Unidad, vEscala.Acumula));
      // Only the lines with a NULL condition, quantities 10 and 20, are attached to the header.
      Assert.Equal(new[] { 10m, 20m }, vEscala.EscalDtLineas.Select(l => l.Cantidad).OrderBy(c => c));
      vEscala.Condicion = "OTRA";
      // Setting Condicion to OTRA returns only the 30-unit line, whose discount is 9.
      Assert.Equal(9m, gDal.GetEscaldt_lin(vEscala, gConn.OdbcConn).Single().Descuento);
    }

    [Fact]
    public void E14_GetTipoCambio_ExactoYUltimoAnterior()
    {
      // E14B is dated January 25, which is after E14's January 20 rate, so it would win if the
      // currency matched by prefix.
      Db.Ejecutar("DELETE FROM tipo_cambio WHERE moneda LIKE 'E14%'",
        "INSERT INTO tipo_cambio VALUES ('E14','2024-01-10',40.5,40.6,40.4),('E14','2024-01-20',41,41.1,40.9),('E14','2024-02-01',42,42,42),"
        + "('E14B','2024-01-25',99,99,99)");

      Assert.Equal(41m, gDal.GetTipoCambio("E14", new DateTime(2024, 1, 20), true, gConn).Single().TipoCambio);
      // Exact mode returns nothing for a date without a row.
      Assert.Empty(gDal.GetTipoCambio("E14", new DateTime(2024, 1, 21), true, gConn));
      // For January 31 the closest earlier rate is January 20, not February 1 and not E14B's row,
      // so the currency matches exactly.
      DatoTipoCambio vAnterior = gDal.GetTipoCambio("E14", new DateTime(2024, 1, 31), false, gConn).Single();
      Assert.Equal((new DateTime(2024, 1, 20), 41.1m, 40.9m), (vAnterior.Fecha, vAnterior.Vendedor, vAnterior.Comprador));
    }

    [Fact]
    public void E15_GetArticulosPrecio_PorListaYHeredado()
    {
      // E15A has a dated price in E15L1 and, in E15L2, no date, no price and a previous price of
      // 18. List E15L1 has 1 decimal. E15H has no prices and names E15A in its lista column.
      Db.Ejecutar("DELETE FROM articulo_precio WHERE articulo LIKE 'E15%'", "DELETE FROM articulos WHERE articulo LIKE 'E15%'",
        "DELETE FROM lista_precios WHERE lista LIKE 'E15%'",
        "INSERT INTO articulo_precio VALUES ('E15A','E15L1','US','UN','S','2024-01-01',10.56,9.44),('E15A','E15L2','US','UN','S',NULL,NULL,18),"
        + "('E15B','E15L1','US','UN','S','2024-01-01',30,25)",
        "INSERT INTO lista_precios VALUES ('E15L1',1)",
        "INSERT INTO articulos (articulo, nombre, lista) VALUES ('E15H','Hijo','E15A')");

      List<DatoArticuloPrecio> vPrecios = gDal.GetArticulosPrecio01(new DatoArticuloPrecio() { Articulo = "E15A" }, gConn);
      Assert.Equal(new[] { "E15L1", "E15L2" }, vPrecios.Select(p => p.Lista.Trim()).OrderBy(l => l));
      // E15L2 has neither date nor current price
      DatoArticuloPrecio vSinPrecio = vPrecios.Single(p => p.Lista.Trim() == "E15L2");
      // A missing date comes back as today and a missing price as 0.
      Assert.Equal((DateTime.Today, 0f), (vSinPrecio.Fecha, vSinPrecio.Precio));
      Assert.Equal(10.56f, gDal.GetArticulosPrecio01(new DatoArticuloPrecio() { Articulo = "E15A", Lista = "E15L1" }, gConn).Single().Precio);

      // E15H has no prices: those of its parent article come, rounded to the list's decimals
      DatoArticuloPrecioActualAnterior vHijo = gDal.GetArticuloPrecio_PrecioAnt(new DatoArticuloPrecioActualAnterior() { Articulo = "E15H", Lista = "E15L1" }, gConn, true).Single();
      // The parent's 10.56 and 9.44, rounded to E15L1's single decimal, give 10.6 and 9.4.
      Assert.Equal(("E15A", 10.6m, 9.4m, "S"), (vHijo.Articulo, vHijo.Precio, vHijo.PrecioAnterior, vHijo.Emite));
    }

    [Fact]
    public void E16_GetArticulos_ConImagenesUbicacionesYAtributos()
    {
      string vCarpeta = Path.Combine(Path.GetTempPath(), "psig_e16") + Path.DirectorySeparatorChar;
      Directory.CreateDirectory(vCarpeta);
      // Two 4x4 JPEG files named after E16A go into the folder that ParStk gives later.
      foreach (string vNombre in new[] { "E16A.JPG", "E16A~1.JPG" })
      {
        using (Bitmap vImagen = new Bitmap(4, 4))
        {
          vImagen.Save(vCarpeta + vNombre, ImageFormat.Jpeg);
        }
      }
      // Removing E16A~2.JPG keeps the folder to exactly the two images that the asserts expect.
      File.Delete(vCarpeta + "E16A~2.JPG");
      // E16C has family OTRA, so the F16 filter excludes it. Only E16A has an attribute, link,
      // text, location and barcode.
      Db.Ejecutar("DELETE FROM articulos WHERE articulo LIKE 'E16%'", "DELETE FROM articulos_atributos WHERE articulo LIKE 'E16%'",
        "DELETE FROM articulos_vinculos WHERE articulo LIKE 'E16%'", "DELETE FROM articulo_txt WHERE articulo LIKE 'E16%'",
        "DELETE FROM articulos_ubicacion WHERE articulo LIKE 'E16%'", "DELETE FROM articulos_codigos_de_barra WHERE articulo LIKE 'E16%'",
        "INSERT INTO articulos (articulo, nombre, familia, objeto) VALUES ('E16A','Art A','F16','S'),('E16B','Art B','F16','N'),('E16C','Art C','OTRA','S')",
        "INSERT INTO articulos_atributos VALUES ('E16A',1,'ATR')", "INSERT INTO articulos_vinculos VALUES ('E16A',1,'VIN')",
        "INSERT INTO articulo_txt VALUES ('E16A','Texto A')", "INSERT INTO articulos_ubicacion VALUES ('E16A','EST1','L1')",
        "INSERT INTO articulos_codigos_de_barra VALUES ('E16A','779016')");
      ParStk("U", vCarpeta);

      List<DatoArticulo> vArticulos = gDal.GetArticulos01(new DatoArticulo() { Articulo = "E16%", Familia = "F16" },
        new DatoArticuloProyeccion() { ListaAtributos = true, ListaVinculos = true, Texto = true }, gConn);
      Assert.Equal(new[] { "E16A", "E16B" }, vArticulos.Select(a => a.Articulo).OrderBy(a => a));
      DatoArticulo vA = vArticulos.Single(a => a.Articulo == "E16A");
      Assert.Equal(("ATR", "VIN", "Texto A" + Environment.NewLine), (vA.ListaAtributos.Single().Valor, vA.ListaVinculos.Single().Valor, vA.Texto));

      // E16B has no files in the folder, and its Imagen is expected to be null rather than an
      // empty array.
      List<DatoArticuloNull> vNulls = gDal.GetArticulos02(new DatoArticuloNull() { Articulo = "E16%", Familia = "F16" }, new DatoArticuloNullProyeccion(true), gConn, true);
      Assert.Null(vNulls.Single(a => a.Articulo == "E16B").Imagen);
      DatoArticuloNull vN = vNulls.Single(a => a.Articulo == "E16A");
      // The images come in name order, the plain name before the "~1" one.
      Assert.Equal(new[] { "E16A.JPG", "E16A~1.JPG" }, vN.Imagen.Select(f => f.Nombre));
      // The digest covers the file's bytes as uppercase hex.
      Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(vCarpeta + "E16A.JPG"))), vN.Imagen[0].HashMD5);
      // 0xFF 0xD8 is the start marker of a JPEG, which shows the file's bytes are returned.
      Assert.Equal(new byte[] { 0xFF, 0xD8 }, vN.Imagen[1].Imagen.Take(2));
      Assert.Equal(("L1", "EST1"), (vN.ListaUbicaciones.Single().Local, vN.ListaUbicaciones.Single().Ubicacion));
      Assert.Equal(("779016", "ATR"), (vN.Codigobarras, vN.ListaAtributos.Single().Valor));
      AtributoNull[] vSinAtr = { new AtributoNull() { Posicion = 1, Valor = "ATR", ValorNegado = true } };
      // Negating ATR and dropping the family filter gives every E16 article except E16A.
      Assert.Equal(new[] { "E16B", "E16C" }, gDal.GetArticulos02(new DatoArticuloNull() { Articulo = "E16%", ListaAtributos = vSinAtr },
        new DatoArticuloNullProyeccion(false), gConn, true).Select(a => a.Articulo).OrderBy(a => a));
    }

    [Fact]
    public void E17_GetArticuloAlternativo_PorCodigoDeBarras()
    {
      Db.Ejecutar("DELETE FROM articulos_codigos_de_barra WHERE articulo LIKE 'E17%'",
        "INSERT INTO articulos_codigos_de_barra VALUES ('E17A','E17BAR1'),('E17B','E17BAR1'),('E17C','E17BAR2')");

      // One barcode can belong to several articles, and each one is returned.
      Assert.Equal(new[] { "E17A", "E17B" }, gDal.GetArticuloAlternativo("E17BAR1", gConn.OdbcConn).Select(a => a.Articulo).OrderBy(a => a));
    }

    [Fact]
    public void E18_GetArticulosUnidades_AgrupaPorArticulo()
    {
      // E18A's rows are stored between E18B's and out of position order. Its position 3 has a
      // blank name and factor 0.
      Db.Ejecutar("DELETE FROM articulos_unids WHERE articulo LIKE 'E18%'",
        "INSERT INTO articulos_unids VALUES ('E18A',2,'CJ',12,0),('E18B',1,'KG',1,3),('E18A',3,'',0,0),('E18A',1,'UN',1,0)");

      DatoArticuloUnidades vUnidades = gDal.GetArticulosUnidades(new DatoArticuloUnidades() { Articulo = "E18A" }, gConn).Single();
      // The blank unit at position 3 is not listed, so E18A has only CJ and UN.
      Assert.Equal(new[] { "CJ", "UN" }, vUnidades.ListaUnidades.Select(u => u.UnidadNombre).OrderBy(u => u));
      Assert.Equal(12, vUnidades.ListaUnidades.Single(u => u.UnidadNombre == "CJ").FactorConversion);
      // Rows of E18A and E18B stored interleaved: one entry per article with all its units
      List<DatoArticuloUnidades> vTodos = gDal.GetArticulosUnidades(new DatoArticuloUnidades() { Articulo = "E18%" }, gConn);
      Assert.Equal(new[] { "E18A2", "E18B1" }, vTodos.Select(a => a.Articulo + a.ListaUnidades.Count));
      // The fifth value of E18B's row, 3, is its decimals.
      Assert.Equal(3, vTodos[1].ListaUnidades.Single().Decimales);
    }

    [Fact]
    public void E19_GetDatoTipoVariedad_ConPartidas()
    {
      // E19A's partidas are inserted with position 2 before position 1, so the order is checked by
      // sorting on Posicion.
      Db.Ejecutar("DELETE FROM tipo_variedad WHERE variedad LIKE 'E19%'", "DELETE FROM tipo_variedad_partida WHERE variedad LIKE 'E19%'",
        "INSERT INTO tipo_variedad VALUES ('E19A','Variedad A'),('E19B','Variedad B')",
        "INSERT INTO tipo_variedad_partida VALUES ('E19A','P2','Partida 2',2),('E19A','P1','Partida 1',1),('E19B','P3','Partida 3',1)");

      // Descripcion also filters: the E19% pattern alone would give two variedades.
      DatoTipoVariedad vVariedad = gDal.GetDatoTipoVariedad(new DatoTipoVariedad() { Variedad = "E19%", Descripcion = "Variedad A" }, gConn).Single();
      Assert.Equal(new[] { "P1", "P2" }, vVariedad.Partidas.OrderBy(p => p.Posicion).Select(p => p.Partida));
      Assert.Equal("Partida 3", gDal.GetDatoTipoVariedadPartida("E19B", gConn.OdbcConn).Single().Descripcion);
    }

    [Fact]
    public void E20_GetRubros_PorMuestra()
    {
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro LIKE 'E20%'",
        "INSERT INTO plan_de_cuentas VALUES ('E20A','US','Caja','S','A','N','S','N','N','S',0),('E20B','UY','Banco','N','P','N','N','N','N','N',0)");

      // Moneda US excludes E20B, which is UY.
      DatoRubro vRubro = gDal.GetRubros(new DatoRubro() { Rubro = "E20%", Moneda = "US" }, gConn).Single();
      Assert.Equal(("E20A", "Caja", "S", "A", "S"), (vRubro.Rubro, vRubro.Nombre, vRubro.Apertura, vRubro.Tipo, vRubro.DifCambio));
    }

    [Fact]
    public void E21_GetDatoUsuario_ComparaElMd5DeLaClave()
    {
      Db.Ejecutar("DELETE FROM usuarios WHERE usuario LIKE 'E21%'", Usuario("E21U", "clave"), Usuario("E21V", "otra12"));

      // The stored password is compared with a lowercased digest and comes back decoded as
      // "clave".
      DatoUsuario vUsuario = gDal.GetDatoUsuario(new DatoUsuario() { Usuario = "E21U", Password = Md5("clave").ToLowerInvariant() }, gConn).Single();
      Assert.Equal(("E21U", "clave"), (vUsuario.Usuario, vUsuario.Password));
      // The digest of E21V's key does not match E21U.
      Assert.Empty(gDal.GetDatoUsuario(new DatoUsuario() { Usuario = "E21U", Password = Md5("otra12") }, gConn));
      // An unknown user gives an empty list even with a correct digest.
      Assert.Empty(gDal.GetDatoUsuario(new DatoUsuario() { Usuario = "E21X", Password = Md5("clave") }, gConn));
    }

    [Fact]
    public void E22_GetContactos_PorEmpresaYPorCategoria()
    {
      // JUAN of E22E1 is in both categories, ANA only in E22C1, and PEDRO of E22E2 only in E22C1.
      Db.Ejecutar("DELETE FROM categorias WHERE categoria LIKE 'E22%'", "DELETE FROM contactos WHERE codigo LIKE 'E22%'",
        "DELETE FROM cont_por_cate WHERE codigo LIKE 'E22%'",
        "INSERT INTO categorias VALUES ('E22C1','Ventas'),('E22C2','Compras')",
        "INSERT INTO contactos (codigo, contacto, celular, email, titulo, docu1) VALUES ('E22E1','JUAN','091','j@x','Sr','D1'),"
        + "('E22E1','ANA','092','a@x','Sra','D2'),('E22E2','PEDRO','093','p@x','Sr','D3')",
        "INSERT INTO cont_por_cate VALUES ('E22C1','E22E1','JUAN'),('E22C1','E22E1','ANA'),('E22C2','E22E1','JUAN'),('E22C1','E22E2','PEDRO')");

      EmpresaCategorias vEmpresa = gDal.GetContactos_Empresa(new List<string>() { "E22E1" }, new List<string>(), new List<string>(), gConn).Single();
      // The categories come back Ventas then Compras, C1 before C2.
      Assert.Equal(new[] { "Ventas", "Compras" }, vEmpresa.Categorias.Select(c => c.NombreCategoria));
      Assert.Equal(new[] { "ANA", "JUAN" }, vEmpresa.Categorias[0].Contactos.Select(c => c.Contacto).OrderBy(c => c));
      CategoriaEmpresas vCategoria = gDal.GetContactos_Categoria(new List<string>() { "E22C1" }, new List<string>() { "E22E1", "E22E2" }, gConn).Single();
      // The companies follow the order of the list given: E22E1 with 2 contacts, then E22E2 with
      // 1.
      Assert.Equal(new[] { 2, 1 }, vCategoria.Empresas.Select(e => e.Contactos.Length));
      Assert.Equal("093", vCategoria.Empresas[1].Contactos.Single().Celular);
      ContactoCompleto vContacto = gDal.GetContacto("E22E1", "ANA", gConn);
      Assert.Equal(("a@x", "Sra", "D2"), (vContacto.Email, vContacto.Titulo, vContacto.Docu1));
    }

    [Fact]
    public void E23_GetFormaPago_DecodificaYTraeTextos()
    {
      // Only E23A has 3 in the total-cuotas column; E23B has 1. E23A's text lines include a blank
      // one between the other two.
      Db.Ejecutar("DELETE FROM formas_de_pago WHERE formapago LIKE 'E23%'", "DELETE FROM formas_de_pago_txt WHERE formapago LIKE 'E23%'",
        "INSERT INTO formas_de_pago VALUES ('E23A','6','Tres cuotas','2024-01-01','D','M','S',30,1,15,3,0,0,0,2.5,'2','S','R1','S','N','S','1','2',0),"
        + "('E23B','1','Contado',NULL,'F','D','D',0,0,0,1,0,0,0,0,'0','N','','S','S','N','3','1',0)",
        "INSERT INTO formas_de_pago_txt VALUES ('E23A','Linea uno'),('E23A',''),('E23A','Linea dos')");

      FormaDePago vForma = gDal.GetFormaPago(new FormaDePago() { FormaPago = "E23%", CantidadCuotasTotal = 3 }, gConn).Single();
      // The stored one-letter and digit codes are expected back as words.
      Assert.Equal(("E23A", "Dia", "Mes", "Semana", "Lunes", "Si fin de semana", "La pide"), (vForma.FormaPago, vForma.TipoDesplazamiento1,
        vForma.TipoDesplazamiento2, vForma.TipoDesplazamientoCuotas, vForma.FuerzaDiaDeSemana, vForma.CuandoFuerzaDia, vForma.PrimeraCuotaDescripcion));
      Assert.Equal(((short?)30, 2.5m), (vForma.Desplazamiento1, vForma.Descuento));
      // The blank text line is dropped, which leaves 2 of the 3 rows.
      Assert.Equal(new[] { "Linea dos", "Linea uno" }, vForma.Texto.OrderBy(t => t));
      Assert.Equal(2, gDal.GetTxtFormaDePago("E23A", gConn.OdbcConn).Count);
    }

    [Fact]
    public void FiltroPorMuestra_ComodinesYComillas()
    {
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro LIKE 'FM%'",
        "INSERT INTO plan_de_cuentas (rubro, nombre) VALUES ('FM1','Caja d''Ahorro'),('FM2','Caja chica'),('FM3','Banco')");
      // Each call filters by the FM% code pattern plus the given name sample and returns the
      // sorted codes.
      Func<string, string[]> vRubros = n => gDal.GetRubros(new DatoRubro() { Rubro = "FM%", Nombre = n }, gConn).Select(r => r.Rubro).OrderBy(r => r).ToArray();

      // A trailing % matches by prefix and a leading % by suffix.
      Assert.Equal(new[] { "FM1", "FM2" }, vRubros("Caja%"));
      Assert.Equal(new[] { "FM2" }, vRubros("%chica"));
      // A quote inside the sample matches the doubled quote stored in the name.
      Assert.Equal(new[] { "FM1" }, vRubros("%d'A%"));
      // A sample without wildcards matches the whole name.
      Assert.Equal(new[] { "FM1" }, vRubros("Caja d'Ahorro"));
    }
  }
}
