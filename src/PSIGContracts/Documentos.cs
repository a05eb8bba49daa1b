using System;
using System.Collections.Generic;

namespace PSIGContracts
{
  /// <summary>Open-items inventory of one rubro and code.</summary>
  public class Inventario
  {
    public string Rubro { get; set; }
    public string SignoRubro { get; set; }
    public string Codigo { get; set; }
    public string NombreRubro { get; set; }
    public string MonedaRubro { get; set; }
    public string NombreCodigo { get; set; }
    public Documento[] Documentos { get; set; }
  }

  /// <summary>Document of an inventory; the constructor creates its nested objects.</summary>
  public class Documento
  {
    public long NumeroDocumento { get; set; }
    public string Referencia { get; set; }
    public List<Vencimiento> Vencimientos { get; set; }
    public double? DiferenciaDeCambio { get; set; }
    public Asiento Asiento { get; set; }
    public Transaccion Transaccion { get; set; }
    public Registro RegistroDocumento { get; set; }

    public Documento()
    {
      Asiento = new Asiento();
      Transaccion = new Transaccion();
      RegistroDocumento = new Registro();
    }
  }

  /// <summary>Due date of a document; the constructor creates its registration pair.</summary>
  public class Vencimiento
  {
    public DateTime? FechaVencimiento { get; set; }
    public Registro RegistroVencimiento { get; set; }

    public Vencimiento()
    {
      RegistroVencimiento = new Registro();
    }
  }

  /// <summary>Payment; the constructor creates its journal entry and invoice reference.</summary>
  public class Pago
  {
    public double ImporteME { get; set; }
    public double ImporteMN { get; set; }
    public long Recibo { get; set; }
    public DateTime FechaPago { get; set; }
    public DateTime FechaValor { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public Asiento Asiento { get; set; }
    public Transaccion Transaccion { get; set; }

    public Pago()
    {
      Asiento = new Asiento();
      Transaccion = new Transaccion();
    }
  }

  /// <summary>Document registration; the constructor creates its journal entry and invoice reference.</summary>
  public class AltaDoc
  {
    public double ImporteMN { get; set; }
    public double ImporteME { get; set; }
    public DateTime Fecha { get; set; }
    public DateTime FechaVencimiento { get; set; }
    public Asiento Asiento { get; set; }
    public Transaccion Transaccion { get; set; }

    public AltaDoc()
    {
      Asiento = new Asiento();
      Transaccion = new Transaccion();
    }
  }

  /// <summary>Invoice reference.</summary>
  public class Transaccion
  {
    public DateTime Fecha { get; set; }
    public string Numero { get; set; }
    public string TipoDoc { get; set; }
  }

  /// <summary>Journal entry reference.</summary>
  public class Asiento
  {
    public DateTime Fecha { get; set; }
    public string Lote { get; set; }
    public double Numero { get; set; }
  }

  /// <summary>Registration pair (Alta and Baja sides); the constructor creates both.</summary>
  public class Registro
  {
    public RegistroMovimiento Alta { get; set; }
    public RegistroMovimiento Baja { get; set; }

    public Registro()
    {
      Alta = new RegistroMovimiento();
      Baja = new RegistroMovimiento();
    }
  }

  /// <summary>Sums and last movement of one side of a registration.</summary>
  public class RegistroMovimiento
  {
    public double? SumaMN { get; set; }
    public double? SumaMR { get; set; }
    public DateTime UltimoMovimiento { get; set; }
  }
}
