namespace DALDataObjectEspecificos
{
  /// <summary>
  /// Holder pairing a base with its formula.
  /// </summary>
  public class BaseClass
  {
    /// <summary>
    /// Formula.
    /// </summary>
    public string Formula { get; set; }

    /// <summary>
    /// Base.
    /// </summary>
    public string Base { get; set; }
    
    public BaseClass() { }
  }
}
