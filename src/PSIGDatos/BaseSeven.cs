// Preparación de las bases SQLite que hacen de servidor Seven: registro del proveedor, esquema y contexto del sistema.
using System.Data.Entity;
using System.Data.SQLite;

namespace PSIGDatos
{
  public static class BaseSeven
  {
    private static readonly object gCandado = new object();
    private static bool gRegistrada;

    /// <summary>
    /// Fija ConfiguracionSeven como configuración de EF6 del proceso. Debe correr antes del primer
    /// uso de EF con un DbContext simple; con PsigEntities no hace falta (lo toma de su atributo).
    /// </summary>
    public static void Registrar()
    {
      lock (gCandado)
      {
        if (!gRegistrada)
        {
          DbConfiguration.SetConfiguration(new ConfiguracionSeven());
          gRegistrada = true;
        }
      }
    }

    /// <summary>
    /// Abre (o crea) la base SQLite de pConnectionString y ejecuta en ella pSql, el texto de
    /// db/schema_seven.sql.
    /// </summary>
    public static void CrearBase(string pConnectionString, string pSql)
    {
      using (SQLiteConnection vConexion = new SQLiteConnection(pConnectionString))
      {
        vConexion.Open();
        using (SQLiteCommand vComando = new SQLiteCommand(pSql, vConexion))
        {
          vComando.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Contexto de la base del sistema (permisos_datos), dueño de su conexión SQLite.
    /// </summary>
    public static DbContext CrearContextoSistema(string pConnectionString)
    {
      Registrar();
      return new DbContext(new SQLiteConnection(pConnectionString), true);
    }
  }
}
