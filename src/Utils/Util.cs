using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DALDataObject;

namespace Utils
{
  /// <summary>
  /// Static helpers: typed column readers that take DBNull as empty, settings, hour strings,
  /// trace and balance amounts.
  /// </summary>
  public static class Util
  {
    private static readonly CultureInfo gInvariante = CultureInfo.InvariantCulture;

    #region Lectores

    /// <summary>
    /// Trimmed text of column pColumna; "" on DBNull. An absent column throws IndexOutOfRangeException.
    /// </summary>
    public static string GetStr(OdbcDataReader pReader, string pColumna)
    {
      return GetStr(pReader, pColumna, true);
    }

    public static string GetStr(OdbcDataReader pReader, string pColumna, bool pTrim)
    {
      return Texto(pReader[pColumna], pTrim);
    }

    public static string GetStr(DataRow pRow, string pColumna)
    {
      return Texto(pRow[pColumna], true);
    }

    /// <summary>
    /// The bytes as hexadecimal text, two digits each ("AB" gives "4142").
    /// </summary>
    public static string GetStr(byte[] pBytes)
    {
      StringBuilder vTexto = new StringBuilder();
      foreach (byte vByte in pBytes)
      {
        vTexto.Append(vByte.ToString("X2"));
      }
      return vTexto.ToString();
    }

    public static string GetStrNull(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? null : Texto(vValor, true);
    }

    public static short GetShort(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? (short)0 : Convert.ToInt16(vValor, gInvariante);
    }

    public static short? GetShortNull(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? (short?)null : Convert.ToInt16(vValor, gInvariante);
    }

    public static int GetInt(OdbcDataReader pReader, string pColumna)
    {
      return Entero(pReader[pColumna]);
    }

    public static int GetInt(DataRow pRow, string pColumna)
    {
      return Entero(pRow[pColumna]);
    }

    public static long GetLong(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? 0 : Convert.ToInt64(vValor, gInvariante);
    }

    public static long GetLong(DataRow pRow, string pColumna)
    {
      object vValor = pRow[pColumna];
      return vValor is DBNull ? 0 : Convert.ToInt64(vValor, gInvariante);
    }

    public static double GetDouble(OdbcDataReader pReader, string pColumna)
    {
      return Doble(pReader[pColumna]);
    }

    public static double GetDouble(DataRow pRow, string pColumna)
    {
      return Doble(pRow[pColumna]);
    }

    /// <summary>
    /// Property pPropiedad of an entity, as a number.
    /// </summary>
    public static double GetDouble(object pEntidad, string pPropiedad)
    {
      return Doble(Propiedad(pEntidad, pPropiedad));
    }

    public static decimal GetDecimal(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? 0 : Convert.ToDecimal(vValor, gInvariante);
    }

    public static decimal? GetDecimalNull(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? (decimal?)null : Convert.ToDecimal(vValor, gInvariante);
    }

    /// <summary>
    /// Date of column pColumna; DateTime.MinValue on DBNull.
    /// </summary>
    public static DateTime GetDateTime(OdbcDataReader pReader, string pColumna)
    {
      return Fecha(pReader[pColumna]) ?? DateTime.MinValue;
    }

    public static DateTime GetDateTime(DataRow pRow, string pColumna)
    {
      return Fecha(pRow[pColumna]) ?? DateTime.MinValue;
    }

    /// <summary>
    /// Property pPropiedad of an entity, as a date.
    /// </summary>
    public static DateTime GetDateTime(object pEntidad, string pPropiedad)
    {
      return Fecha(Propiedad(pEntidad, pPropiedad)) ?? DateTime.MinValue;
    }

    public static DateTime? GetDateTimeNull(OdbcDataReader pReader, string pColumna)
    {
      return Fecha(pReader[pColumna]);
    }

    public static DateTime? GetDateTimeNull(DataRow pRow, string pColumna)
    {
      return Fecha(pRow[pColumna]);
    }

    /// <summary>
    /// Raw bytes of a binary column; null on DBNull.
    /// </summary>
    public static byte[] GetByteNull(OdbcDataReader pReader, string pColumna)
    {
      object vValor = pReader[pColumna];
      return vValor is DBNull ? null : (byte[])vValor;
    }

    /// <summary>
    /// A column value as text: "" for DBNull, a date as yyyy-MM-dd; trimmed when pTrim.
    /// </summary>
    internal static string Texto(object pValor, bool pTrim)
    {
      if (pValor is DBNull || pValor == null)
      {
        return "";
      }
      string vTexto = pValor is DateTime ? ((DateTime)pValor).ToString("yyyy-MM-dd", gInvariante) : Convert.ToString(pValor, gInvariante);
      return pTrim ? vTexto.Trim() : vTexto;
    }

    private static int Entero(object pValor)
    {
      return pValor is DBNull || pValor == null ? 0 : Convert.ToInt32(pValor, gInvariante);
    }

    private static double Doble(object pValor)
    {
      return pValor is DBNull || pValor == null ? 0 : Convert.ToDouble(pValor, gInvariante);
    }

    private static DateTime? Fecha(object pValor)
    {
      if (pValor is DBNull || pValor == null)
      {
        return null;
      }
      return Convert.ToDateTime(pValor, gInvariante);
    }

    private static object Propiedad(object pEntidad, string pPropiedad)
    {
      return pEntidad.GetType().InvokeMember(pPropiedad, BindingFlags.GetProperty, null, pEntidad, null);
    }

    #endregion

    /// <summary>
    /// Text of hexadecimal digits, each pair one character ("4142" gives "AB"); zero bytes are left out.
    /// </summary>
    public static string ConvertStringHexaToStringAscii(string pHexa)
    {
      StringBuilder vTexto = new StringBuilder();
      for (int i = 0; i + 1 < pHexa.Length; i += 2)
      {
        int vCodigo = Convert.ToInt32(pHexa.Substring(i, 2), 16);
        if (vCodigo != 0)
        {
          vTexto.Append((char)vCodigo);
        }
      }
      return vTexto.ToString();
    }

    /// <summary>
    /// MD5 digest of the text, in hexadecimal.
    /// </summary>
    public static string CreateMD5(string pTexto)
    {
      using (MD5 vMD5 = MD5.Create())
      {
        return GetStr(vMD5.ComputeHash(Encoding.ASCII.GetBytes(pTexto)));
      }
    }

    /// <summary>
    /// A number of minutes as an hour string "hh:mm"; any other text comes back trimmed.
    /// </summary>
    public static string FormatHourFromString(string pTexto)
    {
      int vMinutos;
      if (int.TryParse((pTexto ?? "").Trim(), NumberStyles.Integer, gInvariante, out vMinutos))
      {
        return FormatoHora(vMinutos);
      }
      return (pTexto ?? "").Trim();
    }

    /// <summary>
    /// Sum of two hour strings "hh:mm"; an empty one adds nothing.
    /// </summary>
    public static string SumaHorasFromString(string pHoras1, string pHoras2)
    {
      if (string.IsNullOrWhiteSpace(pHoras1))
      {
        return pHoras2;
      }
      if (string.IsNullOrWhiteSpace(pHoras2))
      {
        return pHoras1;
      }
      return FormatoHora(Minutos(pHoras1) + Minutos(pHoras2));
    }

    private static int Minutos(string pHoras)
    {
      string[] vPartes = pHoras.Trim().Split(':');
      int vMinutos = int.Parse(vPartes[0], gInvariante) * 60;
      if (vPartes.Length > 1)
      {
        vMinutos += (vMinutos < 0 ? -1 : 1) * int.Parse(vPartes[1], gInvariante);
      }
      return vMinutos;
    }

    private static string FormatoHora(int pMinutos)
    {
      return (pMinutos < 0 ? "-" : "") + (Math.Abs(pMinutos) / 60).ToString("00", gInvariante) + ":" + (Math.Abs(pMinutos) % 60).ToString("00", gInvariante);
    }

    /// <summary>
    /// A date kept as the integer yyyymmdd.
    /// </summary>
    public static DateTime FromIntToDateTime(int pFecha)
    {
      return new DateTime(pFecha / 10000, pFecha / 100 % 100, pFecha % 100);
    }

    /// <summary>
    /// Value of key pClave in section [pSeccion] of the settings file DALDataObjectEspecificos.ini,
    /// beside the library; "" when absent. The same settings serve local and remote calls.
    /// </summary>
    public static string GetParametroFromConfig(string pSeccion, string pClave, bool pLocal)
    {
      string vArchivo = Path.Combine(Path.GetDirectoryName(typeof(Util).Assembly.Location), "DALDataObjectEspecificos.ini");
      string vSeccion = "";
      foreach (string vLinea in File.ReadAllLines(vArchivo))
      {
        string vTexto = vLinea.Trim();
        if (vTexto.StartsWith("[") && vTexto.EndsWith("]"))
        {
          vSeccion = vTexto.Substring(1, vTexto.Length - 2);
        }
        else if (vSeccion == pSeccion && vTexto.StartsWith(pClave + "="))
        {
          return vTexto.Substring(pClave.Length + 1).Trim();
        }
      }
      return "";
    }

    /// <summary>
    /// Filter text of column pCampo: "a" equality, "a:b" range, "a,b,c" list; "" for null or
    /// empty. The values go to pCommand as parameters, in the order of their markers.
    /// </summary>
    public static string ParseStrToStrFiltro(string pValor, string pTabla, string pCampo, Type pTipo, IDbCommand pCommand, TipoBD pTipoBD)
    {
      if (string.IsNullOrEmpty(pValor))
      {
        return "";
      }
      string vColumna = string.IsNullOrEmpty(pTabla) ? pCampo : pTabla + "." + pCampo;
      string vCondicion;
      List<string> vValores = new List<string>();
      if (pValor.Contains(":"))
      {
        string[] vRango = pValor.Split(':');
        vValores.Add(vRango[0]);
        vValores.Add(vRango[1]);
        vCondicion = vColumna + " >= ? AND " + vColumna + " <= ?";
      }
      else if (pValor.Contains(","))
      {
        vValores.AddRange(pValor.Split(','));
        vCondicion = vColumna + " IN (" + string.Join(",", vValores.ConvertAll(v => "?")) + ")";
      }
      else
      {
        vValores.Add(pValor);
        vCondicion = vColumna + " = ?";
      }
      foreach (string vValor in vValores)
      {
        OdbcParameter vParametro = new OdbcParameter("@" + pCampo, pTipo == typeof(string) ? (object)vValor.Trim() : Convert.ChangeType(vValor.Trim(), pTipo, gInvariante));
        pCommand.Parameters.Add(vParametro);
      }
      return vCondicion;
    }

    public static void Tracear(string pMensaje)
    {
      Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", gInvariante) + " " + pMensaje);
    }

    public static void Tracear(Exception pEx)
    {
      Tracear(pEx.ToString());
    }

    /// <summary>
    /// Adds pImporte to the currency that the balance concept names: MN national, ME (or CT, cost)
    /// reference, TR third.
    /// </summary>
    public static void AgregarSaldoConcepto_Importe(ref PSIGContracts.Importes pImportes, string pConcepto, double pImporte)
    {
      string vConcepto = pConcepto.ToUpperInvariant();
      if (vConcepto.Contains("MN"))
      {
        pImportes.ImporteMN += pImporte;
      }
      else if (vConcepto.Contains("ME"))
      {
        pImportes.ImporteMR += pImporte;
      }
      else if (vConcepto.Contains("TR"))
      {
        pImportes.ImporteTR += pImporte;
      }
      else if (vConcepto.Contains("CT"))
      {
        pImportes.ImporteMR += pImporte;
      }
    }
  }
}
