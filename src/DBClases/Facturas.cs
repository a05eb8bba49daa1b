/*
 * Maps the invoicing tables onto DBDataObject subclasses. The header, line, extra-line, payment
 * and link classes share Tipodoc (Largo(10)), Numero (integer) and Fecha (a string with no Largo).
 * Each passes tipodoc, numero and fecha to the base constructor, adding posicion for the per-line
 * tables and more names for the link tables. DBMdlin is the one class whose table name is
 * computed: its constructor runs the static NombreTabla on the caller's kind before the base
 * constructor receives the result. DBParamFac passes no column names after the table name.
 */
using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table facturas_cabezal: invoice headers.</summary>
  public class DBFacturas_Cabezal : DBDataObject
  {
    /// <summary>
    /// Fecha is declared first but passed last, after tipodoc and numero. Like the other date-named
    /// columns in these classes, it is a string field with no Largo.
    /// </summary>
    public CStringField Fecha { get; set; }

    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    /// <summary>
    /// Asiento is a double field, while Numero is an integer.
    /// </summary>
    public CDoubleField Asiento { get; set; }

    [Largo(10)]
    public CStringField Lote { get; set; }

    public CStringField Fechaasto { get; set; }

    public DBFacturas_Cabezal(TipoBD pTipoBD) : base(pTipoBD, "facturas_cabezal", "tipodoc", "numero", "fecha") { }
  }

  /// <summary>Row of table facturas_linea: invoice lines (the caller may set another table).</summary>
  public class DBFacturas_Linea : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    public CStringField Fecha { get; set; }

    public CIntField Posicion { get; set; }

    public DBFacturas_Linea(TipoBD pTipoBD) : base(pTipoBD, "facturas_linea", "tipodoc", "numero", "fecha", "posicion") { }
  }

  /// <summary>Row of table mdlin: extra data of invoice lines: mdlin followed by the kind given.</summary>
  public class DBMdlin : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    public CStringField Fecha { get; set; }

    public CIntField Posicion { get; set; }

    /// <summary>
    /// NombreTabla is static because an argument to the base constructor cannot use the instance
    /// being built, so the table is chosen before this class's own constructor body runs.
    /// </summary>
    public DBMdlin(TipoBD pTipoBD, string pTipomdlin)
      : base(pTipoBD, NombreTabla(pTipomdlin), "tipodoc", "numero", "fecha", "posicion") { }

    /// <summary>Table of kind pTipomdlin: mdlin when empty, the kind when it starts with mdlin, else mdlin + kind.</summary>
    public static string NombreTabla(string pTipomdlin)
    {
      // Null becomes an empty string, outer blanks are trimmed and the case is lowered, so "
      // Ventas " turns into ventas, and null, empty and all-blank kinds all end up as mdlin.
      string vTipo = (pTipomdlin ?? "").Trim().ToLowerInvariant();
      // A kind that already carries the prefix is returned as it stands rather than doubled:
      // "MDLIN2" gives mdlin2, not mdlinmdlin2.
      if (vTipo.StartsWith("mdlin"))
      {
        return vTipo;
      }
      // Otherwise the prefix is added in front, so "ventas" gives mdlinventas.
      return "mdlin" + vTipo;
    }
  }

  /// <summary>Row of table medios_de_pago: payment methods of each invoice.</summary>
  public class DBMediosDePago : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    public CStringField Fecha { get; set; }

    public CIntField Posicion { get; set; }

    public DBMediosDePago(TipoBD pTipoBD) : base(pTipoBD, "medios_de_pago", "tipodoc", "numero", "fecha", "posicion") { }
  }

  /// <summary>Row of table facturas_enlaces: links of each invoice.</summary>
  public class DBFacturas_Enlaces : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    public CStringField Fecha { get; set; }

    /// <summary>
    /// Numeroenlace is the fourth name passed to the base constructor, after tipodoc, numero and
    /// fecha.
    /// </summary>
    public CIntField Numeroenlace { get; set; }

    public DBFacturas_Enlaces(TipoBD pTipoBD) : base(pTipoBD, "facturas_enlaces", "tipodoc", "numero", "fecha", "numeroenlace") { }
  }

  /// <summary>Row of table enlaces: documents linked to each document.</summary>
  public class DBEnlaces : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    public CIntField Numero { get; set; }

    public CStringField Fecha { get; set; }

    /// <summary>
    /// The _enlace columns repeat the types and widths of Tipodoc, Numero and Fecha. All six names
    /// are passed: first the document's own triple, then the triple of the linked document.
    /// </summary>
    [Largo(10)]
    public CStringField Tipodoc_enlace { get; set; }

    public CIntField Numero_enlace { get; set; }

    public CStringField Fecha_enlace { get; set; }

    public DBEnlaces(TipoBD pTipoBD) : base(pTipoBD, "enlaces", "tipodoc", "numero", "fecha", "tipodoc_enlace", "numero_enlace", "fecha_enlace") { }
  }

  /// <summary>Row of table paramdoc: document types.</summary>
  public class DBParamDoc : DBDataObject
  {
    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBParamDoc(TipoBD pTipoBD) : base(pTipoBD, "paramdoc", "tipodoc") { }
  }

  /// <summary>Row of table paramfac: invoicing parameters (single row).</summary>
  public class DBParamFac : DBDataObject
  {
    /// <summary>
    /// Moneda1 to Moneda15 are fifteen Largo(10) string columns, the same width as Moneda in
    /// DBMoneda and DBRubro. They are numbered like the fifteen double columns Redto1 to Redto15.
    /// </summary>
    [Largo(10)]
    public CStringField Moneda1 { get; set; }

    [Largo(10)]
    public CStringField Moneda2 { get; set; }

    [Largo(10)]
    public CStringField Moneda3 { get; set; }

    [Largo(10)]
    public CStringField Moneda4 { get; set; }

    [Largo(10)]
    public CStringField Moneda5 { get; set; }

    [Largo(10)]
    public CStringField Moneda6 { get; set; }

    [Largo(10)]
    public CStringField Moneda7 { get; set; }

    [Largo(10)]
    public CStringField Moneda8 { get; set; }

    [Largo(10)]
    public CStringField Moneda9 { get; set; }

    [Largo(10)]
    public CStringField Moneda10 { get; set; }

    [Largo(10)]
    public CStringField Moneda11 { get; set; }

    [Largo(10)]
    public CStringField Moneda12 { get; set; }

    [Largo(10)]
    public CStringField Moneda13 { get; set; }

    [Largo(10)]
    public CStringField Moneda14 { get; set; }

    [Largo(10)]
    public CStringField Moneda15 { get; set; }

    public CDoubleField Redto1 { get; set; }

    public CDoubleField Redto2 { get; set; }

    public CDoubleField Redto3 { get; set; }

    public CDoubleField Redto4 { get; set; }

    public CDoubleField Redto5 { get; set; }

    public CDoubleField Redto6 { get; set; }

    public CDoubleField Redto7 { get; set; }

    public CDoubleField Redto8 { get; set; }

    public CDoubleField Redto9 { get; set; }

    public CDoubleField Redto10 { get; set; }

    public CDoubleField Redto11 { get; set; }

    public CDoubleField Redto12 { get; set; }

    public CDoubleField Redto13 { get; set; }

    public CDoubleField Redto14 { get; set; }

    public CDoubleField Redto15 { get; set; }

    /// <summary>
    /// Only the table name follows pTipoBD, with no column name, unlike every other class in this
    /// file.
    /// </summary>
    public DBParamFac(TipoBD pTipoBD) : base(pTipoBD, "paramfac") { }
  }

  /// <summary>Row of table tdocrutn: routines of each table and document type.</summary>
  public class DBTdocrutn : DBDataObject
  {
    [Largo(20)]
    public CStringField Tabla { get; set; }

    [Largo(10)]
    public CStringField Tipodoc { get; set; }

    [Largo(20)]
    public CStringField Rutina { get; set; }

    /// <summary>
    /// All three properties are passed as column names: tabla, tipodoc and rutina.
    /// </summary>
    public DBTdocrutn(TipoBD pTipoBD) : base(pTipoBD, "tdocrutn", "tabla", "tipodoc", "rutina") { }
  }
}
