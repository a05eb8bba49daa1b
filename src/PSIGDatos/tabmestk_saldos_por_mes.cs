// Entidad de la tabla tabmestk_saldos_por_mes (saldos mensuales de costos) del contexto que hace de servidor Seven, sobre SQLite.
using System;

namespace PSIGDatos
{
  public class tabmestk_saldos_por_mes
  {
    public DateTime mes { get; set; }
    public int puntero { get; set; }
    public short ajuste { get; set; }
    public string concepto { get; set; }
    public decimal debito { get; set; }
    public decimal credito { get; set; }
    public decimal saldo { get; set; }
    public DateTime ultimaact { get; set; }
  }
}
