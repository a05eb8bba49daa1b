using System;
using ConnectionUtils;
using DALDataObjectEspecificos;

// Connects through the PSIG_ODBC setting, asks the cache for the database type and splits a formula.
string vCadena = Environment.GetEnvironmentVariable("PSIG_ODBC")
  ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=psig;Uid=psig;Pwd=psig;";
ConnectionClass vConexion = new ConnectionClass(vCadena);
Console.WriteLine("Tipo de base: " + BufferPSIG.Instance(true, true).GetTipoBD(vConexion, "01", false));
foreach (TerminoClass vTermino in TerminosDeFormula.GetTerminos("ACT-PAS+RES"))
{
  Console.WriteLine((vTermino.Signo > 0 ? "+" : "-") + vTermino.Termino);
}
