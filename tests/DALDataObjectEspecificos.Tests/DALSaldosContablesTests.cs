/*
 * Tests DALSaldosContables against a PostgreSQL database reached through Db. Several queries are
 * also run against two SQLite files built from db/schema_seven.sql, which stand for the Seven
 * company and system bases. Each test first deletes and then re-inserts its own rows, marked by a
 * prefix such as S1 or a pointer such as 41, so runs can repeat on a shared database. Where
 * EjecutarAmbas puts the same rows in both stores, the method runs once over each connection and
 * the results are compared through Cifras. The SQLite files are built once, when the static fields
 * are initialized, before any test uses them.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ConnectionUtils;
using DALDataObject;
using PSIGContracts;
using PSIGDatos;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALSaldosContablesTests
  {
    /// <summary>
    /// One DAL instance for PostgreSQL is shared by every test, and each call receives its
    /// connection as an argument.
    /// </summary>
    private static readonly DALSaldosContables gDal = new DALSaldosContables(TipoBD.PostgreSql);

    // The two SQLite files that stand in for the Seven server, under the test output.
    private static readonly string gEmpresaSeven = CrearSeven("empresa");
    /// <summary>
    /// Static initializers run in textual order, so the company file is built before the system
    /// file. Both exist before the first test runs.
    /// </summary>
    private static readonly string gSistemaSeven = CrearSeven("sistema");

    /// <summary>
    /// Builds a SQLite file named pNombre.db under a seven folder in the test output and returns
    /// its connection string. The schema script is located by walking up from the output directory
    /// until a db/schema_seven.sql is found, and BaseSeven.CrearBase applies it to the file.
    /// </summary>
    private static string CrearSeven(string pNombre)
    {
      string vCarpeta = Path.Combine(AppContext.BaseDirectory, "seven");
      Directory.CreateDirectory(vCarpeta);
      string vCadena = "Data Source=" + Path.Combine(vCarpeta, pNombre + ".db") + ";";
      string vDir = AppContext.BaseDirectory;
      while (!File.Exists(Path.Combine(vDir, "db", "schema_seven.sql")))
      {
        // BaseDirectory ends with a separator, and GetDirectoryName of such a path returns the
        // same directory. Trimming the separator first makes each step move to the parent.
        vDir = Path.GetDirectoryName(vDir.TrimEnd(Path.DirectorySeparatorChar));
      }
      BaseSeven.CrearBase(vCadena, File.ReadAllText(Path.Combine(vDir, "db", "schema_seven.sql")));
      return vCadena;
    }

    /// <summary>
    /// Combines the ODBC string from Db with both SQLite strings, so code under test can reach
    /// PostgreSQL and the two Seven files from one ConnectionClass.
    /// </summary>
    private static ConnectionClass ConectarSeven()
    {
      return new ConnectionClass(Db.Cadena, gEmpresaSeven, gSistemaSeven);
    }

    /// <summary>
    /// Runs the statements in order on one connection, without a transaction, so a failing
    /// statement leaves the earlier ones applied.
    /// </summary>
    private static void EjecutarSeven(string pCadena, params string[] pSentencias)
    {
      using (SQLiteConnection vConexion = new SQLiteConnection(pCadena))
      {
        vConexion.Open();
        foreach (string vSentencia in pSentencias)
        {
          using (SQLiteCommand vComando = new SQLiteCommand(vSentencia, vConexion))
          {
            vComando.ExecuteNonQuery();
          }
        }
      }
    }

    // The same rows in PostgreSQL and in the Seven company base.
    private static void EjecutarAmbas(params string[] pSentencias)
    {
      // PostgreSQL is written first, then the Seven company file; the system file is not touched
      // here.
      Db.Ejecutar(pSentencias);
      EjecutarSeven(gEmpresaSeven, pSentencias);
    }

    /// <summary>
    /// Flattens the six amounts in a fixed order (Creditos, Debitos, SaldoFinal, SaldoInicial,
    /// AjusteDebe, AjusteHaber), each as MN/MR/TR. The invariant culture keeps the decimal point as
    /// '.', so 0.5 prints as "0.5" on any machine.
    /// </summary>
    private static string Cifras(SaldosContablesImportes p)
    {
      return string.Join(" ", new[] { p.Creditos, p.Debitos, p.SaldoFinal, p.SaldoInicial, p.AjusteDebe, p.AjusteHaber }
        .Select(i => FormattableString.Invariant($"{i.ImporteMN}/{i.ImporteMR}/{i.ImporteTR}")));
    }

    [Fact]
    public void S1_CatalogosDelPlanDeCuentas()
    {
      // Rows are removed by the S1 prefix first so earlier runs cannot add duplicates.
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro LIKE 'S1%'", "DELETE FROM bases WHERE base LIKE 'S1%'",
        "DELETE FROM param_capitulos WHERE capitulo LIKE 'S1%'",
        "INSERT INTO plan_de_cuentas (rubro, apertura, puntero) VALUES ('S1A', 'N', 1), ('S1B', 'S', 2)",
        "INSERT INTO bases (base, formula) VALUES ('S1BAS', 'S1A - S1B')",
        "INSERT INTO param_capitulos (capitulo, signo) VALUES ('S1CAP', -1)");
      ConnectionClass vConn = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("S1");

      List<string> vRubros = gDal.GetRubros(vConn, vLlamada).Select(r => r.Rubro).ToList();
      Assert.Contains("S1A", vRubros);
      // S1B has apertura 'S' and S1A has 'N', and only S1A is returned.
      Assert.DoesNotContain("S1B", vRubros);
      // GetBases returns the formula without its spaces, while ObtenerFormula below returns the
      // stored text "S1A - S1B" unchanged.
      Assert.Equal("S1A-S1B", gDal.GetBases(vConn, vLlamada).Single(b => b.Base == "S1BAS").Formula);
      Assert.Equal(-1, gDal.GetCapitulos(vConn, "S1", true).Single(c => c.Capitulo == "S1CAP").Signo);
      Assert.Equal("S1A - S1B", gDal.ObtenerFormula("S1BAS", vConn, "S1", true));
    }

    [Fact]
    public void S2_CodigosYGruposIgualesEnAmbasBases()
    {
      EjecutarAmbas("DELETE FROM codigos_por_grupo WHERE grupo LIKE 'S2%'",
        "INSERT INTO codigos_por_grupo (codigo, grupo) VALUES ('S2C1', 'S2G'), ('S2C2', 'S2G'), ('S2C1', 'S2H')");

      List<string> vOdbc = gDal.ObtenerCodigosGrupo("S2G", Db.Conectar());
      List<string> vSeven = gDal.ObtenerCodigosGrupo("S2G", ConectarSeven());
      // S2C1 is in both groups, but only the S2G rows count here. Both lists are sorted because no
      // order is assumed from either base.
      Assert.Equal(new[] { "S2C1", "S2C2" }, vOdbc.OrderBy(c => c));
      Assert.Equal(vOdbc.OrderBy(c => c), vSeven.OrderBy(c => c));
      Assert.Equal(new[] { "S2G", "S2H" }, gDal.ObtenerGruposCodigo("S2C1", Db.Conectar()).OrderBy(g => g));
    }

    [Fact]
    public void S3_PunterosDeRubroCodigoYVista()
    {
      Db.Ejecutar("DELETE FROM plan_de_cuentas WHERE rubro = 'S3R'", "DELETE FROM saldos_por_codigo WHERE rubro = 'S3R'",
        "DELETE FROM saldos_por_vistas WHERE rubro = 'S3R'",
        "INSERT INTO plan_de_cuentas (rubro, apertura, puntero) VALUES ('S3R', 'N', 31)",
        "INSERT INTO saldos_por_codigo (codigo, rubro, puntero) VALUES ('S3C', 'S3R', 32)",
        "INSERT INTO saldos_por_vistas (rubro, vista, codigo1, codigo2, puntero) VALUES ('S3R', 'S3V', 'S3C', 'X', 33), ('S3R', 'S3V', 'S3C', 'Y', 34)");
      ConnectionClass vConn = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("S3");

      Assert.Equal(new[] { 31 }, gDal.ObtenerPunteroRubro("S3R", vConn, vLlamada).Select(p => p.Value));
      // With an empty vista the pointer comes from saldos_por_codigo, which is 32.
      Assert.Equal(new[] { 32 }, gDal.ObtenerPunteroRubroCodigo("S3C", "S3R", "", vConn, vLlamada).Select(p => p.Value));
      // With a vista, the comma-separated code is matched against codigo1, codigo2 and so on.
      // "S3C,X" therefore selects only the row with pointer 33.
      Assert.Equal(new[] { 33 }, gDal.ObtenerPunteroRubroCodigo("S3C,X", "S3R", "S3V", vConn, vLlamada).Select(p => p.Value));
      // A code with fewer parts than the row's codes leaves the rest unfiltered, so both rows of
      // vista S3V match.
      Assert.Equal(new[] { 33, 34 }, gDal.ObtenerPunteroRubroCodigo("S3C", "S3R", "S3V", vConn, vLlamada).Select(p => p.Value).OrderBy(p => p));
    }

    [Fact]
    public void S4_SaldosMensualesIgualesEnAmbasBases()
    {
      EjecutarAmbas("DELETE FROM saldos_por_mes WHERE puntero = 41",
        "INSERT INTO saldos_por_mes (mes, puntero, concepto, saldo, debito, credito, ajuste, ultimaact) VALUES "
        + "('2024-01-01', 41, 'MN', 100, 30, 130, 0, '2024-01-31 10:00:00'), ('2024-01-01', 41, 'ME', 10, 3, 13, 0, '2024-01-31 10:00:00'), "
        + "('2024-01-01', 41, 'TR', 1, 0, 1, 0, '2024-01-31 10:00:00'), ('2024-02-01', 41, 'MN', 150, 20, 70, 0, '2024-02-29 11:00:00'), "
        + "('2024-02-01', 41, 'ME', 15, 2, 7, 0, '2024-02-29 11:00:00'), ('2024-02-01', 41, 'TR', 2, 0, 1, 0, '2024-02-29 11:00:00'), "
        + "('2024-02-01', 41, 'MN', 0, 5, 8, 1, '2024-02-29 12:00:00')");
      ConnectionClass vConn = Db.Conectar();
      DateTime vUltima = DateTime.MinValue;

      // Reads the February row for 10 February: MN 150, the ME concept lands in ImporteMR as 15,
      // and TR is 2. vUltima takes the 11:00 ultimaact of that row, not the 12:00 of the ajuste
      // row.
      Importes vMes = gDal.SaldoMes(false, 0, 41, new DateTime(2024, 2, 10), vConn, 1, ref vUltima);
      Assert.Equal(new[] { 150.0, 15, 2 }, new[] { vMes.ImporteMN, vMes.ImporteMR, vMes.ImporteTR });
      Assert.Equal(new DateTime(2024, 2, 29, 11, 0, 0), vUltima);
      // With the first argument true the saldo of the previous month is returned, which is
      // January's 100.
      Assert.Equal(100, gDal.SaldoMes(true, 0, 41, new DateTime(2024, 2, 10), vConn, 1, ref vUltima).ImporteMN);
      // A month past the last one takes the last one.
      Assert.Equal(150, gDal.SaldoMes(false, 0, 41, new DateTime(2024, 5, 10), vConn, 1, ref vUltima).ImporteMN);
      // Credits for MN across January and February are 130 + 70 = 200. The ajuste row's 8 is not
      // added.
      Assert.Equal(200, gDal.Credito_DebitoMes(true, 41, new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), "MN", vConn, 1));
      // Debits are 30 + 20 = 50, again without the ajuste row's 5.
      Assert.Equal(50, gDal.Credito_DebitoMes(false, 41, new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), "MN", vConn, 1));
      Assert.Equal(150, gDal.EvolucionSaldoMes(3, 41, new DateTime(2024, 1, 1), new DateTime(2024, 2, 29), vConn, 1, ref vUltima, "S4", true, true).ImporteMN);

      SaldosContablesImportes vOdbc = gDal.EvolucionSaldosContablesMes_puntero(41, new DateTime(2024, 1, 1), new DateTime(2024, 2, 29), vConn, 1, "S4", true, true);
      SaldosContablesImportes vSeven = gDal.EvolucionSaldosContablesMes_puntero(41, new DateTime(2024, 1, 1), new DateTime(2024, 2, 29), ConectarSeven(), 1, "S4", true, true);
      // Credits 200/20/2 and debits 50/5/0 add the two months per concept. The final saldo is
      // February's 150/15/2, and the initial saldo is 0 because no month before January is stored.
      // The ajuste row, which is only in MN, gives AjusteDebe 5 and AjusteHaber 8.
      Assert.Equal("200/20/2 50/5/0 150/15/2 0/0/0 5/0/0 8/0/0", Cifras(vOdbc));
      Assert.Equal(Cifras(vOdbc), Cifras(vSeven));
      Assert.Equal(vOdbc.FechaUltimoMovimiento, vSeven.FechaUltimoMovimiento);
      // The same call with 3 as the last argument in place of 1 throws.
      Assert.Throws<Exception>(() => gDal.Credito_DebitoMes(true, 41, DateTime.Today, DateTime.Today, "MN", vConn, 3));
    }

    [Fact]
    public void S5_ComienzoDelEjercicio()
    {
      Db.Ejecutar("DELETE FROM saldos_por_mes WHERE puntero = 1 AND concepto = 'EJER'",
        "INSERT INTO saldos_por_mes (mes, puntero, concepto, ajuste, ejercicio) VALUES ('2023-07-01', 1, 'EJER', 0, '2023-07-01'), "
        + "('2023-08-01', 1, 'EJER', 0, '2023-07-01'), ('2024-07-01', 1, 'EJER', 0, '2024-07-01')");
      ConnectionClass vConn = Db.Conectar();

      // The start of the fiscal year holding 15 September 2024 is read from the ejercicio column
      // of the EJER rows.
      Assert.Equal(new DateTime(2024, 7, 1), gDal.GetFechaUltimaActualizacion(true, new DateTime(2024, 9, 15), 0, vConn));
      // With 13 instead of 0 the earlier fiscal year's start, 1 July 2023, is returned.
      Assert.Equal(new DateTime(2023, 7, 1), gDal.GetFechaUltimaActualizacion(true, new DateTime(2024, 9, 15), 13, vConn));
      // A fiscal year of one row.
      Assert.Equal(new DateTime(2024, 7, 1), gDal.GetFechaUltimaActualizacion(false, new DateTime(2024, 1, 1), 0, vConn));
    }

    [Fact]
    public void S6_MovimientosDelDiaIgualesEnAmbasBases()
    {
      // Shared key columns of mayor and both account-state tables. Each insert appends its own
      // remaining columns.
      string vClave = "(rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, ";
      EjecutarAmbas("DELETE FROM mayor WHERE rubro = 'S6R'", "DELETE FROM estados_de_cuentas WHERE rubro = 'S6R'",
        "DELETE FROM estados_de_cuentas_vistas WHERE rubro = 'S6R'", "DELETE FROM codigos_por_grupo WHERE grupo = 'S6G'",
        "INSERT INTO mayor " + vClave + "codigo, impmn, impme, imptr) VALUES ('S6R', '2024-03-05', 1, 'D', 1, 1, 'L', 0, 'S6C', 100, 10, 1), "
        + "('S6R', '2024-03-20', 1, 'C', 2, 1, 'L', 0, 'S6C', 40, 4, 0.5), ('S6R', '2024-03-12', 1, 'D', 3, 1, 'L', 0, 'S6D', 7, 0.5, 0), "
        + "('S6R', '2024-04-02', 1, 'C', 4, 1, 'L', 0, 'S6C', 1000, 100, 10), ('S6R', '2024-03-15', 1, 'C', 5, 1, 'L', 0, 'S6E', 3, 0.25, 0)",
        "INSERT INTO estados_de_cuentas " + vClave + "codigo) SELECT rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, codigo FROM mayor WHERE rubro = 'S6R'",
        "INSERT INTO estados_de_cuentas_vistas " + vClave + "vista, codigo1, codigo2, codigo3, codigo4, codigo5, codigo6) "
        + "SELECT rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, 'S6V', codigo, '', '', '', '', '' FROM mayor WHERE rubro = 'S6R'",
        "INSERT INTO codigos_por_grupo (codigo, grupo) VALUES ('S6C', 'S6G'), ('S6D', 'S6G')");
      ConnectionClass vConn = Db.Conectar();
      ConnectionClass vSeven = ConectarSeven();
      DatosLlamada vLlamada = Db.Llamada("S6");
      RubrosSigno vRubro = new RubrosSigno() { Rubro = "S6R", Signo = 1 };
      // Each case is a code or group, a vista, and whether the first item is a group. The cases
      // are S6C, group S6G (S6C and S6D), every code, and S6C through vista S6V written with five
      // and with one trailing comma.
      var vCasos = new[] { Tuple.Create("S6C", "", false), Tuple.Create("S6G", "", true), Tuple.Create("", "", false), Tuple.Create("S6C,,,,,", "S6V", false), Tuple.Create("S6C,", "S6V", false) };

      // Every case is run both as initial and as non-initial, ten comparisons in all, and each
      // must give the same figures and last date from PostgreSQL and from Seven.
      foreach (bool vInicial in new[] { true, false })
      {
        foreach (var vCaso in vCasos)
        {
          SaldosContablesImportes vOdbc = gDal.EvolucionSaldosContablesAlDia(vInicial, vRubro, vCaso.Item1, vCaso.Item2, vCaso.Item3,
            new DateTime(2024, 3, 10), false, vConn, vLlamada, null, true);
          SaldosContablesImportes vSiete = gDal.EvolucionSaldosContablesAlDia(vInicial, vRubro, vCaso.Item1, vCaso.Item2, vCaso.Item3,
            new DateTime(2024, 3, 10), false, vSeven, vLlamada, null, true);
          Assert.Equal(Cifras(vOdbc), Cifras(vSiete));
          Assert.Equal(vOdbc.FechaUltimoMovimiento, vSiete.FechaUltimoMovimiento);
        }
      }
      // Initial up to 10 March for S6C counts only the 5 March debit 100/10/1, with no credits.
      // With sign 1 the final is credits minus debits, -100/-10/-1.
      Assert.Equal("0/0/0 100/10/1 -100/-10/-1", string.Join(" ", Cifras(gDal.EvolucionSaldosContablesAlDia(true, vRubro, "S6C", "", false,
        new DateTime(2024, 3, 10), false, vConn, vLlamada, null, true)).Split(' ').Take(3)));
      // Non-initial for group S6G counts S6C's 20 March credit 40/4/0.5 and S6D's 12 March debit
      // 7/0.5/0, giving 33/3.5/0.5. S6E is outside the group and the 2 April credit is not
      // counted.
      Assert.Equal("40/4/0.5 7/0.5/0 33/3.5/0.5", string.Join(" ", Cifras(gDal.EvolucionSaldosContablesAlDia(false, vRubro, "S6G", "", true,
        new DateTime(2024, 3, 10), false, vConn, vLlamada, null, true)).Split(' ').Take(3)));

      // Sign -1 negates both totals for March: credits -40 and debits -100. The last movement of
      // S6C in the range is 20 March.
      SaldosContablesImportes vPosicion = gDal.PosicionAlDia(new RubrosSigno() { Rubro = "S6R", Signo = -1 }, "S6C", false,
        new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), vConn, vLlamada);
      Assert.Equal("-40/-4/-0.5 -100/-10/-1", string.Join(" ", Cifras(vPosicion).Split(' ').Take(2)));
      Assert.Equal(new DateTime(2024, 3, 20), vPosicion.FechaUltimoMovimiento);
    }

    [Fact]
    public void S7_PunterosDeEstadistica()
    {
      Db.Ejecutar("DELETE FROM analisis_estad WHERE analisis = 'S7A'", "DELETE FROM punteros_stk WHERE analisis = 'S7A'",
        "INSERT INTO analisis_estad (analisis, rubro, largo11, largo12, largo21) VALUES ('S7A', 'S7R', 'AR', 'CL', 'FS')",
        "INSERT INTO punteros_stk (puntero, analisis, campo121, campo63) VALUES (71, 'S7A', 'GML05', 'GM'), (72, 'S7A', 'GML05', 'XX')");
      ConnectionClass vConn = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("S7");
      bool vPermiso;

      Tuple<List<string>, string> vLargos = gDal.GetLargosAnalisis_Estad("S7A", "0", vConn, vLlamada);
      // Only largo11 and largo12 come back for "0", and largo21 ('FS') is left out.
      Assert.Equal(new[] { "AR", "CL" }, vLargos.Item1);
      Assert.Equal("S7R", vLargos.Item2);
      // Filter 1 (GML05) holds for both rows, and filter 2 (GM) holds only for pointer 71.
      Assert.Equal(new[] { 71 }, gDal.GetPunteroStk(vLargos.Item1, new Dictionary<int, string>() { { 1, "GML05" }, { 2, "GM" } }, "S7A", "0", vConn, vLlamada, out vPermiso));
      Assert.True(vPermiso);
      // An empty filter value does not restrict, so both pointers come back.
      Assert.Equal(new[] { 71, 72 }, gDal.GetPunteroStk(vLargos.Item1, new Dictionary<int, string>() { { 1, "GML05" }, { 2, "" } }, "S7A", "0", vConn, vLlamada, out vPermiso).OrderBy(p => p));
      // Two fields of length 12 cannot be told apart.
      Assert.Throws<Exception>(() => gDal.GetPunteroStk(new List<string>() { "AR", "FS" }, new Dictionary<int, string>() { { 1, "A" }, { 2, "B" } }, "S7A", "0", vConn, vLlamada, out vPermiso));
    }

    [Fact]
    public void S8_EstadoDeCuenta()
    {
      Db.Ejecutar("DELETE FROM mayor WHERE rubro = 'S8R'", "DELETE FROM estados_de_cuentas WHERE rubro = 'S8R'",
        "DELETE FROM codigos WHERE codigo = 'S8C'", "DELETE FROM codigos_por_grupo WHERE grupo = 'S8G'",
        "DELETE FROM asientos WHERE lote = 'S8L'", "DELETE FROM facturas_cabezal WHERE tipodoc = 'S8T'",
        "INSERT INTO mayor (rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, codigo, documento, refe, fvalor, impmn, impme, imptr) VALUES "
        + "('S8R', '2024-05-09', 1, 'C', 82, 1, 'S8L', 0, 'S8C', 502, 'Segunda', '2024-06-09', 20, 2, 0), "
        + "('S8R', '2024-05-03', 1, 'D', 81, 1, 'S8L', 0, 'S8C', 501, 'Primera', '2024-06-03', 120.5, 12, 1), "
        + "('S8R', '2024-06-01', 1, 'C', 83, 1, 'S8L', 0, 'S8C', 503, 'Fuera', '2024-06-09', 9, 0, 0)",
        "INSERT INTO estados_de_cuentas (rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, codigo) "
        + "SELECT rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, codigo FROM mayor WHERE rubro = 'S8R'",
        "INSERT INTO codigos (codigo, nombre, email) VALUES ('S8C', 'Cliente S8', 's8@example.test')",
        "INSERT INTO codigos_por_grupo (codigo, grupo) VALUES ('S8C', 'S8G')",
        "INSERT INTO asientos (fecha, tipo, asiento, diario, lote, fechafa, tipodoc, numerofa) VALUES ('2024-05-09', 1, 82, 1, 'S8L', '2024-05-08', 'S8T', 7)",
        "INSERT INTO facturas_cabezal (fecha, tipodoc, numero) VALUES ('2024-05-08', 'S8T', 7)");
      ConnectionClass vConn = Db.Conectar();

      EstaCta vEstado = gDal.GetEstaCta("S8BAS", new List<string>() { "S8R" }, "S8C", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "impmn", false, vConn);
      Assert.Equal("Cliente S8|s8@example.test|S8BAS|impmn", vEstado.Nombre + "|" + vEstado.EMail + "|" + vEstado.Base + "|" + vEstado.Moneda);
      // Stored out of date order, the lines come by date.
      EstaCtaLinea[] vLineas = vEstado.Lineas;
      // Entry 81 is dated 3 May and 82 is dated 9 May. Entry 83 of 1 June is outside the range.
      Assert.Equal(new[] { 81.0, 82 }, vLineas.Select(l => l.Asiento));
      // A debit line gives DbCr 0 and a credit line gives 1.
      Assert.Equal(new[] { 0, 1 }, vLineas.Select(l => l.DbCr));
      // The amounts come from the impmn column named by the currency argument.
      Assert.Equal(new[] { 120.5, 20 }, vLineas.Select(l => l.Importe));
      Assert.Equal("501 Primera 2024-06-03 S8L S8R", vLineas[0].Documento + " " + vLineas[0].Referencia + " " + vLineas[0].FechaV.ToString("yyyy-MM-dd") + " " + vLineas[0].Lote + " " + vLineas[0].Rubro);

      // By group and in the accounting currency the query brings the invoice of each entry.
      using (OdbcCommand vComando = new OdbcCommand("", vConn.OdbcConn))
      {
        // The command is passed in as well as the connection, and the returned text is set as
        // CommandText before it is executed.
        vComando.CommandText = gDal.GetQueryRubroBase(new List<string>() { "S8R" }, "S8G", true, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "", vComando, vConn.OdbcConn);
        List<string> vFacturas = new List<string>();
        using (OdbcDataReader vLector = vComando.ExecuteReader())
        {
          while (vLector.Read())
          {
            // Entry 81 has no invoice, so facNum reads as DBNull and turns into an empty string in
            // the concatenation.
            vFacturas.Add(Convert.ToInt32(vLector["asiento"]) + ":" + vLector["facNum"]);
          }
        }
        // Only entry 82 has a row in asientos that points, through tipodoc S8T and numero 7, to a
        // facturas_cabezal row.
        Assert.Equal(new[] { "81:", "82:7" }, vFacturas.OrderBy(f => f));
      }
    }

    [Fact]
    public void Permisos_NieganRubrosCodigosYAnalisisSegunLaBaseDelSistema()
    {
      // The same delete clears the rules from PostgreSQL and from the Seven system file.
      string vBorrar = "DELETE FROM permisos_datos WHERE empresa LIKE 'SP%'";
      Db.Ejecutar(vBorrar, "DELETE FROM plan_de_cuentas WHERE rubro LIKE 'SPR%'", "DELETE FROM saldos_por_codigo WHERE rubro LIKE 'SPR%'",
        "INSERT INTO plan_de_cuentas (rubro, apertura, puntero) VALUES ('SPR1', 'N', 91), ('SPR2', 'N', 92)",
        "INSERT INTO saldos_por_codigo (codigo, rubro, puntero) VALUES ('SPC', 'SPR2', 93), ('SPD', 'SPR2', 94)",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('SP', 'PLACUE', 'Consulta', 'SPR1'), ('SP', 'ANALEST', 'Consulta', '')");
      // Company SP7's rule, which denies code SPC, exists only in the Seven system file.
      EjecutarSeven(gSistemaSeven, vBorrar, "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('SP7', 'CODIGOS', 'Consulta', 'SPC')");
      ConnectionClass vConn = Db.Conectar();
      DatosLlamada vLlamada = Db.Llamada("SP");
      bool vPermiso;

      List<string> vRubros = gDal.GetRubros(vConn, vLlamada).Select(r => r.Rubro).ToList();
      Assert.DoesNotContain("SPR1", vRubros);
      Assert.Contains("SPR2", vRubros);
      // A denied rubro gives no pointer instead of throwing.
      Assert.Empty(gDal.ObtenerPunteroRubro("SPR1", vConn, vLlamada));
      // A blank value denies every analysis.
      Assert.Null(gDal.GetPunteroStk(new List<string>(), new Dictionary<int, string>(), "SPA", "0", vConn, vLlamada, out vPermiso));
      Assert.False(vPermiso);
      // Under Seven the rules come from the Seven system base, the rows still through ODBC.
      DatosLlamada vLlamada7 = Db.Llamada("SP7");
      // Over a plain ODBC connection the Seven rule is not read, so SPC still gives 93.
      Assert.Equal(new[] { 93 }, gDal.ObtenerPunteroRubroCodigo("SPC", "SPR2", "", vConn, vLlamada7).Select(p => p.Value));
      Assert.Empty(gDal.ObtenerPunteroRubroCodigo("SPC", "SPR2", "", ConectarSeven(), vLlamada7));
      // Only the listed code is denied, so SPD in the same rubro still gives 94.
      Assert.Equal(new[] { 94 }, gDal.ObtenerPunteroRubroCodigo("SPD", "SPR2", "", ConectarSeven(), vLlamada7).Select(p => p.Value));
    }
  }
}
