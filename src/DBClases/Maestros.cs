/*
 * Maps the master tables for codes, currencies, price lists and groups onto DBDataObject
 * subclasses. Each constructor passes the TipoBD, the table name and one or two column names to
 * the base constructor. DBCodigo holds the wide codes row. codigos_atributos and codigos_vinculos
 * attach a numbered value to a code through codigo and posicion, while codigos_cfg and
 * param_adic_codigos list posicion values on their own, each with a name. Lista and Grupo in
 * DBCodigo have the same Largo(10) width as the lista and grupo columns of lista_precios and
 * param_grupos.
 */
using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table codigos: codes (clients, suppliers and other parties).</summary>
  public class DBCodigo : DBDataObject
  {
    /// <summary>
    /// Codigo is Largo(15), the same width as the codigo columns of codigos_atributos,
    /// codigos_vinculos and the accounting tables.
    /// </summary>
    [Largo(15)]
    public CStringField Codigo { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(15)]
    public CStringField Cedula { get; set; }

    [Largo(60)]
    public CStringField Razonsoc { get; set; }

    [Largo(15)]
    public CStringField Ruc { get; set; }

    [Largo(10)]
    public CStringField Truc { get; set; }

    [Largo(40)]
    public CStringField Contacto1 { get; set; }

    [Largo(40)]
    public CStringField Contacto2 { get; set; }

    [Largo(10)]
    public CStringField Cpostal { get; set; }

    [Largo(80)]
    public CStringField Datos { get; set; }

    [Largo(40)]
    public CStringField Depart { get; set; }

    [Largo(60)]
    public CStringField Direccion { get; set; }

    /// <summary>
    /// Ecivil, Sexo, Exento, Exentoiadic and Habilitado are each one character wide. DatoCodigo
    /// declares the last three as bool members and the first two as strings.
    /// </summary>
    [Largo(1)]
    public CStringField Ecivil { get; set; }

    [Largo(60)]
    public CStringField Email { get; set; }

    [Largo(20)]
    public CStringField Fax { get; set; }

    [Largo(10)]
    public CStringField Formapago { get; set; }

    [Largo(10)]
    public CStringField Grupo { get; set; }

    [Largo(10)]
    public CStringField Lista { get; set; }

    [Largo(40)]
    public CStringField Localidad { get; set; }

    [Largo(10)]
    public CStringField Mcredito { get; set; }

    [Largo(10)]
    public CStringField Mfactura { get; set; }

    [Largo(80)]
    public CStringField Obs1 { get; set; }

    [Largo(80)]
    public CStringField Obs2 { get; set; }

    [Largo(40)]
    public CStringField Pais { get; set; }

    [Largo(1)]
    public CStringField Sexo { get; set; }

    [Largo(20)]
    public CStringField Telefono { get; set; }

    [Largo(10)]
    public CStringField Vendedor { get; set; }

    [Largo(1)]
    public CStringField Exento { get; set; }

    [Largo(1)]
    public CStringField Exentoiadic { get; set; }

    [Largo(1)]
    public CStringField Habilitado { get; set; }

    /// <summary>
    /// Comision, the three Dto columns and Tcredito are double fields, while DatoCodigo declares
    /// the same members as float.
    /// </summary>
    public CDoubleField Comision { get; set; }

    public CDoubleField Dto1 { get; set; }

    public CDoubleField Dto2 { get; set; }

    public CDoubleField Dto3 { get; set; }

    public CDoubleField Tcredito { get; set; }

    /// <summary>
    /// Fechaalta and Fechanac are string fields with no Largo, while DatoCodigo declares FechaAlta
    /// and FechaNac as DateTime.
    /// </summary>
    public CStringField Fechaalta { get; set; }

    public CStringField Fechanac { get; set; }

    /// <summary>
    /// Lineas, Timp, Tiva and Tolcredito are integer fields, matching the int members of the same
    /// names in DatoCodigo.
    /// </summary>
    public CIntField Lineas { get; set; }

    public CIntField Timp { get; set; }

    public CIntField Tiva { get; set; }

    public CIntField Tolcredito { get; set; }

    public DBCodigo(TipoBD pTipoBD) : base(pTipoBD, "codigos", "codigo") { }
  }

  /// <summary>Row of table codigos_atributos: coded attributes of each code.</summary>
  public class DBCodigos_Atributos : DBDataObject
  {
    [Largo(15)]
    public CStringField Codigo { get; set; }

    public CIntField Posicion { get; set; }

    /// <summary>
    /// Atributo is Largo(20), as is Vinculo in DBCodigos_Vinculos. The two classes differ only in
    /// their table name and the name of this column.
    /// </summary>
    [Largo(20)]
    public CStringField Atributo { get; set; }

    public DBCodigos_Atributos(TipoBD pTipoBD) : base(pTipoBD, "codigos_atributos", "codigo", "posicion") { }
  }

  /// <summary>Row of table codigos_vinculos: additional links of each code.</summary>
  public class DBCodigos_Vinculos : DBDataObject
  {
    [Largo(15)]
    public CStringField Codigo { get; set; }

    public CIntField Posicion { get; set; }

    [Largo(20)]
    public CStringField Vinculo { get; set; }

    public DBCodigos_Vinculos(TipoBD pTipoBD) : base(pTipoBD, "codigos_vinculos", "codigo", "posicion") { }
  }

  /// <summary>Row of table codigos_cfg: configuration of the coded attributes of codes.</summary>
  public class DBCodigos_Cfg : DBDataObject
  {
    /// <summary>
    /// Posicion is the only column name passed, and this class has no Codigo property. Its posicion
    /// numbers are the same integers that appear in codigos_atributos.
    /// </summary>
    public CIntField Posicion { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBCodigos_Cfg(TipoBD pTipoBD) : base(pTipoBD, "codigos_cfg", "posicion") { }
  }

  /// <summary>Row of table param_adic_codigos: configuration of the additional links of codes.</summary>
  public class DBParam_Adic_Codigos : DBDataObject
  {
    /// <summary>
    /// Same shape as DBCodigos_Cfg: an integer posicion with a Largo(50) name.
    /// </summary>
    public CIntField Posicion { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBParam_Adic_Codigos(TipoBD pTipoBD) : base(pTipoBD, "param_adic_codigos", "posicion") { }
  }

  /// <summary>Row of table monedas: currencies.</summary>
  public class DBMoneda : DBDataObject
  {
    [Largo(10)]
    public CStringField Moneda { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBMoneda(TipoBD pTipoBD) : base(pTipoBD, "monedas", "moneda") { }
  }

  /// <summary>Row of table lista_precios: price lists.</summary>
  public class DBLista_Precios : DBDataObject
  {
    [Largo(10)]
    public CStringField Lista { get; set; }

    /// <summary>
    /// Decimales is an integer field, and this class has no Nombre column, unlike the currency and
    /// group classes.
    /// </summary>
    public CIntField Decimales { get; set; }

    public DBLista_Precios(TipoBD pTipoBD) : base(pTipoBD, "lista_precios", "lista") { }
  }

  /// <summary>Row of table param_grupos: code groups.</summary>
  public class DBParam_Grupos : DBDataObject
  {
    [Largo(10)]
    public CStringField Grupo { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBParam_Grupos(TipoBD pTipoBD) : base(pTipoBD, "param_grupos", "grupo") { }
  }
}
