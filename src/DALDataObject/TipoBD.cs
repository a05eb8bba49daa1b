namespace DALDataObject
{
  /// <summary>
  /// Database engine kind. Each engine carries every spelling the callers use, as aliases of one value.
  /// </summary>
  public enum TipoBD
  {
    NADA = 0,
    ACCESS = 1,
    Access = ACCESS,
    MSAccess = ACCESS,
    MDB = 2,
    SqlServer = 3,
    SQLServer = SqlServer,
    Sqlserver = SqlServer,
    MSSQLSERVER = SqlServer,
    MySql = 4,
    MYSQL = MySql,
    SQLite = 5,
    SQLITE = SQLite,
    Firebird = 6,
    Odbc = 7,
    Informix = 8,
    PostgreSql = 9,
    Seven = 10
  }
}
