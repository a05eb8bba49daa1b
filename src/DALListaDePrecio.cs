/*
 * Reads price-list prices, supplier prices, units, currencies, unit conversion factors and
 * exchange rates for articles over an ODBC connection. Before querying, each public lookup asks
 * the shared validation component whether the caller may read the article and, where relevant, the
 * price list, and reports the outcome through the out tuple. Only then does it build a SELECT with
 * UtilQueries, run it, and read the first row or every row. Most methods store their command in
 * the same field, so it always holds the latest one. ObtenerPreciosArticulo calls
 * ObtenerTipoCambio for each row whose currency differs from the requested one, and converts the
 * price into that currency.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Collections.Generic;
using Utils;
using DALDataObject;
using UtilQuery;

namespace DALDataObjectEspecificos
{
    /// <summary>
    /// Every query runs on the caller's open connection (pConnectionClass.OdbcConn); the class
    /// never opens or closes that connection itself.
    /// </summary>
    public class DALListaDePrecio
    {
        /// <summary>
        /// Builds WHERE fragments from ParamValue descriptions; every query builder in this class
        /// depends on it.
        /// </summary>
        UtilQueries m_utilQuery;
        /// <summary>
        /// Shared by most methods, and each one assigns a new command before executing it. Its
        /// value after a call is whatever the last query used.
        /// </summary>
        OdbcCommand l_command;
        /// <summary>
        /// Assigned only by InicializarConexion and disposed only by CerrarConexiones; the public
        /// methods read through local readers of the same name.
        /// </summary>
        OdbcDataReader l_reader;
        /// <summary>
        /// Obtained per database type, and used by every permission check before a query runs.
        /// </summary>
        private ComponenteValidacion gComponenteValidacion;

        /// <summary>
        /// The database type selects which validation instance is used; the connection itself
        /// arrives later with each call.
        /// </summary>
        public DALListaDePrecio(DALDataObject.TipoBD pTipoBD)
        {
            m_utilQuery = new UtilQueries();
            gComponenteValidacion = ComponenteValidacion.GetInstance(pTipoBD);
        }

        /// <summary>
        /// Executes whatever command l_command already holds and keeps the reader in the field.
        /// l_command must be assigned before the call, and pOrigen and pQuery do not take part.
        /// </summary>
        private OdbcDataReader InicializarConexion(string pOrigen, string pQuery)
        {
            l_reader = l_command.ExecuteReader();
            return l_reader;
        }

        /// <summary>
        /// Disposes the command first and then the reader held in the fields. Both must have been
        /// assigned, or the call fails on null.
        /// </summary>
        private void CerrarConexiones()
        {
            l_command.Dispose();
            l_reader.Dispose();
        }

        /// <summary>
        /// Returns one Hashtable per matching price row for the given articles in one price list.
        /// When either permission check fails, it returns an empty list and the denied entity name
        /// in pPermiso.
        /// </summary>
        public List<Hashtable> ObtenerPrecioListaArticulo(List<string> pArticulos, string pListaPrecio, bool pPrecioAnterior, 
            ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            List<Hashtable> l_retorno = new List<Hashtable>();
            // Permission defaults to granted. Only the first failing check replaces it, so the
            // price list is checked only after the articles pass.
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulos, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pListaPrecio, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("LISTAPRE", false);
            }
            else
            {
                // On MySql and SQLite, lists of 700 or more articles are queried in batches of
                // 700. For 1500 articles that means three queries of 700, 700 and 100 rows, and
                // their rows are appended to the same result in order. Lists of 699 or fewer, and
                // every list on other database types, go in a single query.
                if ((pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.MySql || pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.SQLite) && pArticulos.Count >= 700)
                {
                    // Works on a copy, because RemoveRange below shrinks the list after each batch
                    // and the caller's list must stay intact.
                    List<string> l_articulosAux = new List<string>(pArticulos);
                    while (l_articulosAux.Count > 0)
                    {
                        // Takes 700 items when more than 699 remain, otherwise the rest. For 100
                        // remaining it takes 100, so the loop ends once the copy is empty.
                        List<string> l_articulosTratados = l_articulosAux.GetRange(0, (l_articulosAux.Count > 699) ? 700 : l_articulosAux.Count);

                        string l_query = ObtenerQueryListaPrecioArticulo(l_articulosTratados, pListaPrecio, null);
                        l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                        OdbcDataReader l_reader = l_command.ExecuteReader();
                        // Each batch appends to l_retorno instead of replacing it, so the final
                        // list holds the rows of all batches.
                        AgregarEnLista(l_reader, pPrecioAnterior, l_retorno);
                        l_reader.Dispose();
                        l_command.Dispose();
                        // Removes exactly the count taken above, so no article is queried twice or
                        // skipped.
                        l_articulosAux.RemoveRange(0, (l_articulosAux.Count > 699) ? 700 : l_articulosAux.Count);
                    }
                }
                else
                {
                    // An empty article list runs no query and returns an empty list.
                    if (pArticulos.Count > 0)
                    {
                        string l_query = ObtenerQueryListaPrecioArticulo(pArticulos, pListaPrecio, null);
                        l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                        OdbcDataReader l_reader = l_command.ExecuteReader();
                        AgregarEnLista(l_reader, pPrecioAnterior, l_retorno);
                        l_reader.Dispose();
                        l_command.Dispose();
                    }
                }
            }
            return l_retorno;
        }

        /// <summary>
        /// Turns each reader row into a Hashtable and appends it to pResultado. Reading continues
        /// until Read returns false, so an empty reader adds nothing.
        /// </summary>
        private void AgregarEnLista(OdbcDataReader pDataReader, bool pPrecioAnterior, List<Hashtable> pResultado)
        {
            while (pDataReader.Read())
            {
                Hashtable l_fila = new Hashtable();
                // The "precio" key holds the previous price when pPrecioAnterior is true and the
                // current price otherwise. Both prices are still stored separately under
                // precioactual and precioant.
                if (pPrecioAnterior)
                {
                    l_fila.Add("precio", Util.GetDouble(pDataReader, "PrecioAnt"));
                }
                else
                {
                    l_fila.Add("precio", Util.GetDouble(pDataReader, "PrecioAct"));
                }
                l_fila.Add("moneda", Util.GetStr(pDataReader, "Moneda", true));
                l_fila.Add("fecha", Util.GetDateTimeNull(pDataReader, "Fecha"));
                l_fila.Add("precioactual", Util.GetDouble(pDataReader, "PrecioAct"));
                l_fila.Add("precioant", Util.GetDouble(pDataReader, "PrecioAnt"));
                l_fila.Add("articulo", Util.GetStr(pDataReader, "articulo", true));
                l_fila.Add("unidad", Util.GetStr(pDataReader, "unidad", true));
                pResultado.Add(l_fila);
                
            }
        }

        /// <summary>
        /// Returns the unit of the first price row for one article in one price list, with trailing
        /// spaces trimmed. It returns an empty string when permission is denied or no row matches.
        /// </summary>
        public string ObtenerUnidadListaArticulo(string pArticulo, string pListaPrecio, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            string l_retorno = "";
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pListaPrecio, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("LISTAPRE", false);
            }
            else
            {
                // Reuses the list query with a one-item list and no currency, so only the article
                // and list conditions take part.
                string l_query = ObtenerQueryListaPrecioArticulo(new List<string> { pArticulo }, pListaPrecio, null);
                l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                OdbcDataReader l_reader = l_command.ExecuteReader();
                // Only the first row is read. Any other rows for the same article and list are
                // ignored.
                if (l_reader.Read())
                {
                    l_retorno = Convert.ToString(l_reader["Unidad"]).TrimEnd();
                }

                l_reader.Dispose();
                l_command.Dispose();
            }
            return l_retorno;
        }

        /// <summary>
        /// Returns the date of the first matching price row for one article and list.
        /// </summary>
        public DateTime ObtenerFechaVigenciaListaPrecio(string pArticulo, string pListaPrecio, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            // Starts at DateTime.MinValue, which is returned unchanged when permission is denied
            // or no row matches.
            DateTime l_retorno = new DateTime();
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pListaPrecio, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("LISTAPRE", false);
            }
            else
            {
                string l_query = ObtenerQueryListaPrecioArticulo(new List<string> { pArticulo }, pListaPrecio, null);
                l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                OdbcDataReader l_reader = l_command.ExecuteReader();
                if (l_reader.Read())
                {
                    // Convert.ToDateTime throws on a DBNull column, so a row without a date raises
                    // an exception instead of returning the default.
                    l_retorno = Convert.ToDateTime(l_reader["Fecha"]);
                }

                l_reader.Dispose();
                l_command.Dispose();
            }
            return l_retorno;
        }


        /// <summary>
        /// Returns the base price (PrecBase) of the first supplier row matching the article,
        /// supplier and currency. Only the article permission is checked here, and the result is 0
        /// when it is denied or nothing matches.
        /// </summary>
        public double ObtenerPrecioArticuloProveedor(string pArticulo, string pProveedor, string pMoneda, ConnectionUtils.ConnectionClass pConnectionClass, PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            double l_retorno = 0;
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else
            {
                // Unlike the date and unit lookups, this one passes pMoneda, so the currency takes
                // part in the supplier query.
                string l_query = ObtenerQueryPrecioArticuloProveedor(pArticulo, pProveedor, pMoneda);
                l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                OdbcDataReader l_reader = l_command.ExecuteReader();
                if (l_reader.Read())
                {
                    l_retorno = Convert.ToDouble(l_reader["PrecBase"]);
                }

                l_reader.Dispose();
                l_command.Dispose();
            }
            return l_retorno;
        }

        /// <summary>
        /// Returns FechaBase of the first supplier row for the article and supplier, with no
        /// currency passed to the query.
        /// </summary>
        public DateTime ObtenerFechaVigenciaPrecioArticuloProveedor(string pArticulo, string pProveedor, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            DateTime l_retorno = new DateTime();
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else
            {
                string l_query = ObtenerQueryPrecioArticuloProveedor(pArticulo, pProveedor, null);
                l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
                OdbcDataReader l_reader = l_command.ExecuteReader();
                if (l_reader.Read())
                {
                    l_retorno = Convert.ToDateTime(l_reader["FechaBase"]);
                }

                l_reader.Dispose();
                l_command.Dispose();
            }
            return l_retorno;
        }

        /// <summary>
        /// Returns the trimmed Unidades column of the first supplier row for the article and
        /// supplier. The result is an empty string when the article permission is denied or nothing
        /// matches.
        /// </summary>
        public string ObtenerUnidadArticuloProveedor(string pArticulo, string pProveedor, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            string l_retorno = "";
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            // Returns early after a denial, so no query runs when the permission check fails.
            if (!pPermiso.Item2)
            {
                return l_retorno;
            }
            string l_query = ObtenerQueryPrecioArticuloProveedor(pArticulo, pProveedor, null);
            l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
            OdbcDataReader l_reader = l_command.ExecuteReader();
            if (l_reader.Read())
            {
                l_retorno = Convert.ToString(l_reader["Unidades"]).TrimEnd();
            }

            l_reader.Dispose();
            l_command.Dispose();
            return l_retorno;
        }

        /// <summary>
        /// Returns the trimmed currency of the first price row for one article in one list. After
        /// either permission denial it returns an empty string early.
        /// </summary>
        public string ObtenerMonedaArticuloListaPrecio(string pArticulo, string pListaPrecio, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            string l_retorno = "";
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pListaPrecio, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("LISTAPRE", false);
            }
            if (!pPermiso.Item2)
            {
                return l_retorno;
            }
            // Passes an empty string rather than null as the currency; UtilQueries decides how
            // that value shapes the condition.
            string l_query = ObtenerQueryListaPrecioArticulo(new List<string> { pArticulo }, pListaPrecio, "");
            l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
            OdbcDataReader l_reader = l_command.ExecuteReader();
            if (l_reader.Read())
            {
                l_retorno = Convert.ToString(l_reader["Moneda"]).TrimEnd();
            }

            l_reader.Dispose();
            l_command.Dispose();
            return l_retorno;
        }

        /// <summary>
        /// Returns the Conver factor of the articulos_unids row matching the article and unit.
        /// </summary>
        public double ObtenerFactorConversionUnidad(string pArticulo, string pUnidad, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            // Defaults to 1, so a denied permission or a missing row yields a neutral factor
            // instead of 0.
            double l_retorno = 1;
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            if (!pPermiso.Item2)
            {
                return l_retorno;
            }
            string l_tabla = "articulos_unids";
            string l_query = "SELECT * FROM " + l_tabla + " WHERE ";
           
            ParamValue param1 = new ParamValue { Name = "articulo", StrValue = pArticulo, Tipo = typeof(string), Value = pArticulo };
            ParamValue param2 = new ParamValue { Name = "unidad", StrValue = pUnidad, Tipo = typeof(string), Value = pUnidad };
            // Builds the article and unit conditions together, against the articulos_unids table
            // name.
            string l_aux = m_utilQuery.ConcatParameterWithAnd(l_tabla, param1, param2, false);
            string l_where = m_utilQuery.ConcatStrWithAnd(l_aux, null);
            l_query += l_where;
            l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
            OdbcDataReader l_reader = l_command.ExecuteReader();
            if (l_reader.Read())
            {
                l_retorno = Convert.ToDouble(l_reader["Conver"]);
            }

            l_reader.Dispose();
            l_command.Dispose();
            return l_retorno;
        }

        /// <summary>
        /// Obtiene el tipo de cambio en la fecha
        /// </summary>
        /// <param name="pMoneda"> Moneda sobre las que se comparará.</param>
        /// <returns>Tipo de cambio de la moneda.</returns>
        public double ObtenerTipoCambio(string pMoneda, ConnectionUtils.ConnectionClass pConnectionClass)
        {
            // The outer query picks the rate whose date equals the latest date found by the
            // subquery for the same currency. That yields the most recent rate that meets the date
            // condition added below.
            string l_query = "SELECT Tipo_cambio1.tipocambio FROM tipo_cambio Tipo_cambio1 WHERE Tipo_cambio1.moneda = ?";
            // The subquery's parenthesis is left open here and closed by the ")" appended to the
            // date fragment.
            l_query += " AND Tipo_cambio1.fecha = (SELECT MAX(Tipo_cambio2.fecha) FROM tipo_cambio Tipo_cambio2 WHERE Tipo_cambio2.moneda = ? ";
            // The date is today's date as a yyyy-MM-dd string, compared with the IgualOMenor
            // operator. A rate dated after today is therefore not taken by MAX.
            ParamValue param = new ParamValue { Name = "fecha", StrValue = DateTime.Now.ToString("yyyy-MM-dd"), Tipo = typeof(string), Value = DateTime.Now.ToString("yyyy-MM-dd"), Operador = PSIGContracts.OperadoresLogicos.IgualOMenor };
            string l_aux = m_utilQuery.ConcatParameterWithAnd("Tipo_cambio2", param, null, false) + ")";
            string l_where = m_utilQuery.ConcatStrWithAnd(l_query, l_aux);
            l_command = new OdbcCommand(l_where, pConnectionClass.OdbcConn);
            // ODBC binds "?" markers by position, not by name. These two values fill the outer and
            // the subquery currency markers in the order they are added, and a null currency is
            // sent as an empty string.
            l_command.Parameters.AddWithValue("@moneda1", pMoneda ?? "");
            l_command.Parameters.AddWithValue("@moneda2", pMoneda ?? "");
            OdbcDataReader l_reader = l_command.ExecuteReader();
            // Stays 0 when no row matches, which ObtenerPreciosArticulo treats as "no rate".
            double l_tipoCambio = 0;
            if (l_reader.Read())
            {
                try
                {
                    // A value that cannot become a double, such as DBNull, reaches the catch. The
                    // catch disposes the reader and command before throwing, because the dispose
                    // calls below are skipped.
                    l_tipoCambio = Convert.ToDouble(l_reader["tipocambio"]);
                }
                catch (Exception)
                {
                    l_reader.Dispose();
                    l_command.Dispose();
                    throw new Exception("El ultimo tipo de cambio para la moneda " + pMoneda + " no esta cargado correctamente, por favor verifique");
                }
            }

            l_reader.Dispose();
            l_command.Dispose();
            return l_tipoCambio;
        }

        /// <summary>
        /// Obtiene el tipo de cambio en la fecha
        /// </summary>
        /// <param name="pMoneda"> Moneda sobre las que se comparará.</param>
        /// <param name="pFecha"> Fecha sobre la que se quiere obtener el tipo de cambio.</param>
        /// <returns>Tipo de cambio de la moneda.</returns>
        public double ObtenerTipoCambio(string pMoneda, DateTime pFecha, ConnectionUtils.ConnectionClass pConnectionClass)
        {
            // Same query as the overload above. The only difference is that the date limit comes
            // from pFecha instead of today.
            string l_query = "SELECT Tipo_cambio1.tipocambio FROM tipo_cambio Tipo_cambio1 WHERE Tipo_cambio1.moneda = ?";
            l_query += " AND Tipo_cambio1.fecha = (SELECT MAX(Tipo_cambio2.fecha) FROM tipo_cambio Tipo_cambio2 WHERE Tipo_cambio2.moneda = ? ";
            // Formatting as yyyy-MM-dd drops the time part, so any time on pFecha's day gives the
            // same limit.
            ParamValue param = new ParamValue { Name = "fecha", StrValue = pFecha.ToString("yyyy-MM-dd"), Tipo = typeof(string), Value = pFecha.ToString("yyyy-MM-dd"), Operador = PSIGContracts.OperadoresLogicos.IgualOMenor };
            string l_aux = m_utilQuery.ConcatParameterWithAnd("Tipo_cambio2", param, null, false) + ")";
            string l_where = m_utilQuery.ConcatStrWithAnd(l_query, l_aux);
            l_command = new OdbcCommand(l_where, pConnectionClass.OdbcConn);
            l_command.Parameters.AddWithValue("@moneda1", pMoneda ?? "");
            l_command.Parameters.AddWithValue("@moneda2", pMoneda ?? "");
            OdbcDataReader l_reader = l_command.ExecuteReader();
            double l_tipoCambio = 0;
            if (l_reader.Read())
            {
                try
                {
                    l_tipoCambio = Convert.ToDouble(l_reader["tipocambio"]);
                }
                catch (Exception)
                {
                    l_reader.Dispose();
                    l_command.Dispose();
                    // Rethrows as a plain Exception naming the currency, and the original
                    // conversion error is not kept.
                    throw new Exception("El ultimo tipo de cambio para la moneda " + pMoneda + " no esta cargado correctamente, por favor verifique");
                }
            }

            l_reader.Dispose();
            l_command.Dispose();
            return l_tipoCambio;
        }

        /// <summary>
        /// Builds SELECT * on articulo_precio, filtered by article membership in pArticulos, the
        /// price list and the currency.
        /// </summary>
        private string ObtenerQueryListaPrecioArticulo(List<string> pArticulos, string pListaPrecio, string pMoneda)
        {
            string l_tabla = "articulo_precio";
            string l_query = "SELECT * FROM " + l_tabla + " WHERE ";
            // The whole article list is the Value, and the EnLista operator turns it into a list
            // condition. StrValue is only a single space here.
            ParamValue param1 = new ParamValue { Name = "articulo", StrValue = " ", Tipo = typeof(System.String), 
                                                 Value = pArticulos, Operador = PSIGContracts.OperadoresLogicos.EnLista};
            ParamValue param2 = new ParamValue { Name = "lista", StrValue = pListaPrecio, Tipo = typeof(string), Value = pListaPrecio };
            ParamValue param3 = new ParamValue { Name = "moneda", StrValue = pMoneda, Tipo = typeof(string), Value = pMoneda };
            string l_aux = m_utilQuery.ConcatParameterWithAnd(l_tabla, param1, param2, false);
            // The currency condition is built on its own and then joined with AND to the article
            // and list conditions.
            string l_aux2 = m_utilQuery.ConcatParameterWithAnd(l_tabla, param3, null, false);
            string l_where = m_utilQuery.ConcatStrWithAnd(l_aux, l_aux2);
            return l_query + l_where;
        }

        /// <summary>
        /// Builds SELECT * on articulo_proveedor, filtered by article, supplier and currency, and
        /// joins the conditions the same way as the price-list query.
        /// </summary>
        private string ObtenerQueryPrecioArticuloProveedor(string pArticulo, string pProveedor, string pMoneda)
        {
            string l_tabla = "articulo_proveedor";
            string l_query = "SELECT * FROM " + l_tabla + " WHERE ";
            ParamValue param1 = new ParamValue { Name = "articulo", StrValue = pArticulo, Tipo = typeof(string), Value = pArticulo };
            ParamValue param2 = new ParamValue { Name = "proveedor", StrValue = pProveedor, Tipo = typeof(string), Value = pProveedor };
            ParamValue param3 = new ParamValue { Name = "moneda", StrValue = pMoneda, Tipo = typeof(string), Value = pMoneda };
            string l_aux = m_utilQuery.ConcatParameterWithAnd(l_tabla, param1, param2, false);
            string l_aux2 = m_utilQuery.ConcatParameterWithAnd(l_tabla, param3, null, false);
            string l_where = m_utilQuery.ConcatStrWithAnd(l_aux, l_aux2);
            return l_query + l_where;
        }

        /// <summary>
        /// Returns the dated prices of one article in one list, converted into pMoneda. Rows are
        /// read in date order, and a row earlier than the first entry's date overwrites that entry
        /// instead of being appended.
        /// </summary>
        public List<Hashtable> ObtenerPreciosArticulo(string pArticulo, string pLista, string pMoneda, DateTime pFechaDesde, ConnectionUtils.ConnectionClass pConnectionClass,
            PSIGContracts.DatosLlamada pDatosLlamada, out Tuple<string, bool> pPermiso)
        {
            List<Hashtable> l_retorno = new List<Hashtable>();
            pPermiso = new Tuple<string, bool>("ARTICULO", true);
            if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("ARTICULO", false);
            }
            else if (!gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pLista, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                pPermiso = new Tuple<string, bool>("LISTAPRE", false);
            }
            // Both permission denials end here with an empty list, after pPermiso has been set.
            if (!pPermiso.Item2)
            {
                return l_retorno;
            }
            string l_tabla = "lprefcha";
            string l_query = "SELECT * FROM " + l_tabla + " WHERE ";

            ParamValue param1 = new ParamValue { Name = "articulo", StrValue = pArticulo, Tipo = typeof(string), Value = pArticulo };
            ParamValue param2 = new ParamValue { Name = "lista", StrValue = pLista, Tipo = typeof(string), Value = pLista };
            string l_aux = m_utilQuery.ConcatParameterWithAnd(l_tabla, param1, param2, false);
            l_query += l_aux;
            // Sorting by date is what the overwrite rule further down depends on.
            l_query += " ORDER BY fecha";
            // Own command: ObtenerTipoCambio, called in the loop, replaces the l_command field.
            using OdbcCommand l_command = new OdbcCommand(l_query, pConnectionClass.OdbcConn);
            using OdbcDataReader l_reader = l_command.ExecuteReader();

            while (l_reader.Read())
            {
                DateTime l_fecha;
                // On MySql and SQLite the date column is read as an integer and converted by
                // Util.FromIntToDateTime; other database types read it as a DateTime directly.
                if (pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.MySql || pConnectionClass.TipoBaseDatos == DALDataObject.TipoBD.SQLite)
                {
                    l_fecha = Util.FromIntToDateTime(Util.GetInt(l_reader, "fecha"));
                }
                else
                {
                    l_fecha = Util.GetDateTime(l_reader, "fecha");
                }

                // A stored date of 1 January 1900 is replaced by pFechaDesde. Because rows are
                // sorted, such a row comes first. Example: with pFechaDesde on March 1, that row
                // enters as March 1, and a later row dated February 1 then overwrites it.
                if (l_fecha.Year == 1900 && l_fecha.Month == 1 && l_fecha.Day == 1)
                {
                    l_fecha = pFechaDesde;
                }

                // Conversion happens only when the row's currency differs from the requested one.
                // Otherwise the stored price is used as is.
                if (Util.GetStr(l_reader, "moneda", true) != pMoneda)
                {
                    DALDatosEntidades l_datosEntidades = new DALDatosEntidades(pConnectionClass.TipoBaseDatos);
                    // The system currency is read per converted row; both exchange rates below are
                    // taken against it.
                    string l_monedaSistema = l_datosEntidades.GetParamSistema(pConnectionClass, pDatosLlamada.Empresa, pDatosLlamada.EsLocalLlamada).MoneSis.Value;
                    double l_tipoCambioMoneda1 = 0;
                    double l_tipoCambioMoneda2 = 0;
                    double l_precio = 0;
                    // A rate is looked up only for a currency that is not the system currency, so
                    // the system currency's rate variable stays 0. Every rate comes from the
                    // latest date on or before the row's date.
                    if (l_monedaSistema != Util.GetStr(l_reader, "moneda", true))
                    {
                        l_tipoCambioMoneda1 = ObtenerTipoCambio(Util.GetStr(l_reader, "moneda", true), l_fecha, pConnectionClass);
                    }

                    if (l_monedaSistema != pMoneda)
                    {
                        l_tipoCambioMoneda2 = ObtenerTipoCambio(pMoneda, l_fecha, pConnectionClass);
                    }

                    // Both currencies differ from the system currency and both rates exist.
                    // Example: price 90 in a currency at rate 40, requested currency at rate 45,
                    // gives 90 * 40 / 45 = 80.
                    if (l_tipoCambioMoneda1 != 0 && l_tipoCambioMoneda2 != 0)
                    {
                        l_precio = Util.GetDouble(l_reader, "precio") * l_tipoCambioMoneda1 / l_tipoCambioMoneda2;
                        // Entry 0 is replaced only when its date is later than this row's date.
                        // That happens when entry 0 came from a 1900 row moved to pFechaDesde;
                        // every other row is appended.
                        if (l_retorno.Count != 0 && (DateTime)l_retorno[0]["fecha"] > l_fecha)
                        {
                            l_retorno[0]["articulo"] = Util.GetStr(l_reader, "articulo", true);
                            l_retorno[0]["lista"] = Util.GetStr(l_reader, "lista", true);
                            l_retorno[0]["fecha"] = l_fecha;
                            l_retorno[0]["moneda"] = pMoneda;
                            l_retorno[0]["precio"] = l_precio;
                        }
                        else
                        {
                            Hashtable l_fila = new Hashtable();
                            l_fila.Add("articulo", Util.GetStr(l_reader, "articulo", true));
                            l_fila.Add("lista", Util.GetStr(l_reader, "lista", true));
                            l_fila.Add("fecha", l_fecha);
                            l_fila.Add("moneda", pMoneda);
                            l_fila.Add("precio", l_precio);
                            l_retorno.Add(l_fila);
                        }
                    }
                    else
                        if (l_tipoCambioMoneda1 == 0 && l_monedaSistema == Util.GetStr(l_reader, "moneda", true))
                        {
                            // The row is in the system currency, so the price is only divided by
                            // the requested currency's rate. Without that rate, the method throws.
                            if (l_tipoCambioMoneda2 != 0)
                            {
                                // Example: price 450 in the system currency, requested currency at
                                // rate 45, gives 450 / 45 = 10.
                                l_precio = Util.GetDouble(l_reader, "precio") / l_tipoCambioMoneda2;
                                if (l_retorno.Count != 0 && (DateTime)l_retorno[0]["fecha"] > l_fecha)
                                {
                                    l_retorno[0]["articulo"] = Util.GetStr(l_reader, "articulo", true);
                                    l_retorno[0]["lista"] = Util.GetStr(l_reader, "lista", true);
                                    l_retorno[0]["fecha"] = l_fecha;
                                    l_retorno[0]["moneda"] = pMoneda;
                                    l_retorno[0]["precio"] = l_precio;
                                }
                                else
                                {
                                    Hashtable l_fila = new Hashtable();
                                    l_fila.Add("articulo", Util.GetStr(l_reader, "articulo", true));
                                    l_fila.Add("lista", Util.GetStr(l_reader, "lista", true));
                                    l_fila.Add("fecha", l_fecha);
                                    l_fila.Add("moneda", pMoneda);
                                    l_fila.Add("precio", l_precio);
                                    l_retorno.Add(l_fila);
                                }
                            }
                            else
                            {
                                throw new Exception("No hay tipo de cambio para la moneda " + pMoneda);
                            }
                        }
                        else
                            if (l_tipoCambioMoneda2 == 0 && l_monedaSistema == pMoneda)
                            {
                                // The requested currency is the system currency, so the price is
                                // only multiplied by the row currency's rate. Without that rate,
                                // the method throws.
                                if (l_tipoCambioMoneda1 != 0)
                                {
                                    // Example: price 10 in a currency at rate 40, requested in the
                                    // system currency, gives 10 * 40 = 400.
                                    l_precio = Util.GetDouble(l_reader, "precio") * l_tipoCambioMoneda1;
                                    if (l_retorno.Count != 0 && (DateTime)l_retorno[0]["fecha"] > l_fecha)
                                    {
                                        l_retorno[0]["articulo"] = Util.GetStr(l_reader, "articulo", true);
                                        l_retorno[0]["lista"] = Util.GetStr(l_reader, "lista", true);
                                        l_retorno[0]["fecha"] = l_fecha;
                                        l_retorno[0]["moneda"] = pMoneda;
                                        l_retorno[0]["precio"] = l_precio;
                                    }
                                    else
                                    {
                                        Hashtable l_fila = new Hashtable();
                                        l_fila.Add("articulo", Util.GetStr(l_reader, "articulo", true));
                                        l_fila.Add("lista", Util.GetStr(l_reader, "lista", true));
                                        l_fila.Add("fecha", l_fecha);
                                        l_fila.Add("moneda", pMoneda);
                                        l_fila.Add("precio", l_precio);
                                        l_retorno.Add(l_fila);
                                    }
                                }
                                else
                                {
                                    throw new Exception("No hay tipo de cambio para la moneda " + Util.GetStr(l_reader, "moneda", true));
                                }
                            }
                            else
                            {
                                // Reached when both currencies differ from the system currency and
                                // at least one of their rates came back 0. The message names both
                                // currencies.
                                throw new Exception("No hay tipo de cambio para las monedas " + pMoneda + " y " + Util.GetStr(l_reader, "moneda", true));
                            }
                }
                else
                {
                    // Same overwrite-or-append rule as the converted branches, applied without
                    // conversion because the currency already matches.
                    if (l_retorno.Count != 0 && (DateTime)l_retorno[0]["fecha"] > l_fecha)
                    {
                        l_retorno[0]["articulo"] = Util.GetStr(l_reader, "articulo", true);
                        l_retorno[0]["lista"] = Util.GetStr(l_reader, "lista", true);
                        l_retorno[0]["fecha"] = l_fecha;
                        l_retorno[0]["moneda"] = pMoneda;
                        l_retorno[0]["precio"] = Util.GetDouble(l_reader, "precio");
                    }
                    else
                    {
                        Hashtable l_fila = new Hashtable();
                        l_fila.Add("articulo", Util.GetStr(l_reader, "articulo", true));
                        l_fila.Add("lista", Util.GetStr(l_reader, "lista", true));
                        l_fila.Add("fecha", l_fecha);
                        l_fila.Add("moneda", pMoneda);
                        l_fila.Add("precio", Util.GetDouble(l_reader, "precio"));
                        l_retorno.Add(l_fila);
                    }
                }
            }
            
            // Rows that are appended keep the ascending date order of the query. The result is
            // empty when the article has no rows in the list.
            return l_retorno;
        }


    }
}
