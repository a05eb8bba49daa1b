/*
 * Plain data holder with one settable string property, Rubro, and an empty constructor.
 */
namespace DALDataObjectEspecificos
{
  public class RubroClass
  {
    /// <summary>
    /// Rubro.
    /// </summary>
    public string Rubro { get; set; }

    public RubroClass() { }
  }
}
