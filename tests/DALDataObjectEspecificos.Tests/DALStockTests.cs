/*
 * Checks DALStock's physical and valued stock queries on PostgreSQL through ODBC connections from
 * Db. Each test clears its rows with Limpiar, using its own estados, a block of 100 punteros and a
 * company code, so tests sharing the database do not see each other's data. It then inserts
 * movements, monthly pointer balances, existence rows and sometimes permisos_datos rules, and
 * asserts totals worked out by hand from those rows. Where a rule denies access, the out tuple
 * names the denied entity with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectionUtils;
using PSIGContracts;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class DALStockTests
  {
    /// <summary>
    /// Column list for movements; each test appends its value tuples.
    /// </summary>
    private const string gMovimientos = "INSERT INTO movimientos_stk (estado, articulo, deposito, partida, fecha, tipomov, altabaja, cantidad, imp, impmn, imptr, tiporemito, documento, linea) VALUES ";
    /// <summary>
    /// Column list for monthly pointer balances; each test appends its value tuples.
    /// </summary>
    private const string gMeses = "INSERT INTO stock_por_mes (puntero, fecha, saldo, entradas, salidas, ajuste, fultmov) VALUES ";

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own DALStock.
    /// </summary>
    private readonly DALStock gStock = new DALStock(DALDataObject.TipoBD.PostgreSql);

    private static DateTime F(int pMes, int pDia)
    {
      return new DateTime(2024, pMes, pDia);
    }

    // Drops the rows of estados pEstados ("'A','B'") in every stock table, of the punteros from
    // pPuntero to pPuntero + 99 and of the permission rules of company pEmpresa.
    private static void Limpiar(string pEstados, int pPuntero, string pEmpresa)
    {
      // pEstados is inserted as-is into an IN list, so callers pass already quoted values.
      List<string> vSentencias = new[] { "estados_de_stock", "movimientos_stk", "mov_stk_res", "movimientos_partidas", "stockfisico", "stkfisresumido", "stockvalorado" }
        .Select(vTabla => "DELETE FROM " + vTabla + " WHERE estado IN (" + pEstados + ")").ToList();
      vSentencias.Add("DELETE FROM stock_por_mes WHERE puntero BETWEEN " + pPuntero + " AND " + (pPuntero + 99));
      vSentencias.Add("DELETE FROM permisos_datos WHERE empresa = '" + pEmpresa + "'");
      Db.Ejecutar(vSentencias.ToArray());
    }

    [Fact]
    public void AbiertoPorDeposito_SegunDepositoYValoracion()
    {
      Limpiar("'K1A','K1B','K1C'", 3100, "K1");
      Db.Ejecutar("INSERT INTO estados_de_stock (estado, deposito, valoradeposito) VALUES ('K1A','D1','S'), ('K1B','D1','N'), ('K1C','','S')");
      ConnectionClass vConexion = Db.Conectar();
      // The using block disposes the ODBC connection when the test ends.
      using (vConexion.OdbcConn)
      {
        Assert.True(gStock.AbiertoPorDeposito("K1A", true, vConexion.OdbcConn));
        // K1B has valoradeposito 'N' and K1A has 'S', and with true only K1A is open.
        Assert.False(gStock.AbiertoPorDeposito("K1B", true, vConexion.OdbcConn));
        Assert.True(gStock.AbiertoPorDeposito("K1B", false, vConexion.OdbcConn));
        // With false K1B counts because it has a deposit, while K1C has an empty deposit and does
        // not.
        Assert.False(gStock.AbiertoPorDeposito("K1C", false, vConexion.OdbcConn));
      }
    }

    [Fact]
    public void GetSaldoStockAlDia_SumaAltasYRestaBajasDelRango()
    {
      Limpiar("'K2E'", 3200, "K2");
      Db.Ejecutar(gMovimientos + "('K2E','K2A','D1','','2024-02-28','F','A',1000,0,0,0,'',0,0), ('K2E','K2A','D1','','2024-03-05','F','A',10,100,200,300,'',0,0),"
        + " ('K2E','K2A','D1','','2024-03-10','F','B',3,30,60,90,'',0,0), ('K2E','K2A','D1','','2024-03-12','A','A',2,20,40,60,'',0,0),"
        + " ('K2E','K2A','D1','','2024-03-15','V','A',50,500,1000,1500,'',0,0), ('K2E','K2A','D2','','2024-03-15','F','A',7,0,0,0,'',0,0),"
        + " ('K2E','K2A','D1','','2024-04-01','F','A',100,0,0,0,'',0,0)");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        DatoStockFisicoSaldoProyeccion vProyeccion = new DatoStockFisicoSaldoProyeccion() { Articulo = true };
        Func<int, bool, string, string, DateTime?, DatoStockFisicoSaldo> vSaldo = (pTipo, pFisico, pContabilidad, pDeposito, pDesde) =>
          gStock.GetSaldoStockAlDia(pTipo, pFisico, pContabilidad, "K2E", "K2A", pDeposito, "", pDesde, F(3, 31), vProyeccion, vConexion.OdbcConn, Db.Llamada("K2"));
        // Physical stock of D1 for March is 10 - 3 + 2 = 9. The V movement of 50 is not counted,
        // and the February and April movements fall outside the range.
        DatoStockFisicoSaldo vDato = vSaldo(0, true, "", "D1", F(3, 1));
        Assert.Equal(9m, vDato.Saldo);
        Assert.Equal("K2A", vDato.Articulo);
        // Type 1 adds only the ins of the range, 10 + 2 = 12.
        Assert.Equal(12m, vSaldo(1, true, "", "D1", F(3, 1)).Saldo);
        // Type 4 adds only the outs, 3.
        Assert.Equal(3m, vSaldo(4, true, "", "D1", F(3, 1)).Saldo);
        // Valued with ME reads the imp column and counts the A and V movements, 20 + 500 = 520.
        // The F movements are left out.
        Assert.Equal(520m, vSaldo(0, false, "ME", "D1", F(3, 1)).Saldo);
        // Without a start date the 1000 of 28 February is included, 1000 + 9.
        Assert.Equal(1009m, vSaldo(0, true, "", "D1", null).Saldo);
        // A comma-separated list of deposits adds D2's 7 to D1's 9.
        Assert.Equal(16m, vSaldo(0, true, "", "D1,D2", F(3, 1)).Saldo);
      }
    }

    [Fact]
    public void PSIGFUltStockFis_UltimaFechaDelEstadoYDeposito()
    {
      Limpiar("'K3E'", 3300, "K3");
      Db.Ejecutar(gMovimientos + "('K3E','K3A','D1','','2024-03-05','F','A',1,0,0,0,'',0,0), ('K3E','K3B','D1','','2024-03-20','F','B',1,0,0,0,'',0,0),"
        + " ('K3E','K3A','D2','','2024-04-10','F','A',1,0,0,0,'',0,0)",
        "INSERT INTO stockfisico (estado, articulo, deposito, puntero, existencia, fexistenci) VALUES ('K3E','K3A','D1',3301,1,'2024-01-31'),"
        + " ('K3E','K3B','D1',3302,1,'2024-02-29'), ('K3E','K3A','D2',3303,1,'2024-05-31')");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        // The latest movement for K3E in D1 across all articles is K3B's of 20 March. D2's April
        // movement is in another deposit.
        Assert.Equal(F(3, 20), gStock.PSIGFUltStockFisMov("K3E", "D1", vConexion.OdbcConn));
        Assert.Equal(F(2, 29), gStock.PSIGFUltStockFisMes("K3E", "D1", vConexion.OdbcConn));
        // A deposit with no rows gives DateTime.MinValue instead of throwing.
        Assert.Equal(DateTime.MinValue, gStock.PSIGFUltStockFisMov("K3E", "D3", vConexion.OdbcConn));
        Assert.Equal(DateTime.MinValue, gStock.PSIGFUltStockFisMes("K3E", "D3", vConexion.OdbcConn));
      }
    }

    [Fact]
    public void StockFisicoMes_ExistenciaOSaldoDelMes()
    {
      Limpiar("'K4E'", 3400, "K4");
      Db.Ejecutar("INSERT INTO stockfisico (estado, articulo, deposito, puntero, existencia, fexistenci) VALUES ('K4E','K4A','D1',3401,5,'2024-03-31'), ('K4E','K4A','D2',3402,7,'2024-05-31'), ('K4E','K4B','D1',NULL,1,'2024-05-31')",
        "INSERT INTO stkfisresumido (estado, articulo, fexistenci, existencia, puntero) VALUES ('K4E','K4A','2024-05-31',12,3403), ('K4E','K4B','2024-05-31',1,3404)",
        gMeses + "(3401,'2024-03-01',5,5,0,0,'2024-03-02'), (3402,'2024-03-01',4,6,2,0,'2024-03-03'), (3402,'2024-03-15',0,100,0,1,'2024-03-15'),"
        + " (3402,'2024-04-01',9,8,3,0,'2024-04-04'), (3402,'2024-05-01',7,1,3,0,'2024-05-05'),"
        + " (3403,'2024-03-01',8,8,0,0,'2024-03-06'), (3403,'2024-04-01',11,5,2,0,'2024-04-07'), (3404,'2024-04-01',0,0,3,0,'2024-04-08')");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        Tuple<string, bool> vPermiso;
        // D1 adds 5 and D2 adds its April month saldo 9, giving 14.
        Assert.Equal(14, gStock.GetSaldoStockFisicoMes("K4E", "K4A", "", F(4, 15), vConexion.OdbcConn, Db.Llamada("K4")));
        // Type 1 adds the ins of pointer 3402 for March and April, 6 + 8. The ajuste row of 15
        // March, with 100 in, is not counted.
        Assert.Equal(14, gStock.GetStockFisicoTipoSaldo_DesdeHasta(1, "K4E", "K4A", "D2", F(3, 1), F(4, 30), vConexion.OdbcConn, Db.Llamada("K4")));
        // Type 0 gives the saldo of the last month in range, April's 9.
        Assert.Equal(9, gStock.GetStockFisicoTipoSaldo_DesdeHasta(0, "K4E", "K4A", "D2", F(3, 1), F(4, 30), vConexion.OdbcConn, Db.Llamada("K4")));
        // Both deposits add 3401's March ins of 5 to D2's 14.
        Assert.Equal(19, gStock.GetStockFisicoTipoSaldo_DesdeHasta(1, "K4E", "K4A", "D1,D2", F(3, 1), F(4, 30), vConexion.OdbcConn, Db.Llamada("K4")));
        // K4B in D1 has a NULL puntero, and the exception message mentions it.
        Exception vError = Assert.Throws<Exception>(() => gStock.GetSaldoStockFisicoMes("K4E", "K4B", "D1", F(4, 15), vConexion.OdbcConn, Db.Llamada("K4")));
        Assert.Contains("puntero", vError.Message);
        // 15 April is before the summarized fexistenci of 31 May, so pointer 3403's April saldo 11
        // is read.
        Assert.Equal(11, gStock.GetSaldoStockFisicoMesResumido("K4E", "K4A", F(4, 15), vConexion, Db.Llamada("K4"), out vPermiso));
        // 30 June is after 31 May, so the stored existencia 12 is used.
        Assert.Equal(12, gStock.GetSaldoStockFisicoMesResumido("K4E", "K4A", F(6, 30), vConexion, Db.Llamada("K4"), out vPermiso));
        // Type 4 adds the outs of 3403 for March and April, 0 + 2.
        Assert.Equal(2, gStock.GetStockFisicoMesResumido_tipoSaldo(4, "K4E", "K4A", F(3, 1), F(4, 30), vConexion, Db.Llamada("K4"), out vPermiso));
        // An empty article adds every article of the estado, here K4B's 3 outs to K4A's 2.
        Assert.Equal(5, gStock.GetStockFisicoMesResumido_tipoSaldo(4, "K4E", "", F(3, 1), F(4, 30), vConexion, Db.Llamada("K4"), out vPermiso));
        Assert.True(vPermiso.Item2);
      }
    }

    [Fact]
    public void StockValoradoMes_ValorDeLaContabilidadOSaldoDelPuntero()
    {
      Limpiar("'K5E'", 3500, "K5");
      Db.Ejecutar("INSERT INTO stockvalorado (estado, articulo, deposito, fecha, existencia, valor, valortr, valormn, puntcant, puntvalor, puntvalortr, puntvalormn) VALUES"
        + " ('K5E','K5A','D1','2024-03-31',5,50,500,5000,3501,3502,3503,3504), ('K5E','K5A','D2','2024-05-31',7,70,700,7000,3511,3512,3513,3514)",
        gMeses + "(3502,'2024-03-01',40,46,5,0,'2024-03-09'), (3512,'2024-03-01',60,60,0,0,'2024-03-09'), (3512,'2024-04-01',65,10,5,0,'2024-04-09'),"
        + " (3512,'2024-05-01',70,5,0,0,'2024-05-09')");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        Tuple<string, bool> vPermiso;
        // 15 April is after D1's valuation date of 31 March, so the stored valor column, 50, is
        // returned for ME.
        Assert.Equal(50, gStock.GetSaldoStockValoradoMes("K5E", "K5A", "D1", "ME", F(4, 15), vConexion, Db.Llamada("K5"), out vPermiso));
        // MN reads valormn, 5000.
        Assert.Equal(5000, gStock.GetSaldoStockValoradoMes("K5E", "K5A", "D1", "MN", F(4, 15), vConexion, Db.Llamada("K5"), out vPermiso));
        // Without a deposit, D1's 50 is added to D2's April saldo 65 on its valor pointer 3512,
        // giving 115.
        Assert.Equal(115, gStock.GetSaldoStockValoradoMes("K5E", "K5A", "", "ME", F(4, 15), vConexion, Db.Llamada("K5"), out vPermiso));
        // Ins for March and April are D1's 46 on pointer 3502 plus D2's 60 + 10 on pointer 3512,
        // giving 116.
        Assert.Equal(116, gStock.GetStockValoradoMes_TipoSaldo(1, "K5E", "K5A", "", "ME", F(3, 1), F(4, 30), vConexion, Db.Llamada("K5"), out vPermiso));
        Assert.True(vPermiso.Item2);
        // The rule stays in the database until the next run's Limpiar for K5 removes it.
        Db.Ejecutar("INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('K5','CONSULTASTK','Consulta','D2')");
        // D2 is denied, so only the out tuple is checked and the returned amount is ignored.
        gStock.GetSaldoStockValoradoMes("K5E", "K5A", "D2", "ME", F(4, 15), vConexion, Db.Llamada("K5"), out vPermiso);
        Assert.Equal(new Tuple<string, bool>("CONSULTASTK", false), vPermiso);
        gStock.GetStockValoradoMes_TipoSaldo(1, "K5E", "K5A", "D2", "ME", F(3, 1), F(4, 30), vConexion, Db.Llamada("K5"), out vPermiso);
        Assert.Equal(new Tuple<string, bool>("CONSULTASTK", false), vPermiso);
      }
    }

    [Fact]
    public void GetStockAcumuladoResumido_DesdeHasta_MovimientosDeLosResumidos()
    {
      Limpiar("'K6E'", 3600, "K6");
      Db.Ejecutar("INSERT INTO mov_stk_res (estado, articulo, deposito, fecha, altabaja, tiporemito, documento, linea) VALUES ('K6E','K6A','D1','2024-03-05','A','R',1,1),"
        + " ('K6E','K6A','D1','2024-03-10','B','R',2,1), ('K6E','K6A','D2','2024-03-12','A','R',3,1), ('K6E','K6A','D1','2024-04-02','A','R',4,1)",
        gMovimientos + "('K6E','K6A','D1','','2024-03-05','F','A',10,1,100,0,'R',1,1), ('K6E','K6A','D1','','2024-03-05','F','A',99,0,0,0,'R',1,2),"
        + " ('K6E','K6A','D1','','2024-03-10','F','B',4,1,40,0,'R',2,1), ('K6E','K6A','D2','','2024-03-12','A','A',6,1,60,0,'R',3,1),"
        + " ('K6E','K6A','D2','','2024-03-12','V','A',8,1,80,0,'R',3,1), ('K6E','K6A','D1','','2024-04-02','F','A',1000,1,0,0,'R',4,1)");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        Func<int, bool, string, double> vAcumulado = (pTipo, pFisico, pContabilidad) =>
          gStock.GetStockAcumuladoResumido_DesdeHasta(pTipo, pFisico, pContabilidad, "K6E", "K6A", F(3, 1), F(3, 31), vConexion, Db.Llamada("K6"));
        // Physical is 10 - 4 + 6 = 12. The V movement of 8 is not counted, and the 2 April
        // movement is outside March.
        Assert.Equal(12, vAcumulado(0, true, ""));
        // The ins are 10 + 6.
        Assert.Equal(16, vAcumulado(1, true, ""));
        Assert.Equal(4, vAcumulado(4, true, ""));
        // CONTMN reads impmn over the A and V movements, 60 + 80 = 140.
        Assert.Equal(140, vAcumulado(0, false, "CONTMN"));
      }
    }

    [Fact]
    public void StockFisicoSaldo_PorDepositoPartidaYArticulo()
    {
      Limpiar("'K7E','K7F'", 3700, "K7");
      Db.Ejecutar("INSERT INTO stockfisico (estado, articulo, deposito, puntero, existencia, fexistenci) VALUES ('K7E','K7A','D1',3701,5,'2024-03-31'), ('K7E','K7A','D2',3702,7,'2024-05-31'), ('K7F','K7A','D1',NULL,2,'2024-03-31')",
        gMeses + "(3702,'2024-03-01',4,4,0,0,'2024-03-10'), (3702,'2024-04-01',9,6,1,0,'2024-04-20')",
        gMovimientos + "('K7E','K7A','D2','','2024-04-20','F','A',3,0,0,0,'',0,0), ('K7E','K7A','D1','P2','2024-04-05','F','A',4,0,0,0,'',0,0),"
        + " ('K7E','K7A','D1','P2','2024-04-25','F','B',1,0,0,0,'',0,0)",
        "INSERT INTO movimientos_partidas (estado, articulo, deposito, partida, cantidad, cantini, fultmov) VALUES ('K7E','K7A','D1','P1',8,1,'2024-03-31'),"
        + " ('K7E','K7A','D1','P2',0,2,'2024-05-31'), ('K7F','K7A','D1','P1',2,0,'2024-03-31')",
        "DELETE FROM partidas WHERE articulo = 'K7A'",
        "INSERT INTO partidas (articulo, partida, fechavto, descripcion) VALUES ('K7A','P1','2025-01-31','Lote uno'), ('K7A','P2','2025-02-28','Lote dos')");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        Tuple<string, bool> vPermiso;
        DatoStockFisicoSaldoProyeccion vProyeccion = new DatoStockFisicoSaldoProyeccion() { Articulo = true, Deposito = true, Partida = true };
        Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> vStock = gStock.GetDatoStockFisicoSaldo(true, 0, "K7E", "K7A", null, "", null, F(4, 15), vProyeccion, vConexion, Db.Llamada("K7"), out vPermiso);
        Assert.Equal(5m, vStock[new DepositoPartidaArticulo("D1", null, "K7A")].Saldo);
        // D2's 6 matches its April saldo 9 less the 3 moved in on 20 April, after the date.
        Assert.Equal(6m, vStock[new DepositoPartidaArticulo("D2", null, "K7A")].Saldo);
        vStock = gStock.GetDatoStockFisicoSaldo(false, 0, "K7E", "K7A", null, "", null, F(4, 30), new DatoStockFisicoSaldoProyeccion() { Articulo = true }, vConexion, Db.Llamada("K7"), out vPermiso);
        // Estado K7F is outside the query, so its rows do not count. The last movement date comes
        // from the April pointer row.
        Assert.Equal(14m, vStock.Single().Value.Saldo);
        Assert.Equal(F(4, 20), vStock.Single().Value.FechaUltMov);
        vStock = gStock.GetDatoStockFisicoSaldo(true, 1, "K7E", "K7A", null, "", F(4, 10), F(4, 25), vProyeccion, vConexion, Db.Llamada("K7"), out vPermiso);
        // The 20 April in is the only one between 10 and 25 April, since the P2 in of 5 April
        // falls before the range.
        Assert.Equal(3m, vStock[new DepositoPartidaArticulo("D2", null, "K7A")].Saldo);
        Assert.Single(vStock);
        vStock = gStock.GetDatoStockFisicoSaldo(true, 0, "K7E", "K7A", null, "P2", null, F(4, 15), vProyeccion, vConexion, Db.Llamada("K7"), out vPermiso);
        // A given partida limits the result to its key, and the 5 April in of 4 units gives the
        // saldo.
        Assert.Equal(4m, vStock[new DepositoPartidaArticulo("D1", "P2", "K7A")].Saldo);
        // Several estados go in one hyphen-separated string.
        DatosPartida vDatosPartida = new DatosPartida() { Estado = "K7E-K7F", Articulos = new CollectionArticulos() { "K7A" } };
        vStock = gStock.GetDatoStockFisicoSaldoPartidas(false, 0, vDatosPartida, null, F(4, 15), vProyeccion, vConexion, Db.Llamada("K7"), out vPermiso);
        Assert.Equal(2, vStock.Count);
        Assert.Equal(6m, vStock[new DepositoPartidaArticulo("D1", "P1", "K7A")].Saldo);
        DatoStockFisicoSaldo vPartida2 = vStock[new DepositoPartidaArticulo("D1", "P2", "K7A")];
        Assert.Equal(5m, vPartida2.Saldo);
        // Description and expiry are filled from the partidas table for the same article and
        // partida.
        Assert.Equal("Lote dos", vPartida2.DescripcionPartida);
        Assert.Equal(new DateTime(2025, 2, 28), vPartida2.VtoPartida);
        Assert.True(vPermiso.Item2);
        vStock = gStock.GetDatoStockFisicoSaldo(true, 0, "", "K7A", null, "", null, F(4, 15), new DatoStockFisicoSaldoProyeccion() { Estado = true, Articulo = true, Deposito = true }, vConexion, Db.Llamada("K7"), out vPermiso);
        // With an empty estado and Estado projected, D1 holds K7E's 5 plus K7F's 2.
        Assert.Equal(7m, vStock[new DepositoPartidaArticulo("D1", null, "K7A")].Saldo);
        Db.Ejecutar("INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('K7','CONSULTASTK','Consulta','D2'), ('K7','ARTICULO','Consulta','K7Z'), ('K7','ESTASTK','Consulta','K7G')");
        vStock = gStock.GetDatoStockFisicoSaldo(true, 0, "K7E", "K7A", new List<ListaDepositos>() { new ListaDepositos() { Nombre = "D1" }, new ListaDepositos() { Nombre = "D2" } },
          "", null, F(4, 15), vProyeccion, vConexion, Db.Llamada("K7"), out vPermiso);
        // One denied deposit in the list empties the whole result, even though D1 is allowed.
        Assert.Empty(vStock);
        Assert.False(vPermiso.Item2);
        // Each call puts exactly one denied value, either a deposit, an article or an estado, next
        // to allowed ones, and returns the reported rule.
        Func<string, string, string, Tuple<string, bool>> vPartidas = (pEstado, pDeposito, pArticulo) =>
        {
          gStock.GetDatoStockFisicoSaldoPartidas(false, 0, new DatosPartida() { Estado = pEstado, Depositos = new[] { pDeposito, "D1" }, Articulos = new CollectionArticulos() { pArticulo, "K7A" } },
            null, F(4, 15), vProyeccion, vConexion, Db.Llamada("K7"), out Tuple<string, bool> vRegla);
          return vRegla;
        };
        Assert.Equal(new Tuple<string, bool>("CONSULTASTK", false), vPartidas("K7E-K7F", "D2", "K7A"));
        Assert.Equal(new Tuple<string, bool>("ARTICULO", false), vPartidas("K7E", "D1", "K7Z"));
        Assert.Equal(new Tuple<string, bool>("ESTASTK", false), vPartidas("K7G-K7E", "D1", "K7A"));
      }
    }

    [Fact]
    public void PermisoDenegado_LlegaAlLlamador()
    {
      Limpiar("'KPE'", 3800, "KP");
      Db.Ejecutar("DELETE FROM permisos_datos WHERE empresa = 'KR'",
        "INSERT INTO permisos_datos (empresa, entidad, accion, valor) VALUES ('KP','ARTICULO','Consulta','KPA'), ('KP','CONSULTASTK','Consulta','D9'), ('KR','ESTASTK','Consulta','')",
        "INSERT INTO stkfisresumido (estado, articulo, fexistenci, existencia, puntero) VALUES ('KPE','KPA','2024-03-31',4,3801), ('KPE','KPB','2024-03-31',6,3802)");
      ConnectionClass vConexion = Db.Conectar();
      using (vConexion.OdbcConn)
      {
        Tuple<string, bool> vPermiso;
        // The denied article gives 0 and the ARTICULO rule.
        Assert.Equal(0, gStock.GetSaldoStockFisicoMesResumido("KPE", "KPA", F(4, 30), vConexion, Db.Llamada("KP"), out vPermiso));
        Assert.Equal(new Tuple<string, bool>("ARTICULO", false), vPermiso);
        Assert.Equal(6, gStock.GetSaldoStockFisicoMesResumido("KPE", "KPB", F(4, 30), vConexion, Db.Llamada("KP"), out vPermiso));
        Assert.True(vPermiso.Item2);
        // Company KQ has no rules, so the same article returns its existencia 4.
        Assert.Equal(4, gStock.GetSaldoStockFisicoMesResumido("KPE", "KPA", F(4, 30), vConexion, Db.Llamada("KQ"), out vPermiso));
        // KR's blank ESTASTK value denies the estado even though no estado is listed.
        gStock.GetStockFisicoMesResumido_tipoSaldo(0, "KPE", "KPB", F(3, 1), F(4, 30), vConexion, Db.Llamada("KR"), out vPermiso);
        Assert.Equal(new Tuple<string, bool>("ESTASTK", false), vPermiso);
        // D9 is denied for KP, so the deposit list reports CONSULTASTK.
        gStock.GetDatoStockFisicoSaldo(false, 0, "KPE", "KPB", new List<ListaDepositos>() { new ListaDepositos() { Nombre = "D1" }, new ListaDepositos() { Nombre = "D9" } },
          "", null, F(4, 30), new DatoStockFisicoSaldoProyeccion(), vConexion, Db.Llamada("KP"), out vPermiso);
        Assert.Equal(new Tuple<string, bool>("CONSULTASTK", false), vPermiso);
      }
    }
  }
}
