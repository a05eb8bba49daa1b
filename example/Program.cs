/*
 * Top-level sample that opens one ConnectionClass and reuses its ODBC connection for every step,
 * then prints the cached engine kind, each signed term of a formula and the name of a stored code.
 */
using System;
using System.Data.Odbc;
using ConnectionUtils;
using DALDataObjectEspecificos;
using DBClases;
using PSIGContracts;

// Connects through the PSIG_ODBC setting, asks the cache for the database type, splits a formula,
// then stores a sample code and reads it back through DALDatosEntidades.GetCodigo.
string vCadena = Environment.GetEnvironmentVariable("PSIG_ODBC")
  ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=psig;Uid=psig;Pwd=psig;";
ConnectionClass vConexion = new ConnectionClass(vCadena);
Console.WriteLine("Tipo de base: " + BufferPSIG.Instance(true, true).GetTipoBD(vConexion, "01", false));
foreach (TerminoClass vTermino in TerminosDeFormula.GetTerminos("ACT-PAS+RES"))
{
  Console.WriteLine((vTermino.Signo > 0 ? "+" : "-") + vTermino.Termino);
}

// The delete runs before the insert so that a rerun of the sample starts from no EJ001 row.
Ejecutar(vConexion, "DELETE FROM codigos WHERE codigo = ?", "EJ001");
Ejecutar(vConexion, "INSERT INTO codigos (codigo, nombre) VALUES (?, ?)", "EJ001", "Cliente de ejemplo");
bool vPermiso;
DBCodigo vCodigo = new DALDatosEntidades(vConexion.TipoBaseDatos).GetCodigo("EJ001", vConexion,
  new DatosLlamada() { Empresa = "01", EsLocalLlamada = true }, out vPermiso);
Console.WriteLine("Codigo EJ001: " + (vPermiso ? vCodigo.Nombre.Value : "sin permiso"));

static void Ejecutar(ConnectionClass pConexion, string pSql, params object[] pValores)
{
  using (OdbcCommand vComando = new OdbcCommand(pSql, pConexion.OdbcConn))
  {
    foreach (object vValor in pValores)
    {
      // OdbcCommand binds parameters by position, so the generated names @p0, @p1 are only labels
      // and pValores must follow the order of the ? markers.
      vComando.Parameters.AddWithValue("@p" + vComando.Parameters.Count, vValor);
    }
    vComando.ExecuteNonQuery();
  }
}
