/*
 * Carries balance results as plain data. SaldosContablesImportes groups six Importes amount
 * triples with the date of the last movement, RubrosSigno pairs a rubro with a sign, and EstaCta
 * holds an account statement header with its lines. Only SaldosContablesImportes has a
 * constructor, which creates its six Importes so a caller can set amounts without null checks.
 */
using System;

namespace PSIGContracts
{
  /// <summary>Amounts in national, reference and third currency.</summary>
  public class Importes
  {
    public double ImporteMN { get; set; }
    public double ImporteMR { get; set; }
    public double ImporteTR { get; set; }
  }

  /// <summary>Accounting balance result; the constructor creates every Importes member.</summary>
  public class SaldosContablesImportes
  {
    public Importes Creditos { get; set; }
    public Importes Debitos { get; set; }
    public Importes SaldoFinal { get; set; }
    public Importes SaldoInicial { get; set; }
    public Importes AjusteDebe { get; set; }
    public Importes AjusteHaber { get; set; }
    /// <summary>
    /// This is not nullable, so it stays DateTime.MinValue until it is set.
    /// </summary>
    public DateTime FechaUltimoMovimiento { get; set; }

    /// <summary>
    /// Each new Importes starts with all three amounts at 0.
    /// </summary>
    public SaldosContablesImportes()
    {
      Creditos = new Importes();
      Debitos = new Importes();
      SaldoFinal = new Importes();
      SaldoInicial = new Importes();
      AjusteDebe = new Importes();
      AjusteHaber = new Importes();
    }
  }

  /// <summary>Rubro with its sign (1 keeps the sign, anything else negates).</summary>
  public class RubrosSigno
  {
    public string Rubro { get; set; }
    public int Signo { get; set; }
  }

  /// <summary>Account statement header with its lines.</summary>
  public class EstaCta
  {
    public string Base { get; set; }
    public string Codigo { get; set; }
    public string Moneda { get; set; }
    public DateTime Desde { get; set; }
    public DateTime Hasta { get; set; }
    public string Nombre { get; set; }
    public string EMail { get; set; }
    /// <summary>
    /// No constructor sets Lineas, so it is null until a caller assigns an array.
    /// </summary>
    public EstaCtaLinea[] Lineas { get; set; }
  }

  /// <summary>Account statement line.</summary>
  public class EstaCtaLinea
  {
    public double Asiento { get; set; }
    public int DbCr { get; set; }
    public double Documento { get; set; }
    public DateTime Fecha { get; set; }
    public DateTime FechaV { get; set; }
    public double Importe { get; set; }
    public string Lote { get; set; }
    public string Referencia { get; set; }
    public string Rubro { get; set; }
    public double Saldo { get; set; }
  }
}
