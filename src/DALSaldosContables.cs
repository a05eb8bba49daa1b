/*
 * Reads accounting balances and ledger movements for an account (rubro), optionally narrowed by a
 * code, a group of codes or a view, and returns them as totals rounded to two places for each
 * amount kind. Most queries are built as SQL text through the UtilQueries helper and run over the
 * ODBC connection carried by ConnectionClass. When TipoBaseDatos is Seven, several methods instead
 * filter the ContextoSevenEmpresa entity sets with dynamic LINQ strings and read properties by
 * reflection. Catalogue lookups for accounts, bases, chapters and statistics come from the
 * BufferPSIG instance chosen by the call's local flag. Many methods first ask ComponenteValidacion
 * whether the caller may consult the data, and skip rows or return an empty result (null in one
 * case) when it refuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using Utils;
using DBClases;
using System.Reflection;
using DALDataObject;
using PSIGDatos;
using System.Data.Entity;
using System.Linq.Dynamic.Core;
using UtilQuery;
using PSIGContracts;
namespace DALDataObjectEspecificos
{
    /// <summary>
    /// Keeps only the helpers set in the constructor. Every query method takes its connection,
    /// company and call data as arguments, so no per-query state stays on the instance between
    /// calls. The ODBC connection is never opened or closed here; readers run directly on whatever
    /// connection the caller passes.
    /// </summary>
    public class DALSaldosContables 
    {
        /// <summary>
        /// Turns ParamValue descriptors into WHERE fragments. Where a ParamValue has StrValue "?",
        /// this class adds a matching OdbcParameter to the command in the same order the fragments
        /// are joined, because ODBC binds positional markers strictly left to right. Where StrValue
        /// holds the value itself, no parameter is added for that condition.
        /// </summary>
        private UtilQueries gUtilQuery;
        private static UtilDalDataObjectEspecificos gUtil; 
        /// <summary>
        /// Gates lookups through ValidarPermisoDato with an object key ("PLACUE", "CODIGOS" or
        /// "ANALEST"), the action "Consulta" and the key value being read, plus the system
        /// connection data taken from each ConnectionClass.
        /// </summary>
        private ComponenteValidacion gComponenteValidacion;

        /// <summary>
        /// pTipoBD only selects the validation component. Each query method later branches on the
        /// TipoBaseDatos of the ConnectionClass it is given, not on this constructor argument.
        /// </summary>
        public DALSaldosContables(TipoBD pTipoBD)
        {
            gUtilQuery = new UtilQueries();
            gUtil = UtilDalDataObjectEspecificos.Instance;
            gComponenteValidacion = ComponenteValidacion.GetInstance(pTipoBD);
        }

        private int GetColumnOrdinalFromName(DataRow pRow, string pName)
        {
            return pRow.Table.Columns[pName].Ordinal;
        }

        /// <summary>
        /// Loads the whole account plan for the call's company from the buffer (empty filter
        /// string), then keeps each account the caller may consult whose Apertura, trimmed and
        /// lower-cased, equals "n". Accounts with a null Apertura field are dropped. Only the Rubro
        /// text is copied into the result.
        /// </summary>
        public List<RubroClass> GetRubros(ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada)
        {
            List<DBRubro> lstRubros = new List<DBRubro>();
            lstRubros = ConnectionUtils.BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true).GetPlan_de_Cuenta("",
                        pConnectionClass, pDatosLlamada.Empresa);            
            var lstResult = new List<RubroClass>();
            foreach (var oRubro in lstRubros)
            {
                // The permission check is evaluated first, so ValidarPermisoDato runs once for
                // every account in the plan, including accounts the Apertura test would reject
                // anyway.
                if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada,"PLACUE","Consulta",
                    oRubro.Rubro.Value ,pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema)
                     && oRubro.Apertura != null && oRubro.Apertura.Value.TrimEnd().ToLower() == "n")
                {
                    var oRubroSalida = new RubroClass
                    {
                        Rubro = oRubro.Rubro.StrValue
                    };
                    lstResult.Add(oRubroSalida);                     
                }                    
            }
            return lstResult;
        }

        /// <summary>
        /// Same pattern as GetRubros without the Apertura filter. Each base the caller may consult
        /// under "PLACUE" is returned with its name right-trimmed and every space removed from its
        /// formula, so a formula "A + B" comes back as "A+B".
        /// </summary>
        public List<BaseClass> GetBases(ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada)
        {           
            List<DBBase> lstDBBases = new List<DBBase>();
            var lstBases = new List<BaseClass>();
            lstDBBases = ConnectionUtils.BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true).GetBase("", pConnectionClass, pDatosLlamada.Empresa);
            foreach (DBBase dbBase in lstDBBases)
            {
                if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PLACUE", "Consulta",
                    dbBase.Base.Value, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
                {
                    lstBases.Add(new BaseClass
                   {
                       Base = dbBase.Base.StrValue.TrimEnd(),
                       Formula = dbBase.Formula.StrValue.Replace(" ", string.Empty)
                   });
                }
            }
            return lstBases;
        }

        /// <summary>
        /// No permission check here, unlike GetRubros and GetBases. Every chapter row the buffer
        /// returns for the company is copied with its right-trimmed name and its Signo value, in
        /// buffer order.
        /// </summary>
        public List<CapituloClass> GetCapitulos(ConnectionUtils.ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            List<DBParam_Capitulos> lstDBCapitulos = new List<DBParam_Capitulos>();
            lstDBCapitulos = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetParam_Capitulos(
                "", pConnectionClass, pEmpresa);
            var lstCapitulos = new List<CapituloClass>();

            foreach (DBParam_Capitulos row in lstDBCapitulos)
            {
                lstCapitulos.Add(new CapituloClass
                {
                    Capitulo = row.Capitulo.StrValue.TrimEnd(),
                    Signo = row.Signo.Value
                });
            }
            return lstCapitulos;
        }

        /// <summary>
        /// Asks the buffer for the base named pBase and returns the raw formula of the first match.
        /// Unlike GetBases the spaces are kept. First() throws InvalidOperationException when no
        /// base matches, so callers need a base name that exists.
        /// </summary>
        public string ObtenerFormula( string pBase, ConnectionUtils.ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetBase(pBase,
                pConnectionClass, pEmpresa).First().Formula.Value;
        }

        /// <summary>
        /// Returns every codigo that belongs to group pGrupo. Non-Seven databases go through ODBC
        /// with a condition built by UtilQuery; Seven databases query the codigos_por_grupo entity
        /// set with LINQ. ODBC results are right-trimmed, while LINQ results are added as stored. A
        /// group with no codes gives an empty list.
        /// </summary>
        public List<string> ObtenerCodigosGrupo(string pGrupo, ConnectionUtils.ConnectionClass pConnectionClass)
        {
            List<string> myList = new List<string>();
            if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
            {
                DataSet myDS = new DataSet();
                string tableName = "codigos_por_grupo";
                string cmdText = "SELECT codigo FROM " + tableName + " WHERE ";

                ParamValue pGrupoParam = new ParamValue
                {
                    Name = "grupo",
                    StrValue = pGrupo,
                    Tipo = typeof (string),
                    Value = pGrupo
                };
                // The grupo condition is the only WHERE fragment. Its value travels inside the
                // ParamValue, and no OdbcParameter is added to myCmd for it.
                string sqlGroupWhere = gUtilQuery.ConcatStrWithAnd(gUtilQuery.ConcatParameterWithAnd(tableName, pGrupoParam),
                                                                  null);

                cmdText += sqlGroupWhere;
                OdbcCommand myCmd = new OdbcCommand(cmdText);
                myCmd.Connection = pConnectionClass.OdbcConn;

                // The adapter is built with the text and then handed myCmd as its SelectCommand,
                // so Fill runs myCmd on the caller's connection.
                OdbcDataAdapter myDA = new OdbcDataAdapter(cmdText, pConnectionClass.OdbcConn);
                myDA.SelectCommand = myCmd;
                myCmd.CommandText = cmdText;
                myDA.Fill(myDS);
                // Fill places the single result set in Tables[0]; each codigo is right-trimmed
                // before it is added.
                foreach (DataRow row in myDS.Tables[0].Rows)
                {
                    myList.Add(row["codigo"].ToString().TrimEnd());
                }
                myCmd.Dispose();
                myDA.Dispose();
                myDS.Dispose();
            }
            else
            {
                // The Seven path compares grupo exactly and copies codigo without trimming, so
                // trailing spaces stored in the column survive here but not on the ODBC path.
                myList.AddRange
                    (
                    pConnectionClass.ContextoSevenEmpresa.codigos_por_grupo.Where(x=>x.grupo==pGrupo).Select(x=>x.codigo)
                    );
            }
            return myList;
        }

        /// <summary>
        /// Inverse of ObtenerCodigosGrupo: lists every group that contains pCodigo. There is only
        /// an ODBC path and no permission check, and each group name is right-trimmed. An unknown
        /// code gives an empty list.
        /// </summary>
        public List<string> ObtenerGruposCodigo(string pCodigo, ConnectionUtils.ConnectionClass pConnectionClass)
        {
            //Asignación de datos, instancia de componentes.
            DataSet myDS = new DataSet();
            string tableName = "codigos_por_grupo";
            string cmdText = "SELECT grupo FROM " + tableName + " WHERE ";            
            ParamValue pCodigoPV = new ParamValue
            {
                Name = "codigo",
                StrValue = pCodigo,
                Tipo = typeof(string),
                Value = pCodigo
            };
            string sqlWhere = gUtilQuery.ConcatStrWithAnd(
                gUtilQuery.ConcatParameterWithAnd(tableName, pCodigoPV), null);

            // The finished text is SELECT grupo FROM codigos_por_grupo WHERE followed by the
            // single codigo condition.
            cmdText += sqlWhere;
            //Instancias.
            OdbcCommand myCmd = new OdbcCommand(cmdText);
            myCmd.Connection = pConnectionClass.OdbcConn;
            OdbcDataAdapter myDA = new OdbcDataAdapter(cmdText, pConnectionClass.OdbcConn);
            myDA.SelectCommand = myCmd;
            myCmd.CommandText = cmdText;
            // The command, adapter and DataSet are disposed only after the rows have been copied
            // into grupos, since the copy reads from the filled DataSet.
            myDA.Fill(myDS);

            //Asignacion a la lista de grupos.
            List<string> grupos = new List<string>();
            foreach (DataRow row in myDS.Tables[0].Rows)
            {
                grupos.Add(row["grupo"].ToString().TrimEnd());
            }
            myCmd.Dispose();
            myDA.Dispose();
            myDS.Dispose();
            return grupos;
        }

        /// <summary>
        /// Returns a list with at most one element: the Puntero of the first plan entry for pRubro.
        /// The entry is looked up only when the caller may consult that rubro, because &amp;&amp;
        /// stops after a refused permission. An empty list means either no permission or no entry.
        /// </summary>
        public List<CIntField> ObtenerPunteroRubro(string pRubro,
            ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada)
        {
            List<CIntField> myResult = new List<CIntField>();
            ConnectionUtils.BufferPSIG tempBufferPSIG = ConnectionUtils.BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PLACUE", "Consulta",
                    pRubro, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema)
                        && tempBufferPSIG
                                               .GetPlan_de_Cuenta(pRubro, pConnectionClass, pDatosLlamada.Empresa).Count > 0)
            {
                // The buffer lookup is repeated with the same arguments as the Count test, so
                // First() here always finds the element the test just counted.
                myResult.Add(tempBufferPSIG.GetPlan_de_Cuenta(pRubro, pConnectionClass, pDatosLlamada.Empresa).First().Puntero);
            }            
            return myResult;
        }

        /// <summary>
        /// Resolves the saldo pointers of a code inside a rubro. Consult permission is required on
        /// both the code ("CODIGOS") and the rubro ("PLACUE"). With a view and a code that is not
        /// only commas, every pointer found in the view saldos is returned; otherwise at most the
        /// first pointer found by code is returned. An empty list means no permission or no
        /// matching saldo row.
        /// </summary>
        public List<CIntField> ObtenerPunteroRubroCodigo(string pCodigo, string pRubro, string pVista,  
            ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada)
        {
            List<CIntField> myResult = new List<CIntField>();
            ConnectionUtils.BufferPSIG tempBufferPSIG = ConnectionUtils.BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);
            tempBufferPSIG.GetTipoBD(pConnectionClass, pDatosLlamada.Empresa, false);
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CODIGOS", "Consulta",
                    pCodigo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema)
                  && gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PLACUE", "Consulta",
                    pRubro, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {

                // pCodigo is tested after removing commas, so a value like ",," counts as no code
                // and sends the call to the by-code branch. pCodigo must not be null, because
                // Replace is called on it here.
                if (!string.IsNullOrEmpty(pVista) && !string.IsNullOrEmpty(pCodigo.Replace(",","")))
                {
                    if (tempBufferPSIG.GetSaldos_por_Vista(pRubro, pVista, pCodigo, pConnectionClass, pDatosLlamada.Empresa).Count() != 0)
                    {
                        List<DBSaldos_por_Vistas> saldos = tempBufferPSIG.GetSaldos_por_Vista(pRubro, pVista, pCodigo, pConnectionClass, pDatosLlamada.Empresa);
                        // Both branches end with one Puntero per saldo row: several rows add every
                        // pointer, and a single row is fetched once more and its pointer taken
                        // with First().
                        if (saldos.Count > 1)
                        {
                            foreach (DBSaldos_por_Vistas puntero in saldos)
                            {
                                myResult.Add(puntero.Puntero);
                            }
                        }
                        else
                        {
                            myResult.Add(tempBufferPSIG.GetSaldos_por_Vista(pRubro, pVista, pCodigo, pConnectionClass, pDatosLlamada.Empresa).First().Puntero);
                        }
                       
                    }
                }
                    
                else
                {
                    // Without a view, or with a code made only of commas, only the first matching
                    // saldo row's pointer is returned, even when more rows match.
                    if (tempBufferPSIG.GetSaldos_por_Codigo(pCodigo, pRubro, pConnectionClass,
                             pDatosLlamada.Empresa).Count() != 0)
                    {
                        myResult.Add(tempBufferPSIG.GetSaldos_por_Codigo(pCodigo, pRubro, pConnectionClass,
                            pDatosLlamada.Empresa).First().Puntero);
                    }
                }
            }
            return myResult;
        }


        /// <summary>
        /// Reads one month's saldo rows for a pointer from saldos_por_mes (pTipoSaldo 1) or
        /// tabmestk_saldos_por_mes (2). Each row whose ajuste is not 1 adds its saldo into oSaldo
        /// under its concepto. With pInicial the closing value becomes an opening one as saldo −
        /// credito + debito, so saldo 500, credito 200 and debito 50 give 350. pUltActualizacion is
        /// only ever raised, never lowered. When the month has no rows, the pointer's latest stored
        /// month is used instead.
        /// </summary>
        public Importes SaldoMes(bool pInicial, int pCreditoDebito, int pPuntero, DateTime pFecha, ConnectionUtils.ConnectionClass pConnectionClass,
            int pTipoSaldo, ref DateTime pUltActualizacion)
        {
            Importes oSaldo = new Importes();
            // Only this month-start value is bound to the command, so any day inside a month
            // selects the same rows; pFecha itself never reaches the database.
            DateTime mes = new DateTime(pFecha.Year, pFecha.Month, 1);

            string miQuery = "";
            // Any pTipoSaldo other than 1 or 2 throws before any query text is built or run.
            if (pTipoSaldo == 1)
            {
                miQuery = "saldos_por_mes";
            }
            else if (pTipoSaldo == 2)
            {
                miQuery = "tabmestk_saldos_por_mes";
            }
            else
            {
                throw new Exception("tipoSaldo especificado para obtener Saldo Mes no existente");
            }

            //SELECT saldo, debito, credito, ajuste, concepto, ultimaact  FROM saldos_por_mes  WHERE  mes = ?  AND puntero = ?;
            string myQuery = "SELECT " + miQuery + ".saldo, " + miQuery + ".debito, " + miQuery + ".credito, " +
            miQuery + ".ajuste, " + miQuery + ".concepto, " + miQuery + ".ultimaact FROM " + miQuery + " WHERE ";

            ParamValue pParam = new ParamValue
            {
                Name = "mes",
                StrValue = "?",
                Tipo = typeof(int),
                Value = pFecha
            };
            // The mes condition uses a "?" marker, filled by the single OdbcParameter added below.
            string myWhereMes = gUtilQuery.ConcatParameterWithAnd(miQuery, pParam);

            ParamValue pParam1 = new ParamValue
            {
                Name = "puntero",
                StrValue = pPuntero.ToString(),
                Tipo = typeof(int),
                Value = pPuntero
            };
            // The puntero condition carries its number as text, so no second parameter is needed
            // and only the mes marker is bound.
            string mywWhereptr = gUtilQuery.ConcatParameterWithAnd(miQuery, pParam1);

            string sqlWhere = gUtilQuery.ConcatStrWithAnd(myWhereMes, mywWhereptr);

            myQuery += sqlWhere;

            // The command text ends up as the column list from miQuery, then the mes condition,
            // then the puntero condition, joined by AND.
            OdbcCommand myCmd = new OdbcCommand(myQuery, pConnectionClass.OdbcConn);

            OdbcParameter myParam = new OdbcParameter("@mes", OdbcType.Date);
            myParam.Value = mes;
            myCmd.Parameters.Add(myParam);

            OdbcDataReader myReader = myCmd.ExecuteReader();            
            
            DateTime fechaMod;

            double debito = 0;
            double credito = 0;
            double saldoMes = 0;
            
            // HasRows separates "this month exists for the pointer" from the fallback below that
            // reads the pointer's newest month.
            if (myReader.HasRows)
            {
                while (myReader.Read())
                {
                    // Rows with ajuste exactly 1 are ignored; every other ajuste value is treated
                    // as a normal row.
                    if (Convert.ToInt32(myReader["ajuste"]) != 1)
                    {
                        saldoMes = Convert.ToDouble(myReader["saldo"]);
                        debito = Convert.ToDouble(myReader["debito"]);
                        credito = Convert.ToDouble(myReader["credito"]);

                        // ultimaact is compared against the caller's running value, so over
                        // several calls pUltActualizacion ends as the latest modification seen in
                        // any of them.
                        fechaMod = Utils.Util.GetDateTime(myReader, "ultimaact");
                        if (fechaMod > pUltActualizacion)
                        {
                            pUltActualizacion = fechaMod;
                        }

                        // For an opening balance the month's movements are undone from its closing
                        // saldo; without pInicial the stored saldo is used as is.
                        if (pInicial == true)
                        {
                            saldoMes = saldoMes - credito + debito;                            
                        }
                        
                        // The trimmed concepto decides, inside AgregarSaldoConcepto_Importe, which
                        // part of oSaldo receives saldoMes, so several rows of one month can fill
                        // different parts.
                        Utils.Util.AgregarSaldoConcepto_Importe(ref oSaldo, myReader["concepto"].ToString().Trim(), saldoMes);
                    }
                }
            }            
            else
            {
                //Esta parte del algoritmo surgio a partir del error que se detecto donde devolvia salto al no encontrarse el saldo del mes
                //Agrego el siguiente algoritmo para que si el mes pedido es mayor que el ultimo registro en la tabla
                //Esto es: Si el ultimo registro para el puntero pedido es del 04/2009 y se me pide el saldo inicial del 08/2009 entonces
                //Busco el saldo correcto, como en el caso que yo quiero EERR del 07/2009 (inicial o final)
                myCmd.Dispose();
                myReader.Dispose();

                // The only "?" in the text is swapped for a subquery on the highest mes stored for
                // this pointer. The new command therefore needs no parameter and reads the
                // pointer's newest month instead of the requested one.
                myQuery = myQuery.Replace("?", "(SELECT MAX(s2.mes) from " + miQuery + 
                    " s2 WHERE s2.puntero = " + pPuntero + " )");

                myCmd = new OdbcCommand(myQuery, pConnectionClass.OdbcConn);

                myReader = myCmd.ExecuteReader();           

                // The same ajuste rule as above applies here; rows with ajuste 1 are skipped.
                while (myReader.Read())
                {
                    if (Convert.ToInt32(myReader["ajuste"]) != 1)
                    {
                        // In the fallback the saldo is always taken, but debito, credito and
                        // ultimaact are read only for an opening balance. pUltActualizacion
                        // therefore moves only when pInicial is true.
                        saldoMes = Convert.ToDouble(myReader["saldo"]);                 
                        //Si es el SaldoInicial le devuelvo SaldoFinal de ese mes - (mas) haber (credito) + debe (debito)
                        if (pInicial == true)
                        {
                            saldoMes = Convert.ToDouble(myReader["saldo"]);
                            debito = Convert.ToDouble(myReader["debito"]);                        
                            credito = Convert.ToDouble(myReader["credito"]);

                            fechaMod = Utils.Util.GetDateTime(myReader, "ultimaact");
                            if (fechaMod > pUltActualizacion)
                            {
                                pUltActualizacion = fechaMod;
                            }
                            saldoMes = saldoMes - credito + debito;
                        }

                        Utils.Util.AgregarSaldoConcepto_Importe(ref oSaldo, myReader["concepto"].ToString().Trim(), saldoMes);
                    }
                }
            }
            // Both branches reach this point with a live command and reader, whether the original
            // ones or those created in the fallback, and both are disposed here.
            myCmd.Dispose();
            myReader.Dispose();
            
            return oSaldo;
        }

        //Metodos x tomar Evolución
        public DateTime GetFechaUltimaActualizacion(bool pComienzo, DateTime pFecha, int pDelta, ConnectionUtils.ConnectionClass pConnectionClass)
        {
            // Finds an ejercicio date among the saldos_por_mes rows with puntero 1 and concepto
            // EJER. With pComienzo false it reads the rows with ejercicio ≥ pFecha in the order
            // the database returns them; with pComienzo true it reads ejercicio ≤ pFecha, newest
            // first. It then walks forward past pDelta/13+1 changes of ejercicio and returns the
            // date reached, or the last date read when the changes run out.
            string myConsulta = "SELECT * FROM ";
            string myFiltro = "";
            string myTableName = "saldos_por_mes";
            string sqlOrder = "";

            //puntero = '1' and concepto = 'EJER' and ejercicio >= '2006-07-01'
            string myWhere =  myConsulta+ myTableName;
            // Puntero 1 and concepto EJER are fixed values, so the lookup is the same whatever
            // account the caller is evaluating.
            ParamValue pPunter = new ParamValue
            {
                Name = "puntero",
                StrValue = "1",
                Tipo = typeof(int),
                Value = "1"   
            };
            ParamValue pConcepto = new ParamValue
            {
                Name = "concepto",
                StrValue = "EJER",
                Tipo = typeof(string),
                Value = "EJER"

            };
            // Both fixed conditions are joined into one fragment and then appended to the
            // still-empty filter.
            string sqlPC = gUtilQuery.ConcatParameterWithAnd(myTableName, pPunter, pConcepto );
            myFiltro = gUtilQuery.ConcatStrWithAnd(myFiltro, sqlPC);

            // Ejercicio is the only "?" marker in this query. Its operator switches from
            // MAYOR_O_IGUAL to MENOR_O_IGUAL when pComienzo is true.
            ParamValue pEjercicio = new ParamValue
            {
                Name = "ejercicio",
                StrValue = "?",
                Tipo = typeof(int),
                Value = "?",
                Operador = OperadoresLogicos.MAYOR_O_IGUAL
            };

            // Only the pComienzo case is ordered, newest ejercicio first. Without it the row order
            // is whatever the database returns.
            if (pComienzo)
            {
                pEjercicio.Operador = OperadoresLogicos.MENOR_O_IGUAL;
                var orderby = "ejercicio";
                sqlOrder = " ORDER BY " + orderby + " DESC";
            }

            string sqlE = gUtilQuery.ConcatParameterWithAnd(myTableName, pEjercicio);             
            myFiltro = gUtilQuery.ConcatStrWithAnd(myFiltro, sqlE);
            myFiltro = " WHERE " + myFiltro;
            

            //Ejecución de la consulta
            OdbcCommand myCmd = new OdbcCommand(myWhere + myFiltro + sqlOrder, pConnectionClass.OdbcConn);
            // The one OdbcParameter fills the ejercicio marker with pFecha exactly as given,
            // without moving it to the start of a month.
            OdbcParameter myParam = new OdbcParameter("@ejercicio", OdbcType.Date);
            myParam.Value = pFecha;
            myCmd.Parameters.Add(myParam);

            OdbcDataReader myReader = myCmd.ExecuteReader();
            int delta = 0;
            // Every 13 units of pDelta add one step on top of one: pDelta 12 gives 1, 13 gives 2,
            // 25 gives 2 and 26 gives 3. A pDelta of 0 keeps 0 steps.
            if (pDelta != 0)
                delta = (pDelta / 13) + 1;
#region Nuevo Algoritmo
            /*
             * Este algoritmo surgio dado que el ejercicio contable no siempre es el mes de enero.
             * Va leyendo los ejercicios seleccionados y a medida que encuentra uno agrega al delta, de esta forma
             * refleja las fechas del Ejercicio ya que este puede cambiar en distintos meses
             */
            DateTime ultFecha = new DateTime(1900, 1, 1);
            DateTime fechaLeida = new DateTime(1900, 1, 1);

            // The first row seeds ultFecha; the break leaves the remaining rows to the counting
            // loop below.
            while (myReader.Read())
            {
                ultFecha = (DateTime)myReader["ejercicio"];
                break;
            }
            while (myReader.Read())
            {
                fechaLeida = (DateTime)myReader["ejercicio"];
                // Once the steps are used up, the previous date is returned as soon as another row
                // exists. With no steps at all this returns the first row's date.
                if (delta < 1)
                {
                    myReader.Dispose();
                    myCmd.Dispose();
                    return ultFecha;
                }
                
                // Only a change of date consumes a step; repeated rows with the same ejercicio do
                // not. For example, with 2 steps and rows A, A, B, C, the steps are spent at B and
                // C, and C is returned.
                if (!DateTime.Equals(ultFecha, fechaLeida)) delta--;
                ultFecha = fechaLeida;
            }

            myReader.Dispose();
            myCmd.Dispose();
            // Reached when the rows run out: the last date seen, or ultFecha's initial value if no
            // row was read at all.
            return ultFecha;
#endregion
        }

        /// <summary>
        /// Reduces the result of EvolucionSaldosContablesMes_puntero to one Importes.
        /// pCredito_debito 1 picks credits and 2 picks debits; any other value gives credits minus
        /// debits rounded to two places, so credits 150.456 and debits 50.2 give 100.26. pEmpresa,
        /// pEsLocal and pSoyEvolucion are only passed through.
        /// </summary>
        public Importes EvolucionSaldoMes(int pCredito_debito, int pPuntero, DateTime pFechaDesde, DateTime pFechaHasta,
            ConnectionUtils.ConnectionClass pConnectionClass, int pTipoSaldo, ref DateTime pUltimaFecha,
            string pEmpresa, bool pEsLocal, bool pSoyEvolucion)
        {
            Importes saldo = new Importes();

            SaldosContablesImportes SaldosMesHist = EvolucionSaldosContablesMes_puntero(pPuntero, pFechaDesde,
                pFechaHasta, pConnectionClass, pTipoSaldo, pEmpresa, pEsLocal, pSoyEvolucion);
            // pUltimaFecha is overwritten, not compared, so it ends as the last modification of
            // the newest month read, or DateTime.MinValue when nothing qualified.
            pUltimaFecha = SaldosMesHist.FechaUltimoMovimiento;
            
            // The three amount kinds are always copied together, so a caller gets MN, MR and TR
            // from the same choice of credits, debits or their difference.
            if (pCredito_debito == 1) //Credito
                {
                    saldo.ImporteMN = SaldosMesHist.Creditos.ImporteMN;
                    saldo.ImporteMR = SaldosMesHist.Creditos.ImporteMR;
                    saldo.ImporteTR = SaldosMesHist.Creditos.ImporteTR;
                }
            else if (pCredito_debito == 2) //Débito
                {                    
                    saldo.ImporteMN = SaldosMesHist.Debitos.ImporteMN;
                    saldo.ImporteMR = SaldosMesHist.Debitos.ImporteMR;
                    saldo.ImporteTR = SaldosMesHist.Debitos.ImporteTR;
                }
            else
                {
                    //saldo Final
                    saldo.ImporteMN = Math.Round(SaldosMesHist.Creditos.ImporteMN - SaldosMesHist.Debitos.ImporteMN, 2);
                    saldo.ImporteMR = Math.Round(SaldosMesHist.Creditos.ImporteMR - SaldosMesHist.Debitos.ImporteMR, 2);
                    saldo.ImporteTR = Math.Round(SaldosMesHist.Creditos.ImporteTR - SaldosMesHist.Debitos.ImporteTR, 2);
                }
            return saldo;
        }

        /// <summary>
        /// Sums debito and credito over the months from pFechaDesde to pFechaHasta for one pointer
        /// and one concepto (pContabilidad). Only rows with ajuste 0 count. The method returns the
        /// credit sum when pCredito is true and the debit sum otherwise, with no rounding. No
        /// matching rows gives 0.
        /// </summary>
        public double Credito_DebitoMes(bool pCredito, int pPuntero, DateTime pFechaDesde, DateTime pFechaHasta, string pContabilidad,
           ConnectionUtils.ConnectionClass pConnectionClass, int pTipoSaldo)
        {
            //tabmestk_ en los casos de COSTOS y PRESUPUESTO
            //Trae para un puntero en particular y una determinada fecha, saldo, debito y credito.
            //SELECT saldo, debito, credito, ajuste FROM saldos_por_mes WHERE mes BETWEEN ? AND ? AND puntero = ?;
            string miQuery = "";
            // Same table choice as SaldoMes: 1 and 2 select the two saldo tables, and any other
            // value throws before the query runs.
            if (pTipoSaldo == 1)
            {
                miQuery = "saldos_por_mes";
            }
            else if (pTipoSaldo == 2)
            {
                miQuery = "tabmestk_saldos_por_mes";
            }
            else
            {
                throw new Exception("tipoSaldo especificado para obtener Saldo Mes no existente");
            }

            // Only the columns needed for the sums are selected; concepto is filtered in the WHERE
            // clause rather than read back.
            string myQuery = "SELECT saldo, debito, credito, ajuste FROM " + miQuery + " WHERE ";

            ParamValue pDesde = new ParamValue
            {
                Name = "mes",
                StrValue = "?",
                Tipo = typeof(int),
                Value = pFechaDesde
            };

            ParamValue pHasta = new ParamValue
            {
                Name = "mes",
                StrValue = "?",
                Tipo = typeof(int),
                Value = pFechaHasta
            };
            // Both range ends are "?" markers, and the two OdbcParameters below are added desde
            // then hasta, matching the order the range fragment is built in. The dates are bound
            // as passed, not moved to month starts.
            string myMeses = gUtilQuery.ConcatDesdeHastaWithAnd(miQuery, pDesde, pHasta);

            ParamValue pPunteroPV = new ParamValue
            {
                Name = "puntero",
                StrValue = pPuntero.ToString(),
                Tipo = typeof (int),
                Value = pPuntero
            };
            ParamValue pConceptoPV = new ParamValue
            {
                Name = "concepto",
                StrValue = pContabilidad,
                Tipo = typeof (string),
                Value = pContabilidad
            };
            // Puntero and concepto are embedded as text values, so only the two date markers need
            // parameters.
            string sqlPUC = gUtilQuery.ConcatParameterWithAnd(miQuery, pPunteroPV, pConceptoPV);
            string sqlWhere = gUtilQuery.ConcatStrWithAnd(myMeses, sqlPUC);

            myQuery += sqlWhere;
            
            OdbcCommand myCmd = new OdbcCommand(myQuery, pConnectionClass.OdbcConn);
                        
            // Parameter names are not used for binding under ODBC; only the order desde then hasta
            // matters.
            OdbcParameter myParam = new OdbcParameter("@mesDesde", OdbcType.Date);
            myParam.Value = pFechaDesde;
            myCmd.Parameters.Add(myParam);
            
            myParam = new OdbcParameter("@mesHasta", OdbcType.Date);
            myParam.Value = pFechaHasta;
            myCmd.Parameters.Add(myParam);
            
            OdbcDataReader myReader = myCmd.ExecuteReader();

            double retorno = 0;
            double debito = 0;
            double credito = 0;

            // Unlike SaldoMes, which skips only ajuste 1, this loop keeps only ajuste 0, so rows
            // with any other ajuste value are excluded here.
            while (myReader.Read())
            {
                if (Convert.ToInt32(myReader["ajuste"]) == 0) //Se fija que no sea de ajuste
                {
                    debito += Convert.ToDouble(myReader["debito"]);
                    credito += Convert.ToDouble(myReader["credito"]);
                }
            }
            myCmd.Dispose();
            myReader.Dispose();

            // Debit and credit are summed together, and only the final choice depends on pCredito,
            // so both sums are always computed.
            if (pCredito == true)
            {
                retorno = credito;
            }
            else
            {
                retorno = debito;
            }

            return retorno;
        }

        /// <summary>
        /// Aggregates a pointer's monthly saldo rows between optional month bounds into credits,
        /// debits, closing and opening balances and adjustment totals, each split into MN, MR and
        /// TR. Rows are read newest month first; each kind's closing balance is its saldo in the
        /// newest month that has a normal row, and the opening balance is closing − credits +
        /// debits. Rows with ajuste other than 0 feed only AjusteDebe and AjusteHaber. Non-Seven
        /// databases use ODBC, and Seven uses dynamic LINQ on the entity type for the table.
        /// </summary>
        public SaldosContablesImportes EvolucionSaldosContablesMes_puntero(int pPuntero, DateTime? pFechaDesde, DateTime? pFechaHasta,
                    ConnectionUtils.ConnectionClass pConnectionClass, int pTipoSaldo, string pEmpresa, bool pEsLocal, bool pSoyEvolucion)
        {
            SaldosContablesImportes retorno = new SaldosContablesImportes();
            DateTime lastModificationDate = DateTime.MinValue;

            string miQuery = "";
            if (pTipoSaldo == 1)
            {
                miQuery = "saldos_por_mes";
            }
            else if (pTipoSaldo == 2)
            {
                miQuery = "tabmestk_saldos_por_mes";
            }
            else
            {
                throw new Exception("tipoSaldo especificado para obtener Saldo Mes no existente");
            }

            double debitoMN = 0;
            double creditoMN = 0;
            double saldoMN = 0;
            double debitoMR = 0;
            double creditoMR = 0;
            double saldoMR = 0;
            double debitoTR = 0;
            double creditoTR = 0;
            double saldoTR = 0;

            Importes myAjusteDebe = new Importes();
            Importes myAjusteHaber = new Importes();

            DateTime fehcaMod;
            // mesSistema is fixed by the first qualifying row. Because rows come newest first, it
            // is the newest such month, and only rows of that month set the saldo values.
            bool primervuelta = true;
            DateTime mesSistema = DateTime.MinValue;

            // Both paths end by filling retorno from the same local totals, so the rounding and
            // derivation at the end apply equally to ODBC and Seven.
            if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
            {
                string myQuery = "SELECT saldo, debito, credito, ajuste, concepto, ultimaact, mes ";
                string fromClause = " FROM " + miQuery + " WHERE ";
                myQuery += fromClause;

                OdbcCommand myCmd = new OdbcCommand();

                ParamValue pDesde = null;
                if (pFechaDesde != null)
                {
                    // For MySql and SqlServer the lower bound is moved to the first of its month
                    // and written into the text as a formatted date string; other ODBC databases
                    // get a "?" marker. Either way, an OdbcParameter holding the month-start date
                    // is added.
                    if (pConnectionClass.TipoBaseDatos == TipoBD.MySql ||
                       pConnectionClass.TipoBaseDatos == TipoBD.SqlServer)
                    {
                        pFechaDesde = new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1);//SI me mandan fecha del viernes en un sqlserver y mysql me lo da posteriror a la desde
                        pDesde = new ParamValue
                        {
                            Name = "mes",
                            StrValue = UtilStr.FromDateTimeToString(pFechaDesde.Value),
                            Tipo = typeof(string),
                            Value = UtilStr.FromDateTimeToString(pFechaDesde.Value),
                            Operador = OperadoresLogicos.MAYOR_O_IGUAL
                        };
                    }
                    else
                    {
                        pDesde = new ParamValue
                        {
                            Name = "mes",
                            StrValue = "?",
                            Tipo = typeof(int),
                            Value = pFechaDesde,
                            Operador = OperadoresLogicos.MAYOR_O_IGUAL
                        };
                        // The month-start value is what gets bound to the marker, so a lower bound
                        // on day 20 still includes that month.
                        pFechaDesde = new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1);
                    }
                    OdbcParameter myParam = new OdbcParameter("@mesDesde", OdbcType.Date);
                    myParam.Value = pFechaDesde;
                    myCmd.Parameters.Add(myParam);
                }
                ParamValue pHasta = null;
                // A null pFechaHasta leaves pHasta null and adds no second parameter, so only the
                // lower bound limits the range.
                if (pFechaHasta != null)
                {
                    if (pConnectionClass.TipoBaseDatos == TipoBD.MySql ||
                        pConnectionClass.TipoBaseDatos == TipoBD.SqlServer)
                    {
                        // The upper bound is also moved to the first of its month. A pFechaHasta
                        // on day 20 therefore still matches that month's row, whose mes is the
                        // first of the month as in SaldoMes.
                        pFechaHasta = new DateTime(pFechaHasta.Value.Year, pFechaHasta.Value.Month, 1);
                        pHasta = new ParamValue
                        {
                            Name = "mes",
                            StrValue = UtilStr.FromDateTimeToString(pFechaHasta.Value),
                            Tipo = typeof(string),
                            Value = UtilStr.FromDateTimeToString(pFechaHasta.Value),
                            Operador = OperadoresLogicos.MENOR_O_IGUAL
                        };
                    }
                    else
                    {
                        pHasta = new ParamValue
                        {
                            Name = "mes",
                            StrValue = "?",
                            Tipo = typeof(int),
                            Value = pFechaHasta,
                            Operador = OperadoresLogicos.MENOR_O_IGUAL
                        };
                        pFechaHasta = new DateTime(pFechaHasta.Value.Year, pFechaHasta.Value.Month, 1);
                    }
                    OdbcParameter myParam = new OdbcParameter("@mesHasta", OdbcType.Date);
                    myParam.Value = pFechaHasta;
                    myCmd.Parameters.Add(myParam); 
                }
                // Either ParamValue can be null here when its date was not given, and the date
                // parameters already on myCmd are in desde-then-hasta order.
                string myWhereFecha = gUtilQuery.ConcatDesdeHastaWithAnd(miQuery, pDesde, pHasta);

                // Puntero is written into the text as a value and is the only filter that is
                // always present.
                ParamValue pPunteroPV = new ParamValue
                {
                    Name = "puntero",
                    StrValue = pPuntero.ToString(),
                    Tipo = typeof(int),
                    Value = pPuntero                    
                };       

                string sqlWhere = gUtilQuery.ConcatStrWithAnd(myWhereFecha, gUtilQuery.ConcatParameterWithAnd(miQuery, pPunteroPV));
                
                // Newest month first: the first-row logic and the closing-balance selection below
                // depend on this order.
                string sqlOrder = "ORDER BY mes DESC";
                
                myQuery += sqlWhere + " " + sqlOrder;

                myCmd.Connection = pConnectionClass.OdbcConn;
                myCmd.CommandText = myQuery;
                // A timeout of int.MaxValue seconds lets long range scans run without a practical
                // limit.
                myCmd.CommandTimeout = int.MaxValue; // Número máximo entero

                // The reader runs on the command that already carries the date parameters added
                // while the bounds were being built.
                OdbcDataReader myReader = myCmd.ExecuteReader();
                //Resultado

                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Only ajuste 0 is a normal movement; any other value is handled as an
                        // adjustment in the else branch.
                        if (Convert.ToInt32(myReader["ajuste"]) == 0) //No ajustes
                        {
                            DateTime mesDataReader;
                            // The first normal row alone sets the last-modification date and
                            // mesSistema; later rows never update either of them.
                            if (primervuelta)
                            {
                                fehcaMod = Utils.Util.GetDateTime(myReader, "ultimaact");
                                if (fehcaMod > lastModificationDate)
                                {
                                    lastModificationDate = fehcaMod;
                                }
                                primervuelta = false;
                                mesSistema = Utils.Util.GetDateTime(myReader, "mes");
                            }
                            mesDataReader = Utils.Util.GetDateTime(myReader, "mes");

                            // The concepto tests run in order and use Contains on the upper-cased
                            // text. A concepto containing both "MN" and "ME" therefore counts only
                            // as MN, and a concepto matching none is ignored. Rows matching "ME"
                            // feed the MR totals.
                            if (myReader["concepto"].ToString().ToUpperInvariant().Contains("MN"))
                            {
                                debitoMN += Convert.ToDouble(myReader["debito"]);
                                creditoMN += Convert.ToDouble(myReader["credito"]);
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMN = Utils.Util.GetDouble(myReader, "saldo");
                                }
                            }
                            else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("ME"))
                            {
                                debitoMR += Convert.ToDouble(myReader["debito"]);
                                creditoMR += Convert.ToDouble(myReader["credito"]);
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMR = Utils.Util.GetDouble(myReader, "saldo");
                                }
                            }
                            else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("TR"))
                            {
                                debitoTR += Convert.ToDouble(myReader["debito"]);
                                creditoTR += Convert.ToDouble(myReader["credito"]);
                                if (mesDataReader == mesSistema)
                                {
                                    saldoTR = Utils.Util.GetDouble(myReader, "saldo");
                                }
                            }
                            else if (pTipoSaldo == 2 && myReader["concepto"].ToString().ToUpperInvariant().Contains("CT"))
                            {                                    
                                // When pTipoSaldo is 2, rows whose concepto contains "CT" are
                                // merged into the MR totals alongside the "ME" rows; for
                                // pTipoSaldo 1 they are ignored.
                                debitoMR += Convert.ToDouble(myReader["debito"]);
                                creditoMR += Convert.ToDouble(myReader["credito"]);
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMR = Utils.Util.GetDouble(myReader, "saldo");
                                }
                            }
                        }
                        else
                        {//Ajustes                               
                            // Adjustment rows add only to the adjustment totals. They never change
                            // debits, credits, balances, mesSistema or the last-modification date.
                            if (myReader["concepto"].ToString().ToUpperInvariant().Contains("MN"))
                            {                        
                                myAjusteHaber.ImporteMN += Convert.ToDouble(myReader["credito"]);
                                myAjusteDebe.ImporteMN += Convert.ToDouble(myReader["debito"]);
                            }
                            else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("ME"))
                            {
                                myAjusteHaber.ImporteMR += Convert.ToDouble(myReader["credito"]);
                                myAjusteDebe.ImporteMR += Convert.ToDouble(myReader["debito"]);
                            }
                            else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("TR"))
                            {
                                myAjusteHaber.ImporteTR += Convert.ToDouble(myReader["credito"]);
                                myAjusteDebe.ImporteTR += Convert.ToDouble(myReader["debito"]);
                            }
                            else if (pTipoSaldo == 2 && myReader["concepto"].ToString().ToUpperInvariant().Contains("CT"))
                            {
                                myAjusteHaber.ImporteMR += Convert.ToDouble(myReader["credito"]);
                                myAjusteDebe.ImporteMR += Convert.ToDouble(myReader["debito"]);
                            }
                        }
                    }
                }
                else if (!pSoyEvolucion)
                {
                    //Si no tengo datos el ultimo puede ser menor al año dato que tengo:
                    //EJ: Pido del 01/08/09 hasta el 31/08/09 y resulta que lo mas nuevo que tengo es 04/09
                    ConnectionUtils.BufferPSIG tempBufferPSIG = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true);
                    // Runs only when the range returned no rows and the caller is not an evolution
                    // query. The system and control parameters are used to compute the target
                    // month below.
                    DBParam_Sistema _ParamSys = tempBufferPSIG.GetParamSys(pConnectionClass, pEmpresa);
                    DBParam_Control ParamControl = tempBufferPSIG.GetParamControl(pConnectionClass, pEmpresa);

                    //Obtengo la fecha de la próxima ultima carga de saldo posible, de esta forma si pide un mes del ejercicio inexistente pero que si puede crearlo mediante un cierre se lo creo
                    //Ej: pido del ejercicio 2011 y estoy en el ejercicio 2011, entonces se lo creo                    
                    int mmMEjFecha = _ParamSys.MMMEjer.Value;
                    // The buffer objects supply the month from MMMEjer and the year from AAAEjer;
                    // the year is advanced by one before the month is subtracted.
                    int aaEjerFecha = ParamControl.AAAEjer.Value;
                    aaEjerFecha = aaEjerFecha + 1;
                    // The target is one month before month MMMEjer of the year after AAAEjer.
                    // MMMEjer 7 with AAAEjer N gives the first of month 6 of year N+1, and MMMEjer
                    // 1 gives the first of month 12 of year N.
                    DateTime fechaParaSaldosCalculo = new DateTime(aaEjerFecha, mmMEjFecha, 1);
                    fechaParaSaldosCalculo = fechaParaSaldosCalculo.AddMonths(-1);
                    //Si la fecha de hasta es posterior a la fecha de ultimo saldo	posible me creo un ultimo saldo si no existe                    
                    if (pFechaHasta != null && pFechaHasta >= fechaParaSaldosCalculo)
                    {
                        // For MySql and SqlServer the bounds sit in the text as formatted dates,
                        // so both are rewritten by string replacement to the target month. Other
                        // databases rely on the two parameters added below, both set to that
                        // month.
                        if (pConnectionClass.TipoBaseDatos == TipoBD.MySql ||
                            pConnectionClass.TipoBaseDatos == TipoBD.SqlServer)
                        {
                            myQuery = myQuery.Replace(UtilStr.FromDateTimeToString(pFechaHasta.Value),
                                UtilStr.FromDateTimeToString(fechaParaSaldosCalculo));
                            if (pFechaDesde != null)
                                myQuery = myQuery.Replace(UtilStr.FromDateTimeToString(pFechaDesde.Value),
                                    UtilStr.FromDateTimeToString(fechaParaSaldosCalculo));
                        }

                        myCmd.Dispose();
                        myReader.Dispose();

                        // The retry uses a fresh command built from the possibly rewritten text,
                        // with its own pair of date parameters.
                        myCmd = new OdbcCommand(myQuery, pConnectionClass.OdbcConn);
                        OdbcParameter myParam = new OdbcParameter("@mesDesde", OdbcType.Date);
                        myParam.Value = fechaParaSaldosCalculo;
                        myCmd.Parameters.Add(myParam);

                        myParam = new OdbcParameter("@mesHasta", OdbcType.Date);
                        myParam.Value = fechaParaSaldosCalculo;
                        myCmd.Parameters.Add(myParam);

                        myReader = myCmd.ExecuteReader();
                        // In the retry only rows with ajuste 1 are used. Their amounts go to the
                        // adjustment totals, and the saldo of the first row's month becomes the
                        // closing balance. Debits and credits stay zero, so the opening balance
                        // equals that saldo.
                        if (myReader.HasRows)
                        {                            
                            while (myReader.Read())
                            {
                                // In the retry the first row sets mesSistema and the
                                // last-modification date whatever its ajuste value, unlike the
                                // main loop.
                                int ajuste = Convert.ToInt32(myReader["ajuste"]);
                                if (primervuelta)
                                {
                                    fehcaMod = Utils.Util.GetDateTime(myReader, "ultimaact");
                                    if (fehcaMod > lastModificationDate)
                                    {
                                        lastModificationDate = fehcaMod;
                                    }
                                    primervuelta = false;
                                    mesSistema = Utils.Util.GetDateTime(myReader, "mes");
                                }
                                DateTime mesDataReader;
                                mesDataReader = Utils.Util.GetDateTime(myReader, "mes");
                                if (ajuste == 1)//solo ajustes
                                {
                                    if (myReader["concepto"].ToString().ToUpperInvariant().Contains("MN"))
                                    {                                        
                                        myAjusteHaber.ImporteMN += Convert.ToDouble(myReader["credito"]);
                                        myAjusteDebe.ImporteMN += Convert.ToDouble(myReader["debito"]);
                                        if (mesDataReader == mesSistema)
                                        {
                                            saldoMN = Utils.Util.GetDouble(myReader, "saldo");
                                        }
                                    }
                                    else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("ME"))
                                    {
                                        myAjusteHaber.ImporteMR += Convert.ToDouble(myReader["credito"]);
                                        myAjusteDebe.ImporteMR += Convert.ToDouble(myReader["debito"]);
                                        if (mesDataReader == mesSistema)
                                        {
                                            saldoMR = Utils.Util.GetDouble(myReader, "saldo");
                                        }
                                    }
                                    else if (myReader["concepto"].ToString().ToUpperInvariant().Contains("TR"))
                                    {
                                        myAjusteHaber.ImporteTR += Convert.ToDouble(myReader["credito"]);
                                        myAjusteDebe.ImporteTR += Convert.ToDouble(myReader["debito"]);
                                        if (mesDataReader == mesSistema)
                                        {
                                            saldoTR = Utils.Util.GetDouble(myReader, "saldo");
                                        }
                                    }
                                    else if (pTipoSaldo == 2 && myReader["concepto"].ToString().ToUpperInvariant().Contains("CT"))
                                    {
                                        myAjusteHaber.ImporteMR += Convert.ToDouble(myReader["credito"]);
                                        myAjusteDebe.ImporteMR += Convert.ToDouble(myReader["debito"]);
                                        if (mesDataReader == mesSistema)
                                        {
                                            saldoMR = Utils.Util.GetDouble(myReader, "saldo");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Disposes whichever command and reader are current: the originals, or the retry
                // pair when the retry ran.
                myCmd.Dispose();
                myReader.Dispose();
            }
            else
            {
                //Versión EF
                //Parámetros
                string queryFinal = "";
                // The Seven branch builds a dynamic LINQ predicate with positional placeholders
                // @0, @1 and so on, and appends the values to lstValores in the same order. With
                // both dates it becomes " mes >= @0 &&  mes <= @1 &&  puntero == @2" once the
                // trailing " && " is cut.
                List<object> lstValores = new List<object>();
                int contadorParams = 0;

                // A null bound adds no clause and no value, and later placeholder numbers shift
                // down to stay contiguous.
                if (pFechaDesde != null)//si es null la fecha de desde traer todo
                {
                    pFechaDesde = new DateTime(pFechaDesde.Value.Year, pFechaDesde.Value.Month, 1);
                    queryFinal += " mes >= @" + contadorParams + " && ";
                    lstValores.Add(pFechaDesde);
                    contadorParams++;
                }
                if (pFechaHasta != null)//si es null la fecha de hasta traer todo
                {
                    pFechaHasta = new DateTime(pFechaHasta.Value.Year, pFechaHasta.Value.Month, 1);
                    queryFinal += " mes <= @" + contadorParams + " && ";
                    lstValores.Add(pFechaHasta);
                    contadorParams++;
                }

                queryFinal += " puntero == @" + contadorParams + " && ";
                lstValores.Add(pPuntero);
                contadorParams++;

                // Removes the last four characters, the " && " after the final clause. Puntero is
                // always present, so there is always a clause to trim.
                queryFinal = queryFinal.Remove(queryFinal.Length - 4);

                // GetTipoEntidad maps the chosen table name to its entity type, so the same code
                // can read either saldo table.
                Type tipoEntidad = DALUtils.Utiles.GetTipoEntidad(miQuery);
                IQueryable records = null;
                // Ordering by mes DESC keeps the newest month first, as in the ODBC branch, which
                // the closing-balance logic needs.
                records = pConnectionClass.ContextoSevenEmpresa.Set(tipoEntidad).Where(queryFinal, lstValores.ToArray())
                    .OrderBy("mes DESC");

                if (records.Count() >= 0)
                {
                    foreach (object record in records)
                    {
                        // Columns are read by reflection because the entity type is known only at
                        // run time. The property names must match the column names used on the
                        // ODBC path.
                        int ajuste = Convert.ToInt32(record.GetType().InvokeMember("ajuste", BindingFlags.GetProperty, null, record, null));

                        string concepto = record.GetType().InvokeMember("concepto", BindingFlags.GetProperty, null, record, null).ToString();

                        double debito = Convert.ToDouble(record.GetType().InvokeMember("debito", BindingFlags.GetProperty, null, record, null));
                        double credito = Convert.ToDouble(record.GetType().InvokeMember("credito", BindingFlags.GetProperty, null, record, null));

                        // Same rules as the ODBC loop: ajuste 0 feeds debits, credits and the
                        // newest month's saldo, and other values feed the adjustment totals. There
                        // is no retry here when nothing is found, so pSoyEvolucion and the
                        // parameter lookups play no part on this path.
                        if (ajuste == 0)
                        {                                                                               
                            DateTime mesDataReader;
                            if (primervuelta)
                            {
                                fehcaMod = Utils.Util.GetDateTime(record, "ultimaact");
                                if (fehcaMod > lastModificationDate)
                                {
                                    lastModificationDate = fehcaMod;
                                }
                                primervuelta = false;
                                mesSistema = Utils.Util.GetDateTime(record, "mes");
                            }
                            mesDataReader =  Utils.Util.GetDateTime(record, "mes");
   
                            if (concepto.ToUpperInvariant().Contains("MN"))
                            {
                                debitoMN += debito;
                                creditoMN += credito;
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMN = Utils.Util.GetDouble(record, "saldo");
                                }
                            }
                            else if (concepto.ToUpperInvariant().Contains("ME"))
                            {
                                debitoMR += debito;
                                creditoMR += credito;
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMR = Utils.Util.GetDouble(record, "saldo");
                                }
                            }
                            else if (concepto.ToUpperInvariant().Contains("TR"))
                            {
                                debitoTR += debito;
                                creditoTR += credito;
                                if (mesDataReader == mesSistema)
                                {
                                    saldoTR = Utils.Util.GetDouble(record, "saldo");
                                }
                            }
                            else if (pTipoSaldo == 2 && concepto.ToUpperInvariant().Contains("CT"))
                            {
                                debitoMR += debito;
                                creditoMR += credito;
                                if (mesDataReader == mesSistema)
                                {
                                    saldoMR = Utils.Util.GetDouble(record, "saldo");
                                }
                            }
                        }
                        else
                        {//Ajustes                                    
                            if (concepto.ToUpperInvariant().Contains("MN"))
                            {
                                myAjusteHaber.ImporteMN += credito;
                                myAjusteDebe.ImporteMN += debito;
                            }
                            else if (concepto.ToUpperInvariant().Contains("ME"))
                            {
                                myAjusteHaber.ImporteMR += credito;
                                myAjusteDebe.ImporteMR += debito;
                            }
                            else if (concepto.ToUpperInvariant().Contains("TR"))
                            {
                                myAjusteHaber.ImporteTR += credito;
                                myAjusteDebe.ImporteTR += debito;
                            }
                            else if (pTipoSaldo == 2 && concepto.ToUpperInvariant().Contains("CT"))
                            {
                                myAjusteHaber.ImporteMR += credito;
                                myAjusteDebe.ImporteMR += debito;
                            }
                        }
                    }
                }
            }

            // Totals are rounded to two places once, after all rows have been added, so the
            // rounding does not build up per row.
            retorno.Creditos.ImporteMN = Math.Round(creditoMN, 2);
            retorno.Creditos.ImporteMR = Math.Round(creditoMR, 2);
            retorno.Creditos.ImporteTR = Math.Round(creditoTR, 2);
            retorno.Debitos.ImporteMN = Math.Round(debitoMN, 2);
            retorno.Debitos.ImporteMR = Math.Round(debitoMR, 2);
            retorno.Debitos.ImporteTR = Math.Round(debitoTR, 2);
            retorno.SaldoFinal.ImporteMN = Math.Round(saldoMN, 2);
            retorno.SaldoFinal.ImporteMR = Math.Round(saldoMR, 2);
            retorno.SaldoFinal.ImporteTR = Math.Round(saldoTR, 2);
            // The opening balance is derived, not read: an MN saldo of 1000 with credits 300 and
            // debits 120 gives SaldoInicial 1000 − 300 + 120 = 820.
            retorno.SaldoInicial.ImporteMN = Math.Round(saldoMN - creditoMN + debitoMN, 2);
            retorno.SaldoInicial.ImporteMR = Math.Round(saldoMR - creditoMR + debitoMR, 2);
            retorno.SaldoInicial.ImporteTR = Math.Round(saldoTR - creditoTR + debitoTR, 2);
            
            retorno.AjusteDebe.ImporteMR = Math.Round(myAjusteDebe.ImporteMR, 2);
            retorno.AjusteDebe.ImporteMN = Math.Round(myAjusteDebe.ImporteMN, 2);
            retorno.AjusteDebe.ImporteTR = Math.Round(myAjusteDebe.ImporteTR, 2);
        
            retorno.AjusteHaber.ImporteMR = Math.Round(myAjusteHaber.ImporteMR, 2);
            retorno.AjusteHaber.ImporteMN = Math.Round(myAjusteHaber.ImporteMN, 2);
            retorno.AjusteHaber.ImporteTR = Math.Round(myAjusteHaber.ImporteTR, 2);
        
            // Only the first normal row's ultimaact is considered, so this is the modification
            // time of the newest month, or DateTime.MinValue when no row qualified.
            retorno.FechaUltimoMovimiento = lastModificationDate;
            return retorno;
        }

        /// <summary>
        /// Totals one rubro's ledger movements over a date window. It reads mayor when there is no
        /// code and no view, estados_de_cuentas when there is a code, or estados_de_cuentas_vistas
        /// when there is a view. Rows are filtered by the window, tipo 1–31, rubro and optionally
        /// group, view codes or code. Each amount goes into debits when dbcr is "D" and into
        /// credits otherwise. A Signo other than 1 negates every returned amount, and nothing is
        /// read without consult permission on the code.
        /// </summary>
        public SaldosContablesImportes EvolucionSaldosContablesAlDia(bool pInicial, RubrosSigno pRubroSigno, string pCodigo, string pVista, bool pEs_grupo, DateTime pFecha,
                                                    bool pMoneRubroEqualMoneSis, ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada, List<System.Tuple<string, string>> p_pkList, bool pSoyEvolucion)        
        {                      
            SaldosContablesImportes retorno = new SaldosContablesImportes();
            DateTime lastModificationDate = DateTime.MinValue;

            // The whole pCodigo text, commas included, is the value checked against "CODIGOS". An
            // empty code is passed through as is.
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CODIGOS", "Consulta",
                  pCodigo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                OdbcCommand myCmd = new OdbcCommand();
                myCmd.Connection = pConnectionClass.OdbcConn;
                string myTablaCodigos_grupo = "codigos_por_grupo";
                string myTablaMayor = "mayor";
                string myTablaEstadoCtas = "estados_de_cuentas";
                string myTablaEstadoCtas_Vistas = "estados_de_cuentas_vistas";
                string tabla_elegida = myTablaEstadoCtas;
                // A code that is null, empty or only commas selects mayor, which holds the amounts
                // directly.
                if (string.IsNullOrEmpty(pCodigo) || string.IsNullOrEmpty(pCodigo.Replace(",", "")))
                {
                    tabla_elegida = myTablaMayor;
                }
                // A view overrides the code choice and always selects the view table, even when
                // pCodigo is empty.
                if (!string.IsNullOrEmpty(pVista))
                {
                    tabla_elegida = myTablaEstadoCtas_Vistas;
                }

                // The column list is *, so the amount and dbcr columns read later must be
                // reachable by name in the joined result.
                string myQuery = "SELECT * FROM " + tabla_elegida + " ";

                ParamValue pDesde = null;
                ParamValue pHasta = null;
                string myWhereFecha = "";
                string myWhereCompleto = "";
                double creditosMN = 0;
                double debitoMN = 0;
                double creditosMR = 0;
                double debitoMR = 0;
                double creditosTR = 0;
                double debitoTR = 0;
                string queryFinal = "";
                List<object> lstValores = new List<object>();
                int contadorParams = 0;

                //FECHAS
                if (pInicial)//Si es inicial se fija si es evolucion o es NO evolcuión
                {
                    // For an opening position without a primary-key list, the window runs from the
                    // first of pFecha's month to pFecha itself, so pFecha on day 17 covers days 1
                    // to 17. When p_pkList is supplied, no date filter is added at all.
                    if (p_pkList == null)//Esta validacion es necesaria para poder filtrar por fecha o por PK
                    {
                        // On non-Seven databases the window goes into ParamValues and
                        // OdbcParameters; on Seven it goes into the dynamic LINQ string.
                        if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                        {
                            //Este caso no me traia todos los ejercicios si por ejemplo el ejercicio primario iniciaba el 1/7 yo entonces pedia 31/08/2009
                            //entonces me iba con fecha menor que desde y traia del 1/1 al 31/08, ahora trae del 1/8/09 al 31/8/09
                            DateTime mesdesde = new DateTime(pFecha.Year, pFecha.Month, 1);
                            // MySql and SqlServer receive the dates as formatted text inside the
                            // query; other ODBC databases get "?" markers. The two OdbcParameters
                            // are added in both cases.
                            if (pConnectionClass.TipoBaseDatos == TipoBD.MySql ||
                                pConnectionClass.TipoBaseDatos == TipoBD.SqlServer)
                            {
                                pDesde = new ParamValue
                                {
                                    Name = "fecha",
                                    StrValue = UtilStr.FromDateTimeToString(mesdesde),
                                    Tipo = typeof (string),
                                    Value = UtilStr.FromDateTimeToString(mesdesde)
                                };

                                pHasta = new ParamValue
                                {
                                    Name = "fecha",
                                    StrValue = UtilStr.FromDateTimeToString(pFecha),
                                    Tipo = typeof (string),
                                    Value = UtilStr.FromDateTimeToString(pFecha)
                                };
                            }
                            else
                            {
                                pDesde = new ParamValue
                                {
                                    Name = "fecha",
                                    StrValue = "?",
                                    Tipo = typeof (int),
                                    Value = mesdesde
                                };

                                pHasta = new ParamValue
                                {
                                    Name = "fecha",
                                    StrValue = "?",
                                    Tipo = typeof (int),
                                    Value = pFecha
                                };
                            }

                            // Desde is added before hasta, matching the order of the two markers
                            // in the range fragment.
                            OdbcParameter myParam = new OdbcParameter("@fechaDesde", OdbcType.Date);
                            myParam.Value = mesdesde;
                            myCmd.Parameters.Add(myParam);

                            myParam = new OdbcParameter("@fechaHasta", OdbcType.Date);
                            myParam.Value = pFecha;
                            myCmd.Parameters.Add(myParam);
                        }
                        else
                        {
                            // The same month-start-to-pFecha window as the ODBC path, expressed as
                            // placeholders @0 and @1 with their values in lstValores.
                            DateTime mesdesde = new DateTime(pFecha.Year, pFecha.Month, 1);

                            queryFinal += " fecha >= @" + contadorParams + " && ";
                            lstValores.Add(mesdesde);
                            contadorParams++;
                            queryFinal += " fecha <= @" + contadorParams + " && ";
                            lstValores.Add(pFecha);
                            contadorParams++;
                        }
                    }
                }
                else
                {
                    //Saldos de todo un mes
                    DateTime mesFecha = new DateTime(pFecha.Year, pFecha.Month, DateTime.DaysInMonth(pFecha.Year, pFecha.Month));
                    // For a non-opening position the window runs from pFecha to the last day of
                    // its month, found with DaysInMonth. pFecha on day 10 of a 30-day month covers
                    // days 10 to 30, and in a leap-year February the end is day 29.
                    if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                    {
                        if (pConnectionClass.TipoBaseDatos == TipoBD.MySql ||
                            pConnectionClass.TipoBaseDatos == TipoBD.SqlServer)
                        {
                            pDesde = new ParamValue
                            {
                                Name = "fecha",
                                StrValue = UtilStr.FromDateTimeToString(pFecha),
                                Tipo = typeof (string),
                                Value = UtilStr.FromDateTimeToString(pFecha)
                            };
                            pHasta = new ParamValue
                            {
                                Name = "fecha",
                                StrValue = UtilStr.FromDateTimeToString(mesFecha),
                                Tipo = typeof (string),
                                Value = UtilStr.FromDateTimeToString(mesFecha)
                            };
                        }
                        else
                        {
                            pDesde = new ParamValue
                            {
                                Name = "fecha",
                                StrValue = "?",
                                Tipo = typeof (int),
                                Value = pFecha
                            };
                            pHasta = new ParamValue
                            {
                                Name = "fecha",
                                StrValue = "?",
                                Tipo = typeof (int),
                                Value = mesFecha
                            };
                        }
                        // Desde is bound to pFecha as given and hasta to the month-end date, in
                        // that order.
                        var myParam = new OdbcParameter("@fechaDesde", OdbcType.Date);
                        myParam.Value = pFecha;
                        myCmd.Parameters.Add(myParam);

                        myParam = new OdbcParameter("@fechaHasta", OdbcType.Date);
                        myParam.Value = mesFecha;
                        myCmd.Parameters.Add(myParam);
                    }
                    else
                    {
                        // Seven gets the same window through placeholders, numbered from zero
                        // because no earlier clause exists on this path.
                        queryFinal += " fecha >= @" + contadorParams + " && ";
                        lstValores.Add(pFecha);
                        contadorParams++;
                        queryFinal += " fecha <= @" + contadorParams + " && ";
                        lstValores.Add(mesFecha);
                        contadorParams++;
                    }
                }

                // Tipo and rubro conditions are added after the dates, in both the SQL text and
                // the LINQ string, so their parameter positions follow the dates.
                if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                {
                    myWhereFecha = gUtilQuery.ConcatDesdeHastaWithAnd(tabla_elegida, pDesde, pHasta);

                    // Tipo is limited to 1 through 31 inclusive, and both ends are written as
                    // literal values rather than markers.
                    ParamValue pTipoDesde = new ParamValue
                    {
                        Name = "tipo",
                        StrValue = "1",
                        Tipo = typeof (int),
                        Value = 1
                    };
                    ParamValue pTipoHasta = new ParamValue
                    {
                        Name = "tipo",
                        StrValue = "31",
                        Tipo = typeof (int),
                        Value = 31
                    };
                    string sqlTipo = gUtilQuery.ConcatDesdeHastaWithAnd(tabla_elegida, pTipoDesde, pTipoHasta);

                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereFecha, sqlTipo);

                    ParamValue pRubro = new ParamValue
                    {
                        Name = "rubro",
                        StrValue = pRubroSigno.Rubro,
                        Tipo = typeof (string),
                        Value = pRubroSigno.Rubro
                    };
                    // myWhereFecha is reused here to hold the rubro condition, which is appended
                    // after the date and tipo conditions.
                    myWhereFecha = gUtilQuery.ConcatParameterWithAnd(tabla_elegida, pRubro);

                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                }
                else
                {
                    // Seven gets the same tipo range and rubro equality through placeholders that
                    // continue the numbering after the dates.
                    queryFinal += " tipo >= @" + contadorParams + " && ";
                    lstValores.Add(1);
                    contadorParams++;
                    queryFinal += " tipo <= @" + contadorParams + " && ";
                    lstValores.Add(31);
                    contadorParams++;
                    queryFinal += " rubro == @" + contadorParams + " && ";
                    lstValores.Add(pRubroSigno.Rubro);
                    contadorParams++;
                }
                
                //JOIN
                string myInnerJoin = "";
                // A view or a code that is not only commas needs amounts from mayor. ODBC
                // left-joins mayor on its eight key columns; Seven runs the same lookup once per
                // record. With an empty pVista, pCodigo is dereferenced here, so it must not be
                // null.
                if (!string.IsNullOrEmpty(pVista) || !string.IsNullOrEmpty(pCodigo.Replace(",", "")))
                {
                    if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                    {
                        // The join matches rubro, fecha, tipo, dbcr, asiento, diario, lote and
                        // dife, so each movement row lines up with its mayor row.
                        myInnerJoin = " LEFT JOIN " + myTablaMayor + " ON " + tabla_elegida + ".rubro = " +
                                     myTablaMayor + ".rubro AND " + tabla_elegida + ".fecha = " + myTablaMayor +
                                     ".fecha AND " + tabla_elegida + ".tipo = " + myTablaMayor + ".tipo AND " +
                                     tabla_elegida + ".dbcr = " + myTablaMayor + ".dbcr AND " + tabla_elegida +
                                     ".asiento = " + myTablaMayor + ".asiento AND " + tabla_elegida + ".diario = " +
                                     myTablaMayor + ".diario and " + tabla_elegida + ".lote = " + myTablaMayor +
                                     ".lote AND " + tabla_elegida + ".dife = " + myTablaMayor + ".dife ";
                    }
                    else//Caso Seven
                    {
                        // Cuts the trailing " && " left after the rubro clause before the
                        // predicate is applied.
                        queryFinal = queryFinal.Remove(queryFinal.Length - 4);

                        Type tipoEntidad = DALUtils.Utiles.GetTipoEntidad(tabla_elegida);                       
                        
                        // Each record in the date, tipo and rubro window is matched against mayor
                        // on the same eight fields, one query per record. A record contributes
                        // only when mayor has a match and it passes the group, view or code test;
                        // every matching mayor row is then added.
                        IQueryable records = pConnectionClass.ContextoSevenEmpresa.Set(tipoEntidad).Where(queryFinal, lstValores.ToArray());

                        foreach (object record in records)
                        {
                            string rubro = record.GetType().InvokeMember("rubro", BindingFlags.GetProperty, null, record, null).ToString();
                            DateTime fecha = Convert.ToDateTime(record.GetType().InvokeMember("fecha", BindingFlags.GetProperty, null, record, null));
                            short tipo = Convert.ToInt16(record.GetType().InvokeMember("tipo", BindingFlags.GetProperty, null, record, null));
                            string dbcr = record.GetType().InvokeMember("dbcr", BindingFlags.GetProperty, null, record, null).ToString();
                            decimal asiento = Convert.ToDecimal(record.GetType().InvokeMember("asiento", BindingFlags.GetProperty, null, record, null));
                            short diario = Convert.ToInt16(record.GetType().InvokeMember("diario", BindingFlags.GetProperty, null, record, null));
                            string lote = record.GetType().InvokeMember("lote", BindingFlags.GetProperty, null, record, null).ToString();
                            short dife = Convert.ToInt16(record.GetType().InvokeMember("dife", BindingFlags.GetProperty, null, record, null));
                           
                            // The mayor lookup goes through the typed DbSet, so the eight
                            // comparisons are ordinary LINQ rather than dynamic strings.
                            DbSet<mayor> records2 = pConnectionClass.ContextoSevenEmpresa.mayor;

                            // ToList runs the query right away for this record; all matching mayor
                            // rows are kept, not just the first.
                            List<mayor> records2Filtrado = records2.Where(x => x.rubro == rubro 
                                && x.fecha == fecha && x.tipo == tipo 
                                && x.dbcr == dbcr && x.asiento == asiento 
                                && x.diario == diario && x.lote == lote && x.dife == dife).ToList();

                            // A record with no mayor match adds nothing, which mirrors how the
                            // ODBC left join leaves the amount columns empty for such rows.
                            if (records2Filtrado.Count > 0)
                            {                                
                                string vista = "";
                                string vista_codigo1 = "";
                                string vista_codigo2 = "";
                                string vista_codigo3 = "";
                                string vista_codigo4 = "";
                                string vista_codigo5 = "";
                                string vista_codigo6 = "";

                                string codigo = "";

                                // With a view, the record's view name and its six code columns are
                                // read for the comparison; otherwise only its codigo is read.
                                if (!string.IsNullOrEmpty(pVista))
                                {
                                    vista = record.GetType().InvokeMember("vista", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo1 = record.GetType().InvokeMember("codigo1", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo2 = record.GetType().InvokeMember("codigo2", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo3 = record.GetType().InvokeMember("codigo3", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo4 = record.GetType().InvokeMember("codigo4", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo5 = record.GetType().InvokeMember("codigo5", BindingFlags.GetProperty, null, record, null).ToString();
                                    vista_codigo6 = record.GetType().InvokeMember("codigo6", BindingFlags.GetProperty, null, record, null).ToString();
                                }
                                else
                                {
                                    codigo = record.GetType().InvokeMember("codigo", BindingFlags.GetProperty, null, record, null).ToString();
                                }

                                // The helper gets the record's fields plus the caller's filters
                                // and returns whether this record belongs in the totals.
                                if (EvolucionContablesAlDiaSevenGrupovistas(pEs_grupo, pCodigo, pConnectionClass.ContextoSevenEmpresa, pVista,
                                    vista, codigo, vista_codigo1, vista_codigo2, vista_codigo3, vista_codigo4, vista_codigo5, vista_codigo6))
                                {
                                    foreach (mayor record2 in records2Filtrado)
                                    {
                                        // Amounts and dbcr come from the mayor row, not from the
                                        // estados record, and the record's own fecha drives the
                                        // last-movement date.
                                        double impmn = Convert.ToDouble(record2.impmn);
                                        double impme = Convert.ToDouble(record2.impme);
                                        double imptr = Convert.ToDouble(record2.imptr);

                                        EvolucionContablesAlDiaSevenCalculo(impmn, impme, imptr, fecha, ref lastModificationDate, record2.dbcr,
                                            ref debitoMN, ref debitoMR, ref debitoTR, ref creditosMN, ref creditosMR, ref creditosTR,
                                            pMoneRubroEqualMoneSis);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (pConnectionClass.TipoBaseDatos == TipoBD.Seven)
                {
                    // Seven without a view or a real code: the chosen table is mayor, whose own
                    // amounts are used directly. The helper still runs, and with an empty code and
                    // no view it accepts every row unless pEs_grupo is set.
                    queryFinal = queryFinal.Remove(queryFinal.Length - 4);

                    Type tipoEntidad = DALUtils.Utiles.GetTipoEntidad(tabla_elegida);

                    IQueryable records = pConnectionClass.ContextoSevenEmpresa.Set(tipoEntidad).Where(queryFinal, lstValores.ToArray());

                    foreach (object record in records)
                    {
                        // Only codigo is read before the filter test; the amounts are read only
                        // for records that pass it.
                        string codigo = record.GetType().InvokeMember("codigo", BindingFlags.GetProperty, null, record, null).ToString();
                       
                        if (EvolucionContablesAlDiaSevenGrupovistas(pEs_grupo, pCodigo, pConnectionClass.ContextoSevenEmpresa, pVista,
                                        "", codigo, "", "", "", "", "", ""))
                        {
                            double impmn = Convert.ToDouble(record.GetType().InvokeMember("impmn", BindingFlags.GetProperty, null, record, null));
                            double impme = Convert.ToDouble(record.GetType().InvokeMember("impme", BindingFlags.GetProperty, null, record, null));
                            double imptr = Convert.ToDouble(record.GetType().InvokeMember("imptr", BindingFlags.GetProperty, null, record, null));

                            string dbcr = record.GetType().InvokeMember("dbcr", BindingFlags.GetProperty, null, record, null).ToString();

                            EvolucionContablesAlDiaSevenCalculo(impmn, impme, imptr, Convert.ToDateTime(record.GetType().InvokeMember("fecha", BindingFlags.GetProperty, null, record, null)), ref lastModificationDate, dbcr,
                                ref debitoMN, ref debitoMR, ref debitoTR, ref creditosMN, ref creditosMR, ref creditosTR,
                                pMoneRubroEqualMoneSis);
                        }
                    }
                }
                //BALANCE && FILTROS
                //Filtro de agrupacion
                //Si es grupo
                //WHERE
                if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                {
                    // The group filter joins codigos_por_grupo on the codigo column and requires
                    // grupo to equal pCodigo.
                    if (pEs_grupo)
                    {
                        //LEFT JOIN codigos_Por_Grupo on codigos_por_grupo.codigo = estados_de_cuentas.codigo
                        myInnerJoin += " LEFT JOIN " + myTablaCodigos_grupo + " ON " + myTablaCodigos_grupo + ".codigo = " +
                                      myTablaEstadoCtas + ".codigo ";

                        ParamValue pGrupo = new ParamValue
                        {
                            Name = "grupo",
                            StrValue = pCodigo,
                            Tipo = typeof (string),
                            Value = pCodigo
                        };
                        myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaCodigos_grupo, pGrupo);
                        myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                    }
                    //Es codigo
                    else if (!string.IsNullOrEmpty(pVista))
                    {
                        // The view's code list is split on commas, and each element becomes a
                        // condition on codigo1, codigo2 and so on, in order. For example, "A,B"
                        // gives codigo1 = A and codigo2 = B.
                        List<string> codigos = UtilStr.GetListFromString(pCodigo, ',');

                        ParamValue pVistaPV = new ParamValue
                        {
                            Name = "vista",
                            StrValue = pVista,
                            Tipo = typeof (string),
                            Value = pVista
                        };
                        // The vista condition is placed ahead of the date, tipo and rubro
                        // conditions already in myWhereCompleto.
                        myWhereCompleto = gUtilQuery.ConcatStrWithAnd(gUtilQuery.ConcatParameterWithAnd(tabla_elegida, pVistaPV), myWhereCompleto);
                        if (!string.IsNullOrEmpty(pCodigo.Replace(",", "")))
                        {
                            int i = 1;
                            foreach (var cod in codigos)
                            {
                                ParamValue pCodigoPV = new ParamValue
                                {
                                    Name = "codigo" + i,
                                    StrValue = codigos[i - 1],
                                    Tipo = typeof (string),
                                    Value = codigos[i - 1]
                                };
                                myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, gUtilQuery.ConcatParameterWithAnd(tabla_elegida, pCodigoPV, null, true));
                                i++;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(pCodigo.Replace(",", "")))
                    {
                        // A plain code is compared whole against estados_de_cuentas.codigo; commas
                        // inside it are not split on this path.
                        ParamValue pCodigoPV = new ParamValue
                        {
                            Name = "codigo",
                            StrValue = pCodigo,
                            Tipo = typeof (string),
                            Value = pCodigo
                        };
                        myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaEstadoCtas, pCodigoPV);
                        myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                    }

                    // No prefix is added when nothing was built, so the query then has no WHERE
                    // clause.
                    if (!string.IsNullOrEmpty(myWhereCompleto))//Si es null o vacío pondré todas las cuentas
                    {                    
                        myWhereCompleto = " WHERE " + myWhereCompleto;
                    }
                
                    //Query Final
                    myQuery += myInnerJoin + myWhereCompleto;
                }

                // Every filter value is either in the text or in the date parameters already on
                // myCmd, which becomes the adapter's SelectCommand.
                if (pConnectionClass.TipoBaseDatos != TipoBD.Seven)
                {
                    OdbcDataAdapter myDataAdapter;
                    DataSet myDataSet;
                    DateTime fechaMod;

                    // myCmd already holds the date parameters, so it is used as the adapter's
                    // select command rather than the adapter's own text.
                    myCmd.CommandText = myQuery;
                    myDataAdapter = new OdbcDataAdapter(myQuery, pConnectionClass.OdbcConn);
                    myDataAdapter.SelectCommand = myCmd;
                    myDataSet = new DataSet();
                    myDataAdapter.Fill(myDataSet);

                    foreach (DataRow myRow in myDataSet.Tables[0].Rows)
                    {
                        double myImpMN = Convert.ToDouble(myRow["impmn"]);
                        double myImpME = Convert.ToDouble(myRow["impme"]);
                        double myImpTR = Convert.ToDouble(myRow["imptr"]);

                        // On this path the last-modification date is the latest movement fecha,
                        // not an ultimaact column.
                        fechaMod = Utils.Util.GetDateTime(myRow, "fecha");
                        if (fechaMod > lastModificationDate)
                        {
                            lastModificationDate = fechaMod;
                        }

                        // Only a dbcr of exactly "D" after right-trimming counts as a debit; every
                        // other value, including "d" or empty, is a credit. When the rubro
                        // currency equals the system currency, the MR totals take impmn instead of
                        // impme, so impmn 100 and impme 3 add 100 to MR in that case and 3
                        // otherwise.
                        if (String.Equals(myRow["dbcr"].ToString().TrimEnd(), "D"))
                        {
                            debitoMN += myImpMN;

                            if (pMoneRubroEqualMoneSis)
                            {
                                debitoMR += myImpMN /*Tomo el valor de pesos*/;
                            }
                            else
                            {
                                debitoMR += myImpME;
                            }

                            debitoTR += myImpTR;
                        }
                        else
                        {
                            creditosMN += myImpMN;

                            if (pMoneRubroEqualMoneSis)
                            {
                                creditosMR += myImpMN;
                            }
                            else
                            {
                                creditosMR += myImpME;
                            }

                            creditosTR += myImpTR;
                        }
                    }
                    myDataAdapter.Dispose();
                    myCmd.Dispose();
                }

                #region Evolucion Contables al día según el rubro
                retorno.FechaUltimoMovimiento = lastModificationDate;
                // Signo 1 keeps the amounts as summed and sets SaldoFinal to credits − debits. Any
                // other Signo negates all nine values, so credits 80 and debits 30 give SaldoFinal
                // 50 with Signo 1 and −50 otherwise. SaldoInicial and the adjustments are not set
                // here.
                if (pRubroSigno.Signo == 1)
                {
                    retorno.Creditos.ImporteMN = Math.Round(creditosMN, 2);
                    retorno.Creditos.ImporteMR = Math.Round(creditosMR, 2);
                    retorno.Creditos.ImporteTR = Math.Round(creditosTR, 2);
                    retorno.Debitos.ImporteMN = Math.Round(debitoMN, 2);
                    retorno.Debitos.ImporteMR = Math.Round(debitoMR, 2);
                    retorno.Debitos.ImporteTR = Math.Round(debitoTR, 2);
                    retorno.SaldoFinal.ImporteMN = Math.Round(creditosMN - debitoMN, 2);
                    retorno.SaldoFinal.ImporteMR = Math.Round(creditosMR - debitoMR, 2);
                    retorno.SaldoFinal.ImporteTR = Math.Round(creditosTR - debitoTR, 2);
                }
                else
                {
                    // The negation is applied after rounding, so the negative values have the same
                    // two-decimal magnitudes as the positive case.
                    retorno.Creditos.ImporteMN = - Math.Round(creditosMN, 2);
                    retorno.Creditos.ImporteMR = - Math.Round(creditosMR, 2);
                    retorno.Creditos.ImporteTR = - Math.Round(creditosTR, 2);
                    retorno.Debitos.ImporteMN = - Math.Round(debitoMN, 2);
                    retorno.Debitos.ImporteMR = - Math.Round(debitoMR, 2);
                    retorno.Debitos.ImporteTR = - Math.Round(debitoTR, 2);
                    retorno.SaldoFinal.ImporteMN = - Math.Round(creditosMN - debitoMN, 2);
                    retorno.SaldoFinal.ImporteMR = - Math.Round(creditosMR - debitoMR, 2);
                    retorno.SaldoFinal.ImporteTR = - Math.Round(creditosTR - debitoTR, 2);
                }
                #endregion
            }
            return retorno;
        }

        /// <summary>
        /// Decides whether a Seven record passes the code filter. With pEs_grupo, pCampoCodigo must
        /// belong to group pCodigo in codigos_por_grupo. With a matching view and a code list, the
        /// record's leading code columns must equal the listed codes in order. Without group or
        /// view, a code that is not only commas must equal pCampoCodigo exactly; an empty code
        /// accepts every record.
        /// </summary>
        private bool EvolucionContablesAlDiaSevenGrupovistas(bool pEs_grupo, string pCodigo, PsigEntities pContext, string pVista,
            string pCampoVista, string pCampoCodigo, string pCodigo1, string pCodigo2, string pCodigo3, string pCodigo4, string pCodigo5, string pCodigo6)
        {
            // The group test queries codigos_por_grupo once per call, so it runs once for each
            // record the caller checks.
            if (pEs_grupo)
            {
                if (pContext.codigos_por_grupo.Where(x => x.grupo == pCodigo && x.codigo == pCampoCodigo).ToList().Count > 0) 
                {                                                                                                            
                    return true;
                }
                return false;
            }
            else if (!string.IsNullOrEmpty(pVista))
            {
                if (pVista.Equals(pCampoVista))
                {
                    // The list is built before the emptiness test. A code made only of commas
                    // skips the comparison and accepts any record whose view matches.
                    List<string> pListaCodigos = UtilStr.GetListFromString(pCodigo, ',');
                    if (!string.IsNullOrEmpty(pCodigo.Replace(",", "")))
                    {
                        // Take(n) compares only the first n code columns: pCodigo "X,Y" requires
                        // codigo1 X and codigo2 Y and ignores codigo3 to codigo6. More than six
                        // codes can never match, because Take yields at most six.
                        if (new[] { pCodigo1, pCodigo2, pCodigo3, pCodigo4, pCodigo5, pCodigo6 }.Take(pListaCodigos.Count).SequenceEqual(pListaCodigos))
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                }
            }
            else if (!string.IsNullOrEmpty(pCodigo.Replace(",", "")))
            {
                // Exact, case-sensitive comparison of the whole code text, commas included.
                if (pCampoCodigo.Equals(pCodigo))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared accumulator for the Seven paths, matching the ODBC loop. It raises
        /// pUltActualizacion to pFecha when later, then adds the three amounts to the debit or
        /// credit totals according to dbcr. The MR total takes pImpMN instead of pImpME when
        /// pMoneRubroEqualMoneSis is true. pDbcr must not be null.
        /// </summary>
        private void EvolucionContablesAlDiaSevenCalculo(double pImpMN, double pImpME, double pImpTR, DateTime pFecha, 
        ref DateTime pUltActualizacion, string pDbcr, ref double pDebitosMN, ref double pDebitosME,
        ref double pDebitosTR, ref double pCreditosMN, ref double pCreditosME, ref double pCreditosTR,
        bool pMoneRubroEqualMoneSis)
        {
            double myImpMN = pImpMN;
            double myImpME = pImpME;
            double myImpTR = pImpTR;
            DateTime myFecha = pFecha;
            if (myFecha > pUltActualizacion)
            {
                pUltActualizacion = myFecha;
            }

            // As in the ODBC loop, only "D" after right-trimming is a debit, and any other dbcr is
            // treated as a credit.
            if (String.Equals(pDbcr.TrimEnd(), "D"))
            {
                pDebitosMN += myImpMN;

                if (pMoneRubroEqualMoneSis)
                {
                    pDebitosME += myImpMN;
                }
                else
                {
                    pDebitosME += myImpME;
                }

                pDebitosTR += myImpTR;
            }
            else
            {
                pCreditosMN += myImpMN;

                if (pMoneRubroEqualMoneSis)
                {
                    pCreditosME += myImpMN;
                }
                else
                {
                    pCreditosME += myImpME;
                }

                pCreditosTR += myImpTR;
            }
        }

        /// <summary>
        /// ODBC-only variant of the daily totals for an explicit date range, with the same tipo
        /// 1–31 and rubro filters. It reads mayor when pCodigo is null or empty and
        /// estados_de_cuentas joined to mayor otherwise. It has no view or Seven path, always uses
        /// impme for the MR totals, and fills only credits, debits and the last movement date,
        /// negating them when Signo is not 1.
        /// </summary>
        public SaldosContablesImportes PosicionAlDia(RubrosSigno pRubroSigno, string pCodigo, bool pEs_grupo, DateTime pFechaDesde,
            DateTime pFechaHasta, ConnectionUtils.ConnectionClass pConnectionClass, 
            PSIGContracts.DatosLlamada pDatosLlamada)
        {
            SaldosContablesImportes retorno = new SaldosContablesImportes();
            DateTime lastModificationDate = DateTime.MinValue;

            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CODIGOS", "Consulta",
                    pCodigo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                OdbcCommand myCmd = new OdbcCommand();
                myCmd.Connection = pConnectionClass.OdbcConn;
                string myTablaCodigos_grupo = "codigos_por_grupo";
                string myTablaMayor = "mayor";
                string myTablaEstadoCtas = "estados_de_cuentas";
                string tabla_elegida = myTablaEstadoCtas;
                // Unlike the daily method, a code made only of commas still selects
                // estados_de_cuentas here, since only null or empty switches to mayor.
                if (string.IsNullOrEmpty(pCodigo))
                {
                    tabla_elegida = myTablaMayor;
                }
                string myQuery = "SELECT * FROM " + tabla_elegida + " ";

                //FECHAS
                ParamValue pDesde = null;
                ParamValue pHasta = null;
                // Both bounds are "?" markers bound in order to pFechaDesde and pFechaHasta
                // exactly as passed, without moving them to month boundaries.
                pDesde = new ParamValue
                {
                    Name = "fecha",
                    StrValue = "?",
                    Tipo = typeof (int),
                    Value = pFechaDesde
                };

                pHasta = new ParamValue
                {
                    Name = "fecha",
                    StrValue = "?",
                    Tipo = typeof (int),
                    Value = pFechaHasta
                };

                // Desde is added first, then hasta, matching the order of the markers in the range
                // fragment built from pDesde and pHasta.
                OdbcParameter myParam = new OdbcParameter("@fechaDesde", OdbcType.Date);
                myParam.Value = pFechaDesde;
                myCmd.Parameters.Add(myParam);

                myParam = new OdbcParameter("@fechaHasta", OdbcType.Date);
                myParam.Value = pFechaHasta;
                myCmd.Parameters.Add(myParam);

                string myWhereFecha = gUtilQuery.ConcatDesdeHastaWithAnd(tabla_elegida, pDesde, pHasta);

                ParamValue pTipoDesde = new ParamValue
                {
                    Name = "tipo",
                    StrValue = "1",
                    Tipo = typeof (int),
                    Value = 1
                };
                ParamValue pTipoHasta = new ParamValue
                {
                    Name = "tipo",
                    StrValue = "31",
                    Tipo = typeof (int),
                    Value = 31
                };
                string sqlTipo = gUtilQuery.ConcatDesdeHastaWithAnd(tabla_elegida, pTipoDesde, pTipoHasta);

                string myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereFecha, sqlTipo);

                ParamValue pRubro = new ParamValue
                {
                    Name = "rubro",
                    StrValue = pRubroSigno.Rubro,
                    Tipo = typeof (string),
                    Value = pRubroSigno.Rubro
                };
                myWhereFecha = gUtilQuery.ConcatParameterWithAnd(tabla_elegida, pRubro);

                myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);

                //JOIN
                string myInnerJoin = "";

                // The mayor join is added only when a code is given, because with no code the base
                // table is already mayor.
                if (!string.IsNullOrEmpty(pCodigo))
                {
                    myInnerJoin += " LEFT JOIN " + myTablaMayor + " ON " + tabla_elegida + ".rubro = " + myTablaMayor + ".rubro AND " + tabla_elegida + ".fecha = " +
                                    myTablaMayor + ".fecha AND " + tabla_elegida + ".tipo = " + myTablaMayor + ".tipo AND " + tabla_elegida + ".dbcr = " +
                                    myTablaMayor + ".dbcr AND " + tabla_elegida + ".asiento = " + myTablaMayor + ".asiento AND " + tabla_elegida + ".diario = " +
                                    myTablaMayor + ".diario and " + tabla_elegida + ".lote = " + myTablaMayor + ".lote AND " + tabla_elegida + ".dife = " + myTablaMayor + ".dife ";
                }

                //Filtro de agrupacion
                //Si es grupo
                //WHERE
                if (pEs_grupo)
                {
                    //LEFT JOIN codigos_Por_Grupo on codigos_por_grupo.codigo = estados_de_cuentas.codigo
                    myInnerJoin += " LEFT JOIN " + myTablaCodigos_grupo + " ON " + myTablaCodigos_grupo + ".codigo = " +
                                    myTablaEstadoCtas + ".codigo ";

                    ParamValue pGrupo = new ParamValue
                    {
                        Name = "grupo",
                        StrValue = pCodigo,
                        Tipo = typeof (string),
                        Value = pCodigo
                    };
                    myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaCodigos_grupo, pGrupo);
                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                }
                //Es codigo
                else if (!string.IsNullOrEmpty(pCodigo))
                {
                    ParamValue pCodigoPV = new ParamValue
                    {
                        Name = "codigo",
                        StrValue = pCodigo,
                        Tipo = typeof (string),
                        Value = pCodigo
                    };
                    myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaEstadoCtas, pCodigoPV);
                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                }
                if (!string.IsNullOrEmpty(myWhereCompleto))//Si es null o vacío pondré todas las cuentas
                {
                    myWhereCompleto = " WHERE " + myWhereCompleto;
                }
                
                //Query Final
                myQuery += myInnerJoin + myWhereCompleto;

                OdbcDataAdapter myDataAdapter;
                DataSet myDataSet;
                double creditosMN = 0;
                double debitoMN = 0;
                double creditosMR = 0;
                double debitoMR = 0;
                double creditosTR = 0;
                double debitoTR = 0;
                DateTime fechaMod;

                myCmd.CommandText = myQuery;
                myDataAdapter = new OdbcDataAdapter(myQuery, pConnectionClass.OdbcConn);
                myDataAdapter.SelectCommand = myCmd;
                myDataSet = new DataSet();
                myDataAdapter.Fill(myDataSet);


                // Every row in the result adds to the totals; there is no adjustment or ajuste
                // filter on this path.
                foreach (DataRow myRow in myDataSet.Tables[0].Rows)
                {
                    double myImpMN = Convert.ToDouble(myRow["impmn"]);
                    double myImpME = Convert.ToDouble(myRow["impme"]);
                    double myImpTR = Convert.ToDouble(myRow["imptr"]);

                    fechaMod = Utils.Util.GetDateTime(myRow, "fecha");
                    if (fechaMod > lastModificationDate)
                    {
                        lastModificationDate = fechaMod;
                    }

                    // Debits are exactly "D" after right-trimming. The MR totals always take impme
                    // here, whatever the rubro currency.
                    if (String.Equals(myRow["dbcr"].ToString().TrimEnd(), "D"))
                    {
                        debitoMN += myImpMN;
                        debitoMR += myImpME;
                        debitoTR += myImpTR;
                    }
                    else
                    {
                        creditosMN += myImpMN;
                        creditosMR += myImpME;
                        creditosTR += myImpTR;
                    }
                }
                myDataAdapter.Dispose();
                myDataSet.Dispose();
                myCmd.Dispose();
                    
                retorno.FechaUltimoMovimiento = lastModificationDate;
                // Signo 1 keeps the sums and any other Signo negates them; SaldoFinal and
                // SaldoInicial are not set by this method.
                if (pRubroSigno.Signo == 1)
                {
                    retorno.Creditos.ImporteMN = Math.Round(creditosMN, 2);
                    retorno.Creditos.ImporteMR = Math.Round(creditosMR, 2);
                    retorno.Creditos.ImporteTR = Math.Round(creditosTR, 2);
                    retorno.Debitos.ImporteMN = Math.Round(debitoMN, 2);
                    retorno.Debitos.ImporteMR = Math.Round(debitoMR, 2);
                    retorno.Debitos.ImporteTR = Math.Round(debitoTR, 2);
                }
                else
                {
                    retorno.Creditos.ImporteMN = -Math.Round(creditosMN, 2);
                    retorno.Creditos.ImporteMR = -Math.Round(creditosMR, 2);
                    retorno.Creditos.ImporteTR = -Math.Round(creditosTR, 2);
                    retorno.Debitos.ImporteMN = -Math.Round(debitoMN, 2);
                    retorno.Debitos.ImporteMR = -Math.Round(debitoMR, 2);
                    retorno.Debitos.ImporteTR = -Math.Round(debitoTR, 2);
                }
            }  
            return retorno;
        }

        /// <summary>
        /// Collects the non-empty length codes of an analysis from the buffered statistics rows.
        /// pOrden "0" takes Largo11–Largo14, "1" takes Largo21–Largo24, and any other value
        /// collects nothing. The list keeps row order and then column order. The second tuple item
        /// is the first row's Rubro, or null when there are no rows.
        /// </summary>
        public Tuple<List<string>, string> GetLargosAnalisis_Estad(string pAnalisis, string pOrden,
            ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada)
        {
            var lstDBAnalisais = ConnectionUtils.BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true).GetEstadistica(pAnalisis,
                pConnectionClass, pDatosLlamada.Empresa);
            List<string> result = new List<string>();          
            foreach (DBAnalisis_Estad row in lstDBAnalisais)
            {
                // Empty codes are skipped rather than kept as gaps, so list positions line up with
                // filled length fields only.
                if (pOrden == "0")
                {
                    if (!string.IsNullOrEmpty(row.Largo11.Value )){result.Add( row.Largo11.Value );}
                    if (!string.IsNullOrEmpty(row.Largo12.Value )){result.Add( row.Largo12.Value );}
                    if (!string.IsNullOrEmpty(row.Largo13.Value )){result.Add( row.Largo13.Value );}
                    if (!string.IsNullOrEmpty(row.Largo14.Value )){result.Add( row.Largo14.Value );}
                }
                else if (pOrden == "1")
                {
                    if (!string.IsNullOrEmpty(row.Largo21.Value )){result.Add( row.Largo21.Value );}
                    if (!string.IsNullOrEmpty(row.Largo22.Value )){result.Add( row.Largo22.Value );}
                    if (!string.IsNullOrEmpty(row.Largo23.Value )){result.Add( row.Largo23.Value );}
                    if (!string.IsNullOrEmpty(row.Largo24.Value )){result.Add( row.Largo24.Value );}
                }
            }
            // The rubro is taken from the first statistics row even when pOrden matched neither
            // branch.
            string myRubro = lstDBAnalisais.FirstOrDefault()?.Rubro.Value;
            return new Tuple<List<string>, string>(result,myRubro);
        }

        /// <summary>
        /// Finds stock pointers in punteros_stk for an analysis whose field values equal the given
        /// parameters. Without "ANALEST" consult permission it returns null and sets pTienePermiso
        /// false. pParametros keys are 1-based positions in pLargoCampos: a length code AR, FS, FG
        /// or F marks a 12-wide field taking two slots, any other code a 6-wide one. A second
        /// 12-wide field throws.
        /// </summary>
        public List<int> GetPunteroStk(List<string> pLargoCampos, Dictionary<int, string> pParametros, string pAnalisis, string pOrden,
         ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            // Set before the permission check so that every normal return, including an empty
            // list, reports true.
            pTienePermiso = true;//Por default el valor de retorno es true => no se evaluo que no tuviera permiso
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ANALEST", "Consulta",
                    pAnalisis, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pTienePermiso = false;
                return null;
            }

            List<int> result = new List<int>();
            List<OdbcParameter> lstParams = new List<OdbcParameter>();
            //Ejemplo de Búsqueda:
            //  SELECT puntero   FROM punteros_stk WHERE analisis = UIF AND campo12 = 'GML05' AND campo23 = 'GM';	
            //  SELECT puntero FROM punteros_stk WHERE analisis = UIF AND campo = 'L' AND campo23 = 'GM';

            //Query
            string myQuery = "SELECT puntero FROM punteros_stk WHERE analisis = ? AND ";
            // Analisis is always the first "?" marker, so its parameter goes first; a null
            // analisis is bound as an empty string.
            lstParams.Add(new OdbcParameter("@analisis", pAnalisis ?? string.Empty));
            string myColum = "campo";
            // pOrden "1" uses the campo2 column family, and any other value uses campo.
            if (pOrden == "1")
            {
                myColum = "campo2";
            }
            int i = 1;
            bool agregoCampoLargo12 = false;
            // Slot numbers advance in the order the dictionary is enumerated. Given lengths F, X,
            // Y and values v1, "", v3 for keys 1, 2, 3, key 1 gives campo121 (i becomes 3), key 2
            // adds nothing but moves i to 4, and key 3 gives campo64.
            foreach (KeyValuePair<int, string> tpl in pParametros)
            {
                string myCampo = "";
                // Only the upper end is guarded: keys past the end of pLargoCampos are skipped
                // without using a slot, and keys must be 1 or more.
                if (tpl.Key - 1 < pLargoCampos.Count())
                {
                    // The length code is looked up by position, so pLargoCampos must list the
                    // fields in the same order as the keys number them.
                    if (EsDeLargo12(pLargoCampos[tpl.Key - 1]))
                    {
                        if (agregoCampoLargo12)
                        {
                            throw new Exception(
                                "Se encontraron 2 campos de largo 12 en el calculo de estadistica, revisar datos de la estadistica " +
                                pAnalisis);
                        }
                        else
                        {
                            agregoCampoLargo12 = true;
                            if (!string.IsNullOrEmpty(tpl.Value))
                            {
                                myCampo = myColum + "12" + i;
                            }
                            // A 12-wide field uses two slot numbers whether or not it received a
                            // value.
                            i = i + 2;
                        }
                    }
                    else
                    {
                        // A 6-wide field uses one slot number even when its value is empty and no
                        // condition is written.
                        if (!string.IsNullOrEmpty(tpl.Value))
                        {
                            myCampo = myColum + "6" + i;
                        }
                        i++;
                    }
                    if (!string.IsNullOrEmpty(tpl.Value) && !string.IsNullOrEmpty(myCampo))
                    {
                        // Each parameter is added together with its condition text, keeping the
                        // markers and lstParams in the same order.
                        lstParams.Add(new OdbcParameter("@" + myCampo, pParametros[tpl.Key]));
                        myCampo += " = ? AND ";
                        myQuery += myCampo;
                    }
                }
            }
            //Remuevo los AND
            myQuery = myQuery.Remove(myQuery.Length - 4);

            //Command & Data Reader
            OdbcCommand myCmd = new OdbcCommand(myQuery, pConnectionClass.OdbcConn);
            // By now the last four characters, the final "AND ", have been cut. With no field
            // conditions this removes the "AND " after the analisis marker, leaving only the
            // analisis filter.
            foreach (OdbcParameter myParam in lstParams)
            {
                myCmd.Parameters.Add(myParam);
            }

            // Every matching pointer is returned, in the order the database yields them; no match
            // gives an empty list.
            OdbcDataReader myReader = myCmd.ExecuteReader();
            int myPuntero = 0;
            while (myReader.Read())
            {
                myPuntero = Convert.ToInt32(myReader["puntero"]);
                result.Add(myPuntero);
            }
            myReader.Dispose();
            myCmd.Dispose();
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive match against the four codes, so values with padding or lower case
        /// count as 6-wide.
        /// </summary>
        private bool EsDeLargo12(string pCampo)
        {
            if (pCampo == "AR" || pCampo == "FS" || pCampo == "FG" || pCampo == "F")
                return true;
            else
                return false;
        }
        /// <summary>
        /// Builds, but does not run, the statement-of-account query: estados_de_cuentas
        /// inner-joined to mayor, filtered by optional dates, tipo 1–31, any of the given rubros
        /// and optionally a code or group, then ordered by fecha. The date parameters are added to
        /// the supplied command as a side effect, so the returned text must be set on that same
        /// command.
        /// </summary>
        public String GetQueryRubroBase(List<string> pRubros, string pCodigo, bool EsGrupo, DateTime? pDesde, DateTime? pHasta, string pContabilidad,
                                       OdbcCommand command,
                                        OdbcConnection pConn)
        {
            //Obtiene query para paginado de bases
            //Devuelve un query ya parametrizado el cual se le asocia al comando el cual se pasa por parámetro
            //para facilitar el encadenado en el método que la llame, para de esta forma poder poguearlo
            //estructura General del Query =     from Estado de cuentas, where fecha, where Rubro, (where codigo si se manda), order by Fecha inicio-> a fin
            string myTablaMayor = "mayor";
            string myTablaEstadoCtas = "estados_de_cuentas";
            string myTablaAsientos = "asientos";
            string myTablaCodigos = "codigos";
            string myTablaFacturasCabezal = "facturas_cabezal";
            //Por proyecto
            string myTablaCodigos_grupo = "codigos_por_grupo";

            // {0} is filled with the column list at the end, once the joins have decided which
            // tables' columns are selected.
            string myQuery = "SELECT {0} FROM " + myTablaEstadoCtas + " ";

            string mySelectFields = myTablaEstadoCtas + ".*";

            //FILTRO FECHAS
            ParamValue pDesdePV = null;
            ParamValue pHastaPV = null;
            // Each given date adds both a "?" condition and a parameter, desde before hasta, so a
            // missing bound leaves exactly one marker and one parameter.
            if (pDesde.HasValue)
            {
                pDesdePV = new ParamValue
                {
                    Name = "fecha",
                    StrValue = "?",
                    Tipo = typeof(int),
                    Value = pDesde
                };
                OdbcParameter myParam = new OdbcParameter("@fechaDesde", OdbcType.Date);
                myParam.Value = pDesde;
                command.Parameters.Add(myParam);
            }
            if (pHasta.HasValue)
            {
                pHastaPV = new ParamValue
                {
                    Name = "fecha",
                    StrValue = "?",
                    Tipo = typeof(int),
                    Value = pHasta
                };
                OdbcParameter myParam = new OdbcParameter("@fechaHasta", OdbcType.Date);
                myParam.Value = pHasta;
                command.Parameters.Add(myParam);
            }
            string myWhereFecha = gUtilQuery.ConcatDesdeHastaWithAnd(myTablaEstadoCtas, pDesdePV, pHastaPV);

            ParamValue pTipoDesde = new ParamValue
            {
                Name = "tipo",
                StrValue = "1",
                Tipo = typeof(int),
                Value = 1
            };
            ParamValue pTipoHasta = new ParamValue
            {
                Name = "tipo",
                StrValue = "31",
                Tipo = typeof(int),
                Value = 31
            };

            string sqlTipo = gUtilQuery.ConcatDesdeHastaWithAnd(myTablaEstadoCtas, pTipoDesde, pTipoHasta);
            string myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereFecha, sqlTipo);

            //FILTRO RUBROS
            string myWhereRubro = "";
            // The rubro loop runs after the dates are bound and adds no parameters, because each
            // rubro is written into the text.
            foreach (string row in pRubros)
            {
                ParamValue pRubro = new ParamValue
                {
                    Name = "rubro",
                    StrValue = row,
                    Tipo = typeof(string),
                    Value = row
                };
                myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaEstadoCtas, pRubro);
                myWhereRubro += myWhereFecha + " OR ";
            }
            //Le saco el OR
            if (!string.IsNullOrEmpty(myWhereRubro))
            {
                // Rubro conditions are joined with OR and wrapped in parentheses so they stay one
                // term inside the AND chain. Two rubros give "(c1 OR c2 )" after the last OR is
                // cut.
                myWhereRubro = myWhereRubro.Remove(myWhereRubro.LastIndexOf("OR"));
            }
            //Si el Where Queda vacion no se lo pongo indico que todos los rubros son validos.
            if (!string.IsNullOrEmpty(myWhereRubro))
            {
                myWhereRubro = "(" + myWhereRubro + ")";
            }

            myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereRubro);

            //JOIN
            string myInnerJoin = "";

            // The mayor join is an inner join, so only movements that have a mayor row appear, and
            // mayor's columns are added to the select list.
            myInnerJoin = " INNER JOIN " + myTablaMayor + " ON " + myTablaEstadoCtas + ".rubro = " + myTablaMayor + ".rubro AND " + myTablaEstadoCtas + ".fecha = " +
                           myTablaMayor + ".fecha AND " + myTablaEstadoCtas + ".tipo = " + myTablaMayor + ".tipo AND " + myTablaEstadoCtas + ".dbcr = " +
                           myTablaMayor + ".dbcr AND " + myTablaEstadoCtas + ".asiento = " + myTablaMayor + ".asiento AND " + myTablaEstadoCtas + ".diario = " +
                           myTablaMayor + ".diario and " + myTablaEstadoCtas + ".lote = " + myTablaMayor + ".lote AND " + myTablaEstadoCtas + ".dife = " + myTablaMayor + ".dife ";
            mySelectFields += ", " + myTablaMayor + ".*";

            // An empty pContabilidad pulls the invoice date, type and number through asientos and
            // facturas_cabezal as facFecha, facTipoDoc and facNum. The left joins keep movements
            // that have no invoice.
            if (string.IsNullOrEmpty(pContabilidad))//Esta en Moneda Contable y entonces ademas traigo la factura
            {
                mySelectFields += ", " + myTablaFacturasCabezal + ".fecha as facFecha, " + myTablaFacturasCabezal + ".tipodoc as facTipoDoc, " + myTablaFacturasCabezal + ".numero as facNum ";
                myInnerJoin += " LEFT JOIN " + myTablaAsientos + " ON " + myTablaEstadoCtas + ".fecha = " + myTablaAsientos + ".fecha AND " +
                                myTablaEstadoCtas + ".tipo = " + myTablaAsientos + ".tipo AND " +
                                myTablaEstadoCtas + ".asiento = " + myTablaAsientos + ".asiento AND " +
                                myTablaEstadoCtas + ".diario = " + myTablaAsientos + ".diario and " +
                                myTablaEstadoCtas + ".lote = " + myTablaAsientos + ".lote ";
                myInnerJoin += " LEFT JOIN " + myTablaFacturasCabezal + " ON " + myTablaFacturasCabezal + ".fecha = " +
                                myTablaAsientos + ".fechafa AND " +
                                myTablaFacturasCabezal + ".tipodoc = " + myTablaAsientos + ".tipodoc AND " +
                                myTablaFacturasCabezal + ".numero = " + myTablaAsientos + ".numerofa";
            }
            // Code columns are joined only when a code is given and pContabilidad is set, and an
            // inner join drops movements with no codigos row.
            if (!string.IsNullOrEmpty(pCodigo))//Traigo datos de codigo
            {
                if (!string.IsNullOrEmpty(pContabilidad))//Esta en Moneda Contable y por ello ademas traigo codigos
                {
                    mySelectFields += ", " + myTablaCodigos + ".* ";
                    myInnerJoin += " INNER JOIN  " + myTablaCodigos + " ON " + myTablaCodigos + ".codigo = " + myTablaEstadoCtas + ".codigo ";
                }
                //Filtro de agrupacion
                if (EsGrupo)
                {
                    // An inner join on the group table keeps only movements whose code belongs to
                    // group pCodigo.
                    myInnerJoin += " INNER JOIN " + myTablaCodigos_grupo + " ON " + myTablaCodigos_grupo + ".codigo = " + myTablaEstadoCtas + ".codigo ";
                    ParamValue pGrupo = new ParamValue
                    {
                        Name = "grupo",
                        StrValue = pCodigo,
                        Tipo = typeof(string),
                        Value = pCodigo
                    };
                    myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaCodigos_grupo, pGrupo);
                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                }
                //Es codigo
                else
                {
                    ParamValue pCodigoPV = new ParamValue
                    {
                        Name = "codigo",
                        StrValue = pCodigo,
                        Tipo = typeof(string),
                        Value = pCodigo
                    };
                    myWhereFecha = gUtilQuery.ConcatParameterWithAnd(myTablaEstadoCtas, pCodigoPV);
                    myWhereCompleto = gUtilQuery.ConcatStrWithAnd(myWhereCompleto, myWhereFecha);
                }
            }
            // The select list is inserted last, followed by the joins, the where clause when one
            // exists, and the fecha ordering.
            myQuery = string.Format(myQuery, mySelectFields) + " ";
            if (!string.IsNullOrEmpty(myInnerJoin))
            {
                myQuery += myInnerJoin;
            }
            if (!string.IsNullOrEmpty(myWhereCompleto))
            {
                myQuery += " where " + myWhereCompleto;
            }
            // Ordering by fecha alone keeps the movements in date order; ties keep whatever order
            // the database gives.
            myQuery += " order by " + myTablaEstadoCtas + ".fecha";
            
            return myQuery;
        }
        /// <summary>
        /// Runs the query from GetQueryRubroBase for the base rubros and one code, never as a
        /// group, and maps each row to an EstaCtaLinea. Header fields are set from the first row,
        /// so with no rows the result keeps its defaults apart from an empty Lineas array. Every
        /// row must supply nombre, email and a column named by pContabilidad.
        /// </summary>
        public EstaCta GetEstaCta(string pBaseInicial, List<string> pBase, string pCodigo, DateTime pDesde, DateTime pHasta,
            string pContabilidad, bool pAgruparMovimientos, 
            ConnectionUtils.ConnectionClass pConnectionClass)
        {
            //Asignacion de variables si o si necesarias.
            EstaCta myResult = new EstaCta();
            List<EstaCtaLinea> myResultLineas = new List<EstaCtaLinea>();
            OdbcCommand myCmd = new OdbcCommand();
            myCmd.Connection = pConnectionClass.OdbcConn;
            //Query y método de Carga
            string myQuery = GetQueryRubroBase(pBase, pCodigo, false, pDesde, pHasta, pContabilidad, myCmd, pConnectionClass.OdbcConn);
            myCmd.CommandText = myQuery;


            OdbcDataReader myRes = myCmd.ExecuteReader();

            // The header is filled once, from the first row, and later rows only add lines.
            bool carga = true;
            while (myRes.Read())
            {
                if (carga)//Asignacion de los valores generales de cabezal si es que hay registros en la consulta
                {
                    myResult.Base = pBaseInicial;
                    myResult.Codigo = pCodigo;
                    myResult.Moneda = pContabilidad;
                    myResult.Desde = pDesde;
                    myResult.Hasta = pHasta;
                    myResult.Nombre = myRes["nombre"].ToString().Trim();
                    myResult.EMail = myRes["email"].ToString().Trim();
                    carga = false;
                }
                //Carga de datos de lineas para la lista final.
                EstaCtaLinea myLinea = new EstaCtaLinea();
                myLinea.Asiento = Convert.ToDouble(myRes["asiento"].ToString().Trim());
                // DbCr becomes 0 for "D" after trimming and 1 for anything else.
                myLinea.DbCr = myRes["DbCr"].ToString().Trim() == "D" ? 0 : 1;
                myLinea.Documento = Convert.ToDouble(myRes["documento"].ToString().Trim());
                if (!(myRes["fecha"] is System.DBNull))
                {
                    myLinea.Fecha = (DateTime) myRes["fecha"];
                }

                if (!(myRes["fvalor"] is System.DBNull))
                {
                    myLinea.FechaV = (DateTime) myRes["fvalor"];
                }
                
                // pContabilidad is used as the column name for the amount, so "impmn" reads the
                // impmn column of each row.
                myLinea.Importe = Convert.ToDouble(myRes[pContabilidad].ToString().Trim());
                myLinea.Lote = myRes["lote"].ToString().Trim();
                myLinea.Referencia = myRes["refe"].ToString().Trim();
                myLinea.Rubro = myRes["rubro"].ToString().Trim();
                // Saldo is left at 0; no running balance is computed while the lines are read.
                myLinea.Saldo = 0;
                myResultLineas.Add(myLinea);
            }
            myRes.Dispose();
            myCmd.Dispose();

            // Todo salió bien. retornamos
            myResult.Lineas = myResultLineas.ToArray();
            return myResult;            
        }
    }
}
