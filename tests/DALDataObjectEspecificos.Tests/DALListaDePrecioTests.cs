/*
 * Tests DALListaDePrecio's reads of list prices, supplier prices, unit factors and exchange rates.
 * Each read receives a DatosLlamada and reports, through an out Tuple, the entity checked in
 * permisos_datos and whether reading was allowed. A denied read returns an empty result or a
 * default value instead of throwing. ObtenerPreciosArticulo converts stored prices into the
 * requested currency with tipo_cambio rates, and param_sistema names the base currency, which
 * needs no rate. The inserts give no column lists, so they follow each table's column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALDataObject;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALListaDePrecioTests
  {
    /// <summary>
    /// One instance, fixed to PostgreSql, serves every test here.
    /// </summary>
    private readonly DALListaDePrecio gLista = new DALListaDePrecio(TipoBD.PostgreSql);

    [Fact]
    public void L1_PreciosDeVariosArticulosEnUnaLista()
    {
      Db.Ejecutar("DELETE FROM articulo_precio WHERE articulo LIKE 'LP1%'",
        "INSERT INTO articulo_precio VALUES ('LP1A','LP1','LPU','KG','S','2024-03-01',10,8)",
        "INSERT INTO articulo_precio VALUES ('LP1B','LP1','LPU','UN','S','2024-03-02',20,15)",
        "INSERT INTO articulo_precio VALUES ('LP1A','LP1X','LPE','KG','S','2024-03-01',99,98)");
      var vConn = Db.Conectar();
      var vLlamada = Db.Llamada("LP1");
      Tuple<string, bool> vPermiso;
      // LP1A also has a row in list LP1X, which the list argument leaves out.
      var vPrecios = gLista.ObtenerPrecioListaArticulo(new List<string> { "LP1A", "LP1B" }, "LP1", false, vConn, vLlamada, out vPermiso)
        .OrderBy(f => (string)f["articulo"]).ToList();
      // Item2 is true because no permisos_datos row blocks this call.
      Assert.True(vPermiso.Item2);
      Assert.Equal(new[] { "LP1A", "LP1B" }, vPrecios.Select(f => (string)f["articulo"]));
      Assert.Equal(new[] { 10.0, 20.0 }, vPrecios.Select(f => (double)f["precio"]));
      Assert.Equal(new[] { "KG", "UN" }, vPrecios.Select(f => (string)f["unidad"]));
      // The third argument true takes the row's second price column: 15 for LP1B instead of 20.
      Assert.Equal(15.0, (double)gLista.ObtenerPrecioListaArticulo(new List<string> { "LP1B" }, "LP1", true, vConn, vLlamada, out vPermiso)[0]["precio"]);
      Assert.Equal("KG", gLista.ObtenerUnidadListaArticulo("LP1A", "LP1", vConn, vLlamada, out vPermiso));
      Assert.Equal(new DateTime(2024, 3, 2), gLista.ObtenerFechaVigenciaListaPrecio("LP1B", "LP1", vConn, vLlamada, out vPermiso));
      // The currency of LP1A's row in list LP1X, the row priced 99 and 98.
      Assert.Equal("LPE", gLista.ObtenerMonedaArticuloListaPrecio("LP1A", "LP1X", vConn, vLlamada, out vPermiso));
    }

    [Fact]
    public void L2_PrecioDeProveedorPorMoneda()
    {
      Db.Ejecutar("DELETE FROM articulo_proveedor WHERE articulo LIKE 'LP2%'",
        "INSERT INTO articulo_proveedor VALUES ('LP2A','LP2P','LPU',12.5,'2024-02-01','CAJ')",
        "INSERT INTO articulo_proveedor VALUES ('LP2A','LP2P','LPE',99,'2024-02-01','CAJ')");
      var vConn = Db.Conectar();
      var vLlamada = Db.Llamada("LP2");
      Tuple<string, bool> vPermiso;
      // The currency argument picks among the supplier's rows for the same article: LPU gives
      // 12.5, LPE gives 99.
      Assert.Equal(12.5, gLista.ObtenerPrecioArticuloProveedor("LP2A", "LP2P", "LPU", vConn, vLlamada, out vPermiso));
      Assert.Equal(99, gLista.ObtenerPrecioArticuloProveedor("LP2A", "LP2P", "LPE", vConn, vLlamada, out vPermiso));
      Assert.Equal(new DateTime(2024, 2, 1), gLista.ObtenerFechaVigenciaPrecioArticuloProveedor("LP2A", "LP2P", vConn, vLlamada, out vPermiso));
      Assert.Equal("CAJ", gLista.ObtenerUnidadArticuloProveedor("LP2A", "LP2P", vConn, vLlamada, out vPermiso));
    }

    [Fact]
    public void L3_FactorDeConversionDeUnaUnidad()
    {
      Db.Ejecutar("DELETE FROM articulos_unids WHERE articulo LIKE 'LP3%'",
        "INSERT INTO articulos_unids VALUES ('LP3A',1,'UN',1,0)",
        "INSERT INTO articulos_unids VALUES ('LP3A',2,'CAJ',12,0)");
      Tuple<string, bool> vPermiso;
      // CAJ's factor for LP3A is 12, the fourth column of its articulos_unids row.
      Assert.Equal(12, gLista.ObtenerFactorConversionUnidad("LP3A", "CAJ", Db.Conectar(), Db.Llamada("LP3"), out vPermiso));
    }

    [Fact]
    public void L4_TipoDeCambioALaFechaYUltimo()
    {
      Db.Ejecutar("DELETE FROM tipo_cambio WHERE moneda = 'LP4'",
        "INSERT INTO tipo_cambio VALUES ('LP4','2024-01-01',40,40,40)",
        "INSERT INTO tipo_cambio VALUES ('LP4','2024-02-01',42,42,42)");
      var vConn = Db.Conectar();
      // The rate on 2024-01-31 is the last one dated on or before it, 40; the rate of 42 starts on
      // 02-01.
      Assert.Equal(40, gLista.ObtenerTipoCambio("LP4", new DateTime(2024, 1, 31), vConn));
      // With no date, the latest rate is returned, 42.
      Assert.Equal(42, gLista.ObtenerTipoCambio("LP4", vConn));
    }

    [Fact]
    public void L5_HistoriaDePreciosEnUnaMoneda()
    {
      Db.Ejecutar("DELETE FROM lprefcha WHERE articulo LIKE 'LP5%'",
        "DELETE FROM tipo_cambio WHERE moneda = 'LP5'",
        "DELETE FROM param_sistema",
        "INSERT INTO param_sistema VALUES ('LPM',1)",
        "INSERT INTO tipo_cambio VALUES ('LP5','2024-01-01',40,40,40)",
        "INSERT INTO tipo_cambio VALUES ('LP5','2024-03-01',50,50,50)",
        "INSERT INTO lprefcha VALUES ('LP5A','LP5','LP5','1900-01-01',9)",
        "INSERT INTO lprefcha VALUES ('LP5A','LP5','LPM','2024-01-10',400)",
        "INSERT INTO lprefcha VALUES ('LP5A','LP5','LPM','2024-03-10',600)",
        "INSERT INTO lprefcha VALUES ('LP5A','LPX','LP5','2024-03-10',77)");
      Tuple<string, bool> vPermiso;
      var vPrecios = gLista.ObtenerPreciosArticulo("LP5A", "LP5", "LP5", new DateTime(2024, 1, 5), Db.Conectar(), Db.Llamada("LP5"), out vPermiso);
      // Traced: the 1900 price of 9 is already in LP5 and is shown at the start date 2024-01-05.
      // The 400 in LPM on 01-10 becomes 400 / 40 = 10 at the January rate. The 600 on 03-10
      // becomes 600 / 50 = 12 at the March rate. The LPX list row is left out.
      Assert.Equal(new[] { new DateTime(2024, 1, 5), new DateTime(2024, 1, 10), new DateTime(2024, 3, 10) }, vPrecios.Select(f => (DateTime)f["fecha"]));
      Assert.Equal(new[] { 9.0, 10.0, 12.0 }, vPrecios.Select(f => (double)f["precio"]));
      Assert.All(vPrecios, f => Assert.Equal("LP5", f["moneda"]));
    }

    [Fact]
    public void Permisos_ArticuloOListaDenegadosNoLeenNada()
    {
      Db.Ejecutar("DELETE FROM permisos_datos WHERE empresa LIKE 'LPP%'",
        "DELETE FROM articulo_precio WHERE articulo LIKE 'LPP%'",
        "DELETE FROM articulos_unids WHERE articulo LIKE 'LPP%'",
        "INSERT INTO articulos_unids VALUES ('LPPB',2,'CAJ',12,0)",
        "INSERT INTO articulo_precio VALUES ('LPPA','LPP','LPU','KG','S','2024-03-01',10,8)",
        "DELETE FROM lprefcha WHERE articulo LIKE 'LPP%'",
        "INSERT INTO lprefcha VALUES ('LPPA','LPP','LPU','2024-03-01',10)",
        "INSERT INTO permisos_datos VALUES ('LPP1','ARTICULO','Consulta','LPPB')",
        "INSERT INTO permisos_datos VALUES ('LPP2','LISTAPRE','Consulta','LPP')");
      var vConn = Db.Conectar();
      Tuple<string, bool> vPermiso;
      var vArticulos = new List<string> { "LPPA", "LPPB" };
      // LPP1 denies LPPB under ARTICULO, and because LPPB is among the requested articles nothing
      // is read, not even LPPA's price.
      Assert.Empty(gLista.ObtenerPrecioListaArticulo(vArticulos, "LPP", false, vConn, Db.Llamada("LPP1"), out vPermiso));
      Assert.Equal(Tuple.Create("ARTICULO", false), vPermiso);
      // LPP3 has no permisos rows, so LPPA's single price comes back (LPPB has none).
      Assert.Single(gLista.ObtenerPrecioListaArticulo(vArticulos, "LPP", false, vConn, Db.Llamada("LPP3"), out vPermiso));
      // LPP2 denies list LPP, so the currency comes back empty.
      Assert.Equal("", gLista.ObtenerMonedaArticuloListaPrecio("LPPA", "LPP", vConn, Db.Llamada("LPP2"), out vPermiso));
      Assert.Equal(Tuple.Create("LISTAPRE", false), vPermiso);
      Assert.Empty(gLista.ObtenerPreciosArticulo("LPPA", "LPP", "LPU", DateTime.Today, vConn, Db.Llamada("LPP2"), out vPermiso));
      Assert.Equal(Tuple.Create("LISTAPRE", false), vPermiso);
      // For a denied article the factor comes back as 1, not the stored 12.
      Assert.Equal(1, gLista.ObtenerFactorConversionUnidad("LPPB", "CAJ", vConn, Db.Llamada("LPP1"), out vPermiso));
      Assert.False(vPermiso.Item2);
    }

    [Fact]
    public void Conversion_EntreDosMonedasExtranjerasYSinTipoDeCambio()
    {
      Db.Ejecutar("DELETE FROM lprefcha WHERE articulo LIKE 'LP6%'",
        "DELETE FROM tipo_cambio WHERE moneda LIKE 'LP6%'",
        "DELETE FROM param_sistema",
        "INSERT INTO param_sistema VALUES ('LPM',1)",
        "INSERT INTO tipo_cambio VALUES ('LP6E','2024-01-01',60,60,60)",
        "INSERT INTO tipo_cambio VALUES ('LP6U','2024-01-01',40,40,40)",
        "INSERT INTO tipo_cambio VALUES ('LP6N','2024-01-01',NULL,0,0)",
        "INSERT INTO lprefcha VALUES ('LP6A','LP6','LP6E','2024-02-01',10)",
        "INSERT INTO lprefcha VALUES ('LP6B','LP6','LPM','2024-02-01',10)");
      var vConn = Db.Conectar();
      var vLlamada = Db.Llamada("LP6");
      Tuple<string, bool> vPermiso;
      // 10 in LP6E at a rate of 60 is 600 in the base currency, which at LP6U's rate of 40 gives
      // 15.
      Assert.Equal(15.0, (double)gLista.ObtenerPreciosArticulo("LP6A", "LP6", "LP6U", DateTime.Today, vConn, vLlamada, out vPermiso)[0]["precio"]);
      // The price is in LPM, the base currency, which needs no rate, so the message names only
      // LP6X.
      var vError = Assert.Throws<Exception>(() => gLista.ObtenerPreciosArticulo("LP6B", "LP6", "LP6X", DateTime.Today, vConn, vLlamada, out vPermiso));
      Assert.Equal("No hay tipo de cambio para la moneda LP6X", vError.Message);
      // A price in another foreign currency makes the message name both currencies, LP6X and LP6E.
      vError = Assert.Throws<Exception>(() => gLista.ObtenerPreciosArticulo("LP6A", "LP6", "LP6X", DateTime.Today, vConn, vLlamada, out vPermiso));
      Assert.Equal("No hay tipo de cambio para las monedas LP6X y LP6E", vError.Message);
      // A currency with no rows returns 0 rather than throwing.
      Assert.Equal(0, gLista.ObtenerTipoCambio("LP6X", vConn));
      // A dated lookup whose only row has a NULL rate throws.
      Assert.Throws<Exception>(() => gLista.ObtenerTipoCambio("LP6N", new DateTime(2024, 2, 1), vConn));
    }
  }
}
