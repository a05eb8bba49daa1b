/*
 * Declares one row class per article and stock table. The base constructor gives each CCustomField
 * property a field whose column is the property name lowercased, whose width comes from Largo and
 * which is 0 when Largo is absent. Each constructor passes the table name and its key columns in
 * order. BufferPSIG.Leer fills these fields from query results by column name.
 */
using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table articulos: articles.</summary>
  public class DBArticulo : DBDataObject
  {
    /// <summary>
    /// Largo(20) becomes Size 20 on the field; this property reads column "articulo".
    /// </summary>
    [Largo(20)]
    public CStringField Articulo { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    /// <summary>
    /// The column is "nombreext", the property name lowercased.
    /// </summary>
    [Largo(60)]
    public CStringField Nombreext { get; set; }

    [Largo(10)]
    public CStringField Grar { get; set; }

    [Largo(20)]
    public CStringField Lista { get; set; }

    [Largo(10)]
    public CStringField Familia { get; set; }

    [Largo(1)]
    public CStringField Ctrlstock { get; set; }

    [Largo(1)]
    public CStringField Atributos { get; set; }

    [Largo(1)]
    public CStringField Activo { get; set; }

    [Largo(30)]
    public CStringField Codigobarras { get; set; }

    [Largo(20)]
    public CStringField Claveauxiliar { get; set; }

    [Largo(20)]
    public CStringField Ubicacion { get; set; }

    [Largo(1)]
    public CStringField Abc { get; set; }

    [Largo(10)]
    public CStringField Zafra { get; set; }

    [Largo(1)]
    public CStringField Partida { get; set; }

    [Largo(1)]
    public CStringField Serie { get; set; }

    [Largo(10)]
    public CStringField Tipovar { get; set; }

    [Largo(1)]
    public CStringField Fechavto { get; set; }

    /// <summary>
    /// An int field with no Largo has Size 0; a NULL column leaves its Value at 0.
    /// </summary>
    public CIntField Lineas_txt { get; set; }

    public CIntField Porc1 { get; set; }

    public CIntField Porc2 { get; set; }

    [Largo(1)]
    public CStringField Objeto { get; set; }

    /// <summary>
    /// Table articulos keyed by the single column articulo.
    /// </summary>
    public DBArticulo(TipoBD pTipoBD) : base(pTipoBD, "articulos", "articulo") { }
  }

  /// <summary>Row of table articulo_precio: article prices per price list.</summary>
  public class DBArticulo_Precio : DBDataObject
  {
    [Largo(20)]
    public CStringField Articulo { get; set; }

    [Largo(10)]
    public CStringField Lista { get; set; }

    [Largo(10)]
    public CStringField Moneda { get; set; }

    [Largo(10)]
    public CStringField Unidad { get; set; }

    [Largo(1)]
    public CStringField Emite { get; set; }

    /// <summary>
    /// The date is held as a text field, so its value is kept as text in StrValue and Value.
    /// </summary>
    public CStringField Fecha { get; set; }

    public CDoubleField Precioact { get; set; }

    public CDoubleField Precioant { get; set; }

    /// <summary>
    /// A composite key: an article has one row per price list.
    /// </summary>
    public DBArticulo_Precio(TipoBD pTipoBD) : base(pTipoBD, "articulo_precio", "articulo", "lista") { }
  }

  /// <summary>Row of table articulo_proveedor: supplier prices of articles.</summary>
  public class DBArticulo_Proveedor : DBDataObject
  {
    [Largo(20)]
    public CStringField Articulo { get; set; }

    [Largo(15)]
    public CStringField Proveedor { get; set; }

    [Largo(10)]
    public CStringField Moneda { get; set; }

    public CDoubleField Precbase { get; set; }

    public CStringField Fechabase { get; set; }

    [Largo(10)]
    public CStringField Unidades { get; set; }

    /// <summary>
    /// The key lists proveedor before articulo.
    /// </summary>
    public DBArticulo_Proveedor(TipoBD pTipoBD) : base(pTipoBD, "articulo_proveedor", "proveedor", "articulo") { }
  }

  /// <summary>Row of table articulos_atributos: coded attributes of each article.</summary>
  public class DBArticulos_Atributos : DBDataObject
  {
    [Largo(20)]
    public CStringField Articulo { get; set; }

    /// <summary>
    /// Position column that BufferPSIG.GetCodigos_AtributosArticulos filters on together with the
    /// article.
    /// </summary>
    public CIntField Posicion { get; set; }

    [Largo(20)]
    public CStringField Atributo { get; set; }

    public DBArticulos_Atributos(TipoBD pTipoBD) : base(pTipoBD, "articulos_atributos", "articulo", "posicion") { }
  }

  /// <summary>Row of table articulos_vinculos: additional links of each article.</summary>
  public class DBArticulos_Vinculos : DBDataObject
  {
    [Largo(20)]
    public CStringField Articulo { get; set; }

    public CIntField Posicion { get; set; }

    [Largo(20)]
    public CStringField Vinculo { get; set; }

    public DBArticulos_Vinculos(TipoBD pTipoBD) : base(pTipoBD, "articulos_vinculos", "articulo", "posicion") { }
  }

  /// <summary>Row of table articulos_unids: units of each article, by unit number.</summary>
  public class DBArticulos_Unids : DBDataObject
  {
    [Largo(20)]
    public CStringField Articulo { get; set; }

    /// <summary>
    /// Unit number of the article; GetUnidadesArticulos filters on it.
    /// </summary>
    public CIntField Posicion { get; set; }

    [Largo(10)]
    public CStringField Unidad { get; set; }

    /// <summary>
    /// A NULL conversion factor leaves the value at 0.
    /// </summary>
    public CDoubleField Conver { get; set; }

    public CIntField Decimales { get; set; }

    public DBArticulos_Unids(TipoBD pTipoBD) : base(pTipoBD, "articulos_unids", "articulo", "posicion") { }
  }

  /// <summary>Row of table unidades: units.</summary>
  public class DBUnidades : DBDataObject
  {
    [Largo(10)]
    public CStringField Unidad { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBUnidades(TipoBD pTipoBD) : base(pTipoBD, "unidades", "unidad") { }
  }

  /// <summary>Row of table familias: article families.</summary>
  public class DBFamilia : DBDataObject
  {
    [Largo(10)]
    public CStringField Familia { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    [Largo(10)]
    public CStringField Unidad { get; set; }

    [Largo(10)]
    public CStringField Variedad { get; set; }

    [Largo(10)]
    public CStringField Tipovariedad { get; set; }

    [Largo(20)]
    public CStringField Vinculo { get; set; }

    /// <summary>
    /// Table familias keyed by familia; BufferPSIG.GetFamilia reads it.
    /// </summary>
    public DBFamilia(TipoBD pTipoBD) : base(pTipoBD, "familias", "familia") { }
  }

  /// <summary>Row of table estados_de_stock: stock states.</summary>
  public class DBEstados_de_Stock : DBDataObject
  {
    [Largo(10)]
    public CStringField Estado { get; set; }

    [Largo(10)]
    public CStringField Deposito { get; set; }

    [Largo(1)]
    public CStringField Valoradeposito { get; set; }

    public DBEstados_de_Stock(TipoBD pTipoBD) : base(pTipoBD, "estados_de_stock", "estado") { }
  }

  /// <summary>Row of table parstk: stock parameters.</summary>
  public class DBParstk : DBDataObject
  {
    /// <summary>
    /// Read from column "caractfami", since mixed-case property names are lowercased.
    /// </summary>
    public CIntField CaractFami { get; set; }

    public CIntField CaractGrupo { get; set; }

    public CIntField CaractSubGrupo { get; set; }

    [Largo(10)]
    public CStringField CtaUbicacion { get; set; }

    [Largo(100)]
    public CStringField PathImagen { get; set; }

    /// <summary>
    /// No key columns are passed, so PK stays empty; BufferPSIG.GetParStk reads the whole table
    /// under a key shared by all companies.
    /// </summary>
    public DBParstk(TipoBD pTipoBD) : base(pTipoBD, "parstk") { }
  }

  /// <summary>Row of table parstk_atributos: configuration of the coded attributes of articles.</summary>
  public class DBParstk_Atributos : DBDataObject
  {
    public CIntField Posicion { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    /// <summary>
    /// Keyed by position alone; BufferPSIG.GetArticulos_Atributos reads every row.
    /// </summary>
    public DBParstk_Atributos(TipoBD pTipoBD) : base(pTipoBD, "parstk_atributos", "posicion") { }
  }

  /// <summary>Row of table parstk_adic: configuration of the additional links of articles.</summary>
  public class DBParstk_Adic : DBDataObject
  {
    public CIntField Posicion { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    /// <summary>
    /// Keyed by position alone; BufferPSIG.GetArticulosAdicionales reads every row.
    /// </summary>
    public DBParstk_Adic(TipoBD pTipoBD) : base(pTipoBD, "parstk_adic", "posicion") { }
  }
}
