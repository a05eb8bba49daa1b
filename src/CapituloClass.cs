namespace DALDataObjectEspecificos
{
  /// <summary>
  /// Holder for a chapter and its sign.
  /// </summary>
  public class CapituloClass
  {
    /// <summary>
    /// Capitulo.
    /// </summary>
    public string Capitulo { get; set; }

    /// <summary>
    /// Signo.
    /// </summary>
    public short Signo { get; set; }

    public CapituloClass() { }
  }

}
