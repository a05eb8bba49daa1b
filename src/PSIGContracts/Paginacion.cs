using System.Collections.Generic;

namespace PSIGContracts
{
  /// <summary>Caller context: company code and whether the call is local.</summary>
  public class DatosLlamada
  {
    public string Empresa { get; set; }
    public bool EsLocalLlamada { get; set; }
  }

  /// <summary>Pageable entity (table or pseudo-table) with its key columns.</summary>
  public class PagingEntity
  {
    public string TableName { get; set; }
    public List<string> PK { get; set; }
    public bool Complejo { get; set; }
  }

  /// <summary>One page of rows, one string[] per row in the order of Campos.</summary>
  public class PagingResult
  {
    public List<DbFieldBase> Campos { get; set; }
    public List<string[]> Valores { get; set; }
  }

  /// <summary>Column descriptor: name and CLR type full name.</summary>
  public class DbFieldBase
  {
    public string Nombre { get; set; }
    public string TypeField { get; set; }
  }

  /// <summary>Paging key or filter supplied by the caller.</summary>
  public class DbField : DbFieldBase
  {
    public string Value { get; set; }
    public OperadoresLogicos Operador { get; set; }
  }
}
