using System;

namespace PSIGContracts
{
  /// <summary>Work tickets of one client.</summary>
  public class BoletasCliente
  {
    public Cliente Cliente { get; set; }
    public Boleta[] Boletas { get; set; }
  }

  /// <summary>Client of the ticket listing, with its contract data.</summary>
  public class Cliente
  {
    public string Codigo { get; set; }
    public string Nombre { get; set; }
    public int HorasContratadas { get; set; }
    public string Producto { get; set; }
    public string Version { get; set; }
    public string ContratoPorCuenta { get; set; }
    public string Contrato { get; set; }
    public string NombreContrato { get; set; }
  }

  /// <summary>Work ticket with its lines.</summary>
  public class Boleta
  {
    public Linea[] Lineas { get; set; }
    public string TotalHorasBoleta { get; set; }
    public DateTime Fecha { get; set; }
    public double NumBoleta { get; set; }
    public string Antecedentes { get; set; }
    public string Facturacion { get; set; }
    public string Encargado { get; set; }
    public string NombreEncargado { get; set; }
    public string Solicitante { get; set; }
  }

  /// <summary>Line of a work ticket.</summary>
  public class Linea
  {
    public string Horas { get; set; }
    public string HorasDigitadas { get; set; }
    public int NumLinea { get; set; }
    public string Tecnico { get; set; }
    public string NombreTecnico { get; set; }
    public string TrabajoRealizado { get; set; }
    public string Estado { get; set; }
    public int HoraComienzo { get; set; }
    public int HoraFin { get; set; }
    public DateTime Fecha { get; set; }
  }

  /// <summary>Range of strings; a null or empty bound is open.</summary>
  public class RangoString
  {
    public string Desde { get; set; }
    public string Hasta { get; set; }
  }

  /// <summary>Range of dates; a null bound is open.</summary>
  public class RangoDateTime
  {
    public DateTime? Desde { get; set; }
    public DateTime? Hasta { get; set; }
  }

  /// <summary>Range of numbers; a null bound is open.</summary>
  public class RangoDouble
  {
    public double? Desde { get; set; }
    public double? Hasta { get; set; }
  }
}
