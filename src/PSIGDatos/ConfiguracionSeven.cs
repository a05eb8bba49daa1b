// Configuración EF6 en código de los contextos que hacen de servidor Seven, sobre SQLite (proveedor y fábricas).
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace PSIGDatos
{
  /// <summary>
  /// Registra el proveedor SQLite de EF6 sin archivo de configuración, y quita los inicializadores:
  /// las bases ya existen. La toma PsigEntities por su atributo; un DbContext simple (el del
  /// sistema) la necesita registrada antes (BaseSeven.Registrar).
  /// </summary>
  public class ConfiguracionSeven : DbConfiguration
  {
    public ConfiguracionSeven()
    {
      SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
      SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
      SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
      SetDatabaseInitializer<PsigEntities>(null);
      SetDatabaseInitializer<DbContext>(null);
    }
  }
}
