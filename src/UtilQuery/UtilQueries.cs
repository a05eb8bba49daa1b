using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PSIGContracts;

namespace UtilQuery
{
  /// <summary>
  /// Builds WHERE fragments ("tabla.columna operador valor") from ParamValues. A condition whose
  /// StrValue is null or empty is left out, and a method with nothing left returns "".
  /// </summary>
  public class UtilQueries
  {
    public UtilQueries() { }

    /// <summary>
    /// "tabla.n1 op v1 AND tabla.n2 op v2"; pVacios trims the values' text first and keeps an
    /// empty ("", not null) value of a comparison as a comparison with ''.
    /// </summary>
    public string ConcatParameterWithAnd(string pTabla, ParamValue pParam1, ParamValue pParam2 = null, bool pVacios = false)
    {
      return ConcatStrWithAnd(GetCondicion(pTabla, pParam1, pVacios), GetCondicion(pTabla, pParam2, pVacios));
    }

    /// <summary>
    /// "tabla.n1 op v1 OR tabla.n2 op v2"; pVacios as in ConcatParameterWithAnd.
    /// </summary>
    public string ConcatParameterWithOr(string pTabla, ParamValue pParam1, ParamValue pParam2 = null, bool pVacios = false)
    {
      return ConcatStrWithOR(GetCondicion(pTabla, pParam1, pVacios), GetCondicion(pTabla, pParam2, pVacios));
    }

    /// <summary>
    /// Joins the non-empty parts with AND, in order. A part holding an OR is put in parentheses,
    /// and a part that ends in WHERE is followed by the next one with no AND.
    /// </summary>
    public string ConcatStrWithAnd(params string[] pPartes)
    {
      string vResultado = "";
      foreach (string vParte in pPartes)
      {
        if (string.IsNullOrWhiteSpace(vParte))
        {
          continue;
        }
        string vTexto = vParte;
        if (vTexto.IndexOf(" OR ", StringComparison.OrdinalIgnoreCase) >= 0
          && !vTexto.TrimStart().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
        {
          vTexto = "(" + vTexto + ")";
        }
        if (vResultado == "")
        {
          vResultado = vTexto;
        }
        else if (vResultado.TrimEnd().EndsWith("WHERE", StringComparison.OrdinalIgnoreCase))
        {
          vResultado = vResultado.TrimEnd() + " " + vTexto;
        }
        else
        {
          vResultado = vResultado + " AND " + vTexto;
        }
      }
      return vResultado;
    }

    public string ConcatStrWithOR(string pParte1, string pParte2)
    {
      if (string.IsNullOrWhiteSpace(pParte1))
      {
        return string.IsNullOrWhiteSpace(pParte2) ? "" : pParte2;
      }
      if (string.IsNullOrWhiteSpace(pParte2))
      {
        return pParte1;
      }
      return pParte1 + " OR " + pParte2;
    }

    /// <summary>
    /// "tabla.n >= desde AND tabla.n <= hasta"; a missing bound, or one with a null or empty StrValue, is left out.
    /// </summary>
    public string ConcatDesdeHastaWithAnd(string pTabla, ParamValue pDesde, ParamValue pHasta)
    {
      string vDesde = pDesde == null ? "" : GetConditionDeParam(pTabla, pDesde, OperadoresLogicos.MAYOR_O_IGUAL);
      string vHasta = pHasta == null ? "" : GetConditionDeParam(pTabla, pHasta, OperadoresLogicos.MENOR_O_IGUAL);
      return ConcatStrWithAnd(vDesde, vHasta);
    }

    /// <summary>
    /// The single condition "tabla.n op valor".
    /// </summary>
    public string GetConditionDeParam(string pTabla, ParamValue pParam, OperadoresLogicos pOperador)
    {
      if (pParam == null || string.IsNullOrEmpty(pParam.StrValue) || string.IsNullOrEmpty(pParam.Name))
      {
        return "";
      }
      string vColumna = string.IsNullOrEmpty(pTabla) ? pParam.Name : pTabla + "." + pParam.Name;
      switch (pOperador)
      {
        case OperadoresLogicos.OPERADOR_IN:
          List<string> vValores = new List<string>();
          IEnumerable vLista = pParam.Value as IEnumerable;
          if (vLista != null && !(pParam.Value is string))
          {
            foreach (object vValor in vLista)
            {
              vValores.Add(GetValor(Convert.ToString(vValor, CultureInfo.InvariantCulture), pParam.Tipo));
            }
          }
          return vValores.Count == 0 ? "" : vColumna + " IN (" + string.Join(",", vValores) + ")";
        case OperadoresLogicos.OPERADOR_IS:
          return vColumna + " IS " + (string.IsNullOrWhiteSpace(pParam.StrValue) ? "NULL" : pParam.StrValue);
        case OperadoresLogicos.OPERADOR_LIKE:
          return vColumna + " LIKE " + Comillas("%" + pParam.StrValue + "%");
        case OperadoresLogicos.OPERADOR_LIKE_BEGINS:
          // a fixed-width column keeps its trailing blanks in LIKE
          return "RTRIM(" + vColumna + ") LIKE " + Comillas("%" + pParam.StrValue);
        case OperadoresLogicos.OPERADOR_LIKE_ENDS:
          return vColumna + " LIKE " + Comillas(pParam.StrValue + "%");
        default:
          return vColumna + " " + GetSigno(pOperador) + " " + GetValor(pParam.StrValue, pParam.Tipo);
      }
    }

    private string GetCondicion(string pTabla, ParamValue pParam, bool pVacios)
    {
      if (pParam == null)
      {
        return "";
      }
      if (pVacios && pParam.StrValue == "" && pParam.Operador <= OperadoresLogicos.MENOR_O_IGUAL && !string.IsNullOrEmpty(pParam.Name))
      {
        return (string.IsNullOrEmpty(pTabla) ? pParam.Name : pTabla + "." + pParam.Name) + " " + GetSigno(pParam.Operador) + " ''";
      }
      if (pVacios && pParam.StrValue != null)
      {
        pParam = new ParamValue() { Name = pParam.Name, StrValue = pParam.StrValue.Trim(), Tipo = pParam.Tipo, Value = pParam.Value, Operador = pParam.Operador };
      }
      return GetConditionDeParam(pTabla, pParam, pParam.Operador);
    }

    private static string GetSigno(OperadoresLogicos pOperador)
    {
      switch (pOperador)
      {
        case OperadoresLogicos.DistintoQue:
          return "<>";
        case OperadoresLogicos.Mayor:
          return ">";
        case OperadoresLogicos.OPERADOR_LESS_THAN:
          return "<";
        case OperadoresLogicos.MAYOR_O_IGUAL:
          return ">=";
        case OperadoresLogicos.MENOR_O_IGUAL:
          return "<=";
        default:
          return "=";
      }
    }

    private static readonly Type[] gNumericos = { typeof(int), typeof(long), typeof(short), typeof(double), typeof(decimal), typeof(float) };

    // A number goes as written and anything else is quoted. A marker is followed by a space: the
    // PostgreSQL driver puts the value with its cast ('...'::date) in its place, which would run
    // into a word written right after it (DALStock: "... <= ?ORDER BY").
    private static string GetValor(string pStrValue, Type pTipo)
    {
      if (pStrValue == "?")
      {
        return "? ";
      }
      if (gNumericos.Contains(pTipo))
      {
        return pStrValue;
      }
      return Comillas(pStrValue);
    }

    private static string Comillas(string pTexto)
    {
      return "'" + pTexto.Replace("'", "''") + "'";
    }
  }
}
