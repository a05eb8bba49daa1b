/*
 * Reads stock balances from ODBC tables and returns them either as single totals or as a
 * dictionary keyed by deposit, batch (partida) and article. Several public methods first check
 * data permissions through the shared validation component and report a denial as a tuple of the
 * permission code and false, not as an exception. They then build SQL text with UtilQueries from
 * estado, articulo, deposit and partida filters and read current-balance rows. For each row they
 * either keep the stored figure or rebuild it from monthly stock_por_mes rows reached through a
 * puntero column, or from single movimientos_stk rows. An integer tipo argument picks entries,
 * exits or balance, and every query runs on the connection the caller passes in, which is never
 * opened or closed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UtilQuery;
using System.Data;
using System.Data.Odbc;
using Utils;
using PSIGContracts;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using DALUtils;
using ConnectionUtils;


namespace DALDataObjectEspecificos
{
    /// <summary>
    /// The only field is the validation component, so each call builds its own commands and
    /// disposes its readers and commands after reading. The tipo codes are shared across methods: 1
    /// selects entries, 4 exits, 3 entries minus exits where a method handles it, and any other
    /// value falls back to the balance.
    /// </summary>
    public class DALStock
    {
        /// <summary>
        /// Set once in the constructor and used by every ValidarPermisoDato call in the class.
        /// </summary>
        private ComponenteValidacion gComponenteValidacion = null;

        /// <summary>
        /// The database type chooses only which validation component instance is used; the queries
        /// take their database type from the ConnectionClass passed to each call.
        /// </summary>
        public DALStock(DALDataObject.TipoBD pTipoBD)

        {
            gComponenteValidacion = ComponenteValidacion.GetInstance(pTipoBD);
        }

        /// <summary>
        /// Builds the WHERE clause for estado, articulo and deposit filters on pTabla. Estado and
        /// articulo form one fragment and the deposit forms another, and the two are joined with
        /// AND. An empty combined text returns an empty string, so the caller can append the result
        /// to a SELECT without leaving a bare keyword.
        /// </summary>
        private string GetWhereConditionEstadoArticuloDeposito(string pEstado, string pArticulo, string pDeposito,string pTabla)
        {
            UtilQueries lUtilQueries = new UtilQueries();
            ParamValue lParamEstado = new ParamValue() { Name = "Estado", StrValue = pEstado, Tipo = typeof(string), Value = pEstado };
            ParamValue lParamArticulo = new ParamValue() { Name = "Articulo", StrValue = pArticulo, Tipo = typeof(string), Value = pArticulo };
            ParamValue lParamDeposito = new ParamValue() { Name = "Deposito", StrValue = pDeposito, Tipo = typeof(string), Value = pDeposito };

            string lStrConcatEstadoArticulo = lUtilQueries.ConcatParameterWithAnd(pTabla, lParamEstado, lParamArticulo);
            string lStrConcatDeposito = lUtilQueries.ConcatParameterWithAnd(pTabla, lParamDeposito);

            string lStrConcatenoClas = lUtilQueries.ConcatStrWithAnd(lStrConcatEstadoArticulo, lStrConcatDeposito);
            if (string.IsNullOrEmpty(lStrConcatenoClas))
            {
                return "";
            }
            else
            {
                // The clause starts with a space and a lowercase where, so it can follow the table
                // name directly.
                return " where " + lStrConcatenoClas;
            }
        }

        /// <summary>
        /// Has the same shape as the clause above, but the deposit filter takes a list and a
        /// partida filter sits beside it. The deposit parameter depends on the list size: more than
        /// one name becomes an IN parameter that carries the names, exactly one becomes a plain
        /// value, and a null or an empty list both become an empty value, so those two cases
        /// produce the same SQL. Example: deposits D1 and D2 give an IN parameter whose Value is
        /// the list {D1, D2}.
        /// </summary>
        private string GetWhereConditionStock(string pEstado, string pArticulo, List<ListaDepositos> pDepositos,string pPartida, string pTabla)
        {
            UtilQueries lUtilQueries = new UtilQueries();
            ParamValue lParamEstado = new ParamValue() { Name = "estado", StrValue = pEstado, Tipo = typeof(string), Value = pEstado };
            ParamValue lParamArticulo = new ParamValue() { Name = "articulo", StrValue = pArticulo, Tipo = typeof(string), Value = pArticulo };
            ParamValue lParamDeposito;
            if(pDepositos != null)
            {
                if (pDepositos.Count > 1)
                {//Cantidad de depositos x IN ENUM
                    List<string> LListaDepositos = new List<string>();
                    foreach (ListaDepositos LDepositos in pDepositos)
                    {
                        LListaDepositos.Add(LDepositos.Nombre);
                    }

                    // The names travel in Value as a List<string> with the IN operator, and
                    // StrValue is only a single space in this case.
                    lParamDeposito = new ParamValue() { Name = "deposito", StrValue = " ", Tipo = typeof(string), Value = LListaDepositos,Operador = OperadoresLogicos.IN };
                }
                else
                {
                    if (pDepositos.Count == 1)
                    { //Solo 1 deposito
                        lParamDeposito = new ParamValue() { Name = "deposito", StrValue = pDepositos.First().Nombre, Tipo = typeof(string), Value = pDepositos.First().Nombre };
                    }
                    else
                    { //Depositos no tiene objetos osea Count=0 Osea lista vacia
                        lParamDeposito = new ParamValue() { Name = "deposito", StrValue = "", Tipo = typeof(string), Value = "" };
                    }
                }
            }
            else
            {
                lParamDeposito = new ParamValue() { Name = "deposito", StrValue = "", Tipo = typeof(string), Value = "" };
            }

            // pPartida is passed through unchanged. Callers with no batch pass an empty string.
            ParamValue lParamPartida = new ParamValue() { Name = "partida", StrValue = pPartida, Tipo = typeof(string), Value = pPartida };

            string lStrConcatEstadoArticulo = lUtilQueries.ConcatParameterWithAnd(pTabla, lParamEstado, lParamArticulo);
            // The fragment order is fixed, estado and articulo first and then deposit and partida,
            // so the same inputs always give the same SQL text.
            string lStrConcatDeposito = lUtilQueries.ConcatParameterWithAnd(pTabla, lParamDeposito,lParamPartida);

            string lStrConcatenoClas = lUtilQueries.ConcatStrWithAnd(lStrConcatEstadoArticulo, lStrConcatDeposito);
            if (string.IsNullOrEmpty(lStrConcatenoClas))
            {
                return "";
            }
            else
            {
                // The text starts with a space and an uppercase WHERE so it can follow "SELECT *
                // FROM table " directly. Callers then merge date conditions into it with
                // ConcatStrWithAnd.
                return " WHERE " + lStrConcatenoClas;
            }
        }

        private DepositoSaldo GetDepositoSaldoFromDataSet_Tabla(DataRow pDr,string pTabla)
        {
            DepositoSaldo retorno = new DepositoSaldo();
            retorno.Deposito = Util.GetStr(pDr, "Deposito");

            string str = "";
            if(string.Equals(pTabla, "movimientos_partidas"))
            {
                str = "cantidad";
            }
            else
            {
                str = "existencia";
            }
            string lStrSaldo = Util.GetStr(pDr, str);
            if (string.IsNullOrEmpty(lStrSaldo))
            {
                retorno.Saldo = -1;
            }
            else
            {
                retorno.Saldo = Convert.ToDouble(lStrSaldo);
            }
            return retorno;
        }

        /// <summary>
        /// Copies one reader row into a DatoStockFisicoSaldo and reads only the columns whose
        /// projection flag is true. Unflagged text fields become empty strings and VtoPartida
        /// becomes DateTime.MinValue. The extra columns depend on pTabla, matched exactly:
        /// movimientos_partidas adds partida, fultmov, cantini and a cantidad balance, and
        /// stockfisico adds fexistenci and an existencia balance. Any other name, such as "partidas
        /// " with a trailing space, leaves Saldo and FechaUltMov at their defaults.
        /// </summary>
        private DatoStockFisicoSaldo GetDatoStockFisicoSaldoFromBD(OdbcDataReader pReader, DatoStockFisicoSaldoProyeccion pProyeccion,string pTabla)
        {
            DatoStockFisicoSaldo lReturn = new DatoStockFisicoSaldo();
            lReturn.Estado = pProyeccion.Estado == true ? (Util.GetStr(pReader, "estado",true)) : "";
            lReturn.Articulo = pProyeccion.Articulo == true ? (Util.GetStr(pReader, "articulo",true)) : "";
            lReturn.Deposito = pProyeccion.Deposito == true ? (Util.GetStr(pReader, "deposito",true)) : "";
            lReturn.VtoPartida = pProyeccion.FechaVencimiento == true ? (Util.GetDateTime(pReader, "fechavto")) : DateTime.MinValue;
            lReturn.DescripcionPartida = pProyeccion.Descripcion == true ? (Util.GetStr(pReader, "descripcion",true)) : "";

            string str = "";

            if (pTabla == "movimientos_partidas")
            {//2do Caso si es partida
                lReturn.Partida = pProyeccion.Partida == true ? (Util.GetStr(pReader, "partida",true)) : "";
                lReturn.FechaUltMov = Util.GetDateTimeNull(pReader, "fultmov");
                str = "cantidad";
                //Solo en movimientos_partidas hay cantidad ini
                lReturn.CantidadIni = Util.GetDecimal(pReader,"cantini");
            }
            else if (pTabla == "stockfisico")
            {//3er Caso Si no es partida no es valorado
                str = "existencia";
                lReturn.FechaUltMov = Util.GetDateTimeNull(pReader, "fexistenci");
            }

            // The balance is read only for the two table names above, because this method knows no
            // quantity column for other tables.
            if (pTabla == "movimientos_partidas" || pTabla == "stockfisico")
            {
                lReturn.Saldo = Util.GetDecimal(pReader, str);
            }
            
            return lReturn;
        }

        /// <summary>
        /// Decides from the first estados_de_stock row for pEstado. With pValorado false, a
        /// non-empty deposito column is enough for true. With pValorado true, valoradeposito must
        /// also be exactly "S". When no row matches, both strings stay empty and the result is
        /// false. Example: a non-empty deposito with valoradeposito "N" gives true for pValorado
        /// false and false for pValorado true.
        /// </summary>
        public bool AbiertoPorDeposito(string pEstado, bool pValorado, OdbcConnection pOdbcConn)
        {
            string lStrTabla = "estados_de_stock";
            string lStrSelect = "SELECT * FROM " + lStrTabla + " ";
            string lStrWhere = "WHERE ";

            OdbcCommand lCmd = new OdbcCommand();

            UtilQueries lUtilQueries = new UtilQueries();
            ParamValue lParamEstado = new ParamValue() { Name = "estado", StrValue = pEstado, Tipo = typeof(string), Value = pEstado };
            string lStrConcatEstadoArticuloDepo = lUtilQueries.ConcatParameterWithAnd(lStrTabla, lParamEstado);
            lStrWhere += lStrConcatEstadoArticuloDepo;
            lCmd.CommandText = (lStrSelect + lStrWhere);
            lCmd.Connection = pOdbcConn;

            // Only the first matching row is read, and any further rows for the same estado are
            // ignored.
            OdbcDataReader dr = lCmd.ExecuteReader();
            string lStrDeposito = "";
            string lStrValorado = "";
            if(dr.Read())
            {
                lStrDeposito = Util.GetStr(dr, "deposito",true);
                lStrValorado = Util.GetStr(dr, "valoradeposito",true);
            }

            dr.Dispose();
            lCmd.Dispose();

            if (pValorado)
            {
                if (!string.IsNullOrEmpty(lStrDeposito) && lStrValorado.Equals("S"))
                {
                    return true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(lStrDeposito))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up one monthly summary row for a puntero. The date condition has only an upper
        /// bound at pFecha, and ORDER BY fecha DESC puts the newest qualifying month first, so the
        /// single Read takes that month. pUltimaFechaMes receives its fecha, or stays null with a
        /// result of 0 when no row qualifies. pTipoStock 1 returns entradas, 4 returns salidas, and
        /// any other value returns the saldo column.
        /// </summary>
        private double GetStockMesTipoStock(int pTipoStock,long pPuntero, DateTime pFecha, out DateTime? pUltimaFechaMes, OdbcConnection pOdbcConn)
        {//int pTipoStock-> 0 Saldo, 1 Entradas,4 Salidas | 
            string lStrTabla = "stock_por_mes";
            string lStrSelect = "SELECT * FROM " + lStrTabla + " ";
            string lStrWhere = "WHERE ";
            string lStrOrder = "ORDER BY fecha DESC";

            pUltimaFechaMes = null;
            OdbcCommand lCmd = new OdbcCommand();

            UtilQueries lUtilQueries = new UtilQueries();
            // The puntero goes into the text as its literal number, while the date is bound
            // through the OdbcParameter below. ODBC binds parameters by position, so that date
            // must stay the only bound value in this query.
            ParamValue lParamPuntero = new ParamValue() { Name = "puntero", StrValue = pPuntero.ToString(), Tipo = typeof(int), Value = pPuntero };
            ParamValue lParamFecha = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFecha };

            string lStrConcatPuntero = lUtilQueries.ConcatParameterWithAnd(lStrTabla, lParamPuntero);
            string lStrConcatFechaDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrTabla,null, lParamFecha);

            OdbcParameter lOdbcParameter = new OdbcParameter("@fecha", OdbcType.Date);
            lOdbcParameter.Value = pFecha;

            lCmd.Parameters.Add(lOdbcParameter);           

            lStrWhere += lUtilQueries.ConcatStrWithAnd(lStrConcatPuntero, lStrConcatFechaDesdeHasta);

            lCmd.CommandText = (lStrSelect + lStrWhere + lStrOrder);
            lCmd.Connection = pOdbcConn;

            OdbcDataReader dr = lCmd.ExecuteReader();
            Double lStrSaldoMes = 0;
            Double lStrEntradasMes = 0;
            Double lStrSalidasMes = 0;

            
            if(dr.Read())
            {

                pUltimaFechaMes = Util.GetDateTime(dr, "fecha");
                lStrSaldoMes = Util.GetDouble(dr, "saldo");
                lStrEntradasMes = Util.GetDouble(dr, "entradas");
                lStrSalidasMes = Util.GetDouble(dr, "salidas");
            }

            dr.Dispose();
            lCmd.Dispose();

            switch (pTipoStock)
            {
                case 1:
                    return lStrEntradasMes;//Entradas
                case 4:
                    return lStrSalidasMes;//Salidas
                default:
                    return lStrSaldoMes;//0 Saldo
            }
        }

        /// <summary>
        /// Sums entradas and salidas over every stock_por_mes row for the puntero between
        /// pFechaDesde and pFechaHasta. Unlike GetStockMesTipoStock, the fallback result is
        /// entradas minus salidas, not a stored saldo. Example: two months with entradas 10 and 5
        /// and salidas 3 and 4 give 15 for type 1, 7 for type 4 and 8 for any other type.
        /// </summary>
        private double GetStockMesTipoStock_DesdeHasta(int pTipoStock, long pPuntero,DateTime pFechaDesde,DateTime pFechaHasta, OdbcConnection pOdbcConn)
        {//int pTipoStock-> 0 Saldo, 1 Entradas,4 Salidas | 
            UtilQueries lUtilQueries = new UtilQueries();
            string lStrTabla = "stock_por_mes";
            string lStrSelect = "SELECT * FROM " + lStrTabla + " WHERE ";
           

            ParamValue lParamDesde = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaDesde };
            ParamValue lParamHasta = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaHasta };
            string lStrConcatFechaDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrTabla, lParamDesde, lParamHasta);

            ParamValue lParamPuntero = new ParamValue() { Name = "puntero", StrValue = pPuntero.ToString(), Tipo = typeof(int), Value = pPuntero };
            string lStrConcatPuntero = lUtilQueries.ConcatParameterWithAnd(lStrTabla, lParamPuntero);

            // The date range comes before the puntero in the text, and the desde parameter is
            // added before hasta. ODBC binds by position, so changing either order would bind the
            // dates to the wrong markers.
            string lStrConcatenado = lUtilQueries.ConcatStrWithAnd(lStrConcatFechaDesdeHasta, lStrConcatPuntero);
            lStrSelect += lStrConcatenado;

            OdbcCommand lCmd = new OdbcCommand(lStrSelect, pOdbcConn);
            OdbcParameter lOdbcParameterDesde = new OdbcParameter("@fechaDesde", OdbcType.Date);
            lOdbcParameterDesde.Value = pFechaDesde;
            lCmd.Parameters.Add(lOdbcParameterDesde);

            OdbcParameter lOdbcParameterHasta = new OdbcParameter("@fechaHasta", OdbcType.Date);
            lOdbcParameterHasta.Value = pFechaHasta;
            lCmd.Parameters.Add(lOdbcParameterHasta);

            OdbcDataReader dr = lCmd.ExecuteReader();
            double lReturn = 0;
            Double lStrEntradasMes = 0;
            Double lStrSalidasMes = 0;

            DateTime lUltmovMax = DateTime.MinValue;

            while (dr.Read())
            {
                // Rows with a nonzero ajuste are left out of both sums.
                if (Util.GetInt(dr, "ajuste") == 0)
                {
                    DateTime lUltMov = Util.GetDateTime(dr, "fecha");
                    if (lUltMov > lUltmovMax)
                        lUltmovMax = lUltMov;

                    lStrEntradasMes += Util.GetDouble(dr, "entradas");
                    lStrSalidasMes += Util.GetDouble(dr, "salidas");
                }
            }

            lCmd.Dispose();
            dr.Dispose();

            if (pTipoStock == 1)
            {
                lReturn = lStrEntradasMes;
            }
            else if (pTipoStock == 4)
            {
                lReturn = lStrSalidasMes;
            }
            else
            {
                lReturn = lStrEntradasMes - lStrSalidasMes;
            }

            return lReturn;
        }

        //Stock Físico (Fecha del Movimiento)
        public DatoStockFisicoSaldo GetSaldoStockAlDia(int pTipoStock, bool pFisico, string pContabilidad, string pEstado, string pArticulo, string pDeposito, string pPartida, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, OdbcConnection pOdbcConn, DatosLlamada pDatosLlamada)
        {

            // Adds up single movimientos_stk rows for estado, articulo, deposits and partida
            // within the date range. A null pFechaDesde leaves only the upper bound. Quantities
            // come from cantidad, or from an amount column when pContabilidad names one, and count
            // as entries or exits by altabaja. The result holds the filter values that pProyeccion
            // asks for and a Saldo picked by pTipoStock: 1 entries, 4 exits, 3 entries minus
            // exits, and any other value the running balance, which equals that same difference.
            DatoStockFisicoSaldo lReturn = new DatoStockFisicoSaldo();

            string lStrTabla = "movimientos_stk";

            string lStrWhere = "";
            OdbcCommand lCmd = new OdbcCommand();
            OdbcDataReader lReader = null;

            // The first attempt writes both dates into the SQL as text from
            // UtilStr.FromDateTimeToString. If building or running that command throws, the catch
            // rebuilds the same filters with the dates bound as ODBC parameters and runs the query
            // again. An exception from that second attempt goes to the caller.
            try
            {
                string lStrSelect = "SELECT * FROM " + lStrTabla + " ";

                lStrWhere = GetWhereConditionStock(pEstado, pArticulo, UtilStr.CrearListaDepositos(pDeposito), pPartida, lStrTabla);

                ParamValue lParamFechaDesde = null;
                if (pFechaDesde != null)
                {
                    string lStrFechaDesde = UtilStr.FromDateTimeToString(pFechaDesde.Value);
                    lParamFechaDesde = new ParamValue() { Name = "fecha", StrValue = lStrFechaDesde, Tipo = typeof(string), Value = lStrFechaDesde };
                }

                string lStrFechaHasta = UtilStr.FromDateTimeToString(pFechaHasta);

                ParamValue lParamFechaHasta = new ParamValue() { Name = "fecha", StrValue = lStrFechaHasta, Tipo = typeof(string), Value = lStrFechaHasta };

                UtilQueries lUtilQueries = new UtilQueries();

                string lStrParamDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrTabla, lParamFechaDesde, lParamFechaHasta);
                lStrWhere = lUtilQueries.ConcatStrWithAnd(lStrWhere, lStrParamDesdeHasta);



                lCmd = new OdbcCommand(lStrSelect + lStrWhere, pOdbcConn);
                // Int32.MaxValue seconds lets the movement scan run without being stopped by the
                // driver's default timeout.
                lCmd.CommandTimeout = Int32.MaxValue;
                lReader = lCmd.ExecuteReader();
            }
            catch (Exception)//Reintento
            {
                string lStrSelect = "SELECT * FROM " + lStrTabla + " ";

                lStrWhere = GetWhereConditionStock(pEstado, pArticulo, UtilStr.CrearListaDepositos(pDeposito), pPartida, lStrTabla);

                // The retry adds its parameters to lCmd, which holds none at this point whichever
                // command it is. The desde parameter, when present, goes in before hasta, and
                // because ODBC binds by position this has to match the marker order that
                // ConcatDesdeHastaWithAnd writes.
                ParamValue lParamFechaDesde = null;
                if (pFechaDesde != null)
                {
                    lParamFechaDesde = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaDesde };

                    OdbcParameter lOdbcParameterFechaD = new OdbcParameter("@fechad", OdbcType.Date);
                    lOdbcParameterFechaD.Value = pFechaDesde.Value;
                    lCmd.Parameters.Add(lOdbcParameterFechaD);
                }

                ParamValue lParamFechaHasta = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaHasta };

                OdbcParameter lOdbcParameterFechaH = new OdbcParameter("@fechah", OdbcType.Date);
                lOdbcParameterFechaH.Value = pFechaHasta;
                lCmd.Parameters.Add(lOdbcParameterFechaH);

                UtilQueries lUtilQueries = new UtilQueries();

                string lStrParamDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrTabla, lParamFechaDesde, lParamFechaHasta);
                lStrWhere = lUtilQueries.ConcatStrWithAnd(lStrWhere, lStrParamDesdeHasta);



                lCmd.CommandText = lStrSelect + lStrWhere;
                lCmd.Connection = pOdbcConn;
                lCmd.CommandTimeout = Int32.MaxValue;
                lReader = lCmd.ExecuteReader();
            }

            decimal lDouStockYaHecho = 0;
            decimal lDouStockIngresos = 0;
            decimal lDouStockEgresos = 0;

            while (lReader.Read())
            {
                // && binds tighter than ||, so the test accepts "F" rows when pFisico is true, "V"
                // rows when it is false, and "A" rows in both cases. Rows with any other tipomov
                // are skipped.
                if (pFisico && string.Equals(Util.GetStr(lReader, "tipomov",true), "F")
                    || !pFisico && string.Equals(Util.GetStr(lReader, "tipomov",true), "V")
                    || string.Equals(Util.GetStr(lReader, "tipomov",true), "A"))
                {
                    decimal lStrCantStock;
                    lStrCantStock = 0;
                    // A null or empty cantidad leaves the quantity at 0. The three amount columns
                    // are read for every accepted row, even when pContabilidad is empty.
                    string str = Util.GetStr(lReader, "cantidad",true);
                    decimal lStrImporteMN =  Util.GetDecimal(lReader, "impmn"); //para valoracion al dia   
                    decimal lStrImporteTR =  Util.GetDecimal(lReader, "imptr");
                    decimal lStrImporteME = Util.GetDecimal(lReader, "imp");

                    if (!string.IsNullOrEmpty(str))
                    {
                        lStrCantStock = Convert.ToDecimal(str);
                    }

                    // pContabilidad is tested as a substring of each code, not for equality. "ME"
                    // or "CONTME" selects imp, "MN" or "CONTMN" selects impmn, and "TR" or
                    // "CONTTR" selects imptr. An empty value, or one found in none of the three
                    // codes, keeps the cantidad quantity.
                    if (!string.IsNullOrEmpty(pContabilidad))
                    {
                        if ("CONTME".Contains(pContabilidad))
                        {
                            lStrCantStock = lStrImporteME;
                        }
                        else if ("CONTMN".Contains(pContabilidad))
                        {
                            lStrCantStock = lStrImporteMN;
                        }
                        else if ("CONTTR".Contains(pContabilidad))
                        {
                            lStrCantStock = lStrImporteTR;
                        }
                    }


                    
                    // Any altabaja other than "A", including an empty value, counts as an exit.
                    if (Util.GetStr(lReader, "altabaja",true) == "A")
                    {
                        lDouStockIngresos += lStrCantStock;
                        lDouStockYaHecho += lStrCantStock;
                    }
                    else
                    {
                        lDouStockEgresos += lStrCantStock;
                        lDouStockYaHecho -= lStrCantStock;
                    }
                }
            }

            lReader.Dispose();
            lCmd.Dispose();
            //pTipoStock -> 0 Saldo, 1 entradas, 3 ingresos y salidas, 4 Salidas
            if (pProyeccion.Estado == true)
                lReturn.Estado = pEstado;
            // Like the estado line above it, each field is filled from the call's own argument
            // only when pProyeccion flags it. The other fields keep the values of a new
            // DatoStockFisicoSaldo.
            if (pProyeccion.Articulo == true)
                lReturn.Articulo = pArticulo;
            if (pProyeccion.Deposito == true)
                lReturn.Deposito = pDeposito;
            if (pProyeccion.Partida == true)
                lReturn.Partida = pPartida;

            if (pTipoStock == 1)
            {//Entradas
                lReturn.Saldo = lDouStockIngresos;
            }
            else if (pTipoStock == 4)
            {
                lReturn.Saldo = lDouStockEgresos;
            }
            else if (pTipoStock == 3)
            {
                lReturn.Saldo = lDouStockIngresos - lDouStockEgresos;
            }
            else
            {
                lReturn.Saldo = lDouStockYaHecho;
            }
            return lReturn;
        }


        /// <summary>
        /// Reads the stock_por_mes rows for one puntero up to pFechaHasta, newest first. When
        /// pFechaDesde is null the loop stops after the first row, so the result is the newest
        /// month's saldo, entradas and salidas. When a lower bound is given, every month in the
        /// range is summed. FechaUltMov is the fultmov of the last row read, which under DESC order
        /// is the oldest month included. pTipoStock 4, 1 and 3 select exits, entries and their
        /// difference, and any other value selects the saldo sum.
        /// </summary>
        private DatoStockFisicoSaldo GetStockSaldoMes_Puntero(int pTipoStock, long pPuntero, DateTime? pFechaDesde, DateTime pFechaHasta, OdbcConnection pOdbcConn, DatosLlamada pDatosLlamada)
        {
        
            DatoStockFisicoSaldo lReturn = new DatoStockFisicoSaldo();

            string lStrTabla = "stock_por_mes";
            string lStrSelect = "SELECT * FROM " + lStrTabla + " ";
            string lStrWhere = "";
            string lStrOrderDesc = " ORDER BY fecha DESC";

            DateTime? ultimaFechaMes = null;
            OdbcCommand lCmd = new OdbcCommand();

            ParamValue lParamFechaDesde = null;

            if (pFechaDesde != null)
            {
                lParamFechaDesde =  new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaDesde.Value, Operador = OperadoresLogicos.AD_MAYORIGUALQUE };
                    

                // The desde condition is written first and its parameter is added first, and the
                // hasta parameter is added after it. That keeps the positional ODBC binding of
                // @fechad and @fecha in line with the text.
                OdbcParameter lOdbcParameterFechaD = new OdbcParameter("@fechad", OdbcType.Date);
                lOdbcParameterFechaD.Value = pFechaDesde;

                lCmd.Parameters.Add(lOdbcParameterFechaD);
            }

            UtilQueries lUtilQueries = new UtilQueries();
            // When pFechaDesde is null, a null parameter is passed here. Its fragment is merged
            // with the hasta and puntero conditions below.
            string lStrConcatDesde = lUtilQueries.ConcatParameterWithAnd(lStrTabla, lParamFechaDesde);

            ParamValue lParamFechaHasta = new ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaHasta, Operador = OperadoresLogicos.AD_MENORIGUALQUE };
            ParamValue lParamPuntero = new ParamValue() { Name = "puntero", StrValue = pPuntero.ToString(), Tipo = typeof(int), Value = pPuntero };
            string lStrConcatHastaPuntero = lUtilQueries.ConcatParameterWithAnd(lStrTabla, lParamFechaHasta, lParamPuntero);

            lStrWhere = lUtilQueries.ConcatStrWithAnd(lStrConcatDesde, lStrConcatHastaPuntero);
            // WHERE is prefixed only when some condition text exists.
            if (!string.IsNullOrEmpty(lStrWhere))
            {
                lStrWhere = " WHERE " + lStrWhere;
                lStrSelect += lStrWhere;
            }

            lStrSelect += lStrOrderDesc;


            OdbcParameter lOdbcParameterFechaH = new OdbcParameter("@fecha", OdbcType.Date);
            lOdbcParameterFechaH.Value = pFechaHasta;

            lCmd.Parameters.Add(lOdbcParameterFechaH);

            lCmd.CommandText = lStrSelect;
            lCmd.Connection = pOdbcConn;

            OdbcDataReader dr = null;
            try
            {
                dr = lCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                // An exception with an empty message and no inner exception is treated as a query
                // with no rows, and the method returns Saldo 0 with a null FechaUltMov. Any other
                // exception is rethrown.
                if(string.IsNullOrEmpty(ex.Message) && ex.InnerException == null)
                {//Consulta devuelve vacio porque no tiene registros
                    lReturn.FechaUltMov = null;
                    lReturn.Saldo = 0;

                    return lReturn;
                }
                else
                {
                    throw ex;
                }
            }

            
            Decimal lStrSaldoMes = 0;
            Decimal lStrEntradasMes = 0;
            Decimal lStrSalidasMes = 0;

            while (dr.Read())
            {
                lStrSaldoMes += Util.GetDecimal(dr, "saldo");
                lStrEntradasMes += Util.GetDecimal(dr, "entradas");
                lStrSalidasMes += Util.GetDecimal(dr, "salidas");
                ultimaFechaMes = Util.GetDateTime(dr, "fultmov");

                if(pFechaDesde == null)
                {
                    break;
                }
            }
            dr.Dispose();
            lCmd.Dispose();

            lReturn.FechaUltMov = ultimaFechaMes;

            if(pTipoStock == 4)
            {
                lReturn.Saldo = lStrSalidasMes;
            }
            else if (pTipoStock == 1)
            {
                lReturn.Saldo = lStrEntradasMes;
            }
            else if (pTipoStock == 3)
            {
                lReturn.Saldo = lStrEntradasMes - lStrSalidasMes;
            }
            else
            {
                lReturn.Saldo = lStrSaldoMes;
            }
            return lReturn;
        }

        /// <summary>
        /// Totals a range figure across every stockfisico row that matches estado, articulo and
        /// deposits. Each row's puntero goes to GetStockMesTipoStock_DesdeHasta and the results are
        /// added, so pTipoSaldo follows that method's codes: 3 has no case of its own and, like 0,
        /// gives entries minus exits. With no matching rows the result is 0.
        /// </summary>
        public double GetStockFisicoTipoSaldo_DesdeHasta(int pTipoSaldo,string pEstado, string pArticulo, string pDeposito, DateTime pFechaDesde, DateTime pFechaHasta, OdbcConnection pOdbcConn, DatosLlamada pDatosLlamada)
        {
            double lReturn = 0;

            string lStrTabla = "stockfisico";
            string lStrSelect = "select * from " + lStrTabla + " ";


            string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, UtilStr.CrearListaDepositos(pDeposito), "", lStrTabla);

            OdbcDataAdapter lOdbcDataAdapter = new OdbcDataAdapter(lStrSelect + lStrWhere, pOdbcConn);
            DataSet lDataSet = new DataSet();
            // The whole result is loaded into a DataSet first, so no reader is open when each
            // per-row summary query runs on the same connection.
            lOdbcDataAdapter.Fill(lDataSet);

            foreach (DataRow dr in lDataSet.Tables[0].Rows)
            {
                long Long = -1;
                // puntero is accepted as Int64 or Int32. Any other runtime type, including DBNull
                // for a null column, throws, so one row without a puntero stops the whole total.
                Type type = dr["puntero"].GetType();

                if (type == typeof(Int64))
                {
                    Long = Util.GetLong(dr, "puntero");
                }
                else if (type == typeof(Int32))
                {
                    Long = Util.GetInt(dr, "puntero");
                }
                else
                {
                    throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                }
                double lStrSaldo = GetStockMesTipoStock_DesdeHasta(pTipoSaldo,Long,pFechaDesde,pFechaHasta, pOdbcConn);
                lReturn += lStrSaldo;
            }

            lOdbcDataAdapter.Dispose();
            lDataSet.Dispose();

            return lReturn;
        }

        /// <summary>
        /// For each matching stockfisico row, the stored existencia is used when fexistenci is not
        /// after pFecha. Otherwise the saldo of the newest monthly summary for the row's puntero,
        /// bounded by pFecha, takes its place. A null fexistenci counts as DateTime.MinValue, so
        /// such a row always uses existencia. Example: one deposit dated before pFecha with
        /// existencia 12 and one dated after it whose month saldo is 5 give 17.
        /// </summary>
        public double GetSaldoStockFisicoMes(string pEstado, string pArticulo, string pDeposito, DateTime pFecha, OdbcConnection pOdbcConn, DatosLlamada pDatosLlamada)
        {
            double lReturn = 0;

            string lStrTabla = "stockfisico";
            string lStrSelect = "SELECT * FROM " + lStrTabla + " ";

            string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, UtilStr.CrearListaDepositos(pDeposito), "", lStrTabla);

            OdbcCommand lCmd = new OdbcCommand(lStrSelect + lStrWhere, pOdbcConn);
            OdbcDataReader dr = lCmd.ExecuteReader();

            DateTime lUltMov = DateTime.MinValue;

            while (dr.Read())
            {
                if(!(dr["fexistenci"] is DBNull))
                {
                    lUltMov = (DateTime)dr["fexistenci"];
                }
                else
                    lUltMov = DateTime.MinValue;

                if (lUltMov <= pFecha)
                {
                    lReturn += Convert.ToDouble(dr["existencia"]);
                }
                else
                {
                    long Long = -1;
                    Type type = dr["puntero"].GetType();

                    if (type == typeof(Int64))
                    {
                        Long = Util.GetLong(dr, "puntero");
                    }
                    else if (type == typeof(Int32))
                    {
                        Long = Util.GetInt(dr, "puntero");
                    }
                    else
                    {
                        throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                    }

                    DateTime? ultimaFechaMes;
                    // Type 0 asks GetStockMesTipoStock for the saldo column. The out date is not
                    // used here.
                    double lStrSaldo = GetStockMesTipoStock(0, Long, pFecha, out ultimaFechaMes, pOdbcConn);
                    lReturn += lStrSaldo;

                }
            }

            dr.Dispose();
            lCmd.Dispose();

            return lReturn;

        }

        /// <summary>
        /// Checks the estado permission and then the articulo permission. On the first denial
        /// pPermiso holds the failing code with false, and the method returns 0 without querying.
        /// Otherwise it uses only the first stkfisresumido row for estado and articulo, with no
        /// deposit filter. The same choice as in GetSaldoStockFisicoMes then applies: the stored
        /// existencia or the monthly saldo.
        /// </summary>
        public double GetSaldoStockFisicoMesResumido(string pEstado, string pArticulo, DateTime pFecha, ConnectionClass pConnectionClass,DatosLlamada pDatosLlamada, out Tuple<string,bool> pPermiso)
        {
            
            double lReturn = 0;
            // pPermiso starts as allowed under the ESTASTK code, so a fully permitted call returns
            // that tuple with true.
            pPermiso = new Tuple<string, bool>("ESTASTK", true);

            if(!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"ESTASTK","Consulta",pEstado,pConnectionClass.TipoBaseDatos,pConnectionClass.ConnectionStringSistemaSeven,pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ESTASTK", false); 
            }//Estado
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }//Articulo
            else
            {
                string lStrTabla = "stkfisresumido";
                string lStrSelect = "select * from " + lStrTabla + " ";

                string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, null, "", lStrTabla);

                OdbcCommand lCmd = new OdbcCommand(lStrSelect + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader dr = lCmd.ExecuteReader();

                if (dr.Read())
                {
                    DateTime lUltimaFecha = DateTime.MinValue;

                    if (!(dr["FExistenci"] is DBNull))
                    {
                        lUltimaFecha = (DateTime)dr["FExistenci"];
                    }

                    if (lUltimaFecha <= pFecha)
                    {
                        lReturn += Convert.ToDouble(dr["existencia"]);
                    }
                    else
                    {
                        long Long = -1;
                        Type type = dr["puntero"].GetType();

                        if (type == typeof(Int64))
                        {
                            Long = Util.GetLong(dr, "puntero");
                        }
                        else if (type == typeof(Int32))
                        {
                            Long = Util.GetInt(dr, "puntero");
                        }
                        else
                        {
                            throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                        }

                        DateTime? ultimaFechaMes;
                        double lStrSaldo = GetStockMesTipoStock(0, Long, pFecha, out ultimaFechaMes, pConnectionClass.OdbcConn);
                        lReturn += lStrSaldo;

                    }
                }
                dr.Dispose();
                lCmd.Dispose();
                   
            }
            
            
            return lReturn;
        }

        /// <summary>
        /// Runs the same permission checks as the summary balance above, then sums the
        /// GetStockMesTipoStock_DesdeHasta range figure over every stkfisresumido row for estado
        /// and articulo. puntero goes through Convert.ToInt32 instead of a type check, so a null
        /// value or one outside the Int32 range throws.
        /// </summary>
        public double GetStockFisicoMesResumido_tipoSaldo(int pTipoSaldo,string pEstado, string pArticulo, DateTime pFechaDesde, DateTime pFechaHasta, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {

            double lReturn = 0;
            pPermiso = new Tuple<string, bool>("ESTASTK", true);

            if(!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"ESTASTK","Consulta",pEstado,pConnectionClass.TipoBaseDatos,pConnectionClass.ConnectionStringSistemaSeven,pConnectionClass.ContextoSevenSistema ))
            {
                pPermiso = new Tuple<string, bool>("ESTASTK", false);
            }//Estado
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }//Articulo
            else
            {
                string lStrTabla = "stkfisresumido";
                string lStrSelect = "select * from " + lStrTabla + " ";

                string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, null, "", lStrTabla);

                OdbcCommand lCmd = new OdbcCommand(lStrSelect + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader dr = lCmd.ExecuteReader();
                while (dr.Read())
                {

                    int lPuntero = Convert.ToInt32(dr["puntero"]);
                    double lStrSaldo = GetStockMesTipoStock_DesdeHasta(pTipoSaldo, lPuntero, pFechaDesde, pFechaHasta, pConnectionClass.OdbcConn);
                    lReturn += lStrSaldo;
                }

                dr.Dispose();
                lCmd.Dispose();
             
            }
            return lReturn;
        }

        //Stock Contable (Fecha de ingreso del movimiento al sistema)
        public double GetStockAcumuladoResumido_DesdeHasta(int pEntradas,bool pFisico,string pContabilidad,string pEstado, string pArticulo, DateTime? pFechaDesde, DateTime? pFechaHasta, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada)
        {
            // Adds up movement quantities for estado and articulo over a date range, and either
            // bound may be null. On Informix and PostgreSql it reads mov_stk_res and, for each of
            // its rows, loads the matching movimientos_stk detail rows. On Access and SqlServer it
            // reads movimientos_stk directly. Any other database type throws before any query
            // runs. pEntradas picks the figure: 1 entries, 4 exits, 3 entries minus exits, and any
            // other value the running total.
            double lReturn = 0;

            string lStrTablaMovStock2014 = "movimientos_stk";

            string lStrMovStockResumido;
            if (pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.Informix || pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.PostgreSql)
            {
                lStrMovStockResumido = "mov_stk_res";
            }
            else if (pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.Access || pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.SqlServer)
            {
                lStrMovStockResumido = "movimientos_stk";
            }
            else
            {
                throw new Exception("No se pudo obtener tipo de base de datos");
            }

            string lStrSelect = "SELECT * FROM " + lStrMovStockResumido;


            // Null bounds are turned into text by UtilNull.FromDateTimeNullToString and passed as
            // text values in the SQL, not as ODBC parameters.
            string lStrHasta = UtilNull.FromDateTimeNullToString(pFechaHasta);
            string lStrDesde = UtilNull.FromDateTimeNullToString(pFechaDesde);

            UtilQueries lUtilQueries = new UtilQueries();
            ParamValue lParamHastaFecha = new ParamValue() { Name = "fecha", StrValue = lStrHasta, Tipo = typeof(string), Value = lStrHasta };
            ParamValue lParamDesdeFecha = new ParamValue() { Name = "fecha", StrValue = lStrDesde, Tipo = typeof(string), Value = lStrDesde };
            string lStrConcatFechaDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrMovStockResumido, lParamDesdeFecha, lParamHastaFecha);
            string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, null, "", lStrMovStockResumido);

            lStrWhere = lUtilQueries.ConcatStrWithAnd(lStrWhere, lStrConcatFechaDesdeHasta);
            OdbcDataAdapter lOdbcDataAdapter = new OdbcDataAdapter((lStrSelect + lStrWhere), pConnectionClass.OdbcConn);


            DataSet lDataSet = new DataSet();
            // The summary rows are fully loaded before the loop, so each detail query runs with no
            // reader open on the shared connection.
            lOdbcDataAdapter.Fill(lDataSet);

            double lAltas = 0;
            double lBajas = 0;
            double lTotal = 0;

            foreach (DataRow dr in lDataSet.Tables[0].Rows)
            {
                if (pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.Informix || pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.PostgreSql)
                {
                    string lStrPre = "SELECT * FROM " + lStrTablaMovStock2014;

                    // Each detail query limits movimientos_stk to the summary row's deposit and
                    // the same date range. It also requires the row's exact fecha, altabaja,
                    // tiporemito, documento and linea, so only detail rows that share all these
                    // values with the summary row are counted.
                    string lWhere = GetWhereConditionStock(pEstado, pArticulo, UtilStr.CrearListaDepositos(dr["deposito"].ToString().Trim()), "", lStrTablaMovStock2014);
                    lStrConcatFechaDesdeHasta = lUtilQueries.ConcatDesdeHastaWithAnd(lStrTablaMovStock2014, lParamDesdeFecha, lParamHastaFecha);
                    lWhere = lUtilQueries.ConcatStrWithAnd(lWhere, lStrConcatFechaDesdeHasta);

                    string lFecha = UtilNull.FromDateTimeNullToString(Util.GetDateTimeNull(dr, "fecha"));
                    ParamValue lParamFecha = new ParamValue() { Name = "fecha", StrValue = lFecha, Tipo = typeof(string), Value = lFecha, Operador = OperadoresLogicos.IGUALQUE };
                    string lStrConcatFecha = lUtilQueries.ConcatParameterWithAnd(lStrTablaMovStock2014, lParamFecha);

                    lWhere = lUtilQueries.ConcatStrWithAnd(lWhere, lStrConcatFecha);

                    ParamValue lParamAltaBaja = new ParamValue() { Name = "altabaja", StrValue = dr["altabaja"].ToString().Trim(), Tipo = typeof(string), Value = dr["altabaja"].ToString().Trim(), Operador = OperadoresLogicos.IGUALQUE };
                    ParamValue lParamTipoRemito = new ParamValue() { Name = "tiporemito", StrValue = dr["tiporemito"].ToString().Trim(), Tipo = typeof(string), Value = dr["tiporemito"].ToString().Trim(), Operador = OperadoresLogicos.IGUALQUE };
                    lStrConcatFecha = lUtilQueries.ConcatParameterWithAnd(lStrTablaMovStock2014, lParamAltaBaja, lParamTipoRemito);

                    lWhere = lUtilQueries.ConcatStrWithAnd(lWhere, lStrConcatFecha);

                    // lParamAltaBaja and lParamTipoRemito are reused here for documento and linea,
                    // and from this point on they hold those two filters.
                    lParamAltaBaja = new ParamValue() { Name = "documento", StrValue = dr["documento"].ToString().Trim(), Tipo = typeof(int), Value = dr["documento"].ToString().Trim(), Operador = OperadoresLogicos.IGUALQUE };
                    lParamTipoRemito = new ParamValue() { Name = "linea", StrValue = dr["linea"].ToString().Trim(), Tipo = typeof(string), Value = dr["linea"].ToString().Trim(), Operador = OperadoresLogicos.IGUALQUE };
                    lStrConcatFecha = lUtilQueries.ConcatParameterWithAnd(lStrTablaMovStock2014, lParamAltaBaja, lParamTipoRemito);

                    lWhere = lUtilQueries.ConcatStrWithAnd(lWhere, lStrConcatFecha);

                    OdbcDataAdapter lOdbcDataAdapterDetalle = new OdbcDataAdapter(lStrPre + " " + lWhere, pConnectionClass.OdbcConn);
                    DataSet lDataSetDetalle = new DataSet();
                    lOdbcDataAdapterDetalle.Fill(lDataSetDetalle);

                    foreach (DataRow drA in lDataSetDetalle.Tables[0].Rows)
                    {
                        // Detail rows and the direct rows below go through the same
                        // StockAlDiaMovimientos_Stk accumulator, so both database families follow
                        // the same tipomov and altabaja rules.
                        StockAlDiaMovimientos_Stk(drA, pFisico, pContabilidad, ref lAltas, ref lBajas, ref lTotal);
                    }
                    lOdbcDataAdapterDetalle.Dispose();
                    lDataSetDetalle.Dispose();

                }
                else
                {
                    StockAlDiaMovimientos_Stk(dr, pFisico, pContabilidad, ref lAltas, ref lBajas, ref lTotal);
                }
            }

            lOdbcDataAdapter.Dispose();
            lDataSet.Dispose();
            if (pEntradas == 1)//Entradas
            {
                lReturn = lAltas;
            }
            else if (pEntradas == 4)//Salidas
            {
                lReturn = lBajas;
            }
            else if (pEntradas == 3)//Entradas y salidas
            {
                lReturn = lAltas - lBajas;
            }
            else
            {
                lReturn = lTotal;//Saldo
            }

            return lReturn;
        }

        /// <summary>
        /// Adds one movement row to the running entries, exits and total, which are passed by
        /// reference. A row counts when its tipomov, with trailing spaces trimmed, is "F" or "A"
        /// and pFisico is true, or "V" or "A" and pFisico is false. The quantity is cantidad,
        /// replaced by imp, impmn or imptr when pContabilidad equals CONTME, CONTMN or CONTTR
        /// exactly; GetSaldoStockAlDia uses a substring test instead. An AltaBaja of "A" adds to
        /// entries and total, and anything else adds to exits and subtracts from total. Example: an
        /// entry of 8 and an exit of 3 give altas 8, bajas 3, total 5.
        /// </summary>
        private void StockAlDiaMovimientos_Stk(DataRow pDr,bool pFisico,string pContabilidad,ref double pAltas,ref double pBajas,ref double pTotal)
        {
            if (pFisico && (string.Equals(pDr["tipomov"].ToString().TrimEnd(), "F") || string.Equals(pDr["tipomov"].ToString().TrimEnd(), "A")) || !pFisico && (string.Equals(pDr["tipomov"].ToString().TrimEnd(), "V") || string.Equals(pDr["tipomov"].ToString().TrimEnd(), "A")))
            {
                double lStrCantStock= 0;
                string str = pDr["cantidad"].ToString().TrimEnd();

                double lStrImporteMN = Convert.ToDouble(pDr["impmn"]); //para la valoracion al dia

                double lStrImporteTR = Convert.ToDouble(pDr["imptr"]);

                double lStrImporteME = Convert.ToDouble(pDr["imp"]);

                    if (!string.IsNullOrEmpty(str))
                    {
                        lStrCantStock = Convert.ToDouble(str);
                    }

                    if (pContabilidad == "CONTME")
                    {
                        lStrCantStock = lStrImporteME;
                    }
                    else if (pContabilidad == "CONTMN")
                    {
                        lStrCantStock = lStrImporteMN;
                    }
                    else if (pContabilidad == "CONTTR")
                    {
                        lStrCantStock = lStrImporteTR;
                    }




                    if (pDr["AltaBaja"].ToString().TrimEnd() == "A")
                    {
                        pAltas += lStrCantStock;
                        pTotal += lStrCantStock;
                    }
                    else
                    {
                        pBajas += lStrCantStock;
                        pTotal  -= lStrCantStock;
                    }
            }
        }

        /// <summary>
        /// Merges one balance into the dictionary keyed by deposit, partida and articulo, and drops
        /// zero balances. If an entry with the same three values exists, its Saldo grows by the new
        /// one. Its FechaUltMov moves to the new date only when both dates are set and the new one
        /// is later. Otherwise the new object itself is stored. Example: an existing 10 plus a new
        /// -4 leaves one entry with 6. The dictionary is updated in place and never replaced.
        /// </summary>
        public void agregarSaldoStockALista(DatoStockFisicoSaldo pDatoStockFisicoSaldoNuevo, ref Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> pListaStock)
        {
            if (pDatoStockFisicoSaldoNuevo.Saldo != 0)
            {
                // The Any scan compares the three fields directly. TryGetValue then finds the
                // entry through the dictionary's comparer, using a key rebuilt from the same three
                // values.
                if (pListaStock.Any(item => item.Value.Deposito == pDatoStockFisicoSaldoNuevo.Deposito
                && item.Value.Articulo == pDatoStockFisicoSaldoNuevo.Articulo
                && item.Value.Partida == pDatoStockFisicoSaldoNuevo.Partida))
                {
                    DatoStockFisicoSaldo lDatoStockFisicoSaldo;
                    pListaStock.TryGetValue(new DepositoPartidaArticulo(pDatoStockFisicoSaldoNuevo.Deposito, pDatoStockFisicoSaldoNuevo.Partida, pDatoStockFisicoSaldoNuevo.Articulo), out lDatoStockFisicoSaldo);
                    lDatoStockFisicoSaldo.Saldo += pDatoStockFisicoSaldoNuevo.Saldo;

                    DateTime? lUltMovViejo = lDatoStockFisicoSaldo.FechaUltMov;
                    DateTime? lUltMovmuevo = pDatoStockFisicoSaldoNuevo.FechaUltMov;

                    if (lUltMovViejo != null && lUltMovmuevo != null && lUltMovViejo < lUltMovmuevo)
                    {
                        lDatoStockFisicoSaldo.FechaUltMov = pDatoStockFisicoSaldoNuevo.FechaUltMov;

                    }
                }
                else
                {
                    pListaStock.Add(new DepositoPartidaArticulo(pDatoStockFisicoSaldoNuevo.Deposito, pDatoStockFisicoSaldoNuevo.Partida, pDatoStockFisicoSaldoNuevo.Articulo), pDatoStockFisicoSaldoNuevo);
                }
            }
        
        }


        /// <summary>
        /// Returns balances per deposit, partida and articulo for one estado and articulo. It
        /// checks estado, then articulo, then each listed deposit, and stops at the first denial
        /// with an empty dictionary. With a partida it reads movimientos_partidas, otherwise
        /// stockfisico. A row is kept as stored only for a type 0 request whose stored
        /// last-movement date is set and not after pFechaHasta. Every other row is recomputed, from
        /// movements for partida rows or from monthly summaries for stockfisico rows, and non-zero
        /// results are merged with agregarSaldoStockALista.
        /// </summary>
        public Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> GetDatoStockFisicoSaldo(bool pAlDia, int pTipoSaldo, string pEstado, string pArticulo, List<ListaDepositos> pDepositos, string pPartida, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out Tuple<string,bool> pTienePermiso)
        {
            Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> lDevolver = new Dictionary<DepositoPartidaArticulo,DatoStockFisicoSaldo>(new DepositoPartidaArticuloEqualityComparer());
            pTienePermiso = new Tuple<string, bool>("ESTASTK",true);

            if(!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"ESTASTK","Consulta",pEstado,pConnectionClass.TipoBaseDatos,pConnectionClass.ConnectionStringSistemaSeven,pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = new Tuple<string, bool>("ESTASTK", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else
            {
                if (pDepositos != null)
                {
                    foreach(ListaDepositos ld in pDepositos)
                    {
                        // Every listed deposit is checked, and the first denied one ends the loop.
                        // A null list skips the deposit check.
                        if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CONSULTASTK", "Consulta", ld, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
                        {
                            pTienePermiso = new Tuple<string, bool>("CONSULTASTK", false);
                            break;
                        }//Depósito
                    }
                }
                // Returns early after a deposit denial. Estado and articulo denials skip the whole
                // block and also end with the empty dictionary.
                if (!pTienePermiso.Item2)
                    return lDevolver;
                

            
                string lStrTabla = "";

                string lStrTablaA = "movimientos_partidas";
                string lStrTablaB = "stockfisico";

                // A non-empty partida switches the source to movimientos_partidas, whose rows
                // carry a partida and cantini. Without one, stockfisico is read.
                if (!string.IsNullOrEmpty(pPartida))
                {
                    lStrTabla = lStrTablaA;
                }
                else
                {
                    lStrTabla = lStrTablaB;
                }

                string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, pDepositos, pPartida, lStrTabla);

                OdbcCommand lCmd3 = new OdbcCommand("SELECT * FROM " + lStrTabla + " " + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader lReader3 = lCmd3.ExecuteReader();

                while (lReader3.Read())
                {
                    try
                    {
                        DatoStockFisicoSaldo lDatoStockFisicoSaldo = GetDatoStockFisicoSaldoFromBD(lReader3, pProyeccion, lStrTabla);

                        // Only balance type 0 may keep the stored figure. A row with no date, or
                        // with a date after pFechaHasta, is recomputed, and so is every row for
                        // any other type.
                        if ((lDatoStockFisicoSaldo.FechaUltMov != null && lDatoStockFisicoSaldo.FechaUltMov <= pFechaHasta) && pTipoSaldo == 0) //Siempre que pTipoSaldo sea Saldo!!!
                        {
                            if (lDatoStockFisicoSaldo.Saldo != 0) //Sino no importa para que llamar a GetSaldoStock...
                            {
                                agregarSaldoStockALista(lDatoStockFisicoSaldo, ref lDevolver);
                            }
                        }
                        else
                        {
                            string lStrDeposito = Util.GetStr(lReader3, "deposito",true);
                            if (lStrTabla == lStrTablaA)
                            {
                                DatoStockFisicoSaldo lReturnSaldo;
                                // When pAlDia is false the range is widened to whole months: desde
                                // moves to day 1 of its month and hasta to the last day of its
                                // month, so day 15 of a 30-day month becomes day 30. The widened
                                // bounds are written back into the parameters, so they stay
                                // widened for every later row. Both branches then call
                                // GetSaldoStockAlDia with the physical flag set and no
                                // contabilidad.
                                if (!pAlDia)
                                {
                                    if(pFechaDesde != null)
                                    {
                                        pFechaDesde = new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1);
                                    }
                                    pFechaHasta = new DateTime(pFechaHasta.Year, pFechaHasta.Month, DateTime.DaysInMonth(pFechaHasta.Year, pFechaHasta.Month));

                                    lReturnSaldo = GetSaldoStockAlDia(pTipoSaldo, true, "", pEstado, pArticulo, lStrDeposito, lDatoStockFisicoSaldo.Partida, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                                }
                                else
                                {
                                    lReturnSaldo = GetSaldoStockAlDia(pTipoSaldo, true, "", pEstado, pArticulo, lStrDeposito, lDatoStockFisicoSaldo.Partida, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                                }

                                lDatoStockFisicoSaldo.Saldo = lReturnSaldo.Saldo;
                                lDatoStockFisicoSaldo.FechaUltMov = lReturnSaldo.FechaUltMov;
                            }
                            else
                            {
                                // The stockfisico row's puntero selects its stock_por_mes
                                // summaries. Only Int64 and Int32 columns are accepted, and any
                                // other type throws with the table name.
                                long Long = -1;
                                Type type = lReader3["puntero"].GetType();

                                if (type == typeof(Int64))
                                {
                                    Long = Util.GetLong(lReader3, "puntero");
                                }
                                else if (type == typeof(Int32))
                                {
                                    Long = Util.GetInt(lReader3, "puntero");
                                }
                                else
                                {
                                    throw new Exception("El campo puntero de la tabla: " + lStrTablaB + " no es int32 o int64 y no se conoce su tipo");
                                }

                                // GetStockSaldoMes_Puntero returns figures from stock_por_mes
                                // rows. When pAlDia is false they are used as they are; when it is
                                // true, the block below adjusts them with movement sums for part
                                // of a month.
                                DatoStockFisicoSaldo lReturn = GetStockSaldoMes_Puntero(pTipoSaldo, Long, pFechaDesde, pFechaHasta, pConnectionClass.OdbcConn, pDatosLlamada);
                                lDatoStockFisicoSaldo.Saldo = lReturn.Saldo;
                                lDatoStockFisicoSaldo.FechaUltMov = lReturn.FechaUltMov;

                                if (pAlDia)
                                {
                                    // Balance type 0 and type 3 are both adjusted with type 3
                                    // movement sums, entries minus exits, which is what
                                    // GetSaldoStockAlDia returns for type 3. Types 1 and 4 are
                                    // adjusted with the matching entries or exits.
                                    int lTipoSaldo = pTipoSaldo;
                                    if(pTipoSaldo == 0 || pTipoSaldo == 3)// Si es Saldo o Saldo Ingresos va Ingresos porque es Mov_stk
                                    {
                                        lTipoSaldo = 3;
                                    }
                                    else
                                    {
                                        lTipoSaldo = pTipoSaldo;
                                    }

                                    DatoStockFisicoSaldo lDatoStockRestar;
                                    // If pFechaHasta is not the last day of its month, the
                                    // movements from the next day to the end of the month are
                                    // subtracted. Example: pFechaHasta on day 15 of a 30-day month
                                    // subtracts days 16 to 30. FechaUltMov is then taken from that
                                    // call's result.
                                    if (pFechaHasta != new DateTime(pFechaHasta.Year, pFechaHasta.Month, DateTime.DaysInMonth(pFechaHasta.Year, pFechaHasta.Month)))
                                    {
                                        lDatoStockRestar = GetSaldoStockAlDia(lTipoSaldo, true, "", pEstado, pArticulo, lStrDeposito, pPartida, pFechaHasta.AddDays(1), new DateTime(pFechaHasta.Year, pFechaHasta.Month, DateTime.DaysInMonth(pFechaHasta.Year, pFechaHasta.Month)), pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                                        lDatoStockFisicoSaldo.Saldo -= lDatoStockRestar.Saldo;
                                        lDatoStockFisicoSaldo.FechaUltMov = lDatoStockRestar.FechaUltMov;
                                    }

                                    // If pFechaDesde is not day 1 of its month, the movements from
                                    // pFechaDesde to the end of that month are added to the
                                    // result, and FechaUltMov is again taken from that call.
                                    if (pFechaDesde != null)
                                    {
                                        if (pFechaDesde != new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1))
                                        {
                                            lDatoStockRestar = GetSaldoStockAlDia(lTipoSaldo, true, "", pEstado, pArticulo, lStrDeposito, pPartida, pFechaDesde.Value, new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, DateTime.DaysInMonth(pFechaDesde.Value.Year, pFechaDesde.Value.Month)), pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                                            lDatoStockFisicoSaldo.Saldo += lDatoStockRestar.Saldo;
                                            lDatoStockFisicoSaldo.FechaUltMov = lDatoStockRestar.FechaUltMov;
                                        }
                                    }
                                }
                            }

                            // Zero results are not merged, in line with the check inside
                            // agregarSaldoStockALista.
                            if (lDatoStockFisicoSaldo.Saldo != 0)
                                agregarSaldoStockALista(lDatoStockFisicoSaldo, ref lDevolver);
                        }
                    }
                    catch (Exception EDontLoad)
                    {
                        throw EDontLoad;
                    }
                }
                lReader3.Dispose();
                lCmd3.Dispose();
            }
            return lDevolver;
        }

        /// <summary>
        /// Builds batch balances for every combination of estado term, deposit, article and batch
        /// in pDatosPartida. An estado containing + or - is split by TerminosDeFormula.GetTerminos
        /// into signed terms; otherwise the whole text is one term with sign 1. All terms add into
        /// the same dictionary, so a key reached by several terms ends with their signed sum.
        /// </summary>
        public Dictionary<DepositoPartidaArticulo,DatoStockFisicoSaldo> GetDatoStockFisicoSaldoPartidas(bool pAlDia, int pTipoSaldo, DatosPartida pDatosPartida, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out Tuple<string,bool> pTienePermiso)
        {
            pTienePermiso = new Tuple<string, bool>("ESTASTK",true);

            Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> lDevolver = new Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo>(new DepositoPartidaArticuloEqualityComparer());

            if (pDatosPartida.Estado.Contains("+") || pDatosPartida.Estado.Contains("-"))
            {
                foreach (TerminoClass Estado in TerminosDeFormula.GetTerminos(pDatosPartida.Estado))
                {
                    lDevolver = LogicaHayDepositos(Estado, pDatosPartida, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, lDevolver, out Tuple<string, bool> lPermiso);
                    // Keeps the first denial. While Item2 is true the newest result replaces the
                    // tuple, and once it is false the earlier tuple stays. Example: terms that
                    // return allowed, then an ARTICULO denial, then an ESTASTK denial end with the
                    // ARTICULO denial.
                    pTienePermiso = pTienePermiso.Item2 ? lPermiso : pTienePermiso;
                }
            }
            else
            {
                TerminoClass Estado = new TerminoClass();
                Estado.Signo = 1;
                Estado.Termino = pDatosPartida.Estado;
                lDevolver = LogicaHayDepositos(Estado, pDatosPartida, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, lDevolver, out pTienePermiso);
            }
                  
            return lDevolver;
        }

        /// <summary>
        /// Loops over the deposits in pDatosPartida, or runs once with an empty deposit when there
        /// are none. The same dictionary is passed down and handed back up, and the permission
        /// result keeps the first denial across deposits, as in the caller.
        /// </summary>
        private Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> LogicaHayDepositos(TerminoClass Estado, DatosPartida pDatosPartida, bool pAlDia, int pTipoSaldo, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> pResultDictionary, out Tuple<string, bool> pTienePermiso)
        {
            pTienePermiso = new Tuple<string, bool>("ESTASTK", true);
            if (pDatosPartida.Depositos != null && (pDatosPartida.Depositos.Count() > 0))
            {
                foreach (string Deposito in pDatosPartida.Depositos)
                {
                    pResultDictionary = LogicaDepsitos(Estado, Deposito, pDatosPartida.Articulos, pDatosPartida.Partidas, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out Tuple<string, bool> lPermiso);
                    pTienePermiso = pTienePermiso.Item2 ? lPermiso : pTienePermiso;
                }
            }
            else
            {
                pResultDictionary = LogicaDepsitos(Estado, "", pDatosPartida.Articulos, pDatosPartida.Partidas, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out pTienePermiso);
            }

            return pResultDictionary;
        }

        /// <summary>
        /// Second level of the nesting. It loops over the articles for one deposit, or runs once
        /// with an empty article, and hands each to LogicaArticulos with the shared dictionary.
        /// Permission results combine the same way and keep the first denial.
        /// </summary>
        private Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> LogicaDepsitos(TerminoClass Estado,string Deposito,CollectionArticulos Articulos,CollectionPartidas ListaPartidas, bool pAlDia, int pTipoSaldo, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> pResultDictionary, out Tuple<string, bool> pTienePermiso)
        {
            pTienePermiso = new Tuple<string, bool>("ESTASTK", true);

            if (Articulos != null && (Articulos.Count() > 0))
            {
                foreach (string Articulo in Articulos)
                {
                    pResultDictionary = LogicaArticulos(Estado, Deposito, Articulo, ListaPartidas, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out Tuple<string, bool> lPermiso);
                    pTienePermiso = pTienePermiso.Item2 ? lPermiso : pTienePermiso;
                }
            }
            else
            {
                pResultDictionary = LogicaArticulos(Estado, Deposito, "", ListaPartidas, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out pTienePermiso);
            }

            return pResultDictionary;
        }

        /// <summary>
        /// Third level. It loops over the batches, or runs once with an empty batch, and hands each
        /// to LogicaPartidas with the shared dictionary.
        /// </summary>
        private Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> LogicaArticulos(TerminoClass Estado, string Deposito, string Articulo, CollectionPartidas ListaPartidas, bool pAlDia, int pTipoSaldo, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> pResultDictionary, out Tuple<string, bool> pTienePermiso)
        {
            pTienePermiso = new Tuple<string, bool>("ESTASTK", true);

            if (ListaPartidas != null && (ListaPartidas.Count() > 0))
            {
                foreach (string Partida in ListaPartidas)
                {
                    pResultDictionary = LogicaPartidas(Estado, Deposito, Articulo, Partida, pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out pTienePermiso);
                }
            }
            else
            {
                pResultDictionary = LogicaPartidas(Estado, Deposito, Articulo, "", pAlDia, pTipoSaldo, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass, pDatosLlamada, pResultDictionary, out pTienePermiso);
            }

            return pResultDictionary;
        }

        /// <summary>
        /// Innermost level. After permission checks on the estado term, the article and the
        /// deposit, it reads movimientos_partidas rows for the term's estado, the article, the
        /// deposit and the batch. Each row is recomputed from movements unless the request is type
        /// 0 and the row has a stored date not after pFechaHasta. The batch's expiry date and
        /// description are then copied from the partidas table. Non-zero balances enter the
        /// dictionary multiplied by the term's sign.
        /// </summary>
        private Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> LogicaPartidas(TerminoClass Estado, string Deposito, string Articulo, string Partida, bool pAlDia, int pTipoSaldo, DateTime? pFechaDesde, DateTime pFechaHasta, DatoStockFisicoSaldoProyeccion pProyeccion, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, Dictionary<DepositoPartidaArticulo, DatoStockFisicoSaldo> pResultDictionary, out Tuple<string, bool> pTienePermiso)
        {
            pTienePermiso = new Tuple<string, bool>("ESTASTK", true);

            // The estado check receives the whole TerminoClass, while the article and deposit
            // checks receive strings.
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ESTASTK", "Consulta", Estado, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = new Tuple<string, bool>("ESTASTK", false);
            }//Estado
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", Articulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = new Tuple<string, bool>("ARTICULO", false);
            }//Articulo
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CONSULTASTK", "Consulta", Deposito, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = new Tuple<string, bool>("CONSULTASTK", false);
            }//Depósito       
            else
            {
                string lStrTabla = "";
                string lStrTablaA = "movimientos_partidas";
                string lStrTablaB = "partidas";

                lStrTabla = lStrTablaA;

                string lStrWhere = GetWhereConditionStock(Estado.Termino, Articulo, UtilStr.CrearListaDepositos(Deposito), Partida, lStrTabla);

                OdbcCommand lCmd3 = new OdbcCommand("SELECT * FROM " + lStrTabla + " " + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader lReader3 = lCmd3.ExecuteReader();

                while (lReader3.Read())
                {
                    try
                    {
                        lStrTabla = lStrTablaA;
                        DatoStockFisicoSaldo lDatoStockFisicoSaldo = GetDatoStockFisicoSaldoFromBD(lReader3, pProyeccion, lStrTabla);

                        // This is the opposite of the keep test in GetDatoStockFisicoSaldo. A row
                        // is recomputed when its date is missing or after pFechaHasta, or when the
                        // request is for any type other than 0.
                        if (!(lDatoStockFisicoSaldo.FechaUltMov != null && lDatoStockFisicoSaldo.FechaUltMov <= pFechaHasta) || pTipoSaldo != 0) //Solo con Saldo al dia no se recalcula
                        {
                            string lDeposito = Util.GetStr(lReader3, "deposito",true);

                            DatoStockFisicoSaldo lReturnSaldo;
                            if (!pAlDia)
                            {
                                if (pFechaDesde != null)
                                {
                                    pFechaDesde = new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1);
                                }
                                pFechaHasta = new DateTime(pFechaHasta.Year, pFechaHasta.Month, DateTime.DaysInMonth(pFechaHasta.Year, pFechaHasta.Month));

                                lReturnSaldo = GetSaldoStockAlDia(pTipoSaldo, true, "",  Estado.Termino, Articulo, lDeposito, lDatoStockFisicoSaldo.Partida, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                            }
                            else
                            {
                                lReturnSaldo = GetSaldoStockAlDia(pTipoSaldo, true, "", Estado.Termino, Articulo, lDeposito, lDatoStockFisicoSaldo.Partida, pFechaDesde, pFechaHasta, pProyeccion, pConnectionClass.OdbcConn, pDatosLlamada);
                            }

                            // The movement sum is added to cantini. Example: cantini 100 and
                            // movements that give -30 produce 70.
                            lDatoStockFisicoSaldo.Saldo = lReturnSaldo.Saldo + lDatoStockFisicoSaldo.CantidadIni;
                            lDatoStockFisicoSaldo.FechaUltMov = lReturnSaldo.FechaUltMov;
                        }

                        // The trailing space makes the table name match none of the names
                        // GetDatoStockFisicoSaldoFromBD tests. That call therefore reads only
                        // fechavto and descripcion, as the inline projection asks, and leaves
                        // Saldo alone. When several partidas rows match, the last one read
                        // supplies the values.
                        lStrTabla = lStrTablaB + " ";
                        lStrWhere = GetWhereConditionStock("", Articulo, null, lDatoStockFisicoSaldo.Partida, lStrTabla);

                        OdbcCommand lCmdC = new OdbcCommand("SELECT * FROM " + lStrTabla + " " + lStrWhere, pConnectionClass.OdbcConn);
                        OdbcDataReader lReaderC = lCmdC.ExecuteReader();

                        while (lReaderC.Read())
                        {
                            DatoStockFisicoSaldo lDatoStockFisicoSaldoPuntero = GetDatoStockFisicoSaldoFromBD(lReaderC, new DatoStockFisicoSaldoProyeccion { FechaVencimiento = true, Descripcion = true }, lStrTabla);
                            lDatoStockFisicoSaldo.VtoPartida = lDatoStockFisicoSaldoPuntero.VtoPartida;
                            lDatoStockFisicoSaldo.DescripcionPartida = lDatoStockFisicoSaldoPuntero.DescripcionPartida;
                        }

                        lReaderC.Dispose();
                        lCmdC.Dispose();

                        if (lDatoStockFisicoSaldo.Saldo != 0)
                        {
                            // For an existing entry, this row's balance times the sign is added
                            // directly, without the zero check or the date merge. A new entry is
                            // stored with its balance already multiplied by the sign. Example: 10
                            // from a +1 term followed by 4 from a -1 term leaves 6.
                            if (pResultDictionary.ContainsKey(new DepositoPartidaArticulo(lDatoStockFisicoSaldo.Deposito, lDatoStockFisicoSaldo.Partida, lDatoStockFisicoSaldo.Articulo)))//Si ya fue agregado a la lista se suma con su signo
                            {
                                DatoStockFisicoSaldo lAux2;
                                pResultDictionary.TryGetValue(new DepositoPartidaArticulo(lDatoStockFisicoSaldo.Deposito, lDatoStockFisicoSaldo.Partida, lDatoStockFisicoSaldo.Articulo), out lAux2);

                                lAux2.Saldo += lDatoStockFisicoSaldo.Saldo * Estado.Signo;
                            }
                            else
                            {
                                lDatoStockFisicoSaldo.Saldo *= Estado.Signo;

                                agregarSaldoStockALista(lDatoStockFisicoSaldo, ref pResultDictionary);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                lReader3.Dispose();
                lCmd3.Dispose();
            }

            return pResultDictionary;
        }

        /// <summary>
        /// Returns the latest fecha in movimientos_stk for the estado and deposit, or
        /// DateTime.MinValue when there are no rows or the maximum is NULL. The two values are
        /// bound as positional ODBC parameters, estado and then deposito, in the order of the ?
        /// markers. Null arguments are sent as empty strings.
        /// </summary>
        public DateTime PSIGFUltStockFisMov(string pEstado, string pDeposito, OdbcConnection pOdbcConn)
        {
            DateTime lReturn = DateTime.MinValue;

            OdbcCommand lCmd = new OdbcCommand("SELECT Max(Fecha) as FUltMov FROM movimientos_stk WHERE estado = ? and deposito = ?", pOdbcConn);
            lCmd.Parameters.AddWithValue("@estado", pEstado ?? "");
            lCmd.Parameters.AddWithValue("@deposito", pDeposito ?? "");
            OdbcDataReader dr = lCmd.ExecuteReader();

            if (dr.Read() && !(dr["FUltMov"] is DBNull))
            {
                lReturn = (DateTime)dr["FUltMov"];
            }

            dr.Dispose();
            lCmd.Dispose();

            return lReturn;
        }

        /// <summary>
        /// Works like the method above but takes the latest FExistenci from stockfisico.
        /// </summary>
        public DateTime PSIGFUltStockFisMes(string pEstado, string pDeposito, OdbcConnection pOdbcConn)
        {
            DateTime lReturn = DateTime.MinValue;

            OdbcCommand lCmd = new OdbcCommand("SELECT Max(FExistenci) as FUltMov FROM stockfisico WHERE  estado = ? and deposito = ?", pOdbcConn);
            lCmd.Parameters.AddWithValue("@estado", pEstado ?? "");
            lCmd.Parameters.AddWithValue("@deposito", pDeposito ?? "");
            OdbcDataReader dr = lCmd.ExecuteReader();

            if (dr.Read() && !(dr["FUltMov"] is DBNull))
            {
                lReturn = (DateTime)dr["FUltMov"];
            }

            dr.Dispose();
            lCmd.Dispose();

            return lReturn;
        }

        /// <summary>
        /// After permission checks on estado, article and deposit, reads stockvalorado rows and
        /// returns a quantity or a value column chosen by pContabilidad: CT gives existencia, ME
        /// valor, TR valortr, and any other value valormn. A row whose fecha is not after pFecha
        /// uses that stored column. A later row uses the monthly saldo found through the matching
        /// pointer column: puntcant, puntvalor, puntvalortr or puntvalormn.
        /// </summary>
        public double GetSaldoStockValoradoMes(string pEstado, string pArticulo, string pDeposito,string pContabilidad, DateTime pFecha, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            double lReturn = 0;
            pPermiso = new Tuple<string, bool>("ESTASTK", true);

            if(!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"ESTASTK","Consulta",pEstado,pConnectionClass.TipoBaseDatos,pConnectionClass.ConnectionStringSistemaSeven,pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ESTASTK", false);
            }//Estado
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }//Articulo
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CONSULTASTK", "Consulta", pDeposito, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("CONSULTASTK", false);
            }//Depósito
            else
            {
                string lStrTabla = "stockvalorado";
                string lStrSelect = "SELECT * FROM " + lStrTabla + " ";


               List<ListaDepositos> listaDepositos =  UtilStr.CrearListaDepositos(pDeposito);
                
                string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, listaDepositos, "", lStrTabla);

                OdbcCommand lCmd = new OdbcCommand(lStrSelect + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader dr = lCmd.ExecuteReader();

                // With exactly one named deposit, only the first row is read and its figure is
                // assigned. In every other case, an empty deposit included, all rows are summed,
                // and both paths apply the same per-row rule.
                if (!string.IsNullOrEmpty(pDeposito) && listaDepositos.Count == 1)
                {

                    if (dr.Read())
                    {
                        DateTime lUltimaFecha = DateTime.MinValue;
                        // A null fecha counts as DateTime.MinValue, so the row uses its stored
                        // column.
                        if (!(dr["fecha"] is DBNull))
                        {
                            lUltimaFecha = Util.GetDateTime(dr, "fecha");
                        }

                        if (lUltimaFecha <= pFecha)
                        {
                            if (string.Equals(pContabilidad, "CT"))
                            {
                                lReturn = Convert.ToDouble(dr["existencia"]);
                            }
                            else if (string.Equals(pContabilidad, "ME"))
                            {
                                lReturn = Convert.ToDouble(dr["valor"]);
                            }
                            else if (string.Equals(pContabilidad, "TR"))
                            {
                                lReturn = Convert.ToDouble(dr["valortr"]);
                            }
                            else
                            {
                                lReturn = Convert.ToDouble(dr["valormn"]);
                            }
                        }
                        else
                        {
                            long Long = -1;
                            string lStrCampo = "";

                            if (string.Equals(pContabilidad, "CT"))
                            {
                                lStrCampo = "puntcant";
                            }
                            else if (string.Equals(pContabilidad, "ME"))
                            {
                                lStrCampo = "puntvalor";
                            }
                            else if (string.Equals(pContabilidad, "TR"))
                            {
                                lStrCampo = "puntvalortr";
                            }
                            else
                            {
                                lStrCampo = "puntvalormn";
                            }

                            Type type = dr[lStrCampo].GetType();

                            if (type == typeof(Int64))
                            {
                                Long = Util.GetLong(dr, lStrCampo);
                            }
                            else if (type == typeof(Int32))
                            {
                                Long = Util.GetInt(dr, lStrCampo);
                            }
                            else
                            {
                                throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                            }
                            DateTime? ultimaFechaMes;
                            // Type 0 returns the summary's saldo column, whichever pointer column
                            // chose the summary.
                            lReturn = GetStockMesTipoStock(0, Long, pFecha, out ultimaFechaMes, pConnectionClass.OdbcConn);
                        }
                    }
                }
                else
                {
                    while (dr.Read())
                    {

                        DateTime lUltimaFecha = DateTime.MinValue;
                        if (!(dr["fecha"] is DBNull))
                        {
                            lUltimaFecha = Util.GetDateTime(dr, "fecha");
                        }

                        if (lUltimaFecha <= pFecha)
                        {
                            if (string.Equals(pContabilidad, "CT"))
                            {
                                lReturn += Convert.ToDouble(dr["existencia"]);
                            }
                            else if (string.Equals(pContabilidad, "ME"))
                            {
                                lReturn += Convert.ToDouble(dr["valor"]);
                            }
                            else if (string.Equals(pContabilidad, "TR"))
                            {
                                lReturn += Convert.ToDouble(dr["valortr"]);
                            }
                            else
                            {
                                lReturn += Convert.ToDouble(dr["valormn"]);
                            }
                        }
                        else
                        {
                            long Long = -1;
                            string lStrCampo = "";

                            if (string.Equals(pContabilidad, "CT"))
                            {
                                lStrCampo = "puntcant";
                            }
                            else if (string.Equals(pContabilidad, "ME"))
                            {
                                lStrCampo = "puntvalor";
                            }
                            else if (string.Equals(pContabilidad, "TR"))
                            {
                                lStrCampo = "puntvalortr";
                            }
                            else
                            {
                                lStrCampo = "puntvalormn";
                            }

                            Type type = dr[lStrCampo].GetType();

                            if (type == typeof(Int64))
                            {
                                Long = Util.GetLong(dr, lStrCampo);
                            }
                            else if (type == typeof(Int32))
                            {
                                Long = Util.GetInt(dr, lStrCampo);
                            }
                            else
                            {
                                throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                            }
                            DateTime? ultimaFechaMes;
                            double lStrSaldo = GetStockMesTipoStock(0, Long, pFecha, out ultimaFechaMes, pConnectionClass.OdbcConn);
                            lReturn += lStrSaldo;

                        }
                    }
                }

                dr.Dispose();
                lCmd.Dispose();
            }
            return lReturn;
        }

        /// <summary>
        /// Runs the same permission checks and pointer-column choice as GetSaldoStockValoradoMes.
        /// Here every stockvalorado row goes to GetStockMesTipoStock_DesdeHasta for the range, the
        /// results are summed, and the stored columns are never used. pTipoSaldo follows that
        /// method's codes: 1 entries, 4 exits, any other value entries minus exits.
        /// </summary>
        public double GetStockValoradoMes_TipoSaldo(int pTipoSaldo, string pEstado, string pArticulo, string pDeposito, string pContabilidad, DateTime pFechaDesde, DateTime pFechaHasta, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            double lReturn = 0;
            pPermiso = new Tuple<string, bool>("ESTASTK", true);

            if(!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"ESTASTK","Consulta",pEstado,pConnectionClass.TipoBaseDatos,pConnectionClass.ConnectionStringSistemaSeven,pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ESTASTK", false);
            }//Estado
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }//Articulo
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CONSULTASTK", "Consulta", pDeposito, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("CONSULTASTK", false);
            }//Depósito
            else
            {
                string lStrTabla = "stockvalorado";
                string lStrSelect = "SELECT * FROM " + lStrTabla + " ";


                List<ListaDepositos> listaDepositos = UtilStr.CrearListaDepositos(pDeposito);

                string lStrWhere = GetWhereConditionStock(pEstado, pArticulo, listaDepositos, "", lStrTabla);

                OdbcCommand lCmd = new OdbcCommand(lStrSelect + lStrWhere, pConnectionClass.OdbcConn);
                OdbcDataReader dr = lCmd.ExecuteReader();
                while (dr.Read())
                {
                    long Long = -1;
                    string lStrCampo = "";

                    if (string.Equals(pContabilidad, "CT"))
                    {
                        lStrCampo = "puntcant";
                    }
                    else if (string.Equals(pContabilidad, "ME"))
                    {
                        lStrCampo = "puntvalor";
                    }
                    else if (string.Equals(pContabilidad, "TR"))
                    {
                        lStrCampo = "puntvalortr";
                    }
                    else
                    {
                        lStrCampo = "puntvalormn";
                    }

                    // The pointer column must be Int64 or Int32. Any other runtime type, DBNull
                    // included, throws with the table name.
                    Type type = dr[lStrCampo].GetType();

                    if (type == typeof(Int64))
                    {
                        Long = Util.GetLong(dr, lStrCampo);
                    }
                    else if (type == typeof(Int32))
                    {
                        Long = Util.GetInt(dr, lStrCampo);
                    }
                    else
                    {
                        throw new Exception("El campo puntero de la tabla: " + lStrTabla + " no es int32 o int64 y no se conoce su tipo");
                    }
                    double lStrSaldo = GetStockMesTipoStock_DesdeHasta(pTipoSaldo, Long, pFechaDesde, pFechaHasta, pConnectionClass.OdbcConn);
                    lReturn += lStrSaldo;
                }

                dr.Dispose();
                lCmd.Dispose();

            }
            return lReturn;
        }
    }
}
