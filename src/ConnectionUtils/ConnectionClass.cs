using System.Data.Entity;
using System.Data.Odbc;

namespace ConnectionUtils
{
  /// <summary>
  /// Connection bundle handed to every DAL method: the open ODBC connection, the engine kind and
  /// the system database of the data permissions.
  /// </summary>
  public class ConnectionClass
  {
    public DALDataObject.TipoBD TipoBaseDatos { get; set; }

    public OdbcConnection OdbcConn { get; set; }

    public string ConnectionStringSistemaSeven { get; set; }

    public DbContext ContextoSevenSistema { get; set; }

    public PSIGDatos.PsigEntities ContextoSevenEmpresa { get; set; }

    public ConnectionClass() { }

    /// <summary>
    /// Opens the ODBC connection of pConnectionString and takes the engine kind from it. The
    /// system database (data permissions) is the same one unless the caller sets another.
    /// </summary>
    public ConnectionClass(string pConnectionString)
    {
      OdbcConn = new OdbcConnection(pConnectionString);
      OdbcConn.Open();
      TipoBaseDatos = BufferPSIG.Instance(true, true).GetTipoBDDiagnosticos(pConnectionString);
      ConnectionStringSistemaSeven = pConnectionString;
    }
  }
}
