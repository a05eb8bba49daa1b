// Entidad de la tabla estados_de_cuentas del contexto que hace de servidor Seven, sobre SQLite.
using System;

namespace PSIGDatos
{
  public class estados_de_cuentas
  {
    public string rubro { get; set; }
    public DateTime fecha { get; set; }
    public short tipo { get; set; }
    public string dbcr { get; set; }
    public decimal asiento { get; set; }
    public short diario { get; set; }
    public string lote { get; set; }
    public short dife { get; set; }
    public string codigo { get; set; }
  }
}
