/*
 * Reads sales-invoice data over ODBC and turns each result row into the DB* entity objects:
 * headers, lines, extra line data, payment breakdowns, links and series, plus the billing,
 * document and system parameters. Most readers follow one pattern. They resolve the database type
 * through GetTipoBD into the per-thread tipobd field, then build the entity to get its table name.
 * They append the WHERE text from GetWhereCondition, which may add ODBC parameters to the same
 * command, then fill a DataSet and copy each row into a new entity through the shared UtilDAL. The
 * command given to GetWhereCondition must be the one that runs the query, because the '?' markers
 * in the text only find values among that command's parameters.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using ConnectionUtils;
using DALDataObject;
using DBClases;
using PSIGContracts;
using Utils;
using UtilQuery;

#endregion

namespace DALDataObjectEspecificos
{
    /// <summary>
    ///     Clase de persistencia de datos. Son los metodos que llaman a la base de datos para
    ///     obtener los datos que configuran el modelo.
    ///     La diferencia entre DALFactura y DALPedidoVenta es el tipo de documento con el que trabaja,
    ///     facturas de venta o pedidos de venta.
    /// </summary>
    public class DALFactura
    {
        #region miembros estáticos

        /// <summary>
        /// Database type of the current call, set from GetTipoBD by each method; one per thread.
        /// </summary>
        [ThreadStatic]
        private static TipoBD tipobd;
        /// <summary>
        /// One UtilDAL held in a static field, so every instance and every thread shares it; all
        /// row-to-property copying in this class goes through it.
        /// </summary>
        private static UtilDAL utilDAL = new UtilDAL();

        #endregion

        public DALFactura()
        {
        }

        /// <summary>
        /// Database type of pConnectionClass and pEmpresa (BufferPSIG keeps it per empresa).
        /// </summary>
        public TipoBD GetTipoBD(ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            return BufferPSIG.Instance(pEsLocal, true).GetTipoBD(pConnectionClass, pEmpresa, false);
        }

        /// <summary>
        ///     Devuelve los objetos DBFacturas_Cabezal.
        ///     Ayuda: Si quieres tener una fecha exacta entonces has que las dos fechas, inicial y final, sean
        ///     iguales
        /// </summary>
        /// <param name='Fecha'>
        ///     Fecha de la Factura
        /// </param>
        /// <param name='tipoDoc'>
        ///     Tipo de documento de la Factura
        /// </param>
        /// <param name='Numero'>
        ///     Número de la Factura
        /// </param>
        /// <param name='pConnectionClass'>
        ///     Clase que mantiene la conexión de base de datos
        /// </param>
        /// <returns>
        ///     Devuelve las instancias del objeto
        /// </returns>
        public List<DBFacturas_Cabezal> GetFactura(String Fecha, String tipoDoc, String Numero,
                                                   ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            // The same command must be passed to both calls. GetQueryCabezalFactura stores the
            // filter parameters on it, and ExecuteQueryFacturas runs it, so the '?' markers in the
            // query text find their values.
            var lCommand = new OdbcCommand();
            string query = GetQueryCabezalFactura(Fecha, tipoDoc, Numero, pConnectionClass, lCommand, pEmpresa, pEsLocal);
            return ExecuteQueryFacturas(query, pConnectionClass, lCommand, pEmpresa, pEsLocal);
        }

        /// <summary>
        /// Builds headers from rows already fetched, copying each DataRow into its own
        /// DBFacturas_Cabezal. An empty list gives an empty result, and no query is run.
        /// </summary>
        public List<DBFacturas_Cabezal> GetFactura(List<DataRow> dr, ConnectionClass pConnectionClass,
                                                   string pEmpresa, bool pEsLocal)
        {
            var result = new List<DBFacturas_Cabezal>();

            // Resolved once before the loop, so every header in the batch is built with the same
            // database type.
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            foreach (DataRow row in dr)
            {
                var l_DBFacturas_Cabezal = new DBFacturas_Cabezal(tipobd);
                utilDAL.AsignarPropiedades(l_DBFacturas_Cabezal.Properties, row);
                result.Add(l_DBFacturas_Cabezal);
            }

            return result;
        }

        /// <summary>
        /// Same as the DataRow overload, but the sources are OdbcDataReader objects, with one
        /// header per reader in the list.
        /// </summary>
        public List<DBFacturas_Cabezal> GetFactura(List<OdbcDataReader> dr, ConnectionClass pConnectionClass,
                                                   string pEmpresa, bool pEsLocal)
        {
            var result = new List<DBFacturas_Cabezal>();

            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            foreach (OdbcDataReader row in dr)
            {
                var l_DBFacturas_Cabezal = new DBFacturas_Cabezal(tipobd);
                utilDAL.AsignarPropiedades(l_DBFacturas_Cabezal.Properties, row);
                result.Add(l_DBFacturas_Cabezal);
            }

            return result;
        }

        /// <summary>
        /// Only builds the SELECT text and leaves running it to ExecuteQueryFacturas. Position is
        /// passed as null and both link flags as false, so the WHERE can cover only type, number
        /// and date. The entity uses the type from GetTipoBD, while the WHERE uses
        /// pConnectionClass.TipoBaseDatos.
        /// </summary>
        public string GetQueryCabezalFactura(String Fecha, String tipoDoc, String Numero, ConnectionClass pConnectionClass,
                                             OdbcCommand pCommand, string pEmpresa, bool pEsLocal)
        {
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            var l_DBFacturas_Cabezal = new DBFacturas_Cabezal(tipobd);
            return "SELECT * FROM " + l_DBFacturas_Cabezal.TableName + " " + GetWhereCondition(l_DBFacturas_Cabezal.TableName,
                                                                                               Fecha, tipoDoc, Numero, null,
                                                                                               false, false,
                                                                                               pCommand,
                                                                                               pConnectionClass.
                                                                                                   TipoBaseDatos);
        }

        /// <summary>
        /// Runs pQuery through pCommand, which must already hold any parameters the query text
        /// refers to, and maps every row of the first result table to a new header. pCommand is
        /// disposed before returning, so the caller must not reuse it.
        /// </summary>
        public List<DBFacturas_Cabezal> ExecuteQueryFacturas(string pQuery, ConnectionClass pConnectionClass,
                                                             OdbcCommand pCommand, string pEmpresa, bool pEsLocal)
        {
            var result = new List<DBFacturas_Cabezal>();
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            pCommand.Connection = pConnectionClass.OdbcConn;
            pCommand.CommandText = pQuery;

            // The adapter's own command built from pQuery is replaced by pCommand, because only
            // pCommand carries the bound parameters.
            var adapter = new OdbcDataAdapter(pQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = pCommand;
            var dr = new DataSet();
            pCommand.CommandText = pQuery;
            adapter.Fill(dr);
            if (dr.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in dr.Tables[0].Rows)
                {
                    var l_DBFacturas_Cabezal = new DBFacturas_Cabezal(tipobd);
                    utilDAL.AsignarPropiedades(l_DBFacturas_Cabezal.Properties, row);
                    result.Add(l_DBFacturas_Cabezal);
                }
            }

            adapter.Dispose();
            pCommand.Dispose();

            return result;
        }

        /// <summary>
        /// Builds the WHERE clause shared by the invoice readers and registers on l_command any
        /// parameters it needs. Conditions are ANDed in this order: type, number, position, the
        /// numeroenlace filter, then the date. Parameters reach l_command in that same order, which
        /// positional '?' markers rely on. pEnlace switches the type, number and date columns to
        /// their _enlace names. The result is ' WHERE ' plus the conditions, or an empty string
        /// when none apply, so callers can append it unconditionally.
        /// </summary>
        public string GetWhereCondition(string pTableName, String Fecha, String tipoDoc, String Numero, String Posicion,
                                        bool pEnlace,
                                        bool pFacturasEnlaces, IDbCommand l_command, TipoBD pTipoBaseDatos)
        {
            string result = "";
            // tipoDoc is filtered as text and Numero as an integer. The command and database type
            // are handed to the helper so it can decide how each value enters the query.
            string l_Query_tipoDoc = Util.ParseStrToStrFiltro(tipoDoc, pTableName,
                                                              pEnlace ? "tipodoc_enlace" : "tipodoc",
                                                              typeof (string),
                                                              l_command, pTipoBaseDatos);
            string l_Query_Numero = Util.ParseStrToStrFiltro(Numero, pTableName, pEnlace ? "numero_enlace" : "numero",
                                                             typeof (int),
                                                             l_command, pTipoBaseDatos);
            string l_Query_Posicion = null;
            // The line position column is named linea on SQLServer and MYSQL and posicion on every
            // other database type.
            if (pTipoBaseDatos == TipoBD.SQLServer || pTipoBaseDatos == TipoBD.MYSQL)
            {
                l_Query_Posicion = Util.ParseStrToStrFiltro(Posicion, pTableName, "linea", typeof (int), l_command,
                                                            pTipoBaseDatos);
            }
            else
            {
                l_Query_Posicion = Util.ParseStrToStrFiltro(Posicion, pTableName, "posicion", typeof (int), l_command,
                                                            pTipoBaseDatos);
            }

            var lq = new UtilQueries();

            // Pieces are chained left to right, so the order of the text matches the order in
            // which parameters may have been added to l_command.
            result = lq.ConcatStrWithAnd(l_Query_tipoDoc, l_Query_Numero);
            result = lq.ConcatStrWithAnd(result, l_Query_Posicion);

            // GetFacturasEnlaces passes true here, which keeps only rows whose numeroenlace is not
            // zero.
            if (pFacturasEnlaces)
            {
                // ConcatParameterWithAnd is not given l_command, so this constant condition adds
                // no parameter to the command.
                var val1 = new ParamValue
                               {
                                   Name = "numeroenlace",
                                   StrValue = "0",
                                   Tipo = typeof (int),
                                   Value = 0,
                                   Operador = OperadoresLogicos.DistintoQue
                               };

                string strFacEnlaces = lq.ConcatParameterWithAnd(pTableName, val1);
                //AND (facturas_enlaces.numeroenlace <> 0) 
                result = lq.ConcatStrWithAnd(result, strFacEnlaces);
            }

            // Fecha is checked for ':' before ',', so a string holding both is treated as a range.
            // A null Fecha adds no date condition at all.
            if (Fecha != null)
            {
                if (Fecha.Contains(":")) //hay un rango
                {
                    // Only the first two pieces of Fecha.Split(':') are used; any third piece is
                    // ignored.
                    ParamValue val1, val2;
                    string strrango;
                    if (pTipoBaseDatos == TipoBD.MSAccess || pTipoBaseDatos == TipoBD.SQLITE)
                    {
                        // The range comparisons here use fecha >= first piece and fecha <= second
                        // piece. On MSAccess and SQLITE the dates are embedded as string values
                        // rather than bound parameters.
                        val1 = new ParamValue
                                   {
                                       Name = pEnlace ? "fecha_enlace" : "fecha",
                                       StrValue = Fecha.Split(':')[0],
                                       Tipo = typeof (string),
                                       Value = Fecha.Split(':')[0],
                                       Operador = OperadoresLogicos.MayorIGualQue
                                   };
                        val2 = new ParamValue
                                   {
                                       Name = pEnlace ? "fecha_enlace" : "fecha",
                                       StrValue = Fecha.Split(':')[1],
                                       Tipo = typeof (string),
                                       Value = Fecha.Split(':')[1],
                                       Operador = OperadoresLogicos.MenorIGualQue
                                   };
                    }
                    else //postgreSQL y MS SQL
                    {
                        // On server databases each bound date appears twice. The OdbcParameter on
                        // l_command supplies the value at run time, and the ParamValue with
                        // StrValue '?' is what ends up in the SQL text. Both parameters share one
                        // name; ODBC matches '?' markers by position, so par1 must be added before
                        // par2 to line up with '>=' then '<='.
                        var par1 = new OdbcParameter(pEnlace ? "@fecha_enlace" : "@fecha", null);
                        par1.OdbcType = OdbcType.DateTime;
                        // ParseExact accepts only the yyyy-MM-dd form; any other text throws
                        // FormatException before the query is built.
                        par1.Value = DateTime.ParseExact(Fecha.Split(':')[0], "yyyy-MM-dd",
                                                         CultureInfo.InvariantCulture);
                        l_command.Parameters.Add(par1);

                        OdbcParameter par2 = new OdbcParameter(pEnlace ? "@fecha_enlace" : "@fecha", null);
                        par2.OdbcType = OdbcType.DateTime;
                        par2.Value = DateTime.ParseExact(Fecha.Split(':')[1], "yyyy-MM-dd",
                                                         CultureInfo.InvariantCulture);
                        l_command.Parameters.Add(par2);

                        val1 = new ParamValue
                                   {
                                       Name = pEnlace ? "fecha_enlace" : "fecha",
                                       StrValue = "?",
                                       Tipo = typeof (int),
                                       Value = DateTime.ParseExact(Fecha.Split(':')[0], "yyyy-MM-dd",
                                                                   CultureInfo.InvariantCulture),
                                       Operador = OperadoresLogicos.MayorIGualQue
                                   };
                        val2 = new ParamValue
                                   {
                                       Name = pEnlace ? "fecha_enlace" : "fecha",
                                       StrValue = "?",
                                       Tipo = typeof (int),
                                       Value = DateTime.ParseExact(Fecha.Split(':')[1], "yyyy-MM-dd",
                                                                   CultureInfo.InvariantCulture),
                                       Operador = OperadoresLogicos.MenorIGualQue
                                   };
                    }
                    strrango = lq.ConcatParameterWithAnd(pTableName, val1, val2);
                    // The date condition goes after the type/number/position filters: their "?"
                    // parameters were added by ParseStrToStrFiltro before the date's, and the text
                    // order and the parameter order must agree.
                    result = lq.ConcatStrWithAnd(result, strrango);
                }
                else if (Fecha.Contains(",")) // hay varias fechas
                { 
                    // Each listed date becomes its own equality condition followed by ' OR '. For
                    // three dates the loop leaves 'c1 OR c2 OR c3 OR ', and the Remove below cuts
                    // the last four characters, giving 'c1 OR c2 OR c3'.
                    var l_aFechas = Fecha.Split(',');
                    ParamValue lValue1;
                    string lOR = "";
                    foreach (string l_Fecha in l_aFechas)
                    {
                        string strCondicion;
                        if (pTipoBaseDatos == TipoBD.MSAccess || pTipoBaseDatos == TipoBD.SQLITE)
                        {
                            lValue1 = new ParamValue
                                          {
                                              Name = pEnlace ? "fecha_enlace" : "fecha",
                                              StrValue = l_Fecha,
                                              Tipo = typeof (string),
                                              Value = l_Fecha,
                                              Operador = OperadoresLogicos.IgualQue
                                          };
                        }
                        else
                        {
                            // Each date in the list adds its own parameter, in the same order as
                            // its '?' in the OR chain, so the positions stay aligned.
                            var par1 = new OdbcParameter(pEnlace ? "@fecha_enlace" : "@fecha", null);
                            par1.OdbcType = OdbcType.DateTime;
                            par1.Value = DateTime.ParseExact(l_Fecha, "yyyy-MM-dd",
                                                             CultureInfo.InvariantCulture);
                            l_command.Parameters.Add(par1);
                            lValue1 = new ParamValue
                                          {
                                              Name = pEnlace ? "fecha_enlace" : "fecha",
                                              StrValue = "?",
                                              Tipo = typeof (int),
                                              Value = DateTime.ParseExact(l_Fecha, "yyyy-MM-dd",
                                                                          CultureInfo.InvariantCulture),
                                              Operador = OperadoresLogicos.IgualQue
                                          };
                        }
                        // Each date condition is built alone. The conditions are joined with OR
                        // rather than AND, so a row matching any listed date passes.
                        strCondicion = lq.ConcatParameterWithAnd(pTableName, lValue1);
                        lOR = lOR + strCondicion + " OR ";
                    } // fin del for
                    // Split always returns at least one piece, so lOR ends with ' OR ' here, and
                    // Remove(Length - 4) drops exactly that suffix.
                    if (!string.IsNullOrEmpty(lOR))
                        lOR = lOR.Remove(lOR.Length - 4);
                    // ConcatStrWithAnd wraps the OR chain in parentheses before ANDing it with the
                    // other filters.
                    result = lq.ConcatStrWithAnd(result, lOR);
                }
                else // solo una fecha
                {
                    ParamValue lValue1;
                    if (pTipoBaseDatos == TipoBD.MSAccess || pTipoBaseDatos == TipoBD.SQLITE)
                    {
                        // No Operador is set for the single date, so it is compared for equality,
                        // the default.
                        lValue1 = new ParamValue
                                      {
                                          Name = pEnlace ? "fecha_enlace" : "fecha",
                                          StrValue = Fecha,
                                          Tipo = typeof (string),
                                          Value = Fecha
                                      };
                    }
                    else
                    {
                        // The single date string is assigned to the DateTime parameter as it is,
                        // without the ParseExact step used by the range and list branches.
                        var par1 = new OdbcParameter(pEnlace ? "@fecha_enlace" : "@fecha", null);
                        par1.OdbcType = OdbcType.DateTime;
                        par1.Value = Fecha;
                        l_command.Parameters.Add(par1);
                        lValue1 = new ParamValue
                                      {
                                          Name = pEnlace ? "fecha_enlace" : "fecha",
                                          StrValue = "?",
                                          Tipo = typeof (int),
                                          Value = Fecha
                                      };
                    }
                    var str = lq.ConcatParameterWithAnd(pTableName, lValue1);
                    result = lq.ConcatStrWithAnd(result, str);
                }
            }

            // The returned text starts with a space, and every caller places it after 'SELECT ...
            // FROM table ', so the pieces join cleanly.
            if (!String.IsNullOrEmpty(result))
                return " WHERE " + result;
            else
                return "";
        }

        /// <summary>
        ///     En la consulta utilizan todos los parámetros de la clase
        /// </summary>
        public DBFacturas_Linea[] GetFacturaLineas(String Fecha, String TipoDoc, String Numero, String pTableName,
                                                   ConnectionClass pConnectionClass, string pEmpresa, bool pEslocal)
        {
            // Reads invoice lines from the table named by pTableName, which replaces the default
            // table of DBFacturas_Linea. Lines are filtered by date, type and number; position is
            // not filtered.
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEslocal);
            var l_DBFacturas_Linea = new DBFacturas_Linea(tipobd);
            l_DBFacturas_Linea.TableName = pTableName;
            string lQuery = "SELECT * FROM " + l_DBFacturas_Linea.TableName + " ";
            var comm = new OdbcCommand();
            lQuery += GetWhereCondition(l_DBFacturas_Linea.TableName, Fecha, TipoDoc, Numero, null, false, false,
                                        comm, pConnectionClass.TipoBaseDatos);
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;

            var ld = new List<DBFacturas_Linea>();

            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            // The adapter's SelectCommand is swapped for comm, because only comm holds the
            // parameters added by GetWhereCondition.
            adapter.SelectCommand = comm;            
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);

            foreach (DataRow row in dr.Tables[0].Rows)
            {
                utilDAL.AsignarPropiedades(l_DBFacturas_Linea.Properties, row);
                ld.Add(l_DBFacturas_Linea);
                // A new entity is made after each add, so each array element is its own object
                // rather than one instance overwritten by every row.
                l_DBFacturas_Linea = new DBFacturas_Linea(tipobd);
            }
            adapter.Dispose();
            comm.Dispose();
            return ld.ToArray();
        }

        /// <summary>
        ///     En la consulta utilizan todos los parámetros de la clase
        /// </summary>
        public MasDatos GetMasDatosLineas(String Fecha, String TipoDoc, String Numero, String Posicion,
                                          ConnectionClass pConnectionClass, string pEmpresa, string pTipomdlin,
                                          bool pEslocal, string pCodLinea)
        {
            // Stays null when pCodLinea is 'S' or when the query returns no rows.
            MasDatos l_masdatos = null;
            // A pCodLinea equal to 'S' skips the query entirely. pCodLinea must not be null, since
            // Equals is called on it.
            if (!pCodLinea.Equals("S"))
            {
                tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEslocal);
                // The table comes from a DBMdlin built with the database type and pTipomdlin, and
                // it is filtered by date, type, number and also position.
                var l_Dm = new DBMdlin(tipobd, pTipomdlin);
                string lQuery = "SELECT * FROM " + l_Dm.TableName + " ";
                var comm = new OdbcCommand();
                lQuery += GetWhereCondition(l_Dm.TableName, Fecha, TipoDoc, Numero, Posicion, false, false, comm,
                                            pConnectionClass.TipoBaseDatos);
                comm.Connection = pConnectionClass.OdbcConn;
                comm.CommandText = lQuery;

                var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
                adapter.SelectCommand = comm;
                var dr = new DataSet();
                comm.CommandText = lQuery;
                try
                {
                    adapter.Fill(dr);
                    // Each row overwrites l_masdatos, so with several matching rows the last one
                    // is returned.
                    foreach (DataRow row in dr.Tables[0].Rows)
                        l_masdatos = utilDAL.AsignarPropiedadesMasDatosLinea(row);
                }
                catch (Exception err)
                {
                    // A failed fill is traced with a note that the table may not exist, then
                    // thrown again to the caller.
                    Util.Tracear("Quise consultar la tabla " + l_Dm.TableName +
                                 " y di error. Esto puede ser debido a que la tabla no existe");
                    Util.Tracear(err);
                    throw err;
                }
                adapter.Dispose();
                comm.Dispose();
            }
            return l_masdatos;
        }

        // Bueno quedemonos con esta forma, asi se detectan antes las inconsistencias en el sistema.
        public void GetParamDoc(string tipoDoc, ConnectionClass pConnectionClass, Hashtable paramDocConocidos,
                                string pEmpresa, bool pEsLocal)
        {
            // Document parameters come from BufferPSIG rather than from a query here. No entry for
            // tipoDoc raises ParamDocException with code 3. Otherwise only the first DBParamDoc is
            // stored in paramDocConocidos under tipoDoc. An existing entry is left in place, so
            // repeated calls do not hit Hashtable's duplicate-key error.
            List<DBParamDoc> ld = BufferPSIG.Instance(pEsLocal, true).GetParamDoc(tipoDoc, pConnectionClass, pEmpresa);
            if (ld.Count == 0)
            {
                throw new ParamDocException(3, string.Format("** TipoDoc {0} no definido **", tipoDoc));
            }
            if (!paramDocConocidos.Contains(tipoDoc))
            {
                paramDocConocidos.Add(tipoDoc, ld.First());
            }
        }

        /// <summary>
        ///     Usamos todos los parámetros de la clase
        /// </summary>
        public DBParamFac GetParamFac(ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            // Loads the billing parameter record: only the first row of the table is copied, and
            // with no rows the DBParamFac keeps its default field values.
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            var l_DBParamFac = new DBParamFac(tipobd);
            var lQuery = "SELECT * FROM " + l_DBParamFac.TableName + " ";
            var comm = new OdbcCommand();
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);
            if (dr.Tables[0].Rows.Count > 0)
            {
                utilDAL.AsignarPropiedades(l_DBParamFac.Properties, dr.Tables[0].Rows[0]);
            }
            // The first DataSet and adapter are disposed before the variables are reused for the
            // currency query; comm stays alive until the end of the method.
            dr.Dispose();
            adapter.Dispose();

            //MONEDAS
            if (tipobd == TipoBD.SQLServer || tipobd == TipoBD.MYSQL)
            {
                // On SQLServer and MYSQL the currencies are stored in a separate paramfac_monedas
                // table, one row per slot. Those rows are copied into the moneda and redto fields
                // of the same DBParamFac.
                var lqueryMon = "SELECT * FROM paramfac_monedas";
                var commMon = new OdbcCommand();
                commMon.Connection = pConnectionClass.OdbcConn;
                commMon.CommandText = lqueryMon;
                // The adapter is built with lQuery, but its SelectCommand becomes commMon, so the
                // currency query is what actually runs.
                adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
                adapter.SelectCommand = commMon;
                dr = new DataSet();
                comm.CommandText = lqueryMon;
                adapter.Fill(dr);
                foreach (DataRow row in dr.Tables[0].Rows)
                {
                    var posicion = Convert.ToInt32(row["posicion"]);
                    // Only slots 1 to 15 are mapped, and rows with other posicion values are
                    // ignored. For posicion 3 the row fills the fields named moneda3 and redto3.
                    if (posicion >= 1 && posicion <= 15)
                    {
                        var lmoneda = "moneda" + posicion.ToString().TrimEnd();
                        var lredondeo = "redto" + posicion.ToString().TrimEnd();

                        // Both the typed Value and StrValue are set. moneda is trimmed of trailing
                        // spaces, and redondeo is converted to double for the Value and for its
                        // text form.
                        CCustomField l_Field2 = l_DBParamFac.GetFieldDeName(lmoneda);
                        ((CStringField) l_Field2).Value = row["moneda"].ToString().TrimEnd();
                        l_Field2.StrValue = row["moneda"].ToString().TrimEnd();

                        CCustomField l_Field3 = l_DBParamFac.GetFieldDeName(lredondeo);
                        ((CDoubleField) l_Field3).Value = Convert.ToDouble(row["redondeo"]);
                        l_Field3.StrValue = Convert.ToDouble(row["redondeo"]).ToString();
                    }
                }
                dr.Dispose();
                adapter.Dispose();
                commMon.Dispose();
            }
            comm.Dispose();

            return l_DBParamFac;
        }

        /// <summary>
        /// Unlike the other readers, this one calls no GetTipoBD and builds DBParam_Sistema without
        /// a database type. Only the first row of its table is copied into the result.
        /// </summary>
        public DBParam_Sistema GetParSys(ConnectionClass pConnectionClass)
        {
            var lDBParamSystem = new DBParam_Sistema();
            string lQuery = "SELECT * FROM " + lDBParamSystem.TableName;
            var comm = new OdbcCommand();
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);
            if (dr.Tables[0].Rows.Count > 0)
            {
                utilDAL.AsignarPropiedades(lDBParamSystem.Properties, dr.Tables[0].Rows[0]);
            }
            adapter.Dispose();
            comm.Dispose();
            return (lDBParamSystem);
        }

        /// <summary>
        /// Fetches the routine entry for a table, document type and routine name. The three '?'
        /// markers are positional, so the parameters are added in the order tabla, tipodoc, rutina.
        /// With no match, the returned entity keeps its default values.
        /// </summary>
        public DBTdocrutn GetTdocrutn(string pTabla, string pTipoDoc, string pRutina, ConnectionClass pConnectionClass)
        {
            // Built directly from pConnectionClass.TipoBaseDatos, without going through GetTipoBD.
            var lDBTdocrutn = new DBTdocrutn(pConnectionClass.TipoBaseDatos);
            string lQuery = "SELECT * FROM " + lDBTdocrutn.TableName + " WHERE tabla = ?" +
                            " and  tipodoc= ? and rutina = ?";
            var comm = new OdbcCommand();
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            // Null arguments are sent as empty strings, so AddWithValue always gets a string
            // value.
            comm.Parameters.AddWithValue("@tabla", pTabla ?? string.Empty);
            comm.Parameters.AddWithValue("@tipodoc", pTipoDoc ?? string.Empty);
            comm.Parameters.AddWithValue("@rutina", pRutina ?? string.Empty);
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);
            if (dr.Tables[0].Rows.Count > 0)
            {
                utilDAL.AsignarPropiedades(lDBTdocrutn.Properties, dr.Tables[0].Rows[0]);
            }
            adapter.Dispose();
            comm.Dispose();
            return (lDBTdocrutn);
        }

        /// <summary>
        /// Returns the serie column of the first facserie row matching date, type and number. The
        /// result is one of three things: the serie, a fixed message when nothing matches, or '-1'
        /// when any exception is thrown, so callers must tell them apart by value. The finally
        /// block disposes whatever objects were created, on every path.
        /// </summary>
        public string GetSerieFactura(ConnectionClass pConnectionClass, string pTipoDoc, string pNumero, string pFecha)
        {
            var result = "";
            string lTabla = "facserie";
            string lQuery = "SELECT serie FROM " + lTabla + " ";
            DataSet dr = null;
            OdbcDataAdapter adapter = null;
            OdbcCommand comm = null;
            try
            {
                // CreateCommand attaches the command to the connection, so GetWhereCondition can
                // add its parameters to a command that is already ready to run.
                comm = pConnectionClass.OdbcConn.CreateCommand();
                lQuery += GetWhereCondition(lTabla, pFecha, pTipoDoc, pNumero, null, false, false, comm,
                                            pConnectionClass.TipoBaseDatos);
                comm.CommandText = lQuery;
                adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
                adapter.SelectCommand = comm;
                dr = new DataSet();
                comm.CommandText = lQuery;
                adapter.Fill(dr);
                if (dr.Tables[0].Rows.Count > 0)
                    result = dr.Tables[0].Rows[0]["serie"].ToString();
                else
                    result = "NO SE ENCONTRO SERIE PARA ESA FECHA, TIPO DOC Y NUMERO";
                return result;
            }
            catch (Exception)
            {
                return "-1";
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (adapter != null)
                    adapter.Dispose();
                if (comm != null)
                    comm.Dispose();
            }
        }

        // Lineas de desglose de Medios de Pago
        public DBMediosDePago[] GetMediosDePago(String Fecha, String tipoDoc, String Numero,
                                                ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            // Reads the payment-method breakdown of the invoices matching date, type and number,
            // one DBMediosDePago per row, in the order the DataSet holds them.
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            var l_DBMediosDePago = new DBMediosDePago(tipobd);
            string lQuery = "SELECT * FROM " + l_DBMediosDePago.TableName + " ";
            var comm = new OdbcCommand();
            lQuery += GetWhereCondition(l_DBMediosDePago.TableName, Fecha, tipoDoc, Numero, null, false, false,
                                        comm, pConnectionClass.TipoBaseDatos);
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            var ld = new List<DBMediosDePago>();
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);

            foreach (DataRow row in dr.Tables[0].Rows)
            {
                utilDAL.AsignarPropiedades(l_DBMediosDePago.Properties, row);
                ld.Add(l_DBMediosDePago);
                // A fresh entity per row keeps each array element separate from the others.
                l_DBMediosDePago = new DBMediosDePago(tipobd);
            }
            adapter.Dispose();
            comm.Dispose();
            return ld.ToArray();
        }

        /// <summary>
        /// Passes pFacturasEnlaces as true, so besides the date, type and number filters, only rows
        /// whose numeroenlace is not zero are returned.
        /// </summary>
        public DBFacturas_Enlaces[] GetFacturasEnlaces(String Fecha, String tipoDoc, String Numero,
                                                       ConnectionClass pConnectionClass, string pEmpresa, bool pEsLocal)
        {
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            var l_DBFacturasEnlaces = new DBFacturas_Enlaces(tipobd);
            string lQuery = "SELECT * FROM " + l_DBFacturasEnlaces.TableName + " ";
            var comm = new OdbcCommand();
            lQuery += GetWhereCondition(l_DBFacturasEnlaces.TableName, Fecha, tipoDoc, Numero, null, false, true,
                                        comm, pConnectionClass.TipoBaseDatos);
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            var ld = new List<DBFacturas_Enlaces>();
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);

            foreach (DataRow row in dr.Tables[0].Rows)
            {
                utilDAL.AsignarPropiedades(l_DBFacturasEnlaces.Properties, row);
                ld.Add(l_DBFacturasEnlaces);
                l_DBFacturasEnlaces = new DBFacturas_Enlaces(tipobd);
            }
            adapter.Dispose();
            comm.Dispose();
            return ld.ToArray();
        }

        /// <summary>
        /// Passes pEnlace as true, so Fecha, tipoDoc and Numero are matched against the
        /// fecha_enlace, tipodoc_enlace and numero_enlace columns instead of fecha, tipodoc and
        /// numero.
        /// </summary>
        public DBEnlaces[] GetEnlaces(String Fecha, String tipoDoc, String Numero, ConnectionClass pConnectionClass,
                                      string pEmpresa, bool pEsLocal)
        {
            tipobd = GetTipoBD(pConnectionClass, pEmpresa, pEsLocal);
            var l_DBEnlaces = new DBEnlaces(tipobd);
            string lQuery = "SELECT * FROM " + l_DBEnlaces.TableName + " ";
            var comm = new OdbcCommand();
            lQuery += GetWhereCondition(l_DBEnlaces.TableName, Fecha, tipoDoc, Numero, null, true, false,
                                        comm, pConnectionClass.TipoBaseDatos);
            comm.Connection = pConnectionClass.OdbcConn;
            comm.CommandText = lQuery;
            var ld = new List<DBEnlaces>();
            var adapter = new OdbcDataAdapter(lQuery, pConnectionClass.OdbcConn);
            adapter.SelectCommand = comm;
            var dr = new DataSet();
            comm.CommandText = lQuery;
            adapter.Fill(dr);

            foreach (DataRow row in dr.Tables[0].Rows)
            {
                utilDAL.AsignarPropiedades(l_DBEnlaces.Properties, row);
                ld.Add(l_DBEnlaces);
                // As in the other array readers, a new entity is created after each add, so each
                // row fills its own object.
                l_DBEnlaces = new DBEnlaces(tipobd);
            }
            adapter.Dispose();
            comm.Dispose();
            return ld.ToArray();
        }
    } //Fin de la clase
}
