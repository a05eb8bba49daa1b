/*
 * Tests DALPaginacion's keyset paging. GetPagingEntity describes an EntidadPaginar: its table, its
 * key columns and whether it joins tables. PaginacionEntidad reads rows after or before a cursor,
 * which is a list of DbFields whose operator (Mayor or OPERADOR_LESS_THAN) sets the direction and
 * whose columns set the order. Its signed count gives the page size, negative for backward, and
 * the projection and filters narrow the columns and rows. PaginacionEntidadPagina takes a page
 * number instead of a cursor. Values that permisos_datos denies to the empresa are left out, and a
 * null ConnectionClass makes reads use the connection string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ConnectionUtils;
using PSIGContracts;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALPaginacionTests
  {
    /// <summary>
    /// Builds a string-typed filter or cursor field; Value stays a string even for numeric columns
    /// such as dia's numero.
    /// </summary>
    private static DbField Campo(string pNombre, string pValor, OperadoresLogicos pOperador)
    {
      return new DbField() { Nombre = pNombre, Value = pValor, TypeField = "System.String", Operador = pOperador };
    }

    private static List<string> Columna(PagingResult pResultado, int pIndice)
    {
      // Each row in Valores is a string array in projection order, so this reads one column down
      // all rows.
      return pResultado.Valores.Select(v => v[pIndice]).ToList();
    }

    [Fact]
    public void GetPagingEntity_DescribeTablaYEntidadCompleja()
    {
      ConnectionClass vConexion = Db.Conectar();
      DALPaginacion vDal = new DALPaginacion();
      PagingEntity vFamilias = vDal.GetPagingEntity(EntidadPaginar.Familia, vConexion, Db.Cadena, "GE1", true);
      PagingEntity vLista = vDal.GetPagingEntity(EntidadPaginar.listaarticuloCab, vConexion, Db.Cadena, "GE1", true);
      // Familia is a single table keyed by familia; listaarticuloCab reads listaArticulo, is keyed
      // by lista and is marked complex.
      Assert.Equal(("familias", "familia", false), (vFamilias.TableName, string.Join(",", vFamilias.PK), vFamilias.Complejo));
      Assert.Equal(("listaArticulo", "lista", true), (vLista.TableName, string.Join(",", vLista.PK), vLista.Complejo));
    }

    [Fact]
    public void PaginacionEntidad_AvanzaYRetrocedeConFiltroYPermiso()
    {
      Db.Ejecutar("DELETE FROM familias WHERE familia LIKE 'PE%'",
        "DELETE FROM permisos_datos WHERE empresa = 'PE1'",
        "INSERT INTO familias (familia, nombre) VALUES ('PEF01','Uno'),('PEF02','Dos'),('PEF03','Tres'),('PEF04','Cuatro'),"
          + "('PEF05','Cinco'),('PEF06','Seis'),('PEF07','Siete'),('PEX01','Fuera')",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('PE1','FAMILIAS','Consulta','PEF02')");
      ConnectionClass vConexion = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("PE1");
      DALPaginacion vDal = new DALPaginacion();
      PagingEntity vEntidad = vDal.GetPagingEntity(EntidadPaginar.Familia, vConexion, Db.Cadena, "PE1", true);
      List<DbField> vFiltros = new List<DbField>() { Campo("familia", "PEF", OperadoresLogicos.like) };
      List<string> vProyeccion = new List<string>() { "familia", "nombre" };

      PagingResult vPagina1 = vDal.PaginacionEntidad(vEntidad, new List<DbField>(), 3, vProyeccion, vFiltros, vConexion, vLlamada, Db.Cadena);
      // Campos comes back with capitalized names rather than the projection strings.
      Assert.Equal(new[] { "Familia", "Nombre" }, vPagina1.Campos.Select(c => c.Nombre));
      // PEX01 fails the like filter and PEF02 is denied for PE1, so the first three rows are
      // PEF01, PEF03 and PEF04.
      Assert.Equal(new[] { "PEF01", "PEF03", "PEF04" }, Columna(vPagina1, 0));
      Assert.Equal("Tres", vPagina1.Valores[1][1]);

      List<DbField> vDespues = new List<DbField>() { Campo("familia", "PEF04", OperadoresLogicos.Mayor) };
      PagingResult vPagina2 = vDal.PaginacionEntidad(vEntidad, vDespues, 4, vProyeccion, vFiltros, vConexion, vLlamada, Db.Cadena);
      // The cursor is exclusive: PEF04 is not repeated, and only three rows remain although four
      // were asked for.
      Assert.Equal(new[] { "PEF05", "PEF06", "PEF07" }, Columna(vPagina2, 0));

      List<DbField> vAntes = new List<DbField>() { Campo("familia", "PEF05", OperadoresLogicos.OPERADOR_LESS_THAN) };
      PagingResult vAnterior = vDal.PaginacionEntidad(vEntidad, vAntes, -3, vProyeccion, vFiltros, vConexion, vLlamada, Db.Cadena);
      // Reading backward from PEF05 takes the three rows before it, and they still come back in
      // ascending order.
      Assert.Equal(new[] { "PEF01", "PEF03", "PEF04" }, Columna(vAnterior, 0));
    }

    [Fact]
    public void PaginacionEntidad_SinConnectionClassLeeConLaCadena()
    {
      Db.Ejecutar("DELETE FROM familias WHERE familia LIKE 'PN%'",
        "DELETE FROM permisos_datos WHERE empresa = 'PN1'",
        "INSERT INTO familias (familia, nombre) VALUES ('PNF01','Uno'),('PNF02','Dos'),('PNF03','Tres'),('PNX01','Fuera')",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('PN1','FAMILIAS','Consulta','PNF02')");
      DALPaginacion vDal = new DALPaginacion();
      // With no ConnectionClass, both the entity and its rows are read through Db.Cadena.
      PagingEntity vEntidad = vDal.GetPagingEntity(EntidadPaginar.Familia, null, Db.Cadena, "PN1", true);
      PagingResult vPagina = vDal.PaginacionEntidad(vEntidad, new List<DbField>(), 5, new List<string>() { "familia" },
        new List<DbField>() { Campo("familia", "PNF", OperadoresLogicos.like) }, null, Db.Llamada("PN1"), Db.Cadena);
      Assert.Equal(new[] { "PNF01", "PNF03" }, Columna(vPagina, 0));

      // A complex entity (two joined tables) on the same path.
      Db.Ejecutar("DELETE FROM articulo_proveedor WHERE proveedor LIKE 'PN%'", "DELETE FROM codigos WHERE codigo LIKE 'PN%'",
        "INSERT INTO codigos (codigo, nombre) VALUES ('PNC1','Uno'),('PNC2','Dos')",
        "INSERT INTO articulo_proveedor (articulo, proveedor) VALUES ('PNA1','PNC2'),('PNA2','PNC1')");
      PagingEntity vAcuerdos = vDal.GetPagingEntity(EntidadPaginar.AcuerdoXArticuloCodigo, null, Db.Cadena, "PN1", true);
      PagingResult vAcuerdosPagina = vDal.PaginacionEntidad(vAcuerdos, new List<DbField>(), 5, new List<string>() { "articulo", "proveedor" },
        new List<DbField>() { Campo("proveedor", "PNC", OperadoresLogicos.like) }, null, Db.Llamada("PN1"), Db.Cadena);
      // Rows follow the key proveedor, so PNA2 with PNC1 comes before PNA1 with PNC2.
      Assert.Equal(new[] { "PNA2/PNC1", "PNA1/PNC2" }, vAcuerdosPagina.Valores.Select(v => v[0] + "/" + v[1]));
    }

    [Fact]
    public void PaginacionEntidad_ClaveDobleYCampoNoClaveGuardanOrdenYFiltro()
    {
      Db.Ejecutar("DELETE FROM articulo_precio WHERE articulo LIKE 'PK%'",
        "DELETE FROM familias WHERE familia LIKE 'PK%'",
        "DELETE FROM articulo_proveedor WHERE proveedor LIKE 'PK%'", "DELETE FROM codigos WHERE codigo LIKE 'PK%'",
        "INSERT INTO codigos (codigo, nombre) VALUES ('PKC1','Uno'),('PKC2','Dos'),('PKC3','Tres')",
        "INSERT INTO articulo_proveedor (articulo, proveedor) VALUES ('PKA2','PKC1'),('PKA1','PKC2'),('PKA1','PKC3'),('PKA3','PKC1')",
        "INSERT INTO articulo_precio (articulo, lista) VALUES ('PK01','PKL1'),('PKA1','PKL1'),('PKA1','PKL2'),('PKA2','PKL1'),"
          + "('PKA2','PKL3'),('PKA3','PKL2')",
        "INSERT INTO familias (familia, nombre) VALUES ('PKF01','Cc'),('PKF02','Aa'),('PKF03','Bb'),('PKF04','Aa'),('PKF05','Dd'),"
          + "('PKX01','Zz')");
      ConnectionClass vConexion = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("PK1");
      DALPaginacion vDal = new DALPaginacion();

      // Two-column key (articulo, lista), backward: every key column must run descending, and the
      // key condition (an OR) must stay inside the filter.
      PagingEntity vPrecios = vDal.GetPagingEntity(EntidadPaginar.ListaPrecioArticulo, vConexion, Db.Cadena, "PK1", true);
      List<DbField> vAntes = new List<DbField>()
      {
        Campo("articulo", "PKA3", OperadoresLogicos.OPERADOR_LESS_THAN), Campo("lista", "PKL2", OperadoresLogicos.OPERADOR_LESS_THAN)
      };
      PagingResult vAnterior = vDal.PaginacionEntidad(vPrecios, vAntes, -3, new List<string>() { "articulo", "lista" },
        new List<DbField>() { Campo("articulo", "PKA", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena);
      // Traced: the matching rows in (articulo, lista) order are PKA1/PKL1, PKA1/PKL2, PKA2/PKL1,
      // PKA2/PKL3 and PKA3/PKL2, and the three just before the cursor drop PKA1/PKL1. PK01/PKL1
      // also sorts before the cursor, so it would appear if the key OR escaped the like filter.
      Assert.Equal(new[] { "PKA1/PKL2", "PKA2/PKL1", "PKA2/PKL3" }, vAnterior.Valores.Select(v => v[0] + "/" + v[1]));

      // Ordered by nombre, a column out of the key, then by familia.
      PagingEntity vFamilias = vDal.GetPagingEntity(EntidadPaginar.Familia, vConexion, Db.Cadena, "PK1", true);
      List<DbField> vDespues = new List<DbField>()
      {
        Campo("nombre", "Aa", OperadoresLogicos.Mayor), Campo("familia", "PKF04", OperadoresLogicos.Mayor)
      };
      PagingResult vSiguiente = vDal.PaginacionEntidad(vFamilias, vDespues, 4, new List<string>() { "familia" },
        new List<DbField>() { Campo("familia", "PKF", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena);
      // Order is (nombre, familia): Aa/PKF02, Aa/PKF04, Bb/PKF03, Cc/PKF01, Dd/PKF05, so after
      // (Aa, PKF04) come PKF03, PKF01 and PKF05.
      Assert.Equal(new[] { "PKF03", "PKF01", "PKF05" }, Columna(vSiguiente, 0));

      // Complex entity (key proveedor) ordered by articulo: each column is named with its own table.
      PagingEntity vAcuerdos = vDal.GetPagingEntity(EntidadPaginar.AcuerdoXArticuloCodigo, vConexion, Db.Cadena, "PK1", true);
      List<DbField> vTras = new List<DbField>()
      {
        Campo("articulo", "PKA1", OperadoresLogicos.Mayor), Campo("proveedor", "PKC2", OperadoresLogicos.Mayor)
      };
      PagingResult vAcuerdosSiguientes = vDal.PaginacionEntidad(vAcuerdos, vTras, 4, new List<string>() { "articulo", "proveedor" },
        new List<DbField>() { Campo("proveedor", "PKC", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena);
      // Order is (articulo, proveedor): PKA1/PKC2, PKA1/PKC3, PKA2/PKC1, PKA3/PKC1, and the row at
      // the cursor is dropped.
      Assert.Equal(new[] { "PKA1/PKC3", "PKA2/PKC1", "PKA3/PKC1" }, vAcuerdosSiguientes.Valores.Select(v => v[0] + "/" + v[1]));
    }

    [Fact]
    public void PaginacionEntidad_DiaNoPasaDel31()
    {
      ConnectionClass vConexion = Db.Conectar();
      DALPaginacion vDal = new DALPaginacion();
      // dia needs no inserted rows; its values are the numbers 1 to 31.
      PagingEntity vDia = vDal.GetPagingEntity(EntidadPaginar.dia, vConexion, Db.Cadena, "PD1", true);
      PagingResult vDias = vDal.PaginacionEntidad(vDia, new List<DbField>() { Campo("numero", "29", OperadoresLogicos.Mayor) }, 5,
        null, null, vConexion, Db.Llamada("PD1"), Db.Cadena);
      // Here the bound 29 itself comes back, and the list stops at 31 although five were asked
      // for; projection and filters may be null.
      Assert.Equal(new[] { "29", "30", "31" }, Columna(vDias, 0));
      PagingResult vAnteriores = vDal.PaginacionEntidad(vDia, new List<DbField>() { Campo("numero", "3", OperadoresLogicos.OPERADOR_LESS_THAN) }, -5,
        null, null, vConexion, Db.Llamada("PD1"), Db.Cadena);
      // Backward, the bound 3 is included too, the list stops at 1, and the rows come back
      // ascending.
      Assert.Equal(new[] { "1", "2", "3" }, Columna(vAnteriores, 0));
    }

    [Fact]
    public void PaginacionEntidadPagina_DevuelveLaSegundaPaginaYHaciaAtrasLasUltimasClaves()
    {
      Db.Ejecutar("DELETE FROM articulo_precio WHERE articulo LIKE 'PP%'",
        "DELETE FROM lista_precios WHERE lista LIKE 'PP%'", "DELETE FROM monedas WHERE moneda LIKE 'PV%'",
        "INSERT INTO lista_precios (lista, decimales) VALUES ('PPL', 2),('PPM', 2),('PPN', 2)",
        "INSERT INTO articulo_precio (articulo, lista, moneda, precioact) VALUES ('PPA01','PPL','USD',10),('PPA02','PPL','USD',20),"
          + "('PPA03','PPL','USD',30),('PPA04','PPL','USD',40),('PPA05','PPL','USD',50),('PPX01','PPL','USD',60),"
          + "('PPB01','PPM','USD',1),('PPB02','PPN','USD',2),('PPB03','PPL','USD',3)",
        "INSERT INTO monedas (moneda) VALUES ('PVM4'),('PVM2'),('PVM5'),('PVM1'),('PVM3')");
      ConnectionClass vConexion = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("PP1");
      DALPaginacion vDal = new DALPaginacion();
      PagingEntity vEntidad = vDal.GetPagingEntity(EntidadPaginar.listaarticuloCab, vConexion, Db.Cadena, "PP1", true);
      List<DbField> vFiltros = new List<DbField>() { Campo("articulo", "PPA", OperadoresLogicos.like) };
      List<string> vProyeccion = new List<string>() { "articulo", "precioact", "decimales" };

      List<PagingResult> vPaginas = Enumerable.Range(1, 3)
        .Select(p => vDal.PaginacionEntidadPagina(vEntidad, p, 2, vProyeccion, vFiltros, vConexion, vLlamada, Db.Cadena)).ToList();
      // Pages follow the key (lista), which these rows share, so only their split is checked.
      Assert.Equal(new[] { 2, 2, 1 }, vPaginas.Select(p => p.Valores.Count));
      // PPX01 fails the like filter, so the three pages share out exactly PPA01 to PPA05.
      Assert.Equal(new[] { "PPA01", "PPA02", "PPA03", "PPA04", "PPA05" }, vPaginas.SelectMany(p => Columna(p, 0)).OrderBy(a => a));
      string[] vFila = vPaginas[1].Valores[0];
      // Values come back as invariant-culture strings, and precioact is ten times the article
      // number: PPA03, for instance, gives 30.
      Assert.Equal(int.Parse(vFila[0].Substring(3)) * 10.0, double.Parse(vFila[1], CultureInfo.InvariantCulture));
      // decimales comes from lista_precios, the joined table of this complex entity.
      Assert.Equal("2", vFila[2]);

      // Pages follow the key; a negative count reads backward: page 1 holds the last keys, in descending order.
      PagingEntity vMonedas = vDal.GetPagingEntity(EntidadPaginar.Moneda, vConexion, Db.Cadena, "PP1", true);
      // The monedas were inserted out of order but still page by key: page 2 of size 2 is PVM3,
      // PVM4.
      Assert.Equal(new[] { "PVM3", "PVM4" }, Columna(vDal.PaginacionEntidadPagina(vMonedas, 2, 2, new List<string>() { "moneda" },
        new List<DbField>() { Campo("moneda", "PVM", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena), 0));
      PagingResult vUltimas = vDal.PaginacionEntidadPagina(vMonedas, 1, -2, new List<string>() { "moneda" },
        new List<DbField>() { Campo("moneda", "PVM", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena);
      // Backward page 1 holds the last two keys, PVM5 and then PVM4.
      Assert.Equal(new[] { "PVM5", "PVM4" }, Columna(vUltimas, 0));
      PagingResult vUltimasListas = vDal.PaginacionEntidadPagina(vEntidad, 1, -2, vProyeccion,
        new List<DbField>() { Campo("articulo", "PPB", OperadoresLogicos.like) }, vConexion, vLlamada, Db.Cadena);
      // Traced: PPB03 is in PPL, PPB01 in PPM and PPB02 in PPN; the last two by lista are PPN and
      // PPM, so PPB02 comes first, then PPB01.
      Assert.Equal(new[] { "PPB02", "PPB01" }, Columna(vUltimasListas, 0));
    }

    [Fact]
    public void LlenarParametro_RellenaHastaElAnchoDelCampo()
    {
      ConnectionClass vConexion = Db.Conectar();
      UtilDalDataObjectEspecificos vUtil = UtilDalDataObjectEspecificos.Instance;
      // The familia field is 10 characters wide, so "AB" gets eight "z" appended.
      Assert.Equal("ABzzzzzzzz", vUtil.LlenarParametro("z", "AB", "familia", EntidadPaginar.Familia, vConexion, Db.Cadena, "LP1", true));
      // Trailing spaces count as content, and the filling starts after them.
      Assert.Equal("AB  zzzzzz", vUtil.LlenarParametro("z", "AB  ", "familia", EntidadPaginar.Familia, vConexion, Db.Cadena, "LP1", true));
      // A value already longer than the field, 11 characters here, comes back unchanged rather
      // than cut.
      Assert.Equal("12345678901", vUtil.LlenarParametro("0", "12345678901", "familia", EntidadPaginar.Familia, vConexion, Db.Cadena, "LP1", true));
    }
  }
}
