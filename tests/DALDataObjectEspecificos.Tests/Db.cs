using System;
using ConnectionUtils;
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
  }
}
