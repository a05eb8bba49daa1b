using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PSIGContracts;

namespace Utils
{
  /// <summary>
  /// Static string and date helpers.
  /// </summary>
  public static class UtilStr
  {
    /// <summary>
    /// The date as SQL text yyyy-MM-dd, without quotes.
    /// </summary>
    public static string FromDateTimeToString(DateTime pFecha)
    {
      return pFecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The pieces of pTexto between separators, empty ones included, so positions are kept.
    /// </summary>
    public static List<string> GetListFromString(string pTexto, char pSeparador)
    {
      return (pTexto ?? "").Split(pSeparador).ToList();
    }

    /// <summary>
    /// The deposits of a comma-separated list; empty for null or blank text.
    /// </summary>
    public static List<ListaDepositos> CrearListaDepositos(string pDepositos)
    {
      List<ListaDepositos> vLista = new List<ListaDepositos>();
      if (!string.IsNullOrWhiteSpace(pDepositos))
      {
        foreach (string vDeposito in pDepositos.Split(','))
        {
          vLista.Add(new ListaDepositos() { Nombre = vDeposito.Trim() });
        }
      }
      return vLista;
    }
  }

  /// <summary>
  /// Static helpers for nullable values.
  /// </summary>
  public static class UtilNull
  {
    /// <summary>
    /// The date as SQL text yyyy-MM-dd; "" for null.
    /// </summary>
    public static string FromDateTimeNullToString(DateTime? pFecha)
    {
      return pFecha.HasValue ? UtilStr.FromDateTimeToString(pFecha.Value) : "";
    }
  }

  /// <summary>
  /// A (rubro, codigo) pair.
  /// </summary>
  public class RubroCodigo
  {
    public string Rubro { get; set; }

    public string Codigo { get; set; }

    public RubroCodigo(string pRubro, string pCodigo)
    {
      Rubro = pRubro;
      Codigo = pCodigo;
    }
  }
}
