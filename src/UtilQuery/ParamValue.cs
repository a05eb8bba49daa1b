using System;
using PSIGContracts;

namespace UtilQuery
{
  /// <summary>
  /// One SQL condition: column Name, compared with Operador (equality when unset) to StrValue, the
  /// value's SQL text ("?" for an ODBC marker). Value holds the typed value, and the list of an IN.
  /// </summary>
  public class ParamValue
  {
    public string Name { get; set; }

    public string StrValue { get; set; }

    public Type Tipo { get; set; }

    public object Value { get; set; }

    public OperadoresLogicos Operador { get; set; }

    public ParamValue() { }
  }
}
