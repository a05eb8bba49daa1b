// Entidad de la tabla mayor (líneas del libro mayor) del contexto que hace de servidor Seven, sobre SQLite.
using System;

#pragma warning disable CS8981 // nombre en minúsculas: es el de la tabla

namespace PSIGDatos
{
  public class mayor
  {
    public string rubro { get; set; }
    public DateTime fecha { get; set; }
    public short tipo { get; set; }
    public string dbcr { get; set; }
    public decimal asiento { get; set; }
    public short diario { get; set; }
    public string lote { get; set; }
    public short dife { get; set; }
    public decimal impmn { get; set; }
    public decimal impme { get; set; }
    public decimal imptr { get; set; }
    public string codigo { get; set; }
  }
}
