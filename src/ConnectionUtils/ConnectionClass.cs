using System.Data.Entity;
using System.Data.Odbc;

namespace ConnectionUtils
{
  /// <summary>
  /// Connection bundle handed to every DAL method: the open ODBC connection, the engine kind, the
  /// system database of the data permissions and, for a Seven company, its two EF contexts.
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

    /// <summary>
    /// Seven company: the master rows (BufferPSIG) still come through the ODBC connection of
    /// pConnectionString, the company tables through the EF context of pConnStrEmpresaSeven and the
    /// data permissions through the EF context of pConnStrSistemaSeven. The caller reads the three
    /// strings from its settings.
    /// </summary>
    public ConnectionClass(string pConnectionString, string pConnStrEmpresaSeven, string pConnStrSistemaSeven)
      : this(pConnectionString)
    {
      TipoBaseDatos = DALDataObject.TipoBD.Seven;
      ConnectionStringSistemaSeven = pConnStrSistemaSeven;
      ContextoSevenSistema = PSIGDatos.BaseSeven.CrearContextoSistema(pConnStrSistemaSeven);
      ContextoSevenEmpresa = new PSIGDatos.PsigEntities(pConnStrEmpresaSeven);
    }
  }
}
