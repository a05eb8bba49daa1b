// Entidad de la tabla estados_de_cuentas_vistas del contexto que hace de servidor Seven, sobre SQLite.
using System;

namespace PSIGDatos
{
  public class estados_de_cuentas_vistas
  {
    public string rubro { get; set; }
    public DateTime fecha { get; set; }
    public short tipo { get; set; }
    public string dbcr { get; set; }
    public decimal asiento { get; set; }
    public short diario { get; set; }
    public string lote { get; set; }
    public short dife { get; set; }
    public string vista { get; set; }
    public string codigo1 { get; set; }
    public string codigo2 { get; set; }
    public string codigo3 { get; set; }
    public string codigo4 { get; set; }
    public string codigo5 { get; set; }
    public string codigo6 { get; set; }
  }
}
