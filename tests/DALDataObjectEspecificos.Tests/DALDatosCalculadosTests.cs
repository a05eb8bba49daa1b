/*
 * Integration tests of DALDatosCalculados.GetBoletasClientes against a live database. Each test
 * first deletes, then inserts, the rows keyed by its own code prefix, so reruns and other tests
 * don't disturb them. It then checks how tickets group under clients, how minutes add up to
 * "hh:mm" totals and which filters drop tickets or lines. Boletas fixes the client range to
 * prefix+A through prefix+B and uses one technician as both ends of its range, so each test only
 * chooses dates, billing types, contracts, minimum minutes, pending and ticket numbers.
 */
using System.Collections.Generic;
using System.Linq;
using PSIGContracts;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALDatosCalculadosTests
  {
    /// <summary>
    /// Client A has tolcredito 20 and attributes 9 and 10 holding contract K and a product; B has
    /// none. Tickets 901 and 903 are of type FAC, while 902 is NOF. The fifth value of each
    /// lin_bolepro row is the line's minutes (90 is asserted as "01:30"), and the sixth is the
    /// typed text.
    /// </summary>
    private static void CargarBoletas(string p)
    {
      // Only the codigos insert names its columns; the others depend on each table's column order.
      Db.Ejecutar("DELETE FROM codigos WHERE codigo LIKE '" + p + "%'",
        "DELETE FROM codigos_atributos WHERE codigo LIKE '" + p + "%'",
        "DELETE FROM cab_bolepro WHERE cliente LIKE '" + p + "%'",
        "DELETE FROM lin_bolepro WHERE cliente LIKE '" + p + "%'",
        "INSERT INTO codigos (codigo, nombre, tolcredito) VALUES ('" + p + "A','Cliente A',20), ('" + p + "B','Cliente B',5),"
          + " ('" + p + "T','Tecnico',0), ('" + p + "E','Encargado',0), ('" + p + "K','Contrato K',0)",
        "INSERT INTO codigos_atributos VALUES ('" + p + "A',9,'" + p + "K'), ('" + p + "A',10,'Producto')",
        "INSERT INTO cab_bolepro VALUES ('" + p + "A',901,'2024-05-02','FAC','Ante 1','" + p + "E','Sol 1'),"
          + " ('" + p + "B',903,'2024-05-04','FAC','Ante 3','" + p + "E','Sol 3'),"
          + " ('" + p + "A',902,'2024-05-03','NOF','Ante 2','" + p + "E','Sol 2')",
        "INSERT INTO lin_bolepro VALUES ('" + p + "A',901,'2024-05-02','" + p + "T',90,'60',1,'Tarea 1','OK',900,1030,'" + p + "A','2024-05-02',901),"
          + " ('" + p + "A',901,'2024-05-02','" + p + "T',45,'',2,'Tarea 2','OK',1030,1115,'','2024-05-02',901),"
          + " ('" + p + "B',903,'2024-05-04','" + p + "T',60,'',1,'Tarea 4','OK',800,900,'" + p + "B','2024-05-04',903),"
          + " ('" + p + "B',903,'2024-05-04','" + p + "T',15,'',2,'Tarea 5','OK',900,915,'" + p + "B','2024-05-04',903),"
          + " ('" + p + "A',902,'2024-05-03','" + p + "T',30,'',1,'Tarea 3','OK',800,830,'" + p + "A','2024-05-03',902)");
    }

    /// <summary>
    /// A null pBoletas becomes a new RangoDouble, and an empty pTecnico gives the range "" to "".
    /// </summary>
    private static List<BoletasCliente> Boletas(string p, RangoDateTime pFechas, string pTecnico, List<string> pFacturacion,
      List<string> pContrato, int pMinutos, bool pPendientes, RangoDouble pBoletas = null)
    {
      return new DALDatosCalculados().GetBoletasClientes(new RangoString { Desde = p + "A", Hasta = p + "B" },
        new RangoString { Desde = pTecnico, Hasta = pTecnico }, pFechas, pBoletas ?? new RangoDouble(), pPendientes, pFacturacion, pContrato,
        pMinutos, Db.Conectar(), Db.Llamada(p));
    }

    [Fact]
    public void C1_HorasYBoletasPorCliente()
    {
      CargarBoletas("DC1");
      // A ticket is client, number and date: DC1B's 902 follows DC1A's 902, and DC1A has a 901 on two dates.
      Db.Ejecutar("INSERT INTO cab_bolepro VALUES ('DC1B',902,'2024-05-03','FAC','Ante 5','DC1E','Sol 5'), ('DC1A',901,'2024-05-06','FAC','Ante 6','DC1E','Sol 6')",
        "INSERT INTO lin_bolepro VALUES ('DC1B',902,'2024-05-03','DC1T',20,'',1,'Tarea 6','OK',800,820,'DC1B','2024-05-03',902),"
          + " ('DC1A',901,'2024-05-06','DC1T',60,'',1,'Tarea 7','OK',800,900,'DC1A','2024-05-06',901)");
      // Tickets are stored with the clients alternating; the lines of a ticket come in no set order.
      var vLista = Boletas("DC1", new RangoDateTime(), "", new List<string>(), new List<string>(), 0, false);
      // Sorting Lineas in place lets the asserts below index lines by position.
      foreach (var vBoleta in vLista.SelectMany(c => c.Boletas))
      {
        vBoleta.Lineas = vBoleta.Lineas.OrderBy(l => l.NumLinea).ToArray();
      }
      Assert.Equal(new[] { "DC1A", "DC1B" }, vLista.Select(b => b.Cliente.Codigo));
      var vA = vLista[0];
      // The contract code comes from attribute 9 (DC1K), its name from that code's codigos row,
      // and the product from attribute 10.
      Assert.Equal(new[] { "Cliente A", "DC1K", "Contrato K", "Producto" }, new[] { vA.Cliente.Nombre, vA.Cliente.Contrato, vA.Cliente.NombreContrato, vA.Cliente.Producto });
      Assert.Equal(20, vA.Cliente.HorasContratadas);
      // A's tickets are expected as 901 of May 2, 901 of May 6, then 902 of May 3, which is by
      // number first and date second. With an empty billing list, the NOF ticket 902 is kept.
      Assert.Equal(new[] { 901.0, 901.0, 902.0 }, vA.Boletas.Select(b => b.NumBoleta));
      // 02:15 is 90 + 45 minutes from the two lines of the May 2 ticket 901; 01:00 is the single
      // 60-minute line of May 6.
      Assert.Equal(new[] { "02:15", "01:00", "00:30" }, vA.Boletas.Select(b => b.TotalHorasBoleta));
      Assert.Equal(new[] { "01:30", "00:45" }, vA.Boletas[0].Lineas.Select(l => l.Horas));
      // The typed text "60" is expected back as "01:00".
      Assert.Equal(new[] { "Encargado", "Tecnico", "01:00" }, new[] { vA.Boletas[0].NombreEncargado, vA.Boletas[0].Lineas[0].NombreTecnico, vA.Boletas[0].Lineas[0].HorasDigitadas });
      Assert.Equal(new[] { 902.0, 903.0 }, vLista[1].Boletas.Select(b => b.NumBoleta));
      Assert.Equal(new[] { 1, 2 }, vLista[1].Boletas[1].Lineas.Select(l => l.NumLinea));
      // B's 902 has 20 minutes, and 903 has 60 + 15 = 75, which is 01:15.
      Assert.Equal(new[] { "00:20", "01:15" }, vLista[1].Boletas.Select(b => b.TotalHorasBoleta));
    }

    [Fact]
    public void Filtros_FechasTecnicoFacturacionContratoMinutosYPendientes()
    {
      CargarBoletas("DC2");
      Db.Ejecutar("INSERT INTO codigos_atributos VALUES ('DC2B',9,'DC2K')",
        "INSERT INTO lin_bolepro VALUES ('DC2A',901,'2024-05-02','DC2E',95,'',3,'Otro','OK',0,0,'DC2A','2024-05-02',901),"
          + " ('DC2A',901,'2024-05-02','DC2T',95,'',4,'Facturada','OK',0,0,'DC2X','2024-05-02',901),"
          + " ('DC2A',901,'2024-05-02','DC2T',30,'',5,'Corta','OK',0,0,'DC2A','2024-05-02',901)");
      // The dates, the 900-902 ticket range and FAC/OTR leave only A's 901, because 902 is NOF and
      // 903 is dated May 4.
      var vLista = Boletas("DC2", new RangoDateTime { Desde = new System.DateTime(2024, 5, 2), Hasta = new System.DateTime(2024, 5, 3) }, "DC2T",
        new List<string> { "FAC", "OTR" }, new List<string> { "DC2K" }, 60, true, new RangoDouble { Desde = 900, Hasta = 902 });
      Assert.Equal(new[] { "DC2A" }, vLista.Select(b => b.Cliente.Codigo));
      Assert.Equal(new[] { 901.0 }, vLista[0].Boletas.Select(b => b.NumBoleta));
      Assert.Equal(new[] { 1 }, vLista[0].Boletas[0].Lineas.Select(l => l.NumLinea));
      // No client has contract DC2X, so the list comes back empty.
      Assert.Empty(Boletas("DC2", new RangoDateTime(), "", new List<string>(), new List<string> { "DC2X" }, 0, false));
      // The highest ticket is 903, so a range starting at 904 leaves nothing.
      Assert.Empty(Boletas("DC2", new RangoDateTime(), "", new List<string>(), new List<string>(), 0, false, new RangoDouble { Desde = 904 }));
    }
  }
}
