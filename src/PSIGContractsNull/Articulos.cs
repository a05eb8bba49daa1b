/*
 * Holds article data with nullable members. DatoArticuloNull is both the record and a filter,
 * DatoArticuloNullProyeccion marks which of its parts to load, and
 * DatoArticuloPrecioActualAnterior pairs an article's price with the previous one.
 * DatoArticuloNull and DatoArticuloPrecioActualAnterior have no constructor, so every member,
 * arrays included, starts as null.
 */
using System;
using PSIGContracts;

namespace PSIGContractsNull
{
  /// <summary>Location of an article in a store.</summary>
  public class UbicacionNull
  {
    public string Local { get; set; }
    public string Ubicacion { get; set; }
  }

  /// <summary>Article with nullable members; also a filter on articulos (null = no filter).</summary>
  public class DatoArticuloNull
  {
    public string Articulo { get; set; }
    public string Nombre { get; set; }
    public string Abc { get; set; }
    public string Activo { get; set; }
    public string Atributos { get; set; }
    public string Claveauxiliar { get; set; }
    public string Codigobarras { get; set; }
    public string Ctrlstock { get; set; }
    public string Familia { get; set; }
    public string Fechavto { get; set; }
    public string Grar { get; set; }
    public string Lista { get; set; }
    public string Nombreext { get; set; }
    public string Partida { get; set; }
    public string Serie { get; set; }
    public string Ubicacion { get; set; }
    public string Zafra { get; set; }
    public string Texto { get; set; }
    public string TipoVariedad { get; set; }
    public int? Lineas_txt { get; set; }
    public int? Porc1 { get; set; }
    public int? Porc2 { get; set; }
    public Foto[] Imagen { get; set; }
    public AtributoNull[] ListaAtributos { get; set; }
    public VinculoNull[] ListaVinculos { get; set; }
    public UbicacionNull[] ListaUbicaciones { get; set; }
  }

  /// <summary>Which parts of a DatoArticuloNull to load; the constructor sets every flag.</summary>
  public class DatoArticuloNullProyeccion
  {
    public bool Codigobarras { get; set; }
    public bool Imagen { get; set; }
    public bool ListaAtributos { get; set; }
    public bool ListaVinculos { get; set; }
    public bool Ubicacion { get; set; }
    public bool Texto { get; set; }

    /// <summary>
    /// This is the only constructor, so a projection starts with every flag equal, and a mix is set
    /// afterwards flag by flag. For example, new DatoArticuloNullProyeccion(false) { Imagen = true
    /// } leaves only Imagen marked.
    /// </summary>
    public DatoArticuloNullProyeccion(bool pValor)
    {
      Codigobarras = pValor;
      Imagen = pValor;
      ListaAtributos = pValor;
      ListaVinculos = pValor;
      Ubicacion = pValor;
      Texto = pValor;
    }
  }

  /// <summary>Current and previous price of an article; also a filter on articulo_precio.</summary>
  public class DatoArticuloPrecioActualAnterior
  {
    public string Articulo { get; set; }
    public string Lista { get; set; }
    public string Moneda { get; set; }
    public string Unidad { get; set; }
    public string Emite { get; set; }
    public DateTime? Fecha { get; set; }
    /// <summary>
    /// Both prices are nullable decimals, so an unset price (null) stays distinct from a price of
    /// 0.
    /// </summary>
    public decimal? Precio { get; set; }
    public decimal? PrecioAnterior { get; set; }
  }
}
