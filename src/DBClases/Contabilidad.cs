/*
 * Maps accounting tables onto classes that each derive from DBDataObject, one class per table.
 * Each class has one property per column, typed as CStringField, CIntField or CShortField, and its
 * string columns carry a Largo width. Its constructor hands the TipoBD, the table name and one or
 * more column names to the base constructor, and every name passed matches a property of that
 * class. Widths recur across tables: rubro is Largo(10) and codigo Largo(15) wherever they appear,
 * here and in the codigos tables.
 */
using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table plan_de_cuentas: chart of accounts.</summary>
  public class DBRubro : DBDataObject
  {
    [Largo(10)]
    public CStringField Rubro { get; set; }

    [Largo(10)]
    public CStringField Moneda { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(1)]
    public CStringField Apertura { get; set; }

    [Largo(10)]
    public CStringField Tipo { get; set; }

    [Largo(1)]
    public CStringField Tradcodigo { get; set; }

    [Largo(1)]
    public CStringField Documento { get; set; }

    [Largo(1)]
    public CStringField Fvalor { get; set; }

    [Largo(1)]
    public CStringField Tecntr { get; set; }

    [Largo(1)]
    public CStringField Difcambio { get; set; }

    /// <summary>
    /// Puntero is the only column of this class without a Largo, since it is an integer field.
    /// </summary>
    public CIntField Puntero { get; set; }

    /// <summary>
    /// Only rubro is passed after the table name, although the class has eleven columns.
    /// </summary>
    public DBRubro(TipoBD pTipoBD) : base(pTipoBD, "plan_de_cuentas", "rubro") { }
  }

  /// <summary>Row of table bases: account bases and their chapter formulas.</summary>
  public class DBBase : DBDataObject
  {
    [Largo(10)]
    public CStringField Base { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(100)]
    public CStringField Formula { get; set; }

    public DBBase(TipoBD pTipoBD) : base(pTipoBD, "bases", "base") { }
  }

  /// <summary>Row of table param_capitulos: chapters of the account bases.</summary>
  public class DBParam_Capitulos : DBDataObject
  {
    [Largo(10)]
    public CStringField Capitulo { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    /// <summary>
    /// Signo is held as a CShortField, while the other integer columns in these classes use
    /// CIntField.
    /// </summary>
    public CShortField Signo { get; set; }

    public DBParam_Capitulos(TipoBD pTipoBD) : base(pTipoBD, "param_capitulos", "capitulo") { }
  }

  /// <summary>Row of table cuentas_auxiliares: auxiliary accounts.</summary>
  public class DBCuentas_Auxiliares : DBDataObject
  {
    [Largo(10)]
    public CStringField Cuenta { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBCuentas_Auxiliares(TipoBD pTipoBD) : base(pTipoBD, "cuentas_auxiliares", "cuenta") { }
  }

  /// <summary>Row of table codigos_por_cuenta: codes of each auxiliary account.</summary>
  public class DBCodigos_por_Cuenta : DBDataObject
  {
    [Largo(15)]
    public CStringField Codigo { get; set; }

    [Largo(10)]
    public CStringField Tipo { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(15)]
    public CStringField Cedula { get; set; }

    [Largo(60)]
    public CStringField Razonsoc { get; set; }

    [Largo(15)]
    public CStringField Ruc { get; set; }

    /// <summary>
    /// Two column names are passed, tipo then codigo, which is the reverse of the order in which
    /// the matching properties are declared.
    /// </summary>
    public DBCodigos_por_Cuenta(TipoBD pTipoBD) : base(pTipoBD, "codigos_por_cuenta", "tipo", "codigo") { }
  }

  /// <summary>Row of table documentos: documents of each rubro and code.</summary>
  public class DBDocumentos : DBDataObject
  {
    [Largo(10)]
    public CStringField Rubro { get; set; }

    [Largo(15)]
    public CStringField Codigo { get; set; }

    /// <summary>
    /// Documento here is an integer, while DBRubro has a one-character Documento column of its own
    /// in a different table.
    /// </summary>
    public CIntField Documento { get; set; }

    /// <summary>
    /// Rubrolv, Codigolv and Documentolv repeat the widths and types of Rubro, Codigo and
    /// Documento, so a row holds a second rubro, code and document triple. Only the unsuffixed
    /// triple is passed to the base constructor.
    /// </summary>
    [Largo(10)]
    public CStringField Rubrolv { get; set; }

    [Largo(15)]
    public CStringField Codigolv { get; set; }

    public CIntField Documentolv { get; set; }

    [Largo(20)]
    public CStringField Refe { get; set; }

    public DBDocumentos(TipoBD pTipoBD) : base(pTipoBD, "documentos", "rubro", "codigo", "documento") { }
  }

  /// <summary>Row of table saldos_por_codigo: balance pointers per code and rubro.</summary>
  public class DBSaldos_por_Codigo : DBDataObject
  {
    [Largo(15)]
    public CStringField Codigo { get; set; }

    [Largo(10)]
    public CStringField Rubro { get; set; }

    /// <summary>
    /// Puntero is an integer, like the Puntero column of DBRubro.
    /// </summary>
    public CIntField Puntero { get; set; }

    public DBSaldos_por_Codigo(TipoBD pTipoBD) : base(pTipoBD, "saldos_por_codigo", "codigo", "rubro") { }
  }

  /// <summary>Row of table analisis_estad: statistical analyses.</summary>
  public class DBAnalisis_Estad : DBDataObject
  {
    [Largo(10)]
    public CStringField Analisis { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(10)]
    public CStringField Rubro { get; set; }

    /// <summary>
    /// The eight LargoNN properties form two sets of four, numbered 11 to 14 and 21 to 24, each two
    /// characters wide. They are column names and are separate from the Largo attribute that tags
    /// them.
    /// </summary>
    [Largo(2)]
    public CStringField Largo11 { get; set; }

    [Largo(2)]
    public CStringField Largo12 { get; set; }

    [Largo(2)]
    public CStringField Largo13 { get; set; }

    [Largo(2)]
    public CStringField Largo14 { get; set; }

    [Largo(2)]
    public CStringField Largo21 { get; set; }

    [Largo(2)]
    public CStringField Largo22 { get; set; }

    [Largo(2)]
    public CStringField Largo23 { get; set; }

    [Largo(2)]
    public CStringField Largo24 { get; set; }

    public DBAnalisis_Estad(TipoBD pTipoBD) : base(pTipoBD, "analisis_estad", "analisis") { }
  }
}
