using System;

namespace PSIGContracts
{
  /// <summary>Chart-of-accounts rubro; also a filter on plan_de_cuentas.</summary>
  public class DatoRubro
  {
    public string Rubro { get; set; }
    public string Nombre { get; set; }
    public string Moneda { get; set; }
    public string Apertura { get; set; }
    public string Tipo { get; set; }
    public string TradCodigo { get; set; }
    public string Documento { get; set; }
    public string FValor { get; set; }
    public string Tecntr { get; set; }
    public string DifCambio { get; set; }
  }

  /// <summary>User credentials.</summary>
  public class DatoUsuario
  {
    public string Usuario { get; set; }
    public string Password { get; set; }
  }

  /// <summary>Filter on the usuarios table by user name only.</summary>
  public class DatoUsuarioAux
  {
    public string Usuario { get; set; }
  }

  /// <summary>Work schedule; also a filter on horarios (unset members do not filter).</summary>
  public class DatoHorario
  {
    public string TipoHora { get; set; }
    public string DescripcionHora { get; set; }
    public short? InicioJornada { get; set; }
    public short? FinJornada { get; set; }
    public short? AlmuerzoInicio { get; set; }
    public short? AlmuerzoFin { get; set; }
    public short? HoraTope { get; set; }
  }

  /// <summary>Exchange rate of a currency on a date.</summary>
  public class DatoTipoCambio
  {
    public string Moneda { get; set; }
    public DateTime Fecha { get; set; }
    public decimal TipoCambio { get; set; }
    public decimal Vendedor { get; set; }
    public decimal Comprador { get; set; }
  }
}
