using System;
using System.Collections.Generic;

namespace PSIGContracts
{
  /// <summary>Stock article; also a filter on the articulos table.</summary>
  public class DatoArticulo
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
    public int Lineas_txt { get; set; }
    public int Porc1 { get; set; }
    public int Porc2 { get; set; }
    public Atributo[] ListaAtributos { get; set; }
    public Vinculo[] ListaVinculos { get; set; }
  }

  /// <summary>Which parts of an article to load.</summary>
  public class DatoArticuloProyeccion
  {
    public bool ListaAtributos { get; set; }
    public bool ListaVinculos { get; set; }
    public bool Texto { get; set; }
  }

  /// <summary>Price of an article; also a filter on articulo_precio (unset members do not filter).</summary>
  public class DatoArticuloPrecio
  {
    public string Articulo { get; set; }
    public string Lista { get; set; }
    public string Moneda { get; set; }
    public string Unidad { get; set; }
    public DateTime? Fecha { get; set; }
    public float? Precio { get; set; }
  }

  /// <summary>Article reached through a barcode.</summary>
  public class DatoArticuloAlternativo
  {
    public string Articulo { get; set; }
  }

  /// <summary>Units of an article.</summary>
  public class DatoArticuloUnidades
  {
    public string Articulo { get; set; }
    public List<Unidad> ListaUnidades { get; set; }
  }

  /// <summary>One unit of an article, with its conversion factor.</summary>
  public class Unidad
  {
    public double FactorConversion { get; set; }
    public double Decimales { get; set; }
    public string UnidadNombre { get; set; }
  }

  /// <summary>Image of an article (JPEG bytes and their MD5).</summary>
  public class Foto
  {
    public string HashMD5 { get; set; }
    public byte[] Imagen { get; set; }
    public string Nombre { get; set; }
  }

  /// <summary>Variety type with its partidas; also a filter on tipo_variedad.</summary>
  public class DatoTipoVariedad
  {
    public string Variedad { get; set; }
    public string Descripcion { get; set; }
    public List<DatoTipoVariedadPartida> Partidas { get; set; }
  }

  /// <summary>Partida of a variety type.</summary>
  public class DatoTipoVariedadPartida
  {
    public int Posicion { get; set; }
    public string Partida { get; set; }
    public string Descripcion { get; set; }
  }

  /// <summary>Stock family; also a filter on familias.</summary>
  public class DatoFamilia
  {
    public string Familia { get; set; }
    public string Nombre { get; set; }
    public string Unidad { get; set; }
    public string TipoVariedad { get; set; }
    public string Vinculo { get; set; }
  }

  /// <summary>Lengths of the family, group and subgroup parts of an article code.</summary>
  public class FamiliaGrupoSubGrupo
  {
    public int Familia { get; set; }
    public int Grupo { get; set; }
    public int SubGrupo { get; set; }
  }

  /// <summary>Header of a quantity-discount scale.</summary>
  public class DatoEscalDtResponse
  {
    public string Tipo { get; set; }
    public string ArticuloFamilia { get; set; }
    public string Codigo { get; set; }
    public DateTime? FechaVigenciaDesde { get; set; }
    public DateTime? FechaVigenciaHasta { get; set; }
    public string Condicion { get; set; }
    public string Criterio { get; set; }
    public string Unidad { get; set; }
    public string Acumula { get; set; }
    public DatoEscalDtLineas[] EscalDtLineas { get; set; }
  }

  /// <summary>Line of a quantity-discount scale.</summary>
  public class DatoEscalDtLineas
  {
    public decimal Cantidad { get; set; }
    public decimal Descuento { get; set; }
    public decimal DtoComp1 { get; set; }
    public decimal DtoComp2 { get; set; }
    public decimal DtoComp3 { get; set; }
  }

  /// <summary>Filter on escaldt2_cab; Fecha selects the scales valid on that date.</summary>
  public class DatoEscalDtRequest
  {
    public string Codigo { get; set; }
    public string EsArticuloOFamilia { get; set; }
    public string ArticuloFamilia { get; set; }
    public DateTime? Fecha { get; set; }
  }
}
