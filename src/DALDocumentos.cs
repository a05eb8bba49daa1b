/*
 * Reads document data over ODBC. Each method builds a SELECT on a fixed table, passes ParamValue
 * pairs to the shared UtilQueries builder to get the WHERE text, and binds dates as
 * OdbcParameters. GetInventario is the main path: it streams documentos joined to vencimientos,
 * and for each due-date row calls GetAltaDocVencimiento, GetPagosVencimiento,
 * GetReferenciaPagoACuenta and GetDiferenciaDeCambio to total entries and payments per document
 * and per code. The remaining public methods are standalone lookups. The methods that use
 * DataAdapter.Fill can start on a closed connection, while those that call ExecuteReader need it
 * already open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Data;
using DBClases;
using UtilQuery;
using PSIGContracts;
using DALDataObject;
using ConnectionUtils;
using Utils;

namespace DALDataObjectEspecificos
{
    public class DALDocumentos
    {
        /// <summary>
        /// Every method sends its WHERE fragments through this one builder, passing the table name
        /// with each ParamValue pair and joining the pieces with ConcatStrWithAnd.
        /// </summary>
        private UtilQuery.UtilQueries gUtilQuery = new UtilQueries();

        /// <summary>
        /// Sums the imp column of doc_difcambio rows that match rubro, codigo and document and
        /// whose fecha passes the Mayor comparison against pFecha. GetInventario adds this amount
        /// to a document's MN balance before it decides whether the document is settled.
        /// </summary>
        public double GetDiferenciaDeCambio(string pRubro, string pCodigo, DateTime pFecha, long pDocumento,
                                            ConnectionClass pConnectionClass)
        {
            string tabla = "doc_difcambio";
            string sql = "SELECT * FROM " + tabla;
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = pConnectionClass.OdbcConn;
            ParamValue paramValue = new ParamValue() 
                { Name = "rubro", StrValue = pRubro, Tipo = typeof(string), Value = pRubro };
            ParamValue paramValue2 = new ParamValue() 
                { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            // Rubro and codigo form the first AND group. Document and date form the second, and
            // the two are joined further down.
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tabla, paramValue, paramValue2, false);
            paramValue = new ParamValue() 
                { Name = "documento", StrValue = pDocumento.ToString(), Tipo = typeof(int), Value = pDocumento };
            // Firebird and plain ODBC connections get the date as formatted text inside the
            // condition. Every other database type gets the text '?', which refers to the Date
            // parameter bound below.
            if (pConnectionClass.TipoBaseDatos == TipoBD.Firebird || pConnectionClass.TipoBaseDatos == TipoBD.Odbc)
            {
                paramValue2 = new ParamValue() {
                    Name = "fecha", StrValue = UtilStr.FromDateTimeToString(pFecha), Tipo = typeof(string),
                    Value = UtilStr.FromDateTimeToString(pFecha), Operador = OperadoresLogicos.Mayor };
            }
            else
            {
                paramValue2 = new ParamValue() { Name = "fecha", StrValue = "?", 
                    Tipo = typeof(int), Value = pFecha, Operador = OperadoresLogicos.Mayor };
            }
            // OdbcCommand binds parameters by position, not by name, so this value fills the first
            // '?' in the final SQL. The name @fecha is only a label. The parameter is added in
            // both branches.
            OdbcParameter odbcParameter = new OdbcParameter("@fecha", OdbcType.Date);
            odbcParameter.Value = pFecha;
            cmd.Parameters.Add(odbcParameter);

            string oQuery2 = gUtilQuery.ConcatParameterWithAnd(tabla, paramValue, paramValue2, false);
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, oQuery2);

            // If the combined condition comes back empty, the query runs unfiltered over the whole
            // table.
            if (!String.IsNullOrEmpty(oQuery3))
            {
                sql += " WHERE " + oQuery3;
            }
            // The adapter's own command is replaced by cmd because only cmd carries the date
            // parameter. Fill opens the connection itself when it is closed and closes it again
            // afterwards.
            OdbcDataAdapter oDa = new OdbcDataAdapter(sql, pConnectionClass.OdbcConn);
            cmd.CommandText = sql;
            oDa.SelectCommand = cmd;
            DataSet ds = new DataSet();
            oDa.Fill(ds);

            double importe = 0;
            // Rows are simply added up. With no matching row the loop does not run and 0 is
            // returned.
            foreach (DataRow item in ds.Tables[0].Rows)
            {                
                importe += Utils.Util.GetDouble(item, "imp");
            }
            oDa.Dispose();
            ds.Dispose();
            return importe;
        }

        /// <summary>
        /// Loads payments for one rubro, codigo and document whose fecha passes the Mayor
        /// comparison against pFechaPedida. With a due date, these are the payments assigned to
        /// that document (docasig) on exactly that due date. Without one, they are the document's
        /// payments with no assigned due date, and each carries the invoice header found by
        /// asiento, lote and date.
        /// </summary>
        public List<Pago> GetPagosVencimiento(string pRubro, string pCodigo, long pDocumento, 
                                              DateTime? pFechaVencimiento, DateTime pFechaPedida, 
                                              OdbcConnection pOdbcConn)
        {
            List<Pago> pagos = new List<Pago>();
            string tablaPagos = "pagos";
            string tablaFacCab = "facturas_cabezal";
            string sql = "";
            string select = "SELECT " + tablaPagos + ".* ";
            string from = " FROM " + tablaPagos;
            string join = "";
            // The invoice join and its aliased columns are added only for payments with no
            // assigned due date. For that reason, the Transaccion fields are read from rows only
            // in that same case further down.
            if (!pFechaVencimiento.HasValue)
            {
                select += ", " + tablaFacCab + ".fecha fechaFac, " + tablaFacCab + 
                          ".tipodoc tipoDocFac , " + tablaFacCab + ".numero numeroFac";
                // LEFT JOIN keeps payments that have no matching invoice header. For those rows,
                // fechaFac, numeroFac and tipoDocFac come back as DBNull.
                join = " LEFT JOIN " + tablaFacCab + " ON " + tablaFacCab +
                       ".asiento = " + tablaPagos + ".asiento AND " + tablaFacCab +
                       ".lote = " + tablaPagos + ".lote AND " + tablaFacCab + 
                       ".fechaasto = " + tablaPagos + ".fecha ";
            }
            sql = select + from + join;

            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = pOdbcConn;

            ParamValue paramValue = new ParamValue() { Name = "rubro", StrValue = pRubro, 
                                                       Tipo = typeof(string), Value = pRubro };
            ParamValue paramValue2 = new ParamValue()
            { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, paramValue2, false);
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, null);
            if (pFechaVencimiento.HasValue)
            {
                paramValue = new ParamValue() { Name = "docasig", StrValue = pDocumento.ToString(), 
                                                Tipo = typeof(int), Value = pDocumento };
                // The '?' text refers to the due-date parameter bound next. That parameter is
                // added before @fecha because its condition comes earlier in the final WHERE.
                paramValue2 = new ParamValue()
                {
                    Name = "fvtoasig", StrValue = "?", Tipo = typeof(int), Value = pFechaVencimiento.Value
                };
                OdbcParameter odbcParameterFechaVto = new OdbcParameter("@fechavto", OdbcType.Date);
                odbcParameterFechaVto.Value = pFechaVencimiento.Value;
                cmd.Parameters.Add(odbcParameterFechaVto);
                oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, paramValue2, false);                            
            }
            else
            {
                paramValue = new ParamValue() { Name = "documento", StrValue = pDocumento.ToString(), 
                                                Tipo = typeof(int), Value = pDocumento };
                // The IsNull operator on fvtoasig selects payments not assigned to any due date.
                // No ODBC parameter is bound for this condition, so the only parameter in this
                // branch is @fecha.
                paramValue2 = new ParamValue()
                {
                    Name = "fvtoasig", StrValue = " ", Tipo = typeof(int), 
                    Value = " ", Operador = OperadoresLogicos.IsNull
                };
                oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, paramValue2, false);                            
            }
            oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery3, oQuery1);
            // The date condition is concatenated last in both branches. So with a due date the
            // bound order is @fechavto then @fecha, and without one it is just @fecha, matching
            // the '?' order.
            paramValue = new ParamValue()
            {
                Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFechaPedida, Operador = OperadoresLogicos.Mayor
            };            
            OdbcParameter odbcParameter = new OdbcParameter("@fecha", OdbcType.Date);            
            odbcParameter.Value = pFechaPedida;
            cmd.Parameters.Add(odbcParameter);
            oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, null, false);            
            oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery3, oQuery1);
            
            if (!String.IsNullOrEmpty(oQuery3))
            {                
                sql += " WHERE " + oQuery3;
            }
            cmd.CommandText = sql;
            // The adapter is built with the SQL text, but its SelectCommand is then swapped for
            // cmd so that the bound date parameters travel with the query.
            OdbcDataAdapter da = new OdbcDataAdapter(sql, pOdbcConn);
            DataSet ds = new DataSet();
            da.SelectCommand = cmd;
            da.Fill(ds);

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                Pago pago = new Pago();
                pago.ImporteME = Utils.Util.GetDouble(item, "impme");
                pago.ImporteMN = Utils.Util.GetDouble(item, "impmn");
                pago.Recibo = Utils.Util.GetLong(item, "recibo");
                // Asiento.Fecha and FechaPago are both taken from the same pagos fecha column.
                pago.Asiento.Fecha = Utils.Util.GetDateTime(item, "fecha");
                pago.Asiento.Lote = Utils.Util.GetStr(item, "lote");
                pago.Asiento.Numero = Utils.Util.GetDouble(item, "asiento");
                pago.FechaPago = Utils.Util.GetDateTime(item, "fecha");
                // fvtoasig may be null. GetInventario treats a payment with null here as one on
                // account, and lets it rewrite the document's asiento and reference.
                pago.FechaVencimiento = Utils.Util.GetDateTimeNull(item, "fvtoasig");
                pago.FechaValor = Utils.Util.GetDateTime(item, "fvalor");                
                // The invoice columns exist in the result only when the join was added, so reading
                // them in the other case would fail.
                if (!pFechaVencimiento.HasValue)
                {
                    pago.Transaccion.Fecha = Utils.Util.GetDateTime(item, "fechaFac");
                    pago.Transaccion.Numero = Utils.Util.GetStr(item, "numeroFac");
                    pago.Transaccion.TipoDoc = Utils.Util.GetStr(item, "tipoDocFac");
                }
                pagos.Add(pago);
            }
            da.Dispose();
            ds.Dispose();
            return pagos;
        }

        /// <summary>
        /// Loads the altadoc entries for one rubro, codigo, document and due date (fvto) whose
        /// fecha passes the Mayor comparison against pFechaPedida. Each entry comes with the
        /// invoice header matched on asiento, lote and date, when there is one. GetInventario sums
        /// these as the Alta side of a due date.
        /// </summary>
        public List<AltaDoc> GetAltaDocVencimiento(string pRubro, string pCodigo, long pDocumento, 
                                                   DateTime pFechaVencimiento, DateTime pFechaPedida, 
                                                   ConnectionClass pConnectionClass)
        {            
            List<AltaDoc> altadocs = new List<AltaDoc>();
            string tablaAltadoc = "altadoc";
            string tablaFacCab = "facturas_cabezal";
            string sql = "SELECT " + tablaAltadoc + ".*, " + tablaFacCab + ".fecha fechaFac, " + tablaFacCab +
                         ".tipodoc tipoDocFac , " + tablaFacCab + ".numero numeroFac FROM " + tablaAltadoc +
                         " LEFT JOIN " + tablaFacCab + " ON " + tablaFacCab + ".asiento = " + tablaAltadoc +
                         ".asiento AND " + tablaFacCab + ".lote = " + tablaAltadoc + ".lote AND " + tablaFacCab + ".fechaasto = " +
                         tablaAltadoc + ".fecha ";

            OdbcCommand cmd = new OdbcCommand();
            
            ParamValue paramValue = new ParamValue() { Name = "rubro", StrValue = pRubro, 
                                                       Tipo = typeof(string), Value = pRubro };
            ParamValue paramValue2 = new ParamValue()
            { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaAltadoc, paramValue, paramValue2, false);
            paramValue = new ParamValue() { Name = "documento", StrValue = pDocumento.ToString(), 
                                            Tipo = typeof(int), Value = pDocumento };
            // Same split as in GetDiferenciaDeCambio. Firebird and ODBC embed the formatted due
            // date as text, and other types use a '?' marker.
            if (pConnectionClass.TipoBaseDatos == TipoBD.Firebird || pConnectionClass.TipoBaseDatos == TipoBD.Odbc)
            {
                paramValue2 = new ParamValue()
                {
                    Name = "fvto", StrValue = UtilStr.FromDateTimeToString(pFechaVencimiento), 
                    Tipo = typeof(string), Value = UtilStr.FromDateTimeToString(pFechaVencimiento)
                };
            }
            else
            {
                paramValue2 = new ParamValue()
                {
                    Name = "fvto", StrValue = "?", 
                    Tipo = typeof(int), Value = pFechaVencimiento
                };
            }
            // Added before @fecha to follow the order of the fvto and fecha conditions in the
            // WHERE. Swapping the two Add calls would bind each date to the other marker.
            OdbcParameter odbcParameter = new OdbcParameter("@fechavto", OdbcType.Date);
            odbcParameter.Value = pFechaVencimiento;
            cmd.Parameters.Add(odbcParameter);

            string oQuery2 = gUtilQuery.ConcatParameterWithAnd(tablaAltadoc, paramValue, paramValue2, false);
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, oQuery2);
            // The requested date gets the same per-database split, with the Mayor comparison
            // applied to it.
            if (pConnectionClass.TipoBaseDatos == TipoBD.Firebird || pConnectionClass.TipoBaseDatos == TipoBD.Odbc)
            {
                paramValue = new ParamValue()
                {
                    Name = "fecha", StrValue = UtilStr.FromDateTimeToString(pFechaPedida),
                    Tipo = typeof(string), Value = UtilStr.FromDateTimeToString(pFechaPedida),
                    Operador = OperadoresLogicos.Mayor
                };
            }
            else
            {
                paramValue = new ParamValue()
                {
                    Name = "fecha", StrValue = "?",
                    Tipo = typeof(int), Value = pFechaPedida, Operador = OperadoresLogicos.Mayor
                };
            }
            OdbcParameter odbcParameter2 = new OdbcParameter("@fecha", OdbcType.Date);
            odbcParameter2.Value = pFechaPedida;
            cmd.Parameters.Add(odbcParameter2);
            oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaAltadoc, paramValue, null, false);
            oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery3, oQuery1);

            if (!String.IsNullOrEmpty(oQuery3))
            {
                sql += " WHERE " + oQuery3;
            }
            // The connection is set on cmd here, after the WHERE is final. That is enough, because
            // Fill only uses it at execution.
            OdbcDataAdapter da = new OdbcDataAdapter(sql, pConnectionClass.OdbcConn);
            cmd.Connection = pConnectionClass.OdbcConn;
            cmd.CommandText = sql;
            da.SelectCommand = cmd;
            DataSet ds = new DataSet();
            da.Fill(ds);

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                
                AltaDoc altadoc = new AltaDoc();
                altadoc.ImporteMN = Utils.Util.GetDouble(item, "impmn");
                altadoc.ImporteME = Utils.Util.GetDouble(item, "impme");
                altadoc.Fecha = Utils.Util.GetDateTime(item, "fecha");
                // fvto is read as a non-nullable date. The WHERE already fixed it to the requested
                // due date.
                altadoc.FechaVencimiento = Utils.Util.GetDateTime(item, "fvto");
                altadoc.Asiento.Fecha = Utils.Util.GetDateTime(item, "fecha");
                altadoc.Asiento.Lote = Utils.Util.GetStr(item, "lote");
                altadoc.Asiento.Numero = Utils.Util.GetDouble(item, "asiento");
                // When both invoice columns are DBNull, the LEFT JOIN found no header. Transaccion
                // is then set to null, and GetInventario skips such entries when picking the
                // document's transaction.
                if (item["fechaFac"] is DBNull && item["numeroFac"] is DBNull)
                {
                    altadoc.Transaccion = null;
                }
                else
                {
                    altadoc.Transaccion.Fecha = Utils.Util.GetDateTime(item, "fechaFac");
                    altadoc.Transaccion.Numero = Utils.Util.GetStr(item, "numeroFac");
                    altadoc.Transaccion.TipoDoc = Utils.Util.GetStr(item, "tipoDocFac");
                }
                altadocs.Add(altadoc);
            }
            da.Dispose();
            ds.Dispose();
            return altadocs;
        }

        /// <summary>
        /// Looks up the refe column in mayor for the row matching the rubro, codigo, document
        /// number, asiento number, lote and asiento date. If no row matches, the empty string is
        /// returned. GetInventario calls it for payments that have no assigned due date.
        /// </summary>
        private string GetReferenciaPagoACuenta(string pRubro, string pCodigo, Documento pDocumento, ConnectionClass pConnectionClass)
        {
            string refeDevuelta = "";
            string tablaMayor = "mayor";
            string sql = "SELECT refe FROM " + tablaMayor;

            OdbcCommand cmd = new OdbcCommand();
            
            ParamValue paramValue = new ParamValue() { Name = "rubro", StrValue = pRubro, 
                                                       Tipo = typeof(string), Value = pRubro };
            ParamValue paramValue2 = new ParamValue()
            { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaMayor, paramValue, paramValue2, false);
            paramValue = new ParamValue() { Name = "documento", StrValue = pDocumento.NumeroDocumento.ToString(),
                                            Tipo = typeof(int), Value = pDocumento.NumeroDocumento };
            paramValue2 = new ParamValue()
            { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            // Each pair is built with ConcatParameterWithAnd and then added to the running
            // condition, so all groups end up joined by AND.
            oQuery1 = gUtilQuery.ConcatStrWithAnd(oQuery1, gUtilQuery.ConcatParameterWithAnd(tablaMayor, paramValue, paramValue2, false));
            
            paramValue = new ParamValue()
            {
                Name = "asiento", StrValue = pDocumento.Asiento.Numero.ToString(),
                Tipo = typeof(int), Value = pDocumento.Asiento.Numero 
            };
            paramValue2 = new ParamValue()
            {
                Name = "lote", StrValue = pDocumento.Asiento.Lote,
                Tipo = typeof(string), Value = pDocumento.Asiento.Lote 
            };
            oQuery1 = gUtilQuery.ConcatStrWithAnd(oQuery1, gUtilQuery.ConcatParameterWithAnd(tablaMayor, paramValue, paramValue2, false));

            // The asiento date is embedded as text for Firebird and ODBC. For other types it is
            // written as '?' and filled by the parameter added below.
            if (pConnectionClass.TipoBaseDatos == TipoBD.Firebird || pConnectionClass.TipoBaseDatos == TipoBD.Odbc)
            {
                paramValue = new ParamValue()
                {
                    Name = "fecha", StrValue = UtilStr.FromDateTimeToString(pDocumento.Asiento.Fecha),
                    Tipo = typeof(string), Value = UtilStr.FromDateTimeToString(pDocumento.Asiento.Fecha)
                };
            }
            else
            {
                paramValue = new ParamValue()
                {
                    Name = "fecha", StrValue = "?",
                    Tipo = typeof(int), Value = pDocumento.Asiento.Fecha 
                };
            }
            oQuery1 = gUtilQuery.ConcatStrWithAnd(oQuery1, gUtilQuery.ConcatParameterWithAnd(tablaMayor, paramValue, null, false));

            if (!String.IsNullOrEmpty(oQuery1))
            {
                sql += " WHERE " + oQuery1;
            }

            // This is the only parameter on the command, so the position rule is met by the single
            // '?' from the non-Firebird branch.
            OdbcParameter odbcParameterFecha = new OdbcParameter("@fecha", OdbcType.Date);
            odbcParameterFecha.Value = pDocumento.Asiento.Fecha;
            cmd.Parameters.Add(odbcParameterFecha);
            cmd.Connection = pConnectionClass.OdbcConn;
            cmd.CommandText = sql;
            
            OdbcDataAdapter da = new OdbcDataAdapter(sql, pConnectionClass.OdbcConn);
            da.SelectCommand = cmd;
            DataSet ds = new DataSet();
            da.Fill(ds);

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                // Each row overwrites the previous value, so when several rows match, only the
                // trimmed refe of the last one read is returned.
                refeDevuelta = item["refe"].ToString().Trim();
            }
            ds.Dispose();
            da.Dispose();
            return refeDevuelta;
        }

        /// <summary>
        /// Builds one Inventario per code for the rubro, or per member code of the group when
        /// pEsGrupo is set. Each holds its documents, their due dates, entry totals (Alta, from
        /// altadoc) and payment totals (Baja, from pagos). Rows arrive ordered by codigo and
        /// documento and are folded in a single pass. A change of document closes the previous
        /// Documento, and a change of code closes the previous Inventario. Settled documents are
        /// dropped unless pMostrarCancelados is set.
        /// </summary>
        public List<Inventario> GetInventario(string pRubro, int pSignoRubro, string pCodigo, bool pEsGrupo, 
                                              DateTime pFecha, bool pMostrarCancelados,bool pSoloMonedaRubro,
                                              ConnectionClass pConnectionClass,
                                              DatosLlamada pDatosLlamada)
        {
            List<Inventario> inventarios = new List<Inventario>();
            string tablaDocs = "documentos";
            string tablaVtos = "vencimientos";
            string tablaCodPorGrupo = "codigos_por_grupo";
            string sql = "";
            // Without cancelled documents, the join and the filters use the documentos rubrolv,
            // codigolv and documentolv columns. With them, they use the plain rubro, codigo and
            // documento columns.
            if (!pMostrarCancelados)
            {
                sql = "SELECT " + tablaDocs + ".*, " + tablaVtos + ".* " +
                      "FROM " + tablaDocs + " INNER JOIN " + tablaVtos + " ON " + tablaDocs + ".codigolv = " + tablaVtos + ".codigo AND " +
                      tablaDocs + ".rubrolv = " + tablaVtos + ".rubro AND " + tablaDocs + ".documentolv = " + tablaVtos + ".documento ";
            }
            else
            {
                sql = "SELECT " + tablaDocs + ".*, " + tablaVtos + ".* " +
                      "FROM " + tablaDocs + " INNER JOIN " + tablaVtos + " ON " + tablaDocs + ".codigo = " + tablaVtos + ".codigo AND " +
                      tablaDocs + ".rubro = " + tablaVtos + ".rubro AND " + tablaDocs + ".documento = " + tablaVtos + ".documento ";
            }

            using OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = pConnectionClass.OdbcConn;
            ParamValue paramValue;
            if (!pMostrarCancelados)
            {
                paramValue = new ParamValue() { Name = "rubrolv", StrValue = pRubro, Tipo = typeof(string), Value = pRubro };
            }
            else
            {
                paramValue = new ParamValue() { Name = "rubro", StrValue = pRubro, Tipo = typeof(string), Value = pRubro };
            }
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaDocs, paramValue, null, false);
            string oQueryAux = "";
            // For a group, codigos_por_grupo is joined on codigo and filtered by grupo = pCodigo.
            // Rows for several codes therefore come back, and each code opens its own Inventario
            // in the loop.
            if (!pEsGrupo)
            {
                if (!pMostrarCancelados)
                {
                    paramValue = new ParamValue() { Name = "codigolv", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
                }
                else
                {
                    paramValue = new ParamValue() { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
                }
                oQueryAux = gUtilQuery.ConcatParameterWithAnd(tablaDocs, paramValue, null, false);
            }
            else
            {
                string join = " INNER JOIN " + tablaCodPorGrupo + " ON " + tablaDocs + ".codigo = " +
                              tablaCodPorGrupo + ".codigo ";
                sql += join;
                paramValue = new ParamValue()
                {
                    Name = "grupo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo
                };
                oQueryAux = gUtilQuery.ConcatParameterWithAnd(tablaCodPorGrupo, paramValue, null, false);                            
            }
            oQuery1 = gUtilQuery.ConcatStrWithAnd(oQuery1, oQueryAux);
            if (!String.IsNullOrEmpty(oQuery1))
            {
                sql += " WHERE " + oQuery1;
            }
            // The loop below groups rows by code and document, so they must come in that order.
            cmd.CommandText = sql + " ORDER BY " + tablaDocs + ".codigo, " + tablaDocs + ".documento";
            using OdbcDataReader reader = cmd.ExecuteReader();
            // The starting values -1 and the empty string normally differ from the first row's
            // keys, so the first row opens both a new document and a new code.
            long documentoAnterior = -1;
            long documentoActual = -1;
            string codigoAnterior = "";
            string codigoActual = "";
            Inventario inventario = null;
            // Per-document running totals, reset at each new document. They are nullable because,
            // with pSoloMonedaRubro, the MN amounts are set to null and lifted addition then makes
            // the MN totals null as well.
            double? sumaDocMN = 0;
            double? sumaDocMR = 0;
            double? sumaDocMNBaja = 0;
            double? sumaDocMRBaja = 0;
            // Latest fechaalta and fechabaja seen so far in the current document. They are reset
            // only when a document is closed.
            DateTime maxFechaAlta = DateTime.MinValue;
            DateTime maxFechaBaja = DateTime.MinValue;
            List<Vencimiento> listaVto = null;
            List<Documento> listaDoc = null;

            Documento doc = null;
            // Created once per call and used for the rubro and code name lookups each time the
            // code changes.
            DALDatosEntidades entidades = new DALDatosEntidades(pConnectionClass.TipoBaseDatos);

            // The reader streams rows over the connection opened by the caller. ExecuteReader does
            // not open the connection itself.
            while (reader.Read())
            {
                codigoActual = Utils.Util.GetStr(reader, "codigo", true);
                documentoActual = Utils.Util.GetLong(reader, "documento");
                // Either key changing closes the current document. Checking the code as well keeps
                // apart two codes that share a document number.
                if (documentoAnterior != documentoActual || codigoActual != codigoAnterior)
                {
                    // doc is null only before the first row has been handled, when there is
                    // nothing to close.
                    if (doc != null)
                    {
                        doc.Vencimientos = listaVto;
                        doc.RegistroDocumento.Alta.SumaMN = sumaDocMN;
                        doc.RegistroDocumento.Alta.SumaMR = sumaDocMR;
                        doc.RegistroDocumento.Alta.UltimoMovimiento = maxFechaAlta;
                        doc.RegistroDocumento.Baja.SumaMN = sumaDocMNBaja;
                        doc.RegistroDocumento.Baja.SumaMR = sumaDocMRBaja;
                        doc.RegistroDocumento.Baja.UltimoMovimiento = maxFechaBaja;                        
                        maxFechaAlta = DateTime.MinValue;
                        maxFechaBaja = DateTime.MinValue;
                        bool b2 = false;
                        if (pSoloMonedaRubro)
                        {
                            // A document counts as settled when entries minus payments round to 0
                            // at one decimal. For example, MR entries of 1000 and payments of
                            // 999.96 give 0.04, which rounds to 0.0 and counts as settled, while a
                            // remainder of 0.3 stays open.
                            b2 = Math.Round(sumaDocMR.Value - sumaDocMRBaja.Value, 1) == 0;
                        }
                        else
                        {
                            // Only the MN check adds the exchange difference. For example, 1000
                            // entered, 980 paid and a difference of -20 gives 0, so the document
                            // counts as settled.
                            doc.DiferenciaDeCambio = GetDiferenciaDeCambio(pRubro, codigoAnterior,
                                                                           pFecha,
                                                                           doc.NumeroDocumento,
                                                                           pConnectionClass);
                            b2 = Math.Round((sumaDocMN.Value - sumaDocMNBaja.Value + doc.DiferenciaDeCambio.Value), 1) == 0;
                        }                        
                        // The document is kept when it is open, or when it is settled and
                        // pMostrarCancelados is set. A settled document is otherwise dropped.
                        if ((!b2) || ((b2) && (pMostrarCancelados)))
                        {
                            listaDoc.Add(doc);
                        }
                    }
                    // A code change also flushes the previous Inventario, but only if at least one
                    // of its documents passed the settled filter. Codes left with no documents
                    // disappear from the result.
                    if (codigoActual != codigoAnterior)
                    {
                        if (inventario != null && listaDoc.Count() != 0)
                        {
                            inventario.Documentos = listaDoc.ToArray();
                            inventarios.Add(inventario);
                        }
                        inventario = new Inventario();
                        listaDoc = new List<Documento>();
                        inventario.Rubro = pRubro;
                        inventario.SignoRubro = pSignoRubro.ToString();
                        bool existeCod = true;
                        // Rubro and code names are looked up once per code. When a lookup returns
                        // null, the matching names stay unset on the Inventario.
                        DBRubro rubro = entidades.GetRubro(pRubro, pConnectionClass, 
                                                           pDatosLlamada, out existeCod);
                        if (rubro != null)
                        {                        
                            inventario.NombreRubro = rubro.Nombre.Value;
                            inventario.MonedaRubro = rubro.Moneda.Value;
                        }
                        DBCodigo codigo = entidades.GetCodigo(codigoActual, pConnectionClass, 
                                                              pDatosLlamada, out existeCod);
                        if (codigo != null)
                        {
                            inventario.NombreCodigo = codigo.Nombre.Value;
                        }
                        inventario.Codigo = codigoActual;
                        // From here on codigoAnterior holds the current row's code. The calls
                        // below rely on this when they pass codigoAnterior.
                        codigoAnterior = codigoActual;
                    }
                    doc = new Documento();
                    listaVto = new List<Vencimiento>();
                    sumaDocMN = 0;
                    sumaDocMR = 0;
                    sumaDocMNBaja = 0;
                    sumaDocMRBaja = 0; 
                    // Document number and reference come from the first row of the document. The
                    // reference can later be replaced by a payment on account.
                    doc.NumeroDocumento = Utils.Util.GetLong(reader, "documento");
                    doc.Referencia = Utils.Util.GetStr(reader, "refe", true);
                    documentoAnterior = documentoActual;
                }
                // Each row is one due date of the current document. Its Alta and Baja sums start
                // at 0 so that the += below have a value to add to.
                Vencimiento vto = new Vencimiento();
                vto.RegistroVencimiento.Alta.SumaMN = 0;
                vto.RegistroVencimiento.Alta.SumaMR = 0;
                vto.RegistroVencimiento.Baja.SumaMN = 0;
                vto.RegistroVencimiento.Baja.SumaMR = 0;
                vto.FechaVencimiento = Utils.Util.GetDateTimeNull(reader, "fvto");                
                DateTime fechaAlta = Utils.Util.GetDateTime(reader, "fechaalta");
                DateTime fechaBaja = Utils.Util.GetDateTime(reader, "fechabaja");
                // The maxima run across all rows of the document so far, so a later due date can
                // inherit an earlier row's date.
                if (maxFechaAlta < fechaAlta)
                {
                    maxFechaAlta = fechaAlta;
                }
                if (maxFechaBaja < fechaBaja)
                {
                    maxFechaBaja = fechaBaja;
                }

                List<AltaDoc> altadocs = new List<AltaDoc>();
                // Entries are looked up only for rows with a due date. A row without one keeps
                // Alta sums of 0.
                if (vto.FechaVencimiento != null)
                {
                    altadocs = GetAltaDocVencimiento(pRubro, codigoAnterior, doc.NumeroDocumento, vto.FechaVencimiento.Value, pFecha, pConnectionClass);                
                }
                DateTime fechaMenorAltaDoc = DateTime.MaxValue;
                Transaccion transaccionAltaDoc = new Transaccion();                
                // The asiento of the last entry read is copied to the document. The transaction
                // comes from the earliest-dated entry met, and stays unchanged when that entry has
                // no invoice.
                foreach (AltaDoc altadoc in altadocs)
                {
                    vto.RegistroVencimiento.Alta.SumaMN += altadoc.ImporteMN;
                    vto.RegistroVencimiento.Alta.SumaMR += altadoc.ImporteME;
                    doc.Asiento.Lote = altadoc.Asiento.Lote;
                    doc.Asiento.Numero = altadoc.Asiento.Numero;
                    doc.Asiento.Fecha = altadoc.Asiento.Fecha;
                    if (altadoc.Fecha < fechaMenorAltaDoc)
                    {
                        if (altadoc.Transaccion != null)
                        {
                            transaccionAltaDoc.Fecha = altadoc.Transaccion.Fecha;
                            transaccionAltaDoc.Numero = altadoc.Transaccion.Numero;
                            transaccionAltaDoc.TipoDoc = altadoc.Transaccion.TipoDoc;
                        }
                        fechaMenorAltaDoc = altadoc.Fecha;
                    }                                            
                }
                // doc.Transaccion is rewritten for every due-date row, so the last row decides it.
                // With no entries, the empty fields of a fresh Transaccion are copied.
                doc.Transaccion.Fecha = transaccionAltaDoc.Fecha;
                doc.Transaccion.Numero = transaccionAltaDoc.Numero;
                doc.Transaccion.TipoDoc = transaccionAltaDoc.TipoDoc;

                List<Pago> pagos = new List<Pago>();
                // Payments are fetched unless fechabaja is exactly 1 January of year 1000.
                if (fechaBaja.Year != 1000 || fechaBaja.Month != 1 || fechaBaja.Day != 1)
                {
                    pagos = GetPagosVencimiento(pRubro, codigoAnterior, doc.NumeroDocumento, 
                                                vto.FechaVencimiento, pFecha, pConnectionClass.OdbcConn);
                }
                foreach (Pago pago in pagos)
                {
                    // A payment with no assigned due date takes over the document's asiento and
                    // transaction. The document's reference is then re-read from mayor using that
                    // asiento.
                    if (pago.FechaVencimiento == null)
                    {
                        doc.Asiento.Lote = pago.Asiento.Lote;
                        doc.Asiento.Numero = pago.Asiento.Numero;
                        doc.Asiento.Fecha = pago.Asiento.Fecha;
                        doc.Transaccion.Fecha = pago.Transaccion.Fecha;
                        doc.Transaccion.Numero = pago.Transaccion.Numero;
                        doc.Transaccion.TipoDoc = pago.Transaccion.TipoDoc;
                        doc.Referencia = GetReferenciaPagoACuenta(pRubro, codigoAnterior, doc, pConnectionClass);
                    }
                    // Every payment, whether on account or assigned, adds to this due date's Baja
                    // sums.
                    vto.RegistroVencimiento.Baja.SumaMN += pago.ImporteMN;
                    vto.RegistroVencimiento.Baja.SumaMR += pago.ImporteME;
                }

                // Nulling the MN sums makes the document MN totals null through lifted addition:
                // for example, 0 + null gives null, and the total stays null for the rest of the
                // document. The settled check then reads only the MR totals.
                if (pSoloMonedaRubro)
                {
                    vto.RegistroVencimiento.Alta.SumaMN = null;
                    vto.RegistroVencimiento.Baja.SumaMN = null;
                }

                sumaDocMN += vto.RegistroVencimiento.Alta.SumaMN;
                sumaDocMR += vto.RegistroVencimiento.Alta.SumaMR;
                sumaDocMNBaja += vto.RegistroVencimiento.Baja.SumaMN;
                sumaDocMRBaja += vto.RegistroVencimiento.Baja.SumaMR;                
                // These are the running maxima for the document so far, not values specific to
                // this due date.
                vto.RegistroVencimiento.Alta.UltimoMovimiento = maxFechaAlta;
                vto.RegistroVencimiento.Baja.UltimoMovimiento = maxFechaBaja;
                listaVto.Add(vto);
            }
            reader.Dispose();
            cmd.Dispose();
            // The last document never meets a key change, so it is closed here with the same steps
            // as inside the loop. Both copies must be changed together.
            if (doc != null)
            {           
                doc.Vencimientos = listaVto;
                doc.RegistroDocumento.Alta.SumaMN = sumaDocMN;
                doc.RegistroDocumento.Alta.SumaMR = sumaDocMR;
                doc.RegistroDocumento.Alta.UltimoMovimiento = maxFechaAlta;
                doc.RegistroDocumento.Baja.SumaMN = sumaDocMNBaja;
                doc.RegistroDocumento.Baja.SumaMR = sumaDocMRBaja;
                doc.RegistroDocumento.Baja.UltimoMovimiento = maxFechaBaja;
                maxFechaAlta = DateTime.MinValue;
                maxFechaBaja = DateTime.MinValue;
                bool b = false;
                if (pSoloMonedaRubro)
                {
                    b = Math.Round(sumaDocMR.Value - sumaDocMRBaja.Value, 1) == 0;
                }
                else
                {
                    doc.DiferenciaDeCambio = GetDiferenciaDeCambio(pRubro, codigoAnterior,
                                                                   pFecha, 
                                                                   doc.NumeroDocumento,
                                                                   pConnectionClass);
                    b = Math.Round((sumaDocMN.Value - sumaDocMNBaja.Value + doc.DiferenciaDeCambio.Value), 1) == 0;
                }                
                if ((!b)||((b)&&(pMostrarCancelados)))
                {
                    listaDoc.Add(doc);
                }
            }
            // The last Inventario is flushed under the same rule: it is added only if it kept at
            // least one document.
            if (inventario != null && listaDoc.Count() != 0)
            {
                inventario.Documentos = listaDoc.ToArray();
                inventarios.Add(inventario);
            }
            return inventarios;
        }

        /// <summary>
        /// Reads payments for a rubro and codigo whose fecha passes the Mayor comparison against
        /// pFecha, together with the invoice header fields. The INNER JOIN drops payments that have
        /// no matching header. ExecuteReader needs the connection to be open already.
        /// </summary>
        public List<Pago> GetPagosAsignados_ACuentas(string pRubro, string pCodigo, long pDocumento, DateTime pFecha, 
                                                     ConnectionClass pConnectionClass)
        {
            List<Pago> pagos = new List<Pago>();
            string tablaPagos = "pagos";
            string tablaFacCab = "facturas_cabezal";
            string sql = "SELECT *, " + tablaFacCab + ".fecha fechaFac, " + tablaFacCab + ".tipodoc tipoDocFac, " +
                         tablaFacCab + ".numero numeroFac FROM " + tablaPagos +
                         " INNER JOIN " + tablaFacCab + " ON " + tablaFacCab + ".asiento = " + tablaPagos +
                         ".asiento AND " + tablaFacCab + ".lote = " + tablaPagos + ".lote AND " + tablaFacCab + ".fechaasto = " +
                         tablaPagos + ".fecha ";

            OdbcCommand cmd = new OdbcCommand();
            ParamValue paramValue = new ParamValue() { Name = "rubro", StrValue = pRubro, 
                                                       Tipo = typeof(string), Value = pRubro };
            ParamValue paramValue2 = new ParamValue()
            { Name = "codigo", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, paramValue2, false);
            // There is a single '?' in the final WHERE, so binding the one @fecha parameter by
            // position is straightforward.
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, null);                        
            paramValue = new ParamValue() 
            { 
                Name = "fecha", StrValue = "?", Tipo = typeof(int), 
                Value = pFecha, Operador = OperadoresLogicos.Mayor 
            };
            OdbcParameter odbcParameter = new OdbcParameter("@fecha", OdbcType.Date);
            odbcParameter.Value = pFecha;
            cmd.Parameters.Add(odbcParameter);
            oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaPagos, paramValue, null, false);
            oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery3, oQuery1);
            if (!String.IsNullOrEmpty(oQuery3))
            {
                sql += " WHERE " + oQuery3;
            }

            cmd.CommandText = sql;
            cmd.Connection = pConnectionClass.OdbcConn;
            OdbcDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                Pago pago = new Pago();
                pago.ImporteME = Utils.Util.GetDouble(reader, "impme");
                pago.ImporteMN = Utils.Util.GetDouble(reader, "impmn");
                pago.Recibo = Utils.Util.GetLong(reader, "recibo");
                pago.FechaPago = Utils.Util.GetDateTime(reader, "fecha");
                pago.FechaVencimiento = Utils.Util.GetDateTimeNull(reader, "fvtoasig");
                pago.FechaValor = Utils.Util.GetDateTime(reader, "fvalor");                
                pago.Asiento.Fecha = Utils.Util.GetDateTime(reader, "fecha");
                // Lote and the invoice text fields are read with the extra true flag of GetStr, as
                // in the other reader-based methods.
                pago.Asiento.Lote = Utils.Util.GetStr(reader, "lote", true);
                pago.Asiento.Numero = Utils.Util.GetDouble(reader, "asiento");                
                pago.Transaccion.Fecha = Utils.Util.GetDateTime(reader, "fechaFac");
                pago.Transaccion.Numero = Utils.Util.GetStr(reader, "numeroFac", true);
                pago.Transaccion.TipoDoc = Utils.Util.GetStr(reader, "tipoDocFac", true);
                pagos.Add(pago);
            }

            reader.Dispose();
            cmd.Dispose();
            return pagos;
        }

        /// <summary>
        /// Returns rubro/codigo pairs from documentos rows whose rubrolv is in pRubros and whose
        /// documentolv equals pDocumento. The filter uses the lv columns, while the pairs come from
        /// the plain rubro and codigo columns. One pair is added per row, and duplicates are kept.
        /// </summary>
        public List<Utils.RubroCodigo> GetRubrosCodigosDocumentos(List<string> pRubros, long pDocumento, 
                                                                  ConnectionClass pConnectionClass)
        {
            List<Utils.RubroCodigo> rubrosCodigos = new List<Utils.RubroCodigo>();
            string tablaDocs = "documentos";
            string sql = "SELECT * FROM " + tablaDocs;

            OdbcCommand cmd = new OdbcCommand();
            // The In operator receives the list itself as Value. No ODBC parameter is bound, so
            // the command carries none.
            ParamValue paramValue = new ParamValue() { Name = "rubrolv", StrValue = " ", 
                                                       Tipo = typeof(string), Value = pRubros, Operador = OperadoresLogicos.In };
            ParamValue paramValue2 = new ParamValue()
            { Name = "documentolv", StrValue = pDocumento.ToString(), Tipo = typeof(long), Value = pDocumento };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaDocs, paramValue, paramValue2, false);
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, null);
            if (!String.IsNullOrEmpty(oQuery3))
            {
                sql += " WHERE " + oQuery3;
            }
            cmd.CommandText = sql;
            cmd.Connection = pConnectionClass.OdbcConn;
            OdbcDataReader reader = cmd.ExecuteReader();
            
            while (reader.Read())
            {
                string rubro = Utils.Util.GetStr(reader, "rubro", true);
                string codigo = Utils.Util.GetStr(reader, "codigo", true);
                RubroCodigo rubrocodigo = new RubroCodigo(rubro, codigo);                
                rubrosCodigos.Add(rubrocodigo);
            }
            reader.Dispose();
            cmd.Dispose();
            return rubrosCodigos;
        }

        /// <summary>
        /// Lists the rubro of every documentos row with the given codigo and documento, one entry
        /// per row in reader order. The list is empty when no row matches, and the connection must
        /// already be open.
        /// </summary>
        public List<string> GetRubroDocumentos(string pCodigo, long pDocumento,
                                                                  ConnectionClass pConnectionClass)
        {
            List<string> rubros = new List<string>();
            string tablaDocs = "documentos";
            string sql = "SELECT * FROM " + tablaDocs;
            OdbcCommand cmd = new OdbcCommand();
            ParamValue paramValue = new ParamValue() { Name = "codigo", StrValue = pCodigo,
                                                       Tipo = typeof(string), Value = pCodigo };
            ParamValue paramValue2 = new ParamValue()
            { Name = "documento", StrValue = pDocumento.ToString(), Tipo = typeof(long), Value = pDocumento };
            string oQuery1 = gUtilQuery.ConcatParameterWithAnd(tablaDocs, paramValue, paramValue2, false);
            string oQuery3 = gUtilQuery.ConcatStrWithAnd(oQuery1, null);
            if (!String.IsNullOrEmpty(oQuery3))
            {
                sql += " WHERE " + oQuery3;
            }
            cmd.CommandText = sql;
            cmd.Connection = pConnectionClass.OdbcConn;
            OdbcDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                string rubro = Utils.Util.GetStr(reader, "rubro", true);                
                rubros.Add(rubro);
            }
            reader.Dispose();
            cmd.Dispose();
            return rubros;
        }
    }
}
