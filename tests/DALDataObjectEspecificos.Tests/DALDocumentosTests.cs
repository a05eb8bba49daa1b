/*
 * Integration tests for DALDocumentos against the database reached through Db. Each test deletes
 * and reinserts rows under its own rubro or tipodoc codes, so a rerun starts from the same data,
 * and then compares what the DAL builds. GetInventario combines accounts, códigos, documents,
 * vencimientos, altas, pagos, exchange differences and invoice headers into one inventory per
 * código. The piece methods return the altas, pagos and differences of a single document. The
 * lookups list the rubros and códigos that hold a given document number. Every call receives
 * gDesde as its start date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALDocumentosTests
  {
    /// <summary>
    /// xUnit creates a new test class instance for each test, so each test gets its own DAL.
    /// </summary>
    private readonly DALDocumentos gDal = new DALDocumentos();

    /// <summary>
    /// Lower date bound: the 2023-12-01 exchange difference in the pieces test falls before it and
    /// is left out of the sum.
    /// </summary>
    private static readonly DateTime gDesde = new DateTime(2024, 1, 1);

    [Fact]
    public void GetInventario_DocumentosAbiertosPorCodigoDelGrupo()
    {
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro = 'DIR'",
        "DELETE FROM codigos WHERE codigo IN ('DIC1', 'DIC2')",
        "DELETE FROM codigos_por_grupo WHERE grupo = 'DIG'",
        "DELETE FROM documentos WHERE rubro = 'DIR'",
        "DELETE FROM vencimientos WHERE rubro = 'DIR'",
        "DELETE FROM altadoc WHERE rubro = 'DIR'",
        "DELETE FROM pagos WHERE rubro = 'DIR'",
        "DELETE FROM doc_difcambio WHERE rubro = 'DIR'",
        "DELETE FROM facturas_cabezal WHERE tipodoc = 'DIF'",
        "INSERT INTO plan_de_cuentas (rubro, moneda, nombre) VALUES ('DIR', 'US', 'Deudores DI')",
        "INSERT INTO codigos (codigo, nombre) VALUES ('DIC1', 'Cliente uno'), ('DIC2', 'Cliente dos')",
        "INSERT INTO codigos_por_grupo (codigo, grupo) VALUES ('DIC1', 'DIG'), ('DIC2', 'DIG')",
        "INSERT INTO documentos (rubro, codigo, documento, rubrolv, codigolv, documentolv, refe) VALUES ('DIR', 'DIC1', 100, 'DIR', 'DIC1', 100, 'R100'), ('DIR', 'DIC1', 101, 'DIR', 'DIC1', 101, 'R101'), ('DIR', 'DIC2', 101, 'DIR', 'DIC2', 101, 'R200')",
        "INSERT INTO vencimientos (rubro, codigo, documento, rubrolv, codigolv, documentolv, fvto, fechaalta) VALUES ('DIR', 'DIC1', 100, 'DIR', 'DIC1', 100, '2024-06-30', '2024-06-01'), ('DIR', 'DIC1', 101, 'DIR', 'DIC1', 101, '2024-07-31', '2024-07-01'), ('DIR', 'DIC2', 101, 'DIR', 'DIC2', 101, '2024-08-31', '2024-08-01')",
        "INSERT INTO altadoc (rubro, codigo, documento, fvto, fecha, impmn, impme, lote, asiento) VALUES ('DIR', 'DIC1', 100, '2024-06-30', '2024-06-01', 500, 50, 'L', 7), ('DIR', 'DIC1', 101, '2024-07-31', '2024-07-01', 300, 30, 'L', 8), ('DIR', 'DIC2', 101, '2024-08-31', '2024-08-01', 100, 10, 'L', 9)",
        "INSERT INTO pagos (rubro, codigo, documento, docasig, fvtoasig, fecha, impmn, impme) VALUES ('DIR', 'DIC1', 900, 100, '2024-06-30', '2024-06-10', 200, 20), ('DIR', 'DIC1', 901, 101, '2024-07-31', '2024-07-10', 100, 10)",
        "INSERT INTO doc_difcambio (rubro, codigo, documento, fecha, imp) VALUES ('DIR', 'DIC2', 101, '2024-08-15', 10), ('DIR', 'DIC1', 101, '2024-08-15', 5)",
        "INSERT INTO facturas_cabezal (fecha, tipodoc, numero, asiento, lote, fechaasto) VALUES ('2024-06-01', 'DIF', 77, 7, 'L', '2024-06-01')");
      // With the fourth argument true, "DIG" is looked up in codigos_por_grupo, so DIC1 and DIC2
      // each come back with one inventory, ordered by código.
      var vInventarios = gDal.GetInventario("DIR", 1, "DIG", true, gDesde, false, false, Db.Conectar(), Db.Llamada("DIE"));
      Assert.Equal(new[] { "DIC1", "DIC2" }, vInventarios.Select(i => i.Codigo));
      Assert.Equal("Deudores DI", vInventarios[0].NombreRubro);
      Assert.Equal("US", vInventarios[0].MonedaRubro);
      Assert.Equal("Cliente dos", vInventarios[1].NombreCodigo);
      Assert.Equal(new long[] { 100, 101 }, vInventarios[0].Documentos.Select(d => d.NumeroDocumento));
      // DIC1's document 101 gets only its own difference of 5; DIC2's row with the same number
      // adds 10 only to DIC2.
      Assert.Equal(5, vInventarios[0].Documentos[1].DiferenciaDeCambio);
      var vDoc = vInventarios[0].Documentos[0];
      Assert.Equal(100, vDoc.NumeroDocumento);
      Assert.Equal("R100", vDoc.Referencia);
      // Alta is the altadoc amount (500) and Baja is the pago whose docasig is 100 (200), which
      // leaves the document open with 300.
      Assert.Equal(500, vDoc.RegistroDocumento.Alta.SumaMN);
      Assert.Equal(200, vDoc.RegistroDocumento.Baja.SumaMN);
      // The header is found in facturas_cabezal through the alta's asiento 7 and lote L.
      Assert.Equal("DIF", vDoc.Transaccion.TipoDoc);
      // DIC2's document has DIC1's last number: it stays DIC2's own document
      var vDoc2 = vInventarios[1].Documentos.Single();
      Assert.Equal(("R200", (double?)10), (vDoc2.Referencia, vDoc2.DiferenciaDeCambio));
    }

    [Fact]
    public void GetInventario_CanceladosMonedaDelRubroYPagoACuenta()
    {
      // Document 300 gets 30 in the rubro's currency US and is paid 30, so it is settled there
      // even though the national amounts 500 and 450 differ. Document 301 has no alta, only a pago
      // a cuenta with docasig 0.
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro = 'DJR'",
        "DELETE FROM codigos WHERE codigo = 'DJC'",
        "DELETE FROM documentos WHERE rubro = 'DJR'",
        "DELETE FROM vencimientos WHERE rubro = 'DJR'",
        "DELETE FROM altadoc WHERE rubro = 'DJR'",
        "DELETE FROM pagos WHERE rubro = 'DJR'",
        "DELETE FROM mayor WHERE rubro = 'DJR'",
        "INSERT INTO plan_de_cuentas (rubro, moneda, nombre) VALUES ('DJR', 'US', 'Deudores DJ')",
        "INSERT INTO codigos (codigo, nombre) VALUES ('DJC', 'Cliente DJ')",
        "INSERT INTO documentos (rubro, codigo, documento, rubrolv, codigolv, documentolv) VALUES ('DJR', 'DJC', 300, 'DJR', 'DJC', 300), ('DJR', 'DJC', 301, 'DJX', 'DJC', 301)",
        "INSERT INTO vencimientos (rubro, codigo, documento, rubrolv, codigolv, documentolv, fvto, fechaalta) VALUES ('DJR', 'DJC', 300, 'DJR', 'DJC', 300, '2024-06-30', '2024-06-01'), ('DJR', 'DJC', 301, 'DJX', 'DJC', 301, NULL, '2024-06-01')",
        "INSERT INTO altadoc (rubro, codigo, documento, fvto, fecha, impmn, impme, lote, asiento) VALUES ('DJR', 'DJC', 300, '2024-06-30', '2024-06-01', 500, 30, 'L', 35)",
        "INSERT INTO pagos (rubro, codigo, documento, docasig, fvtoasig, fecha, lote, asiento, impmn, impme) VALUES ('DJR', 'DJC', 900, 300, '2024-06-30', '2024-06-10', 'L', 37, 450, 30), ('DJR', 'DJC', 301, 0, NULL, '2024-06-15', 'L', 36, 20, 2)",
        "INSERT INTO mayor (rubro, fecha, asiento, lote, codigo, documento, refe) VALUES ('DJR', '2024-06-15', 36, 'L', 'DJC', 301, 'ACTA')");
      var vConexion = Db.Conectar();
      // With the sixth argument false, neither document is listed.
      Assert.Empty(gDal.GetInventario("DJR", -1, "DJC", false, gDesde, false, true, vConexion, Db.Llamada("DJE")));
      var vInventario = gDal.GetInventario("DJR", -1, "DJC", false, gDesde, true, true, vConexion, Db.Llamada("DJE")).Single();
      // The -1 passed as second argument comes back as the string "-1".
      Assert.Equal("-1", vInventario.SignoRubro);
      Assert.Equal(new long[] { 300, 301 }, vInventario.Documentos.Select(d => d.NumeroDocumento));
      // Alta.SumaMN is null for document 300, while its Baja holds the pago's 30 in SumaMR.
      Assert.Null(vInventario.Documentos[0].RegistroDocumento.Alta.SumaMN);
      Assert.Equal(30, vInventario.Documentos[0].RegistroDocumento.Baja.SumaMR);
      // The reference of 301 comes from the mayor row with the pago's asiento 36, lote L and
      // document 301.
      Assert.Equal("ACTA", vInventario.Documentos[1].Referencia);
      Assert.Equal(36, vInventario.Documentos[1].Asiento.Numero);
    }

    [Fact]
    public void GetPagosVencimiento_PiezasDeUnDocumento()
    {
      Db.Ejecutar("DELETE FROM altadoc WHERE rubro = 'DPR'",
        "DELETE FROM pagos WHERE rubro = 'DPR'",
        "DELETE FROM doc_difcambio WHERE rubro = 'DPR'",
        "DELETE FROM facturas_cabezal WHERE tipodoc = 'DPF'",
        "INSERT INTO altadoc (rubro, codigo, documento, fvto, fecha, impmn, impme, lote, asiento) VALUES ('DPR', 'DPC', 5, '2024-09-30', '2024-09-01', 80, 8, 'L', 31), ('DPR', 'DPC', 5, '2024-10-31', '2024-09-01', 70, 7, 'L', 32)",
        "INSERT INTO pagos (rubro, codigo, documento, docasig, fvtoasig, fecha, lote, asiento, impmn, impme, recibo) VALUES ('DPR', 'DPC', 6, 5, '2024-09-30', '2024-09-15', 'L', 33, 40, 4, 1001), ('DPR', 'DPC', 5, 0, NULL, '2024-09-20', 'L', 34, 25, 2.5, 1002)",
        "INSERT INTO doc_difcambio (rubro, codigo, documento, fecha, imp) VALUES ('DPR', 'DPC', 5, '2024-09-10', 3), ('DPR', 'DPC', 5, '2024-09-11', 4), ('DPR', 'DPC', 5, '2023-12-01', 100)",
        "INSERT INTO facturas_cabezal (fecha, tipodoc, numero, asiento, lote, fechaasto) VALUES ('2024-09-20', 'DPF', 12, 34, 'L', '2024-09-20')");
      var vConexion = Db.Conectar();
      // 3 + 4 = 7; the 100 dated 2023-12-01 is before gDesde and does not count.
      Assert.Equal(7, gDal.GetDiferenciaDeCambio("DPR", "DPC", gDesde, 5, vConexion));
      // Of the two vencimientos of document 5, only the one on 2024-10-31 matches, giving 70. No
      // header has asiento 32, so Transaccion is null.
      var vAlta = gDal.GetAltaDocVencimiento("DPR", "DPC", 5, new DateTime(2024, 10, 31), gDesde, vConexion).Single();
      Assert.Equal(70, vAlta.ImporteMN);
      Assert.Null(vAlta.Transaccion);
      // A dated vencimiento returns the pago assigned to it (docasig 5, fvtoasig 2024-09-30). This
      // method takes the OdbcConn, not the ConnectionClass.
      Assert.Equal(1001, gDal.GetPagosVencimiento("DPR", "DPC", 5, new DateTime(2024, 9, 30), gDesde, vConexion.OdbcConn).Single().Recibo);
      // A null vencimiento returns the pago a cuenta recorded on document 5 itself (docasig 0,
      // fvtoasig NULL), whose asiento 34 links to header number 12.
      var vACuenta = gDal.GetPagosVencimiento("DPR", "DPC", 5, null, gDesde, vConexion.OdbcConn).Single();
      Assert.Equal(25, vACuenta.ImporteMN);
      Assert.Equal("12", vACuenta.Transaccion.Numero);
      // GetPagosAsignados_ACuentas returns that same pago a cuenta, receipt 1002, with its header.
      var vAsignado = gDal.GetPagosAsignados_ACuentas("DPR", "DPC", 5, gDesde, vConexion).Single();
      Assert.Equal(1002, vAsignado.Recibo);
      Assert.Equal("DPF", vAsignado.Transaccion.TipoDoc);
    }

    [Fact]
    public void GetRubrosCodigosDocumentos_RubrosYCodigosQueTienenElDocumento()
    {
      Db.Ejecutar("DELETE FROM documentos WHERE rubro IN ('DR1', 'DR2', 'DR3')",
        "INSERT INTO documentos (rubro, codigo, documento, rubrolv, codigolv, documentolv) VALUES ('DR1', 'DRC1', 40, 'DR1', 'DRC1', 40), ('DR2', 'DRC2', 40, 'DR2', 'DRC2', 40), ('DR3', 'DRC1', 40, 'DR3', 'DRC1', 40), ('DR1', 'DRC1', 41, 'DR1', 'DRC1', 41)");
      var vConexion = Db.Conectar();
      // DR3 is outside the rubro list and document 41 has another number, so only two pairs
      // remain. Order is not assumed, hence the sort.
      var vPares = gDal.GetRubrosCodigosDocumentos(new List<string> { "DR1", "DR2" }, 40, vConexion);
      Assert.Equal(new[] { "DR1/DRC1", "DR2/DRC2" }, vPares.Select(p => p.Rubro + "/" + p.Codigo).OrderBy(p => p));
      // With no rubro list, every rubro in which DRC1 holds document 40 is returned.
      Assert.Equal(new[] { "DR1", "DR3" }, gDal.GetRubroDocumentos("DRC1", 40, vConexion).OrderBy(r => r));
    }
  }
}
