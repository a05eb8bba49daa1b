using System;
using System.Collections;
using System.Collections.Generic;
using DALDataObject;

namespace ConnectionUtils
{
  /// <summary>
  /// Process-wide cache of master and configuration rows, one instance for local calls and one
  /// for remote ones. Entries are kept by origin (the table they come from), company and key until
  /// BorrarBuffer drops their origin.
  /// </summary>
  public class BufferPSIG
  {
    private static BufferPSIG gLocal;
    private static BufferPSIG gRemoto;
    private static readonly object gBloqueo = new object();

    private readonly Dictionary<string, Dictionary<string, object>> gBuffer = new Dictionary<string, Dictionary<string, object>>();

    private BufferPSIG() { }

    /// <summary>
    /// Shared instance for local (pEsLocal) or remote calls; created on first use when pCrear.
    /// </summary>
    public static BufferPSIG Instance(bool pEsLocal, bool pCrear)
    {
      lock (gBloqueo)
      {
        if (pEsLocal)
        {
          if (gLocal == null && pCrear)
          {
            gLocal = new BufferPSIG();
          }
          return gLocal;
        }
        if (gRemoto == null && pCrear)
        {
          gRemoto = new BufferPSIG();
        }
        return gRemoto;
      }
    }

    /// <summary>
    /// Engine kind of the company's connection, kept per company once known.
    /// </summary>
    public TipoBD GetTipoBD(ConnectionClass pConnectionClass, string pEmpresa, bool pRefrescar)
    {
      if (pRefrescar)
      {
        BorrarBuffer("TipoBD");
      }
      return Obtener("TipoBD", pEmpresa, "", () =>
      {
        if (pConnectionClass.TipoBaseDatos != TipoBD.NADA)
        {
          return pConnectionClass.TipoBaseDatos;
        }
        return GetTipoBDDiagnosticos(pConnectionClass.OdbcConn.ConnectionString + ";" + pConnectionClass.OdbcConn.Driver);
      });
    }

    /// <summary>
    /// Engine kind named by a connection string (its driver or data source).
    /// </summary>
    public TipoBD GetTipoBDDiagnosticos(string pConnectionString)
    {
      string vCadena = (pConnectionString ?? "").ToLowerInvariant();
      if (vCadena.Contains("postgres") || vCadena.Contains("psqlodbc"))
      {
        return TipoBD.PostgreSql;
      }
      if (vCadena.Contains("sql server") || vCadena.Contains("sqlsrv") || vCadena.Contains("sqlncli"))
      {
        return TipoBD.SqlServer;
      }
      if (vCadena.Contains("mysql"))
      {
        return TipoBD.MySql;
      }
      if (vCadena.Contains("sqlite"))
      {
        return TipoBD.SQLite;
      }
      if (vCadena.Contains("informix"))
      {
        return TipoBD.Informix;
      }
      if (vCadena.Contains("firebird"))
      {
        return TipoBD.Firebird;
      }
      if (vCadena.Contains(".mdb"))
      {
        return TipoBD.MDB;
      }
      if (vCadena.Contains("access"))
      {
        return TipoBD.ACCESS;
      }
      return TipoBD.Odbc;
    }

    /// <summary>
    /// Drops every entry kept from the origin pOrigen.
    /// </summary>
    public void BorrarBuffer(string pOrigen)
    {
      lock (gBuffer)
      {
        gBuffer.Remove(pOrigen);
      }
    }

    /// <summary>
    /// Number of values the cache holds: the rows of each list kept, one for any other value.
    /// </summary>
    public long GetBufferSize()
    {
      long vTamanio = 0;
      lock (gBuffer)
      {
        foreach (Dictionary<string, object> vOrigen in gBuffer.Values)
        {
          foreach (object vValor in vOrigen.Values)
          {
            ICollection vLista = vValor as ICollection;
            vTamanio += vLista == null ? 1 : vLista.Count;
          }
        }
      }
      return vTamanio;
    }

    private T Obtener<T>(string pOrigen, string pEmpresa, string pClave, Func<T> pCargar)
    {
      string vClave = pEmpresa + "|" + pClave;
      lock (gBuffer)
      {
        Dictionary<string, object> vOrigen;
        if (!gBuffer.TryGetValue(pOrigen, out vOrigen))
        {
          vOrigen = new Dictionary<string, object>();
          gBuffer.Add(pOrigen, vOrigen);
        }
        object vValor;
        if (!vOrigen.TryGetValue(vClave, out vValor))
        {
          vValor = pCargar();
          vOrigen.Add(vClave, vValor);
        }
        return (T)vValor;
      }
    }
  }
}
