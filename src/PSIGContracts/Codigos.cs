/*
 * Defines the plain data shapes exchanged for party codes. They cover the code record, a per-field
 * projection that says which parts to load, the numbered attribute and link values a code or
 * article carries, and payment terms. DatoCodigo mirrors the codigos columns with typed members,
 * and its ListaAtributos and ListaVinculos hold Atributo and Vinculo entries keyed by Posicion.
 * FormaDePago differs from the others by using nullable value types, so each of its numeric and
 * date members can be left unset.
 */
using System;

namespace PSIGContracts
{
  /// <summary>Coded attribute of a code or an article.</summary>
  public class Atributo
  {
    /// <summary>
    /// Atributo and Vinculo have the same two members, an int Posicion and a string Valor. They
    /// match the posicion and value columns of codigos_atributos and codigos_vinculos.
    /// </summary>
    public int Posicion { get; set; }
    public string Valor { get; set; }
  }

  /// <summary>Additional link of a code or an article.</summary>
  public class Vinculo
  {
    public int Posicion { get; set; }
    public string Valor { get; set; }
  }

  /// <summary>Party code (customer, supplier); also a filter on the codigos table.</summary>
  public class DatoCodigo
  {
    /// <summary>
    /// The string members can be left null, but the value-type members below always hold a value:
    /// 0, false or DateTime.MinValue when not set. So an unset one cannot be told apart from a real
    /// zero, false or MinValue.
    /// </summary>
    public string Codigo { get; set; }
    public string Nombre { get; set; }
    public string Cedula { get; set; }
    public string RazonSoc { get; set; }
    public string Ruc { get; set; }
    public string Contacto1 { get; set; }
    public string Contacto2 { get; set; }
    public string CPostal { get; set; }
    public string Datos { get; set; }
    public string Depart { get; set; }
    public string Direccion { get; set; }
    public string ECivil { get; set; }
    public string EMail { get; set; }
    public string Fax { get; set; }
    public string FormaPago { get; set; }
    public string Grupo { get; set; }
    public string Lista { get; set; }
    public string Localidad { get; set; }
    public string MCredito { get; set; }
    public string MFactura { get; set; }
    public string Obs1 { get; set; }
    public string Obs2 { get; set; }
    public string Pais { get; set; }
    public string Sexo { get; set; }
    public string Telefono { get; set; }
    public string Vendedor { get; set; }
    public float Comision { get; set; }
    public float Dto1 { get; set; }
    public float Dto2 { get; set; }
    public float Dto3 { get; set; }
    public float TCredito { get; set; }
    /// <summary>
    /// Excento is spelled with a c here and in DatoCodigoProyeccion, while the matching column in
    /// DBCodigo is Exento.
    /// </summary>
    public bool Excento { get; set; }
    public bool ExentoIAdic { get; set; }
    public bool Habilitado { get; set; }
    /// <summary>
    /// FechaAlta and FechaNac are non-nullable DateTime, while the codigos table class holds them
    /// as strings.
    /// </summary>
    public DateTime FechaAlta { get; set; }
    public DateTime FechaNac { get; set; }
    public int Lineas { get; set; }
    public int TImp { get; set; }
    public int TIva { get; set; }
    public int TolCredito { get; set; }
    public Atributo[] ListaAtributos { get; set; }
    public Vinculo[] ListaVinculos { get; set; }
  }

  /// <summary>Which parts of a code to load (true = fill or join).</summary>
  public class DatoCodigoProyeccion
  {
    /// <summary>
    /// Every member is a bool and defaults to false, so a new instance selects none of the parts
    /// until each wanted part is set to true.
    /// </summary>
    public bool Vinculos { get; set; }
    public bool Atributos { get; set; }
    public bool Texto { get; set; }
    public bool Ruc { get; set; }
    public bool TRuc { get; set; }
    public bool EsGrupo { get; set; }
    public bool Comision { get; set; }
    public bool Contacto1 { get; set; }
    public bool Contacto2 { get; set; }
    public bool CPostal { get; set; }
    public bool Datos { get; set; }
    public bool Depart { get; set; }
    public bool Direccion { get; set; }
    public bool Dto1 { get; set; }
    public bool Dto2 { get; set; }
    public bool Dto3 { get; set; }
    public bool ECivil { get; set; }
    public bool EMail { get; set; }
    public bool Excento { get; set; }
    public bool ExentoIAdic { get; set; }
    public bool Fax { get; set; }
    public bool FechaAlta { get; set; }
    public bool FechaNac { get; set; }
    public bool FormaPago { get; set; }
    public bool Grupo { get; set; }
    public bool Habilitado { get; set; }
    public bool Lineas { get; set; }
    public bool Lista { get; set; }
    public bool Localidad { get; set; }
    public bool MCredito { get; set; }
    public bool MFactura { get; set; }
    public bool Obs1 { get; set; }
    public bool Obs2 { get; set; }
    public bool Pais { get; set; }
    public bool Sexo { get; set; }
    public bool TCredito { get; set; }
    public bool Telefono { get; set; }
    public bool TImp { get; set; }
    public bool TIva { get; set; }
    public bool TolCredito { get; set; }
    public bool Vendedor { get; set; }
  }

  /// <summary>Payment term, its codes decoded to text; also a filter on formas_de_pago.</summary>
  public class FormaDePago
  {
    /// <summary>
    /// Fecha, the short? members and Descuento stay null when not given, unlike the plain value
    /// types of DatoCodigo.
    /// </summary>
    public string FormaPago { get; set; }
    public string Tipo { get; set; }
    /// <summary>
    /// DescripcionTipo and PrimeraCuotaDescripcion each sit beside the code they describe, Tipo and
    /// PrimeraCuota.
    /// </summary>
    public string DescripcionTipo { get; set; }
    public string Descripcion { get; set; }
    public DateTime? Fecha { get; set; }
    public string TipoDesplazamiento1 { get; set; }
    public string TipoDesplazamiento2 { get; set; }
    public string TipoDesplazamientoCuotas { get; set; }
    public short? Desplazamiento1 { get; set; }
    public short? Desplazamiento2 { get; set; }
    public short? DesplazamientoEntreCuotas { get; set; }
    public short? CantidadCuotasTotal { get; set; }
    public short? CuotasEspeciales { get; set; }
    public short? Ajuste { get; set; }
    public short? Comision { get; set; }
    public decimal? Descuento { get; set; }
    public string FuerzaDiaDeSemana { get; set; }
    public string CuandoFuerzaDia { get; set; }
    public string Rutina { get; set; }
    public string AceptaDto { get; set; }
    public string AceptaComision { get; set; }
    public string Documentar { get; set; }
    public string PrimeraCuota { get; set; }
    public string PrimeraCuotaDescripcion { get; set; }
    public string DiaSemana { get; set; }
    /// <summary>
    /// Texto holds several strings rather than one, and as an array member it is null until it is
    /// set.
    /// </summary>
    public string[] Texto { get; set; }
  }
}
