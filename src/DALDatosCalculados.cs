/*
 * Builds one ODBC query over the ticket header and line tables, joined to the client code row and,
 * as a second alias, the technician code row. It adds optional filters for client, date, ticket,
 * technician, billing type, contract, minimum time and pending lines, then reads rows sorted by
 * client, ticket and date. Rows are folded into a client → tickets → lines tree, with per-ticket
 * hour totals and extra lookups for the responsible person's name and the client's attributes.
 * Placeholders written as "?" are positional in ODBC, so parameters are added in the order their
 * conditions are joined: client bounds, date bounds, then technician bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using Utils;
using PSIGContracts;
using UtilQuery;
using DBClases;

namespace DALDataObjectEspecificos
{
    public class DALDatosCalculados
    {
        /// <summary>
        /// Query helper that turns ParamValue bounds and lists into WHERE fragments and joins
        /// fragments with AND.
        /// </summary>
        private UtilQueries gUtilQuery = new UtilQueries();

        /// <summary>
        /// Obtiene las boletas con las horas que cuadran con facturación SIGLO XXI (estructura predefinida)
        /// Cliente--> Boletas --> Lineas
        /// </summary>
        public List<BoletasCliente> GetBoletasClientes(RangoString Clientes, RangoString Tecnicos, RangoDateTime Fechas, RangoDouble Boletas, bool SoloPendientes,
                                                        List<string> Facturacion, List<string> Contrato, int MinutosMinimos,
                                                        ConnectionUtils.ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada)
        {
            // Used inside the read loop for name lookups (responsible person, contract) and client
            // attribute lookups on the same connection.
            DALDatosEntidades lDatosEntidades = new DALDatosEntidades(pConnectionClass.TipoBaseDatos);

            using OdbcCommand lConsulta = new OdbcCommand();
            lConsulta.Connection = pConnectionClass.OdbcConn;

            string lTabla_cab_bolepro = "cab_bolepro";
            string lTabla_lin_bolepro = "lin_bolepro";
            string lTabla_cliente = "codigos";
            string lTabla_tecnicos = "codigosTecnico";
            string lTabla_atributos = "codigos_atributos";
            string lQuerySelect = "";
            // Both tables have a fecha column, so the line date is also selected as fechaLin. The
            // code table is joined twice, so the technician's name is aliased nombreTecnico.
            string lSelect = "SELECT " + lTabla_cab_bolepro + ".*, " + lTabla_lin_bolepro + ".*, " + lTabla_lin_bolepro + ".fecha as fechaLin, " + lTabla_cliente + ".nombre, " + lTabla_cliente + ".tolcredito, " + lTabla_tecnicos + ".nombre as nombreTecnico";
            // Header and lines match on client, ticket number and date. Because the date is part
            // of the join, the header and line fecha values are equal in every row.
            string lQuery = " FROM " + lTabla_cab_bolepro +
                            " INNER JOIN " + lTabla_lin_bolepro + " ON " + lTabla_cab_bolepro + ".cliente = " + lTabla_lin_bolepro + ".cliente AND " + lTabla_cab_bolepro + ".boleta = " + lTabla_lin_bolepro + ".boleta AND " + lTabla_cab_bolepro + ".fecha = " + lTabla_lin_bolepro + ".fecha" +
                            " INNER JOIN " + lTabla_cliente + " ON " + lTabla_cliente + ".codigo = " + lTabla_cab_bolepro + ".cliente" +
                            " INNER JOIN " + lTabla_cliente + " as " + lTabla_tecnicos + " ON " + lTabla_tecnicos + ".codigo = " + lTabla_lin_bolepro + ".tecnico ";
            // A parameter is added only for a non-blank bound, so the parameter list stays in step
            // with the "?" placeholders.
            ParamValue lDesde = GetParamValueRango("cliente", "@clienteD", Clientes.Desde, lConsulta);
            ParamValue lHasta = GetParamValueRango("cliente", "@clienteH", Clientes.Hasta, lConsulta);

            string lClientesWhere = gUtilQuery.ConcatDesdeHastaWithAnd(lTabla_cab_bolepro, lDesde, lHasta);

            // Cleared so that a missing date bound is passed as null rather than reusing a client
            // bound.
            lDesde = null;
            lHasta = null;

            // Date bounds are bound as OdbcType.Date parameters behind "?" placeholders and added
            // right after the client parameters.
            if (Fechas.Desde != null)
            {
                lDesde = new ParamValue { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = Fechas.Desde.Value };
                OdbcParameter lDesd = new OdbcParameter("@fechad", OdbcType.Date);
                lDesd.Value = Fechas.Desde.Value;
                lConsulta.Parameters.Add(lDesd);

            }

            if (Fechas.Hasta != null)
            {
                lHasta = new ParamValue { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = Fechas.Hasta.Value };
                OdbcParameter lHast = new OdbcParameter("@fechah", OdbcType.Date);
                lHast.Value = Fechas.Hasta.Value;
                lConsulta.Parameters.Add(lHast);
            }

            string lFechasWhere = gUtilQuery.ConcatDesdeHastaWithAnd(lTabla_cab_bolepro, lDesde, lHasta);

            string lWhereCon = gUtilQuery.ConcatStrWithAnd(lClientesWhere, lFechasWhere);

            lDesde = null;
            lHasta = null;

            // Ticket numbers are written as literal text into the SQL, not as parameters, so they
            // add nothing to the parameter list.
            if (Boletas.Desde != null)
            {
                lDesde = new ParamValue { Name = "boleta", StrValue = Boletas.Desde.Value.ToString(), Tipo = typeof(int), Value = Boletas.Desde.Value };
            }

            if (Boletas.Hasta != null)
            {
                lHasta = new ParamValue { Name = "boleta", StrValue = Boletas.Hasta.Value.ToString(), Tipo = typeof(string), Value = Boletas.Hasta.Value };
            }

            string lBoletasWhere = gUtilQuery.ConcatDesdeHastaWithAnd(lTabla_cab_bolepro, lDesde, lHasta);

            string lTipoHoraWhere = "";

            // With a non-empty billing list, the header's tipohora must be one of its values (IN).
            // With an empty list, no billing filter is applied.
            if (Facturacion.Count() > 0)
            {
                lDesde = new ParamValue { Name = "tipohora", StrValue = " ", Tipo = typeof(string), Value = Facturacion, Operador = OperadoresLogicos.In };

                lTipoHoraWhere = gUtilQuery.ConcatParameterWithAnd(lTabla_cab_bolepro, lDesde, null, false);
            }

            lWhereCon = gUtilQuery.ConcatStrWithAnd(lWhereCon, gUtilQuery.ConcatStrWithAnd(lBoletasWhere, lTipoHoraWhere));


            // A contract filter adds a join to the attribute table and a contrato column. It keeps
            // attribute rows at position 9 whose value is in the list. Position 9 is also the key
            // the loop later reads as the client's contract.
            if (Contrato.Count() > 0)
            {
                lSelect = lSelect + ", " + lTabla_atributos + ".atributo as contrato ";
                lQuery = lQuery + " INNER JOIN " + lTabla_atributos + " ON " + lTabla_atributos + ".codigo = " + lTabla_cliente + ".codigo";
                ParamValue lAtributo = new ParamValue { Name = "atributo", StrValue = " ", Tipo = typeof(string), Value = Contrato, Operador = OperadoresLogicos.In };
                ParamValue lPosicion = new ParamValue { Name = "posicion", StrValue = "9", Tipo = typeof(int), Value = 9 };

                string lContratoWhere = gUtilQuery.ConcatParameterWithAnd(lTabla_atributos, lAtributo, lPosicion, false);

                lWhereCon = gUtilQuery.ConcatStrWithAnd(lWhereCon, lContratoWhere);
            }

            // Technician bounds apply to the line table. Their parameters come after the client
            // and date parameters, matching their place in the joined WHERE text.
            lDesde = GetParamValueRango("tecnico", "@tecnicoD", Tecnicos.Desde, lConsulta);
            lHasta = GetParamValueRango("tecnico", "@tecnicoH", Tecnicos.Hasta, lConsulta);

            string lTecnicosWhere = gUtilQuery.ConcatDesdeHastaWithAnd(lTabla_lin_bolepro, lDesde, lHasta);

            // Only a lower bound is given, so lines are filtered on tiempo from MinutosMinimos
            // alone. For example, 30 yields a from-only range on lin_bolepro.tiempo.
            lDesde = new ParamValue { Name = "tiempo", StrValue = MinutosMinimos.ToString(), Tipo = typeof(int), Value = MinutosMinimos };

            string lMinTiempoWhere = gUtilQuery.ConcatDesdeHastaWithAnd(lTabla_lin_bolepro, lDesde, null);

            lWhereCon = gUtilQuery.ConcatStrWithAnd(lWhereCon, gUtilQuery.ConcatStrWithAnd(lTecnicosWhere, lMinTiempoWhere));

            // Keeps only lines whose clientelv, fechalv and boletalv columns equal the line's own
            // client, date and ticket.
            if (SoloPendientes)
            {
                string lPendienteWhere = " lin_bolepro.cliente = lin_bolepro.clientelv " +
                     " AND lin_bolepro.fecha = lin_bolepro.fechalv " +
                     " AND lin_bolepro.boleta = lin_bolepro.boletalv " +
                     " AND lin_bolepro.diferenciador = lin_bolepro.diferenciador ";

                lWhereCon = gUtilQuery.ConcatStrWithAnd(lWhereCon, lPendienteWhere);
            }

            lQuerySelect = lSelect + lQuery;

            // With no filters at all, the query runs without a WHERE clause.
            if (!string.IsNullOrEmpty(lWhereCon))
                lQuerySelect = lQuerySelect + " WHERE " + lWhereCon;

            // The loop below groups rows by client and ticket, so they must come in that order.
            lConsulta.CommandText = lQuerySelect + " ORDER BY " + lTabla_cab_bolepro + ".cliente, " + lTabla_cab_bolepro + ".boleta, " + lTabla_cab_bolepro + ".fecha";

            using OdbcDataReader lLector = lConsulta.ExecuteReader();
            string lClienteActual = "";
            string lClienteOrigen = "";
            // Ticket number of the ticket being built, compared against each row to detect a
            // change.
            double lBoletaAux = 0;
            double lBoletaActual = 0;

            List<BoletasCliente> lListaBoletasCliente = new List<BoletasCliente>();

            BoletasCliente lBoletasClient = null;
            Cliente lCliente = null;
            List<Boleta> lListaBoletas = null;
            List<Linea> lLineas = null;
            Boleta lBoleta = null;

            // Hour totals are kept as strings and summed with Util.SumaHorasFromString, starting
            // from an empty string.
            string lTotalHorasBoleta = "";
            string lTotalHorasCliente = "";

            while (lLector.Read())
            {
                // Reading stops at the first row with a null ticket number. That row and any rows
                // after it are not grouped.
                if (lLector["boleta"] is DBNull)
                {
                    break;
                }

                lBoletaActual = Convert.ToDouble(lLector["boleta"]);

                // Grouping relies on all rows of one ticket, and of one client, arriving next to
                // each other. A ticket is its client, number and date: any change in them closes
                // the current ticket and opens a new one.
                if (lBoleta == null || lBoletaActual != lBoletaAux || !string.Equals(lLector["cliente"].ToString().Trim(), lClienteOrigen)
                    || lBoleta.Fecha != Util.GetDateTime(lLector, "fecha"))
                {
                    // The previous ticket is closed before the client check below. This places a
                    // client's last ticket in that client's list. For example, with rows (A,1),
                    // (A,2), (B,5), reaching B5 first adds ticket A2 to A's list. The client block
                    // then wraps A's list and starts an empty one for B.
                    if (lBoleta != null)
                    {
                        lBoleta.Lineas = lLineas.ToArray();
                        lListaBoletas.Add(lBoleta);

                        lBoleta.TotalHorasBoleta = lTotalHorasBoleta;
                        lTotalHorasCliente = Util.SumaHorasFromString(lTotalHorasCliente, lBoleta.TotalHorasBoleta);
                    }

                    // The new ticket starts with an empty line list and total. It joins the
                    // current client's list only when it is closed later.
                    lBoletaAux = lBoletaActual;

                    lBoleta = new Boleta();
                    lLineas = new List<Linea>();
                    lTotalHorasBoleta = "";

                    lBoleta.Fecha = Util.GetDateTime(lLector, "fecha");
                    lBoleta.NumBoleta = Util.GetDouble(lLector, "boleta");
                    lBoleta.Antecedentes = Util.GetStr(lLector, "antecedente", true);
                    lBoleta.Facturacion = Util.GetStr(lLector, "tipohora", true);
                    lBoleta.Encargado = Util.GetStr(lLector, "encargado", true);

                    bool lTienePermiso = true;
                    // One lookup per new ticket to fill the responsible person's name. The
                    // permission flag returned is not used here.
                    DBCodigo lCodigo = lDatosEntidades.GetCodigo(Util.GetStr(lLector, "encargado", true), pConnectionClass, pDatosLlamada, out lTienePermiso);
                    lBoleta.NombreEncargado = lCodigo.Nombre.Value;

                    lBoleta.Solicitante = Util.GetStr(lLector, "solicitante", true);
                }

                lClienteActual = lLector["cliente"].ToString().Trim();

                // A client change closes the previous client with its collected tickets and starts
                // a fresh ticket list and total for the new one.
                if (!string.Equals(lClienteActual, lClienteOrigen))
                {
                    if (lBoletasClient != null)
                    {
                        lBoletasClient.Boletas = lListaBoletas.ToArray();
                        lBoletasClient.Cliente = lCliente;

                        lListaBoletasCliente.Add(lBoletasClient);
                    }

                    lClienteOrigen = lClienteActual;

                    lBoletasClient = new BoletasCliente();
                    lCliente = new Cliente();
                    lListaBoletas = new List<Boleta>();
                    lTotalHorasCliente = "";

                    lCliente.Codigo = lClienteActual;
                    lCliente.Nombre = Util.GetStr(lLector, "nombre", true);
                    // HorasContratadas comes from the client row's tolcredito column.
                    lCliente.HorasContratadas = Util.GetInt(lLector, "tolcredito");

                    // Attributes are keyed by position. Keys 10, 4, 12 and 9 fill product,
                    // version, ContratoPorCuenta and contract, and any absent key leaves its
                    // property unset.
                    Dictionary<int, string> lAtributos = lDatosEntidades.GetAtributosCodificablesCliente(lClienteActual, pConnectionClass.OdbcConn);

                    if (lAtributos.ContainsKey(10))
                        lCliente.Producto = lAtributos[10];

                    if (lAtributos.ContainsKey(4))
                        lCliente.Version = lAtributos[4];

                    if (lAtributos.ContainsKey(12))
                        lCliente.ContratoPorCuenta = lAtributos[12];

                    if (lAtributos.ContainsKey(9))
                    {
                        lCliente.Contrato = lAtributos[9];

                        bool lTienePermiso = true;
                        // The contract value is itself a code, looked up again to get its name.
                        DBCodigo lCodigo = lDatosEntidades.GetCodigo(lCliente.Contrato, pConnectionClass, pDatosLlamada, out lTienePermiso);
                        lCliente.NombreContrato = lCodigo.Nombre.Value;
                    }
                }

                Linea lLinea = new Linea();

                // Any exception while reading a line is swallowed, and the line is still added
                // with whatever fields were set before the failure. If tiempo fails to read, that
                // line adds nothing to the ticket total.
                try
                {
                    // The integer minutes in tiempo are turned into an hour string and added to
                    // the running ticket total.
                    lLinea.Horas = Util.FormatHourFromString(Util.GetInt(lLector, "tiempo").ToString().Trim());

                    lTotalHorasBoleta = Util.SumaHorasFromString(lTotalHorasBoleta, lLinea.Horas);

                    lLinea.HorasDigitadas = Util.FormatHourFromString(Util.GetStr(lLector, "horasafact", true));
                    lLinea.NumLinea = Util.GetInt(lLector, "diferenciador");
                    lLinea.Tecnico = Util.GetStr(lLector, "tecnico", true);
                    lLinea.NombreTecnico = Util.GetStr(lLector, "nombreTecnico", true);
                    lLinea.TrabajoRealizado = Util.GetStr(lLector, "tarea", true);
                    lLinea.Estado = Util.GetStr(lLector, "estado", true);
                    lLinea.HoraComienzo = Util.GetInt(lLector, "horacom");
                    lLinea.HoraFin = Util.GetInt(lLector, "horafin");
                    lLinea.Fecha = Util.GetDateTime(lLector, "fechaLin");
                }
                catch (Exception)
                {
                }
                lLineas.Add(lLinea);
            }

            lLector.Dispose();
            lConsulta.Dispose();

            // Tickets and clients are closed only when the next row differs, so the last ticket
            // and the last client must be flushed after the loop.
            if (lBoleta != null)
            {
                lBoleta.Lineas = lLineas.ToArray();
                lListaBoletas.Add(lBoleta);

                lBoleta.TotalHorasBoleta = lTotalHorasBoleta;
                lTotalHorasCliente = Util.SumaHorasFromString(lTotalHorasCliente, lBoleta.TotalHorasBoleta);
            }

            if (lBoletasClient != null)
            {
                lBoletasClient.Boletas = lListaBoletas.ToArray();
                lBoletasClient.Cliente = lCliente;
                lListaBoletasCliente.Add(lBoletasClient);
            }

            // Returns an empty list when no row matched or the first row had a null ticket number.
            return lListaBoletasCliente;
        }

        /// <summary>
        /// For a blank value, returns the raw value with no parameter added. Otherwise it adds a
        /// VarChar parameter under the given name and returns a "?" placeholder, so the caller's
        /// order of calls fixes the parameter order.
        /// </summary>
        private ParamValue GetParamValueRango(string pCampo, string pNombreParam, string pValor, OdbcCommand pConsulta)
        {
            if (string.IsNullOrWhiteSpace(pValor))
                return new ParamValue { Name = pCampo, StrValue = pValor, Tipo = typeof(string), Value = pValor };

            OdbcParameter lParam = new OdbcParameter(pNombreParam, OdbcType.VarChar);
            lParam.Value = pValor;
            pConsulta.Parameters.Add(lParam);

            return new ParamValue { Name = pCampo, StrValue = "?", Tipo = typeof(int), Value = pValor };
        }
    }
}
