using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Odbc;
using System.Linq;
using DALDataObject;
using DALDataObjectEspecificos;
using PSIGContracts;

namespace Utils
{
  /// <summary>
  /// Data-permission check. The system database holds the rules in permisos_datos(empresa, entidad,
  /// accion, valor): each row denies that value of the entity to the company; a blank valor
  /// denies every value. It is reached through the Seven system context under TipoBD.Seven and
  /// through the system ODBC connection string otherwise.
  /// </summary>
  public class ComponenteValidacion
  {
    private const string gConsulta = "SELECT valor FROM permisos_datos WHERE empresa = {0} AND entidad = {1} AND accion = {2}";

    private static readonly Dictionary<TipoBD, ComponenteValidacion> gInstancias = new Dictionary<TipoBD, ComponenteValidacion>();
    private static readonly Dictionary<string, OdbcConnection> gConexiones = new Dictionary<string, OdbcConnection>();

    private ComponenteValidacion() { }

    public static ComponenteValidacion GetInstance(TipoBD pTipoBD)
    {
      lock (gInstancias)
      {
        ComponenteValidacion vInstancia;
        if (!gInstancias.TryGetValue(pTipoBD, out vInstancia))
        {
          vInstancia = new ComponenteValidacion();
          gInstancias.Add(pTipoBD, vInstancia);
        }
        return vInstancia;
      }
    }

    /// <summary>
    /// Whether the caller's company may do pAccion on value pValor of entity pEntidad. pValor is a
    /// value, a list of values (all must be allowed), a deposit or a formula term; "" asks for the
    /// whole entity.
    /// </summary>
    public bool ValidarPermisoDato(DatosLlamada pDatosLlamada, string pEntidad, string pAccion, object pValor, TipoBD pTipoBD,
      string pConnStrSistemaSeven, DbContext pContextoSevenSistema)
    {
      List<string> vDenegados = GetDenegados(pDatosLlamada.Empresa, pEntidad, pAccion, pTipoBD, pConnStrSistemaSeven, pContextoSevenSistema);
      if (vDenegados.Count == 0)
      {
        return true;
      }
      if (vDenegados.Contains(""))
      {
        return false;
      }
      return GetValores(pValor).All(vValor => vValor != "" && !vDenegados.Contains(vValor));
    }

    private static IEnumerable<string> GetValores(object pValor)
    {
      if (pValor is TerminoClass)
      {
        return new[] { ((TerminoClass)pValor).Termino.Trim() };
      }
      if (pValor is IEnumerable && !(pValor is string))
      {
        return ((IEnumerable)pValor).Cast<object>().SelectMany(GetValores).ToList();
      }
      return new[] { (pValor == null ? "" : pValor.ToString()).Trim() };
    }

    private List<string> GetDenegados(string pEmpresa, string pEntidad, string pAccion, TipoBD pTipoBD, string pConnStrSistemaSeven, DbContext pContextoSevenSistema)
    {
      if (pTipoBD == TipoBD.Seven && pContextoSevenSistema != null)
      {
        return pContextoSevenSistema.Database.SqlQuery<string>(string.Format(gConsulta, "@p0", "@p1", "@p2"), pEmpresa, pEntidad, pAccion)
          .ToList().Select(v => (v ?? "").Trim()).ToList();
      }
      if (string.IsNullOrEmpty(pConnStrSistemaSeven))
      {
        return new List<string>();
      }
      lock (gConexiones)
      {
        OdbcConnection vConexion;
        if (!gConexiones.TryGetValue(pConnStrSistemaSeven, out vConexion))
        {
          vConexion = new OdbcConnection(pConnStrSistemaSeven);
          vConexion.Open();
          gConexiones.Add(pConnStrSistemaSeven, vConexion);
        }
        List<string> vDenegados = new List<string>();
        using (OdbcCommand vComando = new OdbcCommand(string.Format(gConsulta, "?", "?", "?"), vConexion))
        {
          vComando.Parameters.AddWithValue("@empresa", pEmpresa ?? "");
          vComando.Parameters.AddWithValue("@entidad", pEntidad);
          vComando.Parameters.AddWithValue("@accion", pAccion);
          using (OdbcDataReader vLector = vComando.ExecuteReader())
          {
            while (vLector.Read())
            {
              vDenegados.Add(Util.GetStr(vLector, "valor"));
            }
          }
        }
        return vDenegados;
      }
    }
  }
}
