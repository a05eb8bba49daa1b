/*
 * Defines DatoCodigoNull, a party code record with every member nullable, and the attribute and
 * link conditions it carries in ListaAtributos and ListaVinculos. None of these classes has a
 * constructor, so in a fresh instance every member is null. Per the summaries, a null member adds
 * no filter. AtributoNull and VinculoNull have the same three members.
 */
using System;

namespace PSIGContractsNull
{
  /// <summary>Party code with nullable members; also a filter on codigos (null = no filter).</summary>
  public class DatoCodigoNull
  {
    public string Codigo { get; set; }
    public string Nombre { get; set; }
    public string Cedula { get; set; }
    public string RazonSoc { get; set; }
    public string Ruc { get; set; }
    public string TRuc { get; set; }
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
    /// <summary>
    /// These rates and limits are float?, so null stays apart from 0, and a 0 set here is a real
    /// value.
    /// </summary>
    public float? Comision { get; set; }
    public float? Dto1 { get; set; }
    public float? Dto2 { get; set; }
    public float? Dto3 { get; set; }
    public float? TCredito { get; set; }
    /// <summary>
    /// The flags are nullable, so a filter can ask for true, for false or for neither.
    /// </summary>
    public bool? Excento { get; set; }
    public bool? ExentoIAdic { get; set; }
    public bool? Habilitado { get; set; }
    public DateTime? FechaAlta { get; set; }
    public DateTime? FechaNac { get; set; }
    public int? Lineas { get; set; }
    public int? TImp { get; set; }
    public int? TIva { get; set; }
    public int? TolCredito { get; set; }
    /// <summary>
    /// The arrays stay null until assigned, so code that iterates them has to check for null first.
    /// </summary>
    public AtributoNull[] ListaAtributos { get; set; }
    public VinculoNull[] ListaVinculos { get; set; }
  }

  /// <summary>Attribute with nullable members; ValorNegado true negates the condition.</summary>
  public class AtributoNull
  {
    public int? Posicion { get; set; }
    public string Valor { get; set; }
    public bool? ValorNegado { get; set; }
  }

  /// <summary>Link with nullable members; ValorNegado true negates the condition.</summary>
  public class VinculoNull
  {
    public int? Posicion { get; set; }
    public string Valor { get; set; }
    public bool? ValorNegado { get; set; }
  }
}
