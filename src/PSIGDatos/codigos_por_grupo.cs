// Entidad de la tabla codigos_por_grupo del contexto que hace de servidor Seven, sobre SQLite.
namespace PSIGDatos
{
  public class codigos_por_grupo
  {
    public string grupo { get; set; }
    public string codigo { get; set; }
  }
}
