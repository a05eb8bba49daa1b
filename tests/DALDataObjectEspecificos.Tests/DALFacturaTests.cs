/*
 * Tests DALFactura's reads of invoice headers, lines, linked records and parameter tables against
 * the database from Db. Date and number filters are strings: one value, "a:b" for a range, "a,b"
 * for a list of exact values, or null for no condition. GetWhereCondition turns these into a WHERE
 * clause, writing dates in as literals and binding other values as ODBC parameters on the command
 * it receives. Results are DB objects whose columns are read by name with GetFieldDeName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using DALDataObject;
using PSIGContracts;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALFacturaTests
  {
    private readonly DALFactura gDal = new DALFactura();

    [Fact]
    public void GetTipoBD_DaElMotorDeLaConexion()
    {
      // The engine comes from the connection's TipoBaseDatos.
      Assert.Equal(TipoBD.PostgreSql, gDal.GetTipoBD(Db.Conectar(), "FTB", true));
      // Another empresa on another engine gets its own type, not the first one resolved
      var vOtra = Db.Conectar();
      vOtra.TipoBaseDatos = TipoBD.MySql;
      Assert.Equal(TipoBD.MySql, gDal.GetTipoBD(vOtra, "FTM", true));
    }

    [Fact]
    public void GetFactura_CabezalesPorFechaTipoYNumero()
    {
      Db.Ejecutar("DELETE FROM facturas_cabezal WHERE tipodoc IN ('FCA', 'FCB')",
        "INSERT INTO facturas_cabezal (fecha, tipodoc, numero, asiento, lote) VALUES ('2024-03-05', 'FCA', 1, 10, 'L1'), ('2024-03-05', 'FCA', 2, 11, 'L1'), ('2024-03-06', 'FCA', 3, 12, 'L1'), ('2024-03-05', 'FCB', 1, 13, 'L1')");
      var vConexion = Db.Conectar();
      // Date and number together select one header, FCA 2, whose asiento is read back as a double.
      var vFacturas = gDal.GetFactura("2024-03-05", "FCA", "2", vConexion, "FCF", true);
      Assert.Equal(11, ((CDoubleField)vFacturas.Single().GetFieldDeName("asiento")).Value);
      // A null number keeps both FCA headers of 2024-03-05; tipodoc leaves FCB out.
      Assert.Equal(new[] { 1, 2 }, gDal.GetFactura("2024-03-05", "FCA", null, vConexion, "FCF", true).Select(f => ((CIntField)f.GetFieldDeName("numero")).Value).OrderBy(n => n));
      // The date range covers all three FCA headers, including number 3 on the 6th.
      Assert.Equal(3, gDal.GetFactura("2024-03-01:2024-03-31", "FCA", null, vConexion, "FCF", true).Count);
      // Two listed dates with the number range 1:2: number 3 on 03-06 fails the range, leaving 2.
      Assert.Equal(2, gDal.GetFactura("2024-03-05,2024-03-06", "FCA", "1:2", vConexion, "FCF", true).Count);

      var vComando = new OdbcCommand();
      // The text and the command are filled together, so the same vComando must go on to
      // ExecuteQueryFacturas.
      string vQuery = gDal.GetQueryCabezalFactura(null, "FCB", null, vConexion, vComando, "FCF", true);
      Assert.Equal(13, ((CDoubleField)gDal.ExecuteQueryFacturas(vQuery, vConexion, vComando, "FCF", true).Single().GetFieldDeName("asiento")).Value);

      var vTabla = new DataTable();
      new OdbcDataAdapter("SELECT * FROM facturas_cabezal WHERE tipodoc = 'FCB'", vConexion.OdbcConn).Fill(vTabla);
      // The same header objects can be built from DataRows that were already read.
      Assert.Equal("FCB", gDal.GetFactura(vTabla.Rows.Cast<DataRow>().ToList(), vConexion, "FCF", true).Single().GetFieldDeName("tipodoc").StrValue);
      using (var vLector = new OdbcCommand("SELECT * FROM facturas_cabezal WHERE tipodoc = 'FCB'", vConexion.OdbcConn).ExecuteReader())
      {
        // The reader has to be positioned on a row with Read before GetFactura receives it.
        vLector.Read();
        Assert.Equal("2024-03-05", gDal.GetFactura(new List<OdbcDataReader> { vLector }, vConexion, "FCF", true).Single().GetFieldDeName("fecha").StrValue);
      }
    }

    [Fact]
    public void GetFacturaLineas_LineasYDatosHijosDeLaFactura()
    {
      Db.Ejecutar("DELETE FROM facturas_linea WHERE tipodoc = 'FLA'",
        "DELETE FROM mdlin WHERE tipodoc = 'FLA'",
        "DELETE FROM medios_de_pago WHERE tipodoc = 'FLA'",
        "DELETE FROM facturas_enlaces WHERE tipodoc = 'FLA'",
        "DELETE FROM enlaces WHERE tipodoc_enlace = 'FLA'",
        "INSERT INTO facturas_linea (tipodoc, numero, fecha, posicion) VALUES ('FLA', 7, '2024-04-02', 1), ('FLA', 7, '2024-04-02', 2), ('FLA', 7, '2024-04-02', 3), ('FLA', 8, '2024-04-03', 1)",
        "INSERT INTO mdlin (tipodoc, numero, fecha, posicion) VALUES ('FLA', 7, '2024-04-02', 1), ('FLA', 7, '2024-04-02', 2)",
        "INSERT INTO medios_de_pago (tipodoc, numero, fecha, posicion) VALUES ('FLA', 7, '2024-04-02', 1), ('FLA', 7, '2024-04-02', 2)",
        "INSERT INTO facturas_enlaces (tipodoc, numero, fecha, numeroenlace) VALUES ('FLA', 7, '2024-04-02', 0), ('FLA', 7, '2024-04-02', 55)",
        "INSERT INTO enlaces (tipodoc, numero, fecha, tipodoc_enlace, numero_enlace, fecha_enlace) VALUES ('FLB', 9, '2024-04-09', 'FLA', 7, '2024-04-02')");
      var vConexion = Db.Conectar();
      // Number 7 on 04-02 has three lines; number 8 falls on 04-03.
      Assert.Equal(3, gDal.GetFacturaLineas("2024-04-02", "FLA", "7", "facturas_linea", vConexion, "FLF", true).Length);
      Assert.Equal(4, gDal.GetFacturaLineas("2024-04-01:2024-04-30", "FLA", null, "facturas_linea", vConexion, "FLF", true).Length);
      // The comma list matches exact dates, so 04-03 is excluded although it lies between them;
      // lines come back by posicion.
      Assert.Equal(new[] { 1, 2, 3 }, gDal.GetFacturaLineas("2024-04-02,2024-04-05", "FLA", null, "facturas_linea", vConexion, "FLF", true)
        .Select(l => ((CIntField)l.GetFieldDeName("posicion")).Value));
      Assert.Equal("2", gDal.GetMasDatosLineas("2024-04-02", "FLA", "7", "2", vConexion, "FLF", "", true, "N").Datos["posicion"]);
      Assert.Null(gDal.GetMasDatosLineas("2024-04-02", "FLA", "7", "2", vConexion, "FLF", "", true, "S"));
      Assert.Equal(2, gDal.GetMediosDePago("2024-04-02", "FLA", "7", vConexion, "FLF", true).Length);
      // The enlace numbered 0 is left out, matching the numeroenlace <> 0 condition that
      // GetWhereCondition can add.
      Assert.Equal("55", gDal.GetFacturasEnlaces("2024-04-02", "FLA", "7", vConexion, "FLF", true).Single().GetFieldDeName("numeroenlace").StrValue);
      // GetEnlaces looks the other way: it finds rows in enlaces whose enlace columns point to
      // this invoice and returns the FLB document.
      Assert.Equal("FLB", gDal.GetEnlaces("2024-04-02", "FLA", "7", vConexion, "FLF", true).Single().GetFieldDeName("tipodoc").StrValue);
    }

    [Fact]
    public void GetParamDoc_ConfiguracionDeDocumentosYSistema()
    {
      Db.Ejecutar("DELETE FROM paramdoc WHERE tipodoc = 'PDA'",
        "DELETE FROM paramfac", "DELETE FROM param_sistema",
        "DELETE FROM tdocrutn WHERE tabla = 'PDTABLA'",
        "INSERT INTO paramdoc (tipodoc, nombre) VALUES ('PDA', 'Factura PD')",
        "INSERT INTO paramfac (moneda1, redto1) VALUES ('PDM', 0.5)",
        "INSERT INTO param_sistema (monesis, mmmejer) VALUES ('PDS', 4)",
        "INSERT INTO tdocrutn (tabla, tipodoc, rutina) VALUES ('PDTABLA', 'PDA', 'R1'), ('PDTABLA', 'PDA', 'R2')");
      var vConexion = Db.Conectar();
      var vConocidos = new Hashtable();
      // The result is stored in vConocidos under its tipodoc rather than returned.
      gDal.GetParamDoc("PDA", vConexion, vConocidos, "PDF", true);
      Assert.Equal("Factura PD", ((DBClases.DBParamDoc)vConocidos["PDA"]).Nombre.Value);
      // An unknown tipodoc throws ParamDocException with Codigo 3.
      Assert.Equal(3, Assert.Throws<ParamDocException>(() => gDal.GetParamDoc("PDX", vConexion, vConocidos, "PDF", true)).Codigo);
      var vParamFac = gDal.GetParamFac(vConexion, "PDF", true);
      Assert.Equal("PDM", vParamFac.Moneda1.Value);
      Assert.Equal(0.5, vParamFac.Redto1.Value);
      Assert.Equal(4, gDal.GetParSys(vConexion).MMMEjer.Value);
      // Of the two routines for PDTABLA and PDA, the third argument picks R2.
      Assert.Equal("R2", gDal.GetTdocrutn("PDTABLA", "PDA", "R2", vConexion).Rutina.Value);
    }

    [Fact]
    public void GetSerieFactura_SerieDeLaFactura()
    {
      Db.Ejecutar("DELETE FROM facserie WHERE tipodoc = 'SFA'",
        "INSERT INTO facserie (serie, tipodoc, numero, fecha) VALUES ('A', 'SFA', 1, '2024-05-01'), ('B', 'SFA', 2, '2024-05-02')");
      var vConexion = Db.Conectar();
      // The serie comes back padded, hence the Trim.
      Assert.Equal("A", gDal.GetSerieFactura(vConexion, "SFA", "1", "2024-05-01").Trim());
      Assert.Equal("B", gDal.GetSerieFactura(vConexion, "SFA", "2", "2024-05-02").Trim());
      // A missing serie returns this message text, not null or an exception, so callers have to
      // compare against it.
      Assert.Equal("NO SE ENCONTRO SERIE PARA ESA FECHA, TIPO DOC Y NUMERO", gDal.GetSerieFactura(vConexion, "SFA", "3", "2024-05-02"));
    }

    [Fact]
    public void GetWhereCondition_RamasPorMotorYErrores()
    {
      var vComando = new OdbcCommand();
      // On MSAccess the date is written into the text, while tipodoc is bound as a "?" parameter;
      // it is the only parameter added.
      Assert.Equal(" WHERE t.tipodoc = ? AND t.fecha = '2024-03-05'",
        gDal.GetWhereCondition("t", "2024-03-05", "FA", null, null, false, false, vComando, TipoBD.MSAccess));
      Assert.Equal(new object[] { "FA" }, vComando.Parameters.Cast<OdbcParameter>().Select(p => p.Value));
      // The fifth argument filters by linea, and the second flag adds numeroenlace <> 0.
      Assert.Equal(" WHERE t.linea = ? AND t.numeroenlace <> 0",
        gDal.GetWhereCondition("t", null, null, null, "4", false, true, new OdbcCommand(), TipoBD.SQLServer));
      // With every value null and the first flag true, nothing is returned, not even WHERE.
      Assert.Equal("", gDal.GetWhereCondition("t", null, null, null, null, true, false, new OdbcCommand(), TipoBD.PostgreSql));
      // A date list with an empty entry after the comma throws FormatException.
      Assert.Throws<FormatException>(() => gDal.GetWhereCondition("t", "2024-03-05,", null, null, null, false, false, new OdbcCommand(), TipoBD.PostgreSql));
      // The eighth argument "nohay" makes the query fail with OdbcException rather than return
      // null.
      Assert.Throws<OdbcException>(() => gDal.GetMasDatosLineas("2024-04-02", "FA", "1", null, Db.Conectar(), "FWF", "nohay", true, "N"));
    }
  }
}
