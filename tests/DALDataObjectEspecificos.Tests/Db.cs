using System;
using System.Data.Odbc;
using ConnectionUtils;
using PSIGContracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALDataObjectEspecificos.Tests
{
  /// <summary>
  /// The test database: the connection string comes from the PSIG_ODBC setting.
  /// </summary>
  public static class Db
  {
    public static readonly string Cadena = Environment.GetEnvironmentVariable("PSIG_ODBC")
      ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=psig;Uid=psig;Pwd=psig;";

    public static ConnectionClass Conectar()
    {
      return new ConnectionClass(Cadena);
    }

    /// <summary>
    /// A caller of company pEmpresa; each test takes its own company, so cached rows and
    /// permission rules of other tests do not reach it.
    /// </summary>
    public static DatosLlamada Llamada(string pEmpresa)
    {
      return new DatosLlamada() { Empresa = pEmpresa, EsLocalLlamada = true };
    }

    /// <summary>
    /// Runs each statement on a connection of its own.
    /// </summary>
    public static void Ejecutar(params string[] pSentencias)
    {
      using (OdbcConnection vConexion = new OdbcConnection(Cadena))
      {
        vConexion.Open();
        foreach (string vSentencia in pSentencias)
        {
          using (OdbcCommand vComando = new OdbcCommand(vSentencia, vConexion))
          {
            vComando.ExecuteNonQuery();
          }
        }
      }
    }
  }
}
