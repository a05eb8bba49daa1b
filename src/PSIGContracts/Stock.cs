using System;
using System.Collections.Generic;

namespace PSIGContracts
{
  /// <summary>Deposit code item; ToString() gives the code.</summary>
  public class ListaDepositos
  {
    public string Nombre { get; set; }

    public override string ToString()
    {
      return Nombre;
    }
  }

  /// <summary>Balance of one deposit (-1 when empty).</summary>
  public class DepositoSaldo
  {
    public string Deposito { get; set; }
    public double Saldo { get; set; }
  }

  /// <summary>Stock balance of one deposit, partida and article.</summary>
  public class DatoStockFisicoSaldo
  {
    public string Estado { get; set; }
    public string Articulo { get; set; }
    public string Deposito { get; set; }
    public string Partida { get; set; }
    public string DescripcionPartida { get; set; }
    public DateTime VtoPartida { get; set; }
    public DateTime? FechaUltMov { get; set; }
    public decimal CantidadIni { get; set; }
    public decimal Saldo { get; set; }
  }

  /// <summary>Which stock balance fields to fill.</summary>
  public class DatoStockFisicoSaldoProyeccion
  {
    public bool Estado { get; set; }
    public bool Articulo { get; set; }
    public bool Deposito { get; set; }
    public bool Partida { get; set; }
    public bool FechaVencimiento { get; set; }
    public bool Descripcion { get; set; }
  }

  /// <summary>Dictionary key made of deposit, partida and article.</summary>
  public class DepositoPartidaArticulo
  {
    public string Deposito { get; }
    public string Partida { get; }
    public string Articulo { get; }

    public DepositoPartidaArticulo(string pDeposito, string pPartida, string pArticulo)
    {
      Deposito = pDeposito;
      Partida = pPartida;
      Articulo = pArticulo;
    }
  }

  /// <summary>Compares two keys by deposit, partida and article (ordinal).</summary>
  public class DepositoPartidaArticuloEqualityComparer : IEqualityComparer<DepositoPartidaArticulo>
  {
    public bool Equals(DepositoPartidaArticulo pA, DepositoPartidaArticulo pB)
    {
      if (ReferenceEquals(pA, pB))
      {
        return true;
      }
      if (pA == null || pB == null)
      {
        return false;
      }
      return string.Equals(pA.Deposito, pB.Deposito, StringComparison.Ordinal)
        && string.Equals(pA.Partida, pB.Partida, StringComparison.Ordinal)
        && string.Equals(pA.Articulo, pB.Articulo, StringComparison.Ordinal);
    }

    public int GetHashCode(DepositoPartidaArticulo pA)
    {
      if (pA == null)
      {
        return 0;
      }
      return HashCode.Combine(
        pA.Deposito == null ? 0 : StringComparer.Ordinal.GetHashCode(pA.Deposito),
        pA.Partida == null ? 0 : StringComparer.Ordinal.GetHashCode(pA.Partida),
        pA.Articulo == null ? 0 : StringComparer.Ordinal.GetHashCode(pA.Articulo));
    }
  }

  /// <summary>Partida query: estado formula and optional deposits, articles and partidas.</summary>
  public class DatosPartida
  {
    public string Estado { get; set; }
    public IEnumerable<string> Depositos { get; set; }
    public CollectionArticulos Articulos { get; set; }
    public CollectionPartidas Partidas { get; set; }
  }

  /// <summary>List of article codes.</summary>
  public class CollectionArticulos : List<string>
  {
  }

  /// <summary>List of partida codes.</summary>
  public class CollectionPartidas : List<string>
  {
  }
}
