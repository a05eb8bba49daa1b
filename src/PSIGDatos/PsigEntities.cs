// Contexto EF6 de la base de la empresa: hace de servidor Seven, sobre SQLite.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;

namespace PSIGDatos
{
  /// <summary>
  /// Tablas de la empresa que lee DALSaldosContables cuando TipoBD es Seven. Cada tabla se llama
  /// como su clase y tiene su clave natural; no hay inicializador ni migraciones.
  /// </summary>
  [DbConfigurationType(typeof(ConfiguracionSeven))]
  public class PsigEntities : DbContext
  {
    /// <summary>
    /// Contexto sobre una conexión SQLite nueva de pConnectionString, que el contexto cierra.
    /// </summary>
    public PsigEntities(string pConnectionString)
      : base(new SQLiteConnection(pConnectionString), true)
    {
    }

    /// <summary>
    /// Contexto sobre pConexion; pEsDuenio indica si el contexto la cierra al liberarse.
    /// </summary>
    public PsigEntities(DbConnection pConexion, bool pEsDuenio)
      : base(pConexion, pEsDuenio)
    {
    }

    public DbSet<mayor> mayor { get; set; }
    public DbSet<codigos_por_grupo> codigos_por_grupo { get; set; }
    public DbSet<saldos_por_mes> saldos_por_mes { get; set; }
    public DbSet<tabmestk_saldos_por_mes> tabmestk_saldos_por_mes { get; set; }
    public DbSet<estados_de_cuentas> estados_de_cuentas { get; set; }
    public DbSet<estados_de_cuentas_vistas> estados_de_cuentas_vistas { get; set; }

    protected override void OnModelCreating(DbModelBuilder pModelo)
    {
      pModelo.Conventions.Remove<PluralizingTableNameConvention>();
      pModelo.Properties<decimal>().Configure(v => v.HasPrecision(15, 4));

      pModelo.Entity<mayor>().ToTable("mayor")
        .HasKey(v => new { v.rubro, v.fecha, v.tipo, v.dbcr, v.asiento, v.diario, v.lote, v.dife });
      pModelo.Entity<codigos_por_grupo>().ToTable("codigos_por_grupo")
        .HasKey(v => new { v.grupo, v.codigo });
      pModelo.Entity<saldos_por_mes>().ToTable("saldos_por_mes")
        .HasKey(v => new { v.mes, v.puntero, v.concepto, v.ajuste });
      pModelo.Entity<tabmestk_saldos_por_mes>().ToTable("tabmestk_saldos_por_mes")
        .HasKey(v => new { v.mes, v.puntero, v.concepto, v.ajuste });
      pModelo.Entity<estados_de_cuentas>().ToTable("estados_de_cuentas")
        .HasKey(v => new { v.rubro, v.fecha, v.tipo, v.dbcr, v.asiento, v.diario, v.lote, v.dife });
      pModelo.Entity<estados_de_cuentas_vistas>().ToTable("estados_de_cuentas_vistas")
        .HasKey(v => new { v.rubro, v.fecha, v.tipo, v.dbcr, v.asiento, v.diario, v.lote, v.dife, v.vista });
    }
  }
}
