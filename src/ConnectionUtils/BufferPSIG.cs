/*
 * Keeps two lazily created singletons, one for local and one for remote calls, each holding a
 * two-level cache of origin, then company plus key, mapped to a loaded value. Every cached read
 * goes through Obtener, which loads a value through a delegate only on the first request for its
 * key. The typed getters pass column and value pairs to Leer, which turns them into a
 * parameterised SELECT on the caller's connection. Separately, EjecutarSentencia and
 * CerrarConexiones track extra connections by connection string, so CerrarConexiones has to be
 * called once the returned readers are no longer used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using DALDataObject;
using DBClases;

namespace ConnectionUtils
{
  /// <summary>
  /// Process-wide cache of master and configuration rows, one instance for local calls and one
  /// for remote ones. Entries are kept by origin (the table they come from), company and key until
  /// BorrarBuffer drops their origin.
  /// </summary>
  public class BufferPSIG
  {
    /// <summary>
    /// Null until Instance is called with pCrear true.
    /// </summary>
    private static BufferPSIG gLocal;
    private static BufferPSIG gRemoto;
    /// <summary>
    /// Guards creation of both singletons, so two threads never build two instances of the same
    /// kind.
    /// </summary>
    private static readonly object gBloqueo = new object();

    /// <summary>
    /// Origin (a table name, or "TipoBD") maps to keys of the form empresa|filters, and each key
    /// maps to a List of rows or a TipoBD; the dictionary is locked on itself.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, object>> gBuffer = new Dictionary<string, Dictionary<string, object>>();
    /// <summary>
    /// A list per connection string, because several EjecutarSentencia calls with the same string
    /// each open their own connection.
    /// </summary>
    private readonly Dictionary<string, List<OdbcConnection>> gConexiones = new Dictionary<string, List<OdbcConnection>>();

    /// <summary>
    /// Static, so the local and remote instances share one row copier.
    /// </summary>
    private static readonly UtilDAL gUtilDAL = new UtilDAL();

    /// <summary>
    /// Private, so Instance is the only way to obtain a cache.
    /// </summary>
    private BufferPSIG() { }

    /// <summary>
    /// Shared instance for local (pEsLocal) or remote calls; created on first use when pCrear.
    /// </summary>
    public static BufferPSIG Instance(bool pEsLocal, bool pCrear)
    {
      lock (gBloqueo)
      {
        // When pCrear is false and the requested instance was never created, null is returned and
        // the caller must check for it.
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
        // A refresh drops the engine kind of every company, not only pEmpresa.
        BorrarBuffer("TipoBD");
      }
      // The key is the company with an empty suffix, so company "01" is kept under "01|".
      return Obtener("TipoBD", pEmpresa, "", () =>
      {
        // NADA means the connection did not yet know its engine; otherwise its own kind wins,
        // which for a Seven connection is Seven.
        if (pConnectionClass.TipoBaseDatos != TipoBD.NADA)
        {
          return pConnectionClass.TipoBaseDatos;
        }
        // The driver name is appended so that a string naming only a data source can still match
        // by driver.
        return GetTipoBDDiagnosticos(pConnectionClass.OdbcConn.ConnectionString + ";" + pConnectionClass.OdbcConn.Driver);
      });
    }

    /// <summary>
    /// Engine kind named by a connection string (its driver or data source).
    /// </summary>
    public TipoBD GetTipoBDDiagnosticos(string pConnectionString)
    {
      // A null string reads as empty and so falls through to Odbc.
      string vCadena = (pConnectionString ?? "").ToLowerInvariant();
      // The first matching test wins, so the order of these checks decides ambiguous strings.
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
      // Checked before "access": a string holding "microsoft access driver (*.mdb)" contains
      // ".mdb" and yields MDB, not ACCESS.
      if (vCadena.Contains(".mdb"))
      {
        return TipoBD.MDB;
      }
      if (vCadena.Contains("access"))
      {
        return TipoBD.ACCESS;
      }
      // Nothing recognised falls back to plain ODBC.
      return TipoBD.Odbc;
    }

    /// <summary>
    /// Runs pSql on a connection of its own to pConnectionString and returns the open reader; the
    /// connection stays open until CerrarConexiones.
    /// </summary>
    public DbDataReader EjecutarSentencia(string pConnectionString, string pSql)
    {
      // A new connection of its own, not the caller's, because the returned reader needs it to
      // stay open after this method returns.
      OdbcConnection vConexion = new OdbcConnection(pConnectionString);
      vConexion.Open();
      lock (gConexiones)
      {
        List<OdbcConnection> vLista;
        if (!gConexiones.TryGetValue(pConnectionString, out vLista))
        {
          vLista = new List<OdbcConnection>();
          gConexiones.Add(pConnectionString, vLista);
        }
        vLista.Add(vConexion);
      }
      // Closing the reader does not close its connection; only CerrarConexiones releases it.
      return new OdbcCommand(pSql, vConexion).ExecuteReader();
    }

    /// <summary>
    /// Closes the connections EjecutarSentencia opened to pConnectionString.
    /// </summary>
    public void CerrarConexiones(string pConnectionString)
    {
      List<OdbcConnection> vLista;
      lock (gConexiones)
      {
        // The entry is removed under the lock and the connections are disposed outside it, so
        // other strings are not blocked while they close.
        if (!gConexiones.TryGetValue(pConnectionString, out vLista))
        {
          // An unknown string, or one already closed, does nothing.
          return;
        }
        gConexiones.Remove(pConnectionString);
      }
      foreach (OdbcConnection vConexion in vLista)
      {
        // Any reader still open on one of these connections becomes unusable from here on.
        vConexion.Dispose();
      }
    }

    /// <summary>
    /// Drops every entry kept from the origin pOrigen.
    /// </summary>
    public void BorrarBuffer(string pOrigen)
    {
      lock (gBuffer)
      {
        // Removing an absent origin is a no-op; the next Obtener for that origin reloads from the
        // database.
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
            // Example: origin TipoBD with one entry and a codes origin with one list of three rows
            // count 1 + 3 = 4, since a boxed TipoBD is not an ICollection.
            ICollection vLista = vValor as ICollection;
            vTamanio += vLista == null ? 1 : vLista.Count;
          }
        }
      }
      return vTamanio;
    }

    public List<DBPlan_de_Cuentas_Vistas> GetPlan_de_Cuenta_Vistas(string pRubro, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBPlan_de_Cuentas_Vistas(pConn.TipoBaseDatos), "rubro", pRubro);
    }

    public List<DBLista_Precios> GetLisPre(string pLista, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBLista_Precios(pConn.TipoBaseDatos), "lista", pLista);
    }

    public List<DBRubro> GetPlan_de_Cuenta(string pRubro, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBRubro(pConn.TipoBaseDatos), "rubro", pRubro);
    }

    public List<DBCodigo> GetCodigo(string pCodigo, ConnectionClass pConn, string pEmpresa)
    {
      // GetCodigo("EJ001", conn, "01") is cached under the key "01|codigo|EJ001"; an empty code
      // drops the filter and caches the whole table under "01|codigo|".
      return Leer(pConn, pEmpresa, () => new DBCodigo(pConn.TipoBaseDatos), "codigo", pCodigo);
    }

    public List<DBBase> GetBase(string pBase, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBBase(pConn.TipoBaseDatos), "base", pBase);
    }

    public List<DBArticulo> GetArticulo(string pArticulo, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBArticulo(pConn.TipoBaseDatos), "articulo", pArticulo);
    }

    public List<DBFamilia> GetFamilia(string pFamilia, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBFamilia(pConn.TipoBaseDatos), "familia", pFamilia);
    }

    public List<DBParamDoc> GetParamDoc(string pTipoDoc, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParamDoc(pConn.TipoBaseDatos), "tipodoc", pTipoDoc);
    }

    public List<DBCuentas_Auxiliares> GetCuentaAuxiliar(string pCuenta, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBCuentas_Auxiliares(pConn.TipoBaseDatos), "cuenta", pCuenta);
    }

    public List<DBAnalisis_Estad> GetEstadistica(string pAnalisis, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBAnalisis_Estad(pConn.TipoBaseDatos), "analisis", pAnalisis);
    }

    public List<DBMoneda> GetMoneda(string pMoneda, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBMoneda(pConn.TipoBaseDatos), "moneda", pMoneda);
    }

    /// <summary>
    /// The company's system parameters (the first row of their table).
    /// </summary>
    public DBParam_Sistema GetParamSys(ConnectionClass pConn, string pEmpresa)
    {
      // Without filters the key is just the company; FirstOrDefault gives null when the table is
      // empty.
      return Leer(pConn, pEmpresa, () => new DBParam_Sistema()).FirstOrDefault();
    }

    /// <summary>
    /// The company's control parameters (the first row of their table).
    /// </summary>
    public DBParam_Control GetParamControl(ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParam_Control(pConn.TipoBaseDatos)).FirstOrDefault();
    }

    public List<DBCodigos_Atributos> GetCodigos_AtributosCodigos(string pCodigo, int pNumAtributo, ConnectionClass pConn, string pEmpresa)
    {
      // An int filter is never empty, so position 0 still adds "posicion = ?" with the value 0.
      return Leer(pConn, pEmpresa, () => new DBCodigos_Atributos(pConn.TipoBaseDatos), "codigo", pCodigo, "posicion", pNumAtributo);
    }

    public List<DBCodigos_Vinculos> GetVinculosAdicionalesCodigos(string pCodigo, int pNumAtributo, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBCodigos_Vinculos(pConn.TipoBaseDatos), "codigo", pCodigo, "posicion", pNumAtributo);
    }

    public List<DBArticulos_Atributos> GetCodigos_AtributosArticulos(string pArticulo, int pNumAtributo, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBArticulos_Atributos(pConn.TipoBaseDatos), "articulo", pArticulo, "posicion", pNumAtributo);
    }

    public List<DBArticulos_Vinculos> GetVinculosAdicionalesArticulos(string pArticulo, int pNumAtributo, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBArticulos_Vinculos(pConn.TipoBaseDatos), "articulo", pArticulo, "posicion", pNumAtributo);
    }

    public List<DBArticulos_Unids> GetUnidadesArticulos(string pArticulo, int pNumUnidad, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBArticulos_Unids(pConn.TipoBaseDatos), "articulo", pArticulo, "posicion", pNumUnidad);
    }

    public List<DBCodigos_Cfg> GetCodigos_Atributos(ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBCodigos_Cfg(pConn.TipoBaseDatos));
    }

    public List<DBParam_Adic_Codigos> GetVinculosAdicionales(ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParam_Adic_Codigos(pConn.TipoBaseDatos));
    }

    public List<DBParstk_Atributos> GetArticulos_Atributos(ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParstk_Atributos(pConn.TipoBaseDatos));
    }

    public List<DBParstk_Adic> GetArticulosAdicionales(ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParstk_Adic(pConn.TipoBaseDatos));
    }

    /// <summary>
    /// The stock parameters; they do not depend on the company.
    /// </summary>
    public List<DBParstk> GetParStk(ConnectionClass pConn)
    {
      // The empty company gives the key "|", one entry shared by every company.
      return Leer(pConn, "", () => new DBParstk(pConn.TipoBaseDatos));
    }

    public List<DBParam_Capitulos> GetParam_Capitulos(string pCapitulo, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBParam_Capitulos(pConn.TipoBaseDatos), "capitulo", pCapitulo);
    }

    /// <summary>
    /// Balances of a rubro by view; pCodigo lists the view's codes by position (codigo1, codigo2,
    /// ...), an empty position takes any code.
    /// </summary>
    public List<DBSaldos_por_Vistas> GetSaldos_por_Vista(string pRubro, string pVista, string pCodigo, ConnectionClass pConn, string pEmpresa)
    {
      // Column and value pairs for Leer, which skips any pair whose value is empty.
      List<object> vFiltros = new List<object>() { "rubro", pRubro, "vista", pVista };
      List<string> vCodigos = Utils.UtilStr.GetListFromString(pCodigo, ',');
      for (int i = 0; i < vCodigos.Count; i++)
      {
        // List entry i filters column codigo(i+1), trimmed, so the first entry filters codigo1 and
        // the second codigo2.
        vFiltros.Add("codigo" + (i + 1));
        vFiltros.Add(vCodigos[i].Trim());
      }
      return Leer(pConn, pEmpresa, () => new DBSaldos_por_Vistas(pConn.TipoBaseDatos), vFiltros.ToArray());
    }

    public List<DBSaldos_por_Codigo> GetSaldos_por_Codigo(string pCodigo, string pRubro, ConnectionClass pConn, string pEmpresa)
    {
      return Leer(pConn, pEmpresa, () => new DBSaldos_por_Codigo(pConn.TipoBaseDatos), "codigo", pCodigo, "rubro", pRubro);
    }

    /// <summary>
    /// Rows of the table of pCrear whose columns equal the given values (column, value, column,
    /// value, ...); an empty value does not filter. Kept under the table's name until it is dropped.
    /// </summary>
    private List<T> Leer<T>(ConnectionClass pConn, string pEmpresa, Func<T> pCrear, params object[] pFiltros) where T : DBDataObject
    {
      // This throwaway instance only supplies TableName; the same factory builds one object per
      // row later on.
      T vObjeto = pCrear();
      // Example: ("codigo", "EJ001", "posicion", 2) gives "codigo|EJ001|posicion|2", and a null
      // value joins as empty text.
      string vClave = string.Join("|", pFiltros);
      // The origin is the table name, so BorrarBuffer with that name drops every company and
      // filter cached for the table.
      return Obtener(vObjeto.TableName, pEmpresa, vClave, () =>
      {
        List<T> vLista = new List<T>();
        // Runs on the caller's open connection; pEmpresa only separates cache entries and never
        // enters the SQL.
        using (OdbcCommand vComando = new OdbcCommand("", pConn.OdbcConn))
        {
          List<string> vCondiciones = new List<string>();
          // pFiltros must hold whole pairs: even positions are column names and odd positions
          // their values.
          for (int i = 0; i < pFiltros.Length; i += 2)
          {
            if (pFiltros[i + 1] != null && pFiltros[i + 1].ToString() != "")
            {
              vCondiciones.Add(pFiltros[i] + " = ?");
              // Conditions and parameters are appended in the same loop, so each ? lines up with
              // its positional ODBC parameter.
              vComando.Parameters.AddWithValue("@" + pFiltros[i], pFiltros[i + 1]);
            }
          }
          // Example result: SELECT * FROM t WHERE codigo = ? AND posicion = ?, with no WHERE at
          // all when every value is empty.
          vComando.CommandText = "SELECT * FROM " + vObjeto.TableName
            + (vCondiciones.Count == 0 ? "" : " WHERE " + string.Join(" AND ", vCondiciones));
          using (OdbcDataReader vLector = vComando.ExecuteReader())
          {
            while (vLector.Read())
            {
              // A fresh object per row, so no two rows share field instances.
              T vFila = pCrear();
              // Columns are matched to the lowercased field names ignoring case; a column the
              // object lacks is skipped and a missing one leaves the field at its default.
              gUtilDAL.AsignarPropiedades(vFila.Properties, vLector);
              vLista.Add(vFila);
            }
          }
        }
        return vLista;
      });
    }

    /// <summary>
    /// The loader runs while gBuffer is locked, so concurrent callers of this instance wait for it;
    /// if it throws, nothing is stored and the next call retries.
    /// </summary>
    private T Obtener<T>(string pOrigen, string pEmpresa, string pClave, Func<T> pCargar)
    {
      // Example: company "01" and key "codigo|EJ001" give "01|codigo|EJ001".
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
          // The loaded object itself is stored and handed to every later caller, so a change one
          // caller makes to a cached list is seen by all.
          vOrigen.Add(vClave, vValor);
        }
        // A given origin and key must always be read with the same T, or this cast throws.
        return (T)vValor;
      }
    }
  }
}
