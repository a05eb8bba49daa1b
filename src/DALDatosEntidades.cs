/*
 * Reads master data over ODBC and maps each row into contract objects: codes, articles, accounts,
 * price lists, families, schedules, promotions, exchange rates, users, contacts and payment forms.
 * The single-entity Get* lookups at the top follow one pattern: ComponenteValidacion checks the
 * caller's permission, then a cached BufferPSIG list is queried. The list readers further down use
 * reflection over a filter object, and GetNombreCampoEnTabla maps property names to column names,
 * to build WHERE text. Private *FromDataReader helpers then map each row, sometimes issuing extra
 * queries for attributes, links or texts. The WHERE builders add date parameters to the
 * OdbcCommand while they build the text, so each command is created first and its CommandText is
 * set only after the WHERE is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using System.Data.Odbc;
using System.Security.Cryptography;

using Utils;
using PSIGContracts;
using DBClases;
using ConnectionUtils;
using PSIGContractsNull;

namespace DALDataObjectEspecificos
{
    /// <summary>
    /// An instance keeps only the validation component chosen at construction and a reference to
    /// the shared utility singleton. Every query method takes its connection, company and local
    /// flag as arguments, so results depend on those arguments and not on earlier calls.
    /// </summary>
    public class DALDatosEntidades
    {

        private UtilDalDataObjectEspecificos gUtil;
        /// <summary>
        /// Static and shared by all instances. In this class it is used only by
        /// GetDataObjectFromDataReader, to copy the current reader row into a data object's
        /// property collection.
        /// </summary>
        private static DALDataObject.UtilDAL gUtilDAL = new DALDataObject.UtilDAL();
        /// <summary>
        /// Permission checker chosen by the database type given to the constructor. The
        /// permission-checked lookups ask it before they touch the buffer.
        /// </summary>
        private ComponenteValidacion gComponenteValidacion;

        /// <summary>
        /// The database type passed here only selects the validation component. Each query method
        /// still reads its own connection's TipoBaseDatos, so the two types can come from different
        /// sources.
        /// </summary>
        public DALDatosEntidades(DALDataObject.TipoBD pTipoBD)
        {
            gUtil = UtilDalDataObjectEspecificos.Instance;
            // The validation component is obtained by type rather than created, so instances built
            // with the same TipoBD receive whatever GetInstance returns for it.
            gComponenteValidacion = ComponenteValidacion.GetInstance(pTipoBD);
        }

        /// <summary>
        /// Resolves the database type for a company's connection through the buffer selected by
        /// pEsLocal. No permission check is made, and the trailing false is passed through
        /// unchanged.
        /// </summary>
        public DALDataObject.TipoBD GetTipoBD(ConnectionUtils.ConnectionClass pConnectionClass, String pEmpresa, bool pEsLocal)
        {
            return BufferPSIG.Instance(pEsLocal, true).GetTipoBD(pConnectionClass, pEmpresa, false);
        }
        
        /// <summary>
        /// Pattern shared by the lookups that follow. pTienePermiso starts as true, and the
        /// validator is asked about the 'Consulta' action on the given key. Only when access is
        /// granted is the buffer queried and the first row returned. A refusal returns null with
        /// pTienePermiso false. An unknown key throws, so a null result here always means refusal.
        /// </summary>
        public DBClases.DBPlan_de_Cuentas_Vistas GetRubroVista(string pRubro, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            // The buffer instance is picked by the caller's EsLocalLlamada flag. The true argument
            // is passed the same way in every call in this class.
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBPlan_de_Cuentas_Vistas DBPlan_de_Cuentas = null;
            

            // Assigned before the check because an out parameter must be set on every return path.
            // Only the refusal branch changes it afterwards.
            pTienePermiso = true;
            // Uses the entity tag 'PLACUE', the same tag GetRubro uses. Reading a rubro's
            // breakdown by views therefore needs the same permission as reading the rubro itself.
            // The system connection string and context are forwarded from pConnectionClass.
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PLACUE", "Consulta", pRubro, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBPlan_de_Cuentas_Vistas> lista = buffer.GetPlan_de_Cuenta_Vistas(pRubro, pConnectionClass, pDatosLlamada.Empresa);
                // An empty list means the rubro has no breakdown by views. This branch raises a
                // plain Exception with a fixed message, not one of the typed exceptions the other
                // lookups use.
                if (lista.Count == 0)
                {
                    throw new Exception("Rubro sin apertura por vistas");    
                }
                // When several view rows come back, only the first is returned. Callers that need
                // all views must ask the buffer directly.
                DBPlan_de_Cuentas = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBPlan_de_Cuentas;
        }

        /// <summary>
        /// Price-list lookup guarded by the 'LISTAPRE' tag. A missing list raises LisPreException
        /// with code 3. Callers can catch that separately from the refusal case, which is signalled
        /// only through pTienePermiso.
        /// </summary>
        public DBClases.DBLista_Precios GetLisPre(string pLista, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBLista_Precios DBLista_Precios = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "LISTAPRE", "Consulta", pLista, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBLista_Precios> lista = buffer.GetLisPre(pLista, pConnectionClass, pDatosLlamada.Empresa);
                if (lista.Count == 0)
                {
                    // Code 3 is the code used by every typed 'not defined' exception in this
                    // class: rubro, code, article, family, document type and price list.
                    throw new LisPreException(3, "** Lista de precios " + pLista + " no definida **");
                }
                DBLista_Precios = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBLista_Precios;
        }

        /// <summary>
        /// Chart-of-accounts lookup under the 'PLACUE' tag. It returns the first DBRubro the buffer
        /// finds for the key, and throws RubroException(3) when there is none.
        /// </summary>
        public DBClases.DBRubro GetRubro(string pRubro, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBRubro DBPlan_de_Cuentas = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PLACUE", "Consulta", pRubro, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBRubro> lista = buffer.GetPlan_de_Cuenta(pRubro, pConnectionClass, pDatosLlamada.Empresa);
                if (lista.Count == 0)
                {
                    throw new RubroException(3, "** Rubro " + pRubro + " no definido **");
                }
                DBPlan_de_Cuentas = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBPlan_de_Cuentas;
        }

        /// <summary>
        /// Code lookup guarded by the 'CODIGOS' tag. An unknown code raises CodigoException(3) with
        /// the code in the message, and a refusal returns null.
        /// </summary>
        public DBClases.DBCodigo GetCodigo(string pCodigo, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);
            DBClases.DBCodigo DBCodigo = null;
            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "CODIGOS", "Consulta", pCodigo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBCodigo> lista = buffer.GetCodigo(pCodigo, pConnectionClass, pDatosLlamada.Empresa);
                if (lista.Count == 0)
                {
                    throw new CodigoException(3, "** Codigo " + pCodigo + " no definido **");
                }
                DBCodigo = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }
            return DBCodigo;
        }

        /// <summary>
        /// No permission check is made here: pTienePermiso is always true and the buffer result is
        /// returned directly. First() throws InvalidOperationException when the buffer has no row
        /// for pBase, so an unknown base surfaces as that exception and not as a typed one.
        /// </summary>
        public DBClases.DBBase GetBase(string pBase, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);
            pTienePermiso = true;
            return buffer.GetBase(pBase, pConnectionClass, pDatosLlamada.Empresa).First();
        }


        /// <summary>
        /// Article lookup guarded by the 'ARTICULO' tag. The result is the first DBArticulo for the
        /// key, or ArticuloException(3) when the buffer returns none.
        /// </summary>
        public DBClases.DBArticulo GetArticulo(string pArticulo, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBArticulo DBArticulo = null;
            pTienePermiso = true;
            //VALIDACION DE ARTICULO PERMISO SEVEN
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ARTICULO", "Consulta", pArticulo, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBArticulo> lista = buffer.GetArticulo(pArticulo, pConnectionClass, pDatosLlamada.Empresa);
                // Count() here is the LINQ extension; on a List it returns the same number as the
                // Count property used elsewhere.
                if (lista.Count() == 0)
                {
                    throw new ArticuloException(3, "** Articulo " + pArticulo + " no definido **");
                }
                DBArticulo = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }
            return DBArticulo;
        }

        /// <summary>
        /// Family lookup guarded by the 'FAMILIAS' tag. An empty buffer result raises
        /// FamiliaException(3).
        /// </summary>
        public DBClases.DBFamilia GetFamilia(string pFamilia, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBFamilia DBFamilia = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "FAMILIAS", "Consulta", pFamilia, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBFamilia> lista = buffer.GetFamilia(pFamilia, pConnectionClass, pDatosLlamada.Empresa);
                if (lista.Count == 0)
                {
                    throw new FamiliaException(3, "** Familia " + pFamilia + " no definida **");
                }
                DBFamilia = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBFamilia;
        }

        /// <summary>
        /// Document-type parameters guarded by the 'PARAMDOC' tag, keyed by pTipoDoc. A missing
        /// type raises ParamDocException(3).
        /// </summary>
        public DBClases.DBParamDoc GetParamDoc(string pTipoDoc, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {

            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBParamDoc DBParamDoc = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "PARAMDOC", "Consulta", pTipoDoc, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                List<DBClases.DBParamDoc> lista = buffer.GetParamDoc(pTipoDoc, pConnectionClass, pDatosLlamada.Empresa);
                if (lista.Count == 0)
                {
                    throw new ParamDocException(3, "** TipoDoc " + pTipoDoc + " no definido **");
                }
                DBParamDoc = lista.First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBParamDoc;
        }

        /// <summary>
        /// Auxiliary-account lookup guarded by the 'TIPCOD' tag. There is no empty-list check:
        /// First() throws InvalidOperationException when the buffer has no such account, while a
        /// refusal still returns null with pTienePermiso false.
        /// </summary>
        public DBClases.DBCuentas_Auxiliares GetCuentaAuxiliar(string pCuentaAuxiliar, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {

            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBCuentas_Auxiliares DBCuentas_Auxiliares = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "TIPCOD", "Consulta", pCuentaAuxiliar, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                DBCuentas_Auxiliares = buffer.GetCuentaAuxiliar(pCuentaAuxiliar, pConnectionClass, pDatosLlamada.Empresa).First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBCuentas_Auxiliares;
        }
        /// <summary>
        /// Statistical-analysis lookup guarded by the 'ANALEST' tag. As with the auxiliary account,
        /// an unknown key makes First() throw InvalidOperationException.
        /// </summary>
        public DBClases.DBAnalisis_Estad GetEstadistica(string pEstadistica, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBAnalisis_Estad DBAnalisis_Estad = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "ANALEST", "Consulta", pEstadistica, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                DBAnalisis_Estad = buffer.GetEstadistica(pEstadistica, pConnectionClass, pDatosLlamada.Empresa).First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBAnalisis_Estad;
        }
        /// <summary>
        /// Currency lookup. The tag is passed in lowercase ('monedas'), as written. An unknown
        /// currency makes First() throw InvalidOperationException.
        /// </summary>
        public DBClases.DBMoneda GetMoneda(string pMoneda, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, out bool pTienePermiso)
        {
            BufferPSIG buffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

            DBClases.DBMoneda DBMoneda = null;


            pTienePermiso = true;
            if (gComponenteValidacion.ValidarPermisoDato(pDatosLlamada, "monedas", "Consulta", pMoneda, pConnectionClass.TipoBaseDatos, pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass.ContextoSevenSistema))
            {
                DBMoneda = buffer.GetMoneda(pMoneda, pConnectionClass, pDatosLlamada.Empresa).First();
            }
            else
            {
                pTienePermiso = false;
            }

            return DBMoneda;
        }

        #region "ParamSist"
        /// <summary>
        /// Returns the company's system parameters straight from the buffer, with no permission
        /// check and no query of its own.
        /// </summary>
        public DBClases.DBParam_Sistema GetParamSistema(ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetParamSys(pOdbcConn, pEmpresa);
        }
        #endregion "ParamSist"
        #region "ParamCont"
        /// <summary>
        /// Returns the company's control parameters from the buffer, with no permission check, the
        /// same way GetParamSistema does.
        /// </summary>
        public DBClases.DBParam_Control GetParamControl(ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetParamControl(pOdbcConn, pEmpresa);
        }
        #endregion

        /// <summary>
        /// Obtiene un diccionario con los atributos codificables activos de un cliente
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, String> GetAtributosCodificablesCliente(String pCliente, OdbcConnection pConnection)
        {
            // Keyed by the attribute position, so the result holds at most one attribute text per
            // position. The query is run directly on pConnection and does not go through the
            // buffer.
            Dictionary<int, String> diccionarioAtributosCliente = new Dictionary<int, String>();

            String odbcQuery = "codigos_atributos";
            // The client key is embedded as a quoted literal after EscaparComillas doubles its
            // single quotes, so a'b becomes a''b. Rows with an empty attribute are already
            // excluded by the SQL condition atributo<>''.
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE codigo='" + EscaparComillas(pCliente) + "' AND atributo<>''", pConnection);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow rowBase in dataSet.Tables[0].Rows)
            {
                // A row with a NULL position is skipped. When two rows share a position, only the
                // first one read is kept. A position text that is not an integer makes
                // Convert.ToInt32 throw FormatException.
                if ((!(rowBase["posicion"] is DBNull)) && (!diccionarioAtributosCliente.ContainsKey(Convert.ToInt32(rowBase["posicion"].ToString().Trim()))))
                {
                    diccionarioAtributosCliente.Add(Convert.ToInt32(rowBase["posicion"].ToString().Trim()), rowBase["atributo"].ToString().Trim());
                }
            }

            dataSet.Dispose();
            odbcAdapter.Dispose();
            return diccionarioAtributosCliente;
        }
        /// <summary>
        /// Finds the attribute stored at position pNumAtributo for a code, through the buffer, and
        /// returns the first match's value. No match throws a plain Exception whose message names
        /// both the code and the position.
        /// </summary>
        public string GetAtributoCodificadoCodigo(string pCodigo, int pNumAtributo, ConnectionClass pConnectionClass, String pEmpresa, bool pEsLocal)
        {
            List<DBClases.DBCodigos_Atributos> lstDBCodigos_Atribs = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetCodigos_AtributosCodigos(pCodigo, pNumAtributo, pConnectionClass, pEmpresa);
            if (lstDBCodigos_Atribs.Count.Equals(0)) throw new Exception("No se encontro ningun atributo de codigo: " + pCodigo + " y numero: " + pNumAtributo); 
            return lstDBCodigos_Atribs.First().Atributo.Value;
        }

        /// <summary>
        /// Same shape as GetAtributoCodificadoCodigo, but for the additional links of a code. It
        /// returns the first link's value, or throws when none exists at that position.
        /// </summary>
        public string GetVinculoAdicionalCodigo(string pCodigo, int pNumAtributo, ConnectionClass pConnectionClass, String pEmpresa, bool pEsLocal)
        {
            List<DBClases.DBCodigos_Vinculos> lstDBCodigos_Vinc = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetVinculosAdicionalesCodigos(pCodigo, pNumAtributo, pConnectionClass, pEmpresa);
            if (lstDBCodigos_Vinc.Count.Equals(0)) throw new Exception("No se encontro ningun vinculo de codigo: " + pCodigo + " y numero: " + pNumAtributo);
            return lstDBCodigos_Vinc.First().Vinculo.Value;
        }
        /// <summary>
        /// Reads the free text of a code with pConnectionClass.OdbcConn directly, bypassing the
        /// buffer. The lines come back joined by newlines, in position order.
        /// </summary>
        public string GetDatosAdicionalesCodigo(string pCodigo, ConnectionClass pConnectionClass)
        {
            return GetTxtDatosCodigo(pCodigo, pConnectionClass.OdbcConn);
        }

        /// <summary>
        /// Reads an article's free text directly over the connection. Empty lines are dropped, and
        /// the text is returned without BEL characters.
        /// </summary>
        public string GetDatosAdicionalesArticulo(string pArticulo, ConnectionClass pConnectionClass)
        {
            return GetTextoArticulo(pArticulo, pConnectionClass.OdbcConn);
        }

        /// <summary>
        /// Buffer lookup of an article's attribute at a position. An empty result throws a plain
        /// Exception with the article and the number.
        /// </summary>
        public string GetAtributoCodificadoArticulo(string codigo, int pNumAtributo, ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            List<DBClases.DBArticulos_Atributos> lstDBArticulos_Atrib = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetCodigos_AtributosArticulos(codigo, pNumAtributo, pOdbcConn, pEmpresa);
            if (lstDBArticulos_Atrib.Count.Equals(0)) throw new Exception("No se encontro ningun atributo de articulo: " + codigo  + " y numero: " + pNumAtributo);
            return lstDBArticulos_Atrib.First().Atributo.Value;

        }

        /// <summary>
        /// Buffer lookup of an article's additional link at a position. It returns the first link's
        /// value and throws a plain Exception when none is found.
        /// </summary>
        public string GetVinculoAdicionalArticulo(string codigo, int pNumAtributo, ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            List<DBClases.DBArticulos_Vinculos> lstDBArticulos_Vinc = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetVinculosAdicionalesArticulos(codigo, pNumAtributo, pOdbcConn, pEmpresa);
            if (lstDBArticulos_Vinc.Count.Equals(0)) throw new Exception("No se encontro ningun atributo de articulo: " + codigo + " y numero: " + pNumAtributo);
            return lstDBArticulos_Vinc.First().Vinculo.Value;
        }



        /// <summary>
        /// Returns null instead of throwing when the article has no unit row for pNumAtributo,
        /// unlike the attribute and link lookups above.
        /// </summary>
        public string GetUnidadArticulo(string codigo, int pNumAtributo, ConnectionClass pOdbcConn, String pEmpresa, bool pEslocal)
        {
            List<DBClases.DBArticulos_Unids> lstDBArticulos_Unids = ConnectionUtils.BufferPSIG.Instance(pEslocal, true).GetUnidadesArticulos(codigo, pNumAtributo, pOdbcConn, pEmpresa);
            if (lstDBArticulos_Unids.Count != 0)
                return lstDBArticulos_Unids.First().Unidad.Value;
            else
                return null;
        }
        /// <summary>
        /// Same buffer query as GetUnidadArticulo, but it returns the decimals of the unit as text,
        /// or null when there is no unit row. Reading the unit, its decimals and its factor takes
        /// three separate buffer calls.
        /// </summary>
        public string GetDecimalesUnidadArticulo(string codigo, int pNumAtributo, ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            List<DBClases.DBArticulos_Unids> lstDBArticulos_Unids = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetUnidadesArticulos(codigo, pNumAtributo, pOdbcConn, pEmpresa);
            if (lstDBArticulos_Unids.Count != 0)
                return lstDBArticulos_Unids.First().Decimales.Value.ToString();
            else
                return null;
        }

        /// <summary>
        /// Returns the conversion factor of the article's unit at that position as text via
        /// ToString(), or null when there is no such unit row.
        /// </summary>
        public string GetFactorConverUnidadArticulo(string codigo, int pNumAtributo, ConnectionClass pOdbcConn, String pEmpresa, bool pEslocal)
        {
            List<DBClases.DBArticulos_Unids> lstDBArticulos_Unids = ConnectionUtils.BufferPSIG.Instance(pEslocal, true).GetUnidadesArticulos(codigo, pNumAtributo, pOdbcConn, pEmpresa);
            if (lstDBArticulos_Unids.Count != 0)
                return lstDBArticulos_Unids.First().Conver.Value.ToString();
            else
                return null;
        }

        //method GetAtributosCodificablesCodigo
        public List<DBClases.DBCodigos_Cfg> GetAtributosCodificablesCodigo(ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            // Returns the company's configured attribute slots for codes, not one code's values.
            // These are DBCodigos_Cfg rows served from the buffer.
            return ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetCodigos_Atributos(pOdbcConn, pEmpresa);
        }

        /// <summary>
        /// Returns the parameter rows that describe the additional links available for codes in
        /// this company, taken from the buffer.
        /// </summary>
        public List<DBClases.DBParam_Adic_Codigos> GetVinculosAdicionalesCodigo(ConnectionClass pOdbcConn, String pEmpresa, bool pEslocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEslocal, true).GetVinculosAdicionales(pOdbcConn, pEmpresa);
        }

        
        /// <summary>
        /// Returns the stock parameters that describe the attribute slots of articles, served from
        /// the buffer for the company.
        /// </summary>
        public List<DBClases.DBParstk_Atributos> GetAtributosCodificablesArticulo(ConnectionClass pOdbcConn, String pEmpresa, bool pEsLocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEsLocal, true).GetArticulos_Atributos(pOdbcConn, pEmpresa);
        }

        /// <summary>
        /// Returns the stock parameters that describe the additional links of articles, served from
        /// the buffer.
        /// </summary>
        public List<DBClases.DBParstk_Adic> GetVinculosAdicionalesArticulo(ConnectionClass pOdbcConn, String pEmpresa, bool pEslocal)
        {
            return ConnectionUtils.BufferPSIG.Instance(pEslocal, true).GetArticulosAdicionales(pOdbcConn, pEmpresa);
        }

        /// <summary>
        /// Maps a paging entity to an empty data object for the given database type. An enum value
        /// not listed falls through the switch and returns null, so callers must check for null.
        /// Three cases build composite objects by merging a second object's fields and then
        /// overriding the table name, primary key and Complejo flag.
        /// </summary>
        public DALDataObject.DBDataObject GetDBDataObjectFromEntidadPaginar(EntidadPaginar pEntidadPaginar, DALDataObject.TipoBD pTipoBD)
        {
            DALDataObject.DBDataObject entidad = null;

            switch (pEntidadPaginar)
            {
                case EntidadPaginar.CODIGO:
                    entidad = new DBCodigo(pTipoBD);
                    break;
                case EntidadPaginar.ARTICULO:
                    entidad = new DBArticulo(pTipoBD);
                    break;
                case EntidadPaginar.BASE:
                    entidad = new DBBase(pTipoBD);
                    break;
                case EntidadPaginar.FAMILIA:
                    entidad = new DBFamilia(pTipoBD);
                    break;
                case EntidadPaginar.RUBRO:
                    entidad = new DBRubro(pTipoBD);
                    break;
                case EntidadPaginar.MONEDA:
                    entidad = new DBMoneda(pTipoBD);
                    break;
                case EntidadPaginar.ARTICULOUNIDADES:
                    entidad = new DBUnidades(pTipoBD);
                    break;
                case EntidadPaginar.ARTICULOUNIDADESLISTA:
                    entidad = new DBArticulos_Unids(pTipoBD);
                    break;
                case EntidadPaginar.ESTADOSSTOCK:
                    entidad = new DBEstados_de_Stock(pTipoBD);
                    break;
                case EntidadPaginar.CODIGOSPORCUENTA:
                    entidad = new DBCodigos_por_Cuenta(pTipoBD);
                    break;
                case EntidadPaginar.LISTAPRECIOS:
                    entidad = new DBLista_Precios(pTipoBD);
                    break;
                case EntidadPaginar.ARTICULOPRECIO:
                    entidad = new DBArticulo_Precio(pTipoBD);
                    break;
                case EntidadPaginar.DOCUMENTOS:
                    entidad = new DBDocumentos(pTipoBD);
                    break;
                case EntidadPaginar.ESTADISTICA:
                    entidad = new DBAnalisis_Estad(pTipoBD);
                    break;
                case EntidadPaginar.ARTICULOPROVEEDOR:
                    entidad = new DBArticulo_Proveedor(pTipoBD);
                    break;
                // Composite entity: price fields merged with price-list fields under the name
                // 'listaArticulo', keyed only by 'lista'. The same three composite values are the
                // ones GetDBDataObjectsFromEntidadPaginarCompleja splits back into two simple
                // objects.
                case EntidadPaginar.ARTICULOPRECIOLISTA:
                    entidad = new DBArticulo_Precio(pTipoBD);
                    entidad.UnionDBDataObjects(new DBLista_Precios(pTipoBD));
                    entidad.TableName = "listaArticulo";
                    entidad.PK = new List<string>() { "lista" };
                    entidad.Complejo = true;
                    break;
                // Provider data merged with code data as 'articuloProveedor_Codigos', keyed by
                // 'proveedor' alone and flagged Complejo.
                case EntidadPaginar.ARTICULOPROVEEDORCODIGO:
                    entidad = new DBArticulo_Proveedor(pTipoBD);
                    entidad.UnionDBDataObjects(new DBCodigo(pTipoBD));
                    entidad.TableName = "articuloProveedor_Codigos";
                    entidad.PK = new List<string>() { "proveedor" };
                    entidad.Complejo = true;
                    break;
                // Provider data merged with article data as 'articuloProveedor_Articulos', again
                // keyed by 'proveedor' and flagged Complejo.
                case EntidadPaginar.ARTICULOPROVEEDORARTICULO:
                    entidad = new DBArticulo_Proveedor(pTipoBD);
                    entidad.UnionDBDataObjects(new DBArticulo(pTipoBD));
                    entidad.TableName = "articuloProveedor_Articulos";
                    entidad.PK = new List<string>() { "proveedor" };
                    entidad.Complejo = true;
                    break;
                case EntidadPaginar.VISTAS:
                    entidad = new DBVista(pTipoBD);
                    break;
                // VISTASCONTABILIDAD returns the same object type as CODIGOSPORCUENTA, so both
                // entities page over the same table.
                case EntidadPaginar.VISTASCONTABILIDAD:
                    entidad = new DBCodigos_por_Cuenta(pTipoBD);
                    break;
                case EntidadPaginar.CUENTASAUXILIARES:
                    entidad = new DBCuentas_Auxiliares(pTipoBD);
                    break;
                case EntidadPaginar.TIPOPORVISTA:
                    entidad = new DBTipo_Por_Vista(pTipoBD);
                    break;
                case EntidadPaginar.ROLESPORVISTA:
                    entidad = new DBRoles_Vistas(pTipoBD);
                    break;
                case EntidadPaginar.HASHGRUPOS:
                    entidad = new DBParam_Grupos(pTipoBD);
                    break;
                // DBParam_Sistema is built without the database type; every other case passes
                // pTipoBD.
                case EntidadPaginar.PARAMSIST:
                    entidad = new DBParam_Sistema();
                    break;
                case EntidadPaginar.VISTARUBROS:
                    entidad = new DBPlan_de_Cuentas_Vistas(pTipoBD);
                    break;
            }

            return entidad;
        }

        /// <summary>
        /// Returns the two simple objects behind a composite entity, in the order base object then
        /// merged object. Any other entity gives an empty list, not null. The database type comes
        /// from the connection when one is supplied; otherwise the buffer derives it from
        /// pConnectionString.
        /// </summary>
        public List<DALDataObject.DBDataObject> GetDBDataObjectsFromEntidadPaginarCompleja(EntidadPaginar pEntidadPaginar, ConnectionClass pConnectionClass, bool pEsLocal, String pConnectionString = null)
        {
            DALDataObject.DBDataObject entidad = null;
            List<DALDataObject.DBDataObject> entidades = new List<DALDataObject.DBDataObject>();

            BufferPSIG Bufferpsig = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true);
            // pConnectionString is read only when pConnectionClass is null. In that case the
            // caller must supply it for the buffer to determine the type.
            DALDataObject.TipoBD tipoBD = pConnectionClass == null ? Bufferpsig.GetTipoBDDiagnosticos(pConnectionString) : pConnectionClass.TipoBaseDatos;
            switch (pEntidadPaginar)
            {
                case EntidadPaginar.ARTICULOPRECIOLISTA:
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.ARTICULOPRECIO, tipoBD);
                    entidades.Add(entidad);
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.LISTAPRECIOS, tipoBD);
                    entidades.Add(entidad);
                    break;
                case EntidadPaginar.ARTICULOPROVEEDORCODIGO:
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.ARTICULOPROVEEDOR, tipoBD);
                    entidades.Add(entidad);
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.CODIGO, tipoBD);
                    entidades.Add(entidad);
                    break;
                case EntidadPaginar.ARTICULOPROVEEDORARTICULO:
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.ARTICULOPROVEEDOR, tipoBD);
                    entidades.Add(entidad);
                    entidad = GetDBDataObjectFromEntidadPaginar(EntidadPaginar.ARTICULO, tipoBD);
                    entidades.Add(entidad);
                    break;
            }

            return entidades;
        }

        /// <summary>
        /// Builds the data object for the entity and copies the reader's current row into its
        /// properties. The reader must already be positioned on a row by Read(). An entity that
        /// maps to null makes entidad.Properties throw NullReferenceException.
        /// </summary>
        public DALDataObject.DBDataObject GetDataObjectFromDataReader(EntidadPaginar pEntidadPaginar, System.Data.Common.DbDataReader pReader, ConnectionClass pConnectionClass, String pConnectionString, bool pEsLocal)
        {
            BufferPSIG buffer = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true);
            DALDataObject.TipoBD tipoBD;
            if (pConnectionClass == null)
            {
                tipoBD = buffer.GetTipoBDDiagnosticos(pConnectionString);
            }
            else
            {
                tipoBD = pConnectionClass.TipoBaseDatos;
            }

            DALDataObject.DBDataObject entidad = GetDBDataObjectFromEntidadPaginar(pEntidadPaginar, tipoBD);
            // The copy is done by the shared static UtilDAL, matching reader columns to the
            // object's Properties collection.
            gUtilDAL.AsignarPropiedades(entidad.Properties, pReader);
            return entidad;
        }

        /// <summary>
        /// Computes the pending balance of due dates for a rubro, code and document from the
        /// 'vencimientos' table within a due-date range. The balance is in national currency when
        /// pContabilidad is 'CONTMN' and in foreign currency otherwise. It sums alta minus baja
        /// over the rows read. A row with a NULL due date stops the scan and returns only that
        /// row's negated baja.
        /// </summary>
        public double Vencimientos(String pRubro, String pCodigo, String pDocumento, String pContabilidad, DateTime pFechaDesde, DateTime pFechaHasta, ConnectionClass pOdbcConn)
        {            
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            String odbcQuery="vencimientos";
            string sQry = "SELECT * FROM " + odbcQuery + " ";
            string sWhere = "where ";
            string sand = "";
            // Rubro and code are combined into one AND fragment and the document into another.
            // ConcatStrWithAnd then joins both after the 'where ' prefix.
            UtilQuery.ParamValue valueA = new UtilQuery.ParamValue() { Name = "rubrolv", StrValue = pRubro, Tipo = typeof(string), Value = pRubro};
            UtilQuery.ParamValue valueB = new UtilQuery.ParamValue() { Name = "codigolv", StrValue = pCodigo, Tipo = typeof(string), Value = pCodigo };
            sand = utilQuerys.ConcatParameterWithAnd(odbcQuery, valueA, valueB);
            UtilQuery.ParamValue valueC = new UtilQuery.ParamValue() { Name = "documentolv", StrValue = pDocumento, Tipo = typeof(int), Value = pDocumento };
            string sand2 = utilQuerys.ConcatParameterWithAnd(odbcQuery, valueC);
            sWhere += utilQuerys.ConcatStrWithAnd(sand, sand2);

            string sOR = "( (";

            // StrValue '?' makes both dates positional ODBC markers. Their values come from
            // paramFechaDesde and paramFechaHasta, added later in that same order, because ODBC
            // binds parameters by position and ignores their names.
            UtilQuery.ParamValue valueD = new UtilQuery.ParamValue() { Name = "fvto", StrValue = "?", Tipo = typeof(int), Value = pFechaDesde };
            UtilQuery.ParamValue valueE = new UtilQuery.ParamValue() { Name = "fvto", StrValue = "?", Tipo = typeof(int), Value = pFechaHasta };
            sand = utilQuerys.ConcatDesdeHastaWithAnd(odbcQuery, valueD, valueE);
            sOR += sand + " ) OR "; //( (fvto>='2012-10-05' and fvto<='2012-10-06' ) OR
            // The IS operator with the text 'null' adds the alternative that rows without a due
            // date also match, whatever the range.
            UtilQuery.ParamValue valueF = new UtilQuery.ParamValue() { Name = "fvto", StrValue = "null", Tipo = typeof(int), Value = null, Operador = PSIGContracts.OperadoresLogicos.OPERADOR_IS };
            sand = utilQuerys.ConcatParameterWithAnd(odbcQuery, valueF);
            sOR += sand + " )";//( (fvto>='2012-10-05' and fvto<='2012-10-06' ) OR fvto is null )

            // Final shape: where <rubro/code/document conditions> AND ((fvto from-to range) OR
            // fvto is null), as the inline examples show.
            sWhere = utilQuerys.ConcatStrWithAnd(sWhere, sOR);

            //( (fvto>='2012-10-05' and fvto<='2012-10-06' ) OR fvto is null )

            using OdbcCommand comRead = new OdbcCommand(sQry + sWhere, pOdbcConn.OdbcConn);

            // The 'from' date is added first and the 'to' date second, matching the order of the
            // two '?' markers in the range fragment. Swapping them would swap the limits.
            OdbcParameter paramFechaDesde = new OdbcParameter("@fechad", OdbcType.Date);
            paramFechaDesde.Value = pFechaDesde;
            comRead.Parameters.Add(paramFechaDesde);

            OdbcParameter paramFechaHasta = new OdbcParameter("@fechah", OdbcType.Date);
            paramFechaHasta.Value = pFechaHasta;
            comRead.Parameters.Add(paramFechaHasta);

            using OdbcDataReader odbcReader = comRead.ExecuteReader();
            
            // Running totals are kept for both currencies on every row; only the pair selected by
            // pContabilidad is used at the end.
            double dAltaMN = 0;
            double dBajaMN = 0;
            double dAltaME = 0;
            double dBajaME = 0;
            while (odbcReader.Read())
            {
                // Example: if a row read has a NULL fvto and bajamn 150, the method returns -150
                // for CONTMN at once, without reading further rows, and any totals accumulated so
                // far are discarded.
                if (odbcReader["fvto"] is DBNull)
                {
                    if (pContabilidad == "CONTMN")
                    {
                        return -Convert.ToDouble(odbcReader["bajamn"]);
                    }
                    else
                    {
                        return -Convert.ToDouble(odbcReader["bajame"]);
                    }
                }
                dAltaMN += Convert.ToDouble(odbcReader["altamn"]);
                dBajaMN += Convert.ToDouble(odbcReader["bajamn"]);
                dAltaME += Convert.ToDouble(odbcReader["altame"]);
                dBajaME += Convert.ToDouble(odbcReader["bajame"]);
            }
            odbcReader.Dispose();
            comRead.Dispose();

            // Example: two rows with altamn 100 and 50 and bajamn 30 and 20 give 150 - 50 = 100
            // for CONTMN. Any other pContabilidad value, including null, selects the
            // foreign-currency totals.
            if (pContabilidad == "CONTMN")
            {
                return dAltaMN - dBajaMN;
            }

            return dAltaME - dBajaME;
        }
        
        /// <summary>
        /// Detects whether the codigos table has a 'truc' column. It loads the table with SELECT *
        /// and scans the column names in the DataSet, comparing them in lowercase invariant form,
        /// so 'TRUC' and 'TRuc' both count.
        /// </summary>
        public bool ExisteTRuc(OdbcConnection pConnection)
        {
            String odbcQuery = "codigos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery, pConnection);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            bool existeTruc = false;
            foreach (DataColumn oDataColumn in dataSet.Tables[0].Columns)
            {
                if (oDataColumn.ColumnName.ToLowerInvariant() == "truc")
                {
                    existeTruc = true;
                    break;
                }
            }
            dataSet.Dispose();
            odbcAdapter.Dispose();
            return existeTruc;
        }

        //Duplica las comillas simples de un valor que se inserta como literal en una consulta
        private static String EscaparComillas(String pValor)
        {
            // A null value stays null. Concatenated into a query string, null adds nothing, so a
            // null key becomes the empty literal ''. Example: d'a becomes d''a.
            return pValor == null ? null : pValor.Replace("'", "''");
        }

        //Valida si existe un comodin % al inicio o final del valor del campo o ambos
        private String GetCampoLike(String pValorStr, out OperadoresLogicos pOperador)
        {
            // Starts as equality, so a value without wildcards, and an empty or null value, is
            // compared exactly and returned unchanged.
            pOperador = OperadoresLogicos.OPERADOR_EQUAL;
            if (String.IsNullOrEmpty(pValorStr)) return pValorStr;

            // Both ends: '%abc%' becomes 'abc' with OPERADOR_LIKE. A lone '%' matches both tests
            // on the same character, so the value becomes empty, and '%%' also becomes empty. Only
            // the outer signs are removed: '%a%b%' becomes 'a%b'.
            if ((pValorStr[0] == '%') && (pValorStr[pValorStr.Length - 1] == '%'))
            {
                pOperador = OperadoresLogicos.OPERADOR_LIKE;
                if ((pValorStr.Length - 2) > 0)
                    pValorStr = pValorStr.Substring(1, pValorStr.Length - 2);
                else
                    pValorStr = "";
            }
            else
                if (pValorStr[0] == '%')
                {
                    // Leading wildcard only: '%abc' becomes 'abc' with OPERADOR_LIKE_BEGINS. How
                    // each operator is rendered in SQL is decided inside UtilQueries.
                    pOperador = OperadoresLogicos.OPERADOR_LIKE_BEGINS; //'texto'
                    pValorStr = pValorStr.Substring(1, pValorStr.Length - 1);
                }
                else
                    if (pValorStr[pValorStr.Length - 1] == '%')
                    {
                        // Trailing wildcard only: 'abc%' becomes 'abc' with OPERADOR_LIKE_ENDS.
                        pOperador = OperadoresLogicos.OPERADOR_LIKE_ENDS; //'texto'
                        pValorStr = pValorStr.Substring(0, pValorStr.Length - 1);
                    }

            return pValorStr;
        }

        #region filtroGeneral
        //Devuelve el nombre del campo en la tabla de DBDataObject. 
        //Si el campo no le corresponde a la tabla devuelve un string vacio
        private String GetNombreCampoEnTabla(String nombreAtributo, String nombreTabla)
        {
            // Both names are compared exactly and case-sensitively. A property or table that is
            // not listed yields the empty string, which callers treat as 'this property is not a
            // filter column' and skip.
            String nombreCampo = "";

            if (nombreTabla == "codigos")
            {
                switch (nombreAtributo)
                {
                    case "Codigo": nombreCampo = "codigo"; break;
                    case "Nombre": nombreCampo = "nombre"; break;
                    case "Cedula": nombreCampo = "cedula"; break;
                    case "RazonSoc": nombreCampo = "razonsoc"; break;
                    case "Direccion": nombreCampo = "direccion"; break;
                    case "Telefono": nombreCampo = "telefono"; break;
                    case "Fax": nombreCampo = "fax"; break;
                    case "EMail": nombreCampo = "email"; break;
                    case "CPostal": nombreCampo = "cpostal"; break;
                    case "TCredito": nombreCampo = "tcredito"; break;
                    case "FormaPago": nombreCampo = "formapago"; break;
                    case "Vendedor": nombreCampo = "vendedor"; break;
                    // The property is spelled 'Excento' but the column is 'exento'; filters and
                    // readers must use these respective spellings.
                    case "Excento": nombreCampo = "exento"; break;
                    case "Comision": nombreCampo = "comision"; break;
                    case "TRuc": nombreCampo = "truc"; break;
                    case "Ruc": nombreCampo = "ruc"; break;
                    case "Contacto1": nombreCampo = "contacto1"; break;
                    case "Contacto2": nombreCampo = "contacto2"; break;
                    case "MCredito": nombreCampo = "mcredito"; break;
                    case "FechaNac": nombreCampo = "fechanac"; break;
                    case "FechaAlta": nombreCampo = "fechaalta"; break;
                    case "Habilitado": nombreCampo = "habilitado"; break;
                    case "MFactura": nombreCampo = "mfactura"; break;
                    case "Obs1": nombreCampo = "obs1"; break;
                    case "Obs2": nombreCampo = "obs2"; break;
                    case "Grupo": nombreCampo = "grupo"; break;
                    case "Lista": nombreCampo = "lista"; break;
                    case "TIva": nombreCampo = "tiva"; break;
                    case "TImp": nombreCampo = "timp"; break;
                    case "Dto1": nombreCampo = "dto1"; break;
                    case "Dto2": nombreCampo = "dto2"; break;
                    case "Dto3": nombreCampo = "dto3"; break;
                    case "Sexo": nombreCampo = "sexo"; break;
                    case "ECivil": nombreCampo = "ecivil"; break;
                    case "Pais": nombreCampo = "pais"; break;
                    case "Depart": nombreCampo = "depart"; break;
                    case "ExentoIAdic": nombreCampo = "exentoiadic"; break;
                    case "Datos": nombreCampo = "datos"; break;
                    case "Lineas": nombreCampo = "lineas"; break;
                    case "TolCredito": nombreCampo = "tolcredito"; break;
                    case "Localidad": nombreCampo = "localidad"; break;
                }
            }
            else
                if (nombreTabla == "articulos")
                {
                    switch (nombreAtributo)
                    {
                        case "Articulo": nombreCampo = "articulo"; break;
                        case "Nombre": nombreCampo = "nombre"; break;
                        case "Grar": nombreCampo = "grar"; break;
                        case "Lista": nombreCampo = "lista"; break;
                        case "Familia": nombreCampo = "familia"; break;
                        case "Ctrlstock": nombreCampo = "ctrlstock"; break;
                        case "Atributos": nombreCampo = "atributos"; break;
                        case "Activo": nombreCampo = "activo"; break;
                        case "Nombreext": nombreCampo = "nombreext"; break;
                        case "Codigobarras": nombreCampo = "codigobarras"; break;
                        case "Claveauxiliar": nombreCampo = "claveauxiliar"; break;
                        case "Ubicacion": nombreCampo = "ubicacion"; break;
                        case "Abc": nombreCampo = "abc"; break;
                        case "Zafra": nombreCampo = "zafra"; break;
                        case "Partida": nombreCampo = "partida"; break;
                        case "Serie": nombreCampo = "serie"; break;
                        case "Fechavto": nombreCampo = "fechavto"; break;
                        // For articulos, TipoVariedad maps to 'tipovar', while in familias the
                        // same property name maps to 'tipovariedad'.
                        case "TipoVariedad": nombreCampo = "tipovar"; break;
                    }
                }
            else
                        if (nombreTabla == "plan_de_cuentas")
                        {
                            switch (nombreAtributo)
                            {
                                case "Rubro": nombreCampo = "rubro"; break;
                                case "Moneda": nombreCampo = "moneda"; break;
                                case "Nombre": nombreCampo = "nombre"; break;
                                case "Apertura": nombreCampo = "apertura"; break;
                                case "Tipo": nombreCampo = "tipo"; break;
                                case "TradCodigo": nombreCampo = "tradcodigo"; break;
                                case "Documento": nombreCampo = "documento"; break;
                                case "FValor": nombreCampo = "fvalor"; break;
                                case "Tecntr": nombreCampo = "tecntr"; break;
                                case "DifCambio": nombreCampo = "difcambio"; break;
                            }
                        }
             else
                            if (nombreTabla == "horarios")
                            {
                                switch (nombreAtributo)
                                {
                                    
                                    case "TipoHora": nombreCampo = "tipohora"; break;
                                    case "DescripcionHora": nombreCampo = "deschora"; break;
                                    // Jornada and lunch properties map across the two stored
                                    // spans: the day start is hora1desde, lunch start is
                                    // hora1hasta, lunch end is hora2desde and the day end is
                                    // hora2hasta.
                                    case "InicioJornada": nombreCampo = "hora1desde"; break;
                                    case "FinJornada": nombreCampo = "hora2hasta"; break;
                                    case "AlmuerzoInicio": nombreCampo = "hora1hasta"; break;
                                    case "AlmuerzoFin": nombreCampo = "hora2desde"; break;
                                    case "HoraTope": nombreCampo = "horatope"; break;
                                    
                                }

                            }
                            else
                            if (nombreTabla == "codigos_atributos")
                            {
                                switch (nombreAtributo)
                                {
                                    case "Codigo": nombreCampo = "codigo"; break;
                                    case "Posicion": nombreCampo = "posicion"; break;
                                    // 'Valor' maps to the atributo column. The same
                                    // Codigo/Posicion/Valor shape repeats for code links and, with
                                    // Articulo, for the article attribute and link tables.
                                    case "Valor": nombreCampo = "atributo"; break;

                                }
                            }
                            else
                                if (nombreTabla == "codigos_vinculos")
                                {
                                    switch (nombreAtributo)
                                    {
                                        case "Codigo": nombreCampo = "codigo"; break;
                                        case "Posicion": nombreCampo = "posicion"; break;
                                        case "Valor": nombreCampo = "vinculo"; break;

                                    }
                                }
                            else
                                    if (nombreTabla == "articulo_precio")
                                    {
                                        switch (nombreAtributo)
                                        {
                                            case "Articulo": nombreCampo = "articulo"; break;
                                            case "Lista": nombreCampo = "lista"; break;
                                            case "Moneda": nombreCampo = "moneda"; break;
                                            case "Fecha": nombreCampo = "fecha"; break;
                                            case "Unidad": nombreCampo = "unidad"; break;
                                            // For articulo_precio the first matching branch
                                            // applies, so the property 'Precio' maps to the
                                            // 'precioact' column.
                                            case "Precio": nombreCampo = "precioact"; break;
                                            case "PrecioAnterior": nombreCampo = "precioAnterior"; break;
                                        }

                                    }
                                else
                                        if (nombreTabla == "articulos_atributos")
                                        {
                                            switch (nombreAtributo)
                                            {

                                                case "Articulo": nombreCampo = "articulo"; break;
                                                case "Posicion": nombreCampo = "posicion"; break;
                                                case "Valor": nombreCampo = "atributo"; break;

                                            }

                                        }
                                        else
                                            if (nombreTabla == "articulos_vinculos")
                                            {
                                                switch (nombreAtributo)
                                                {

                                                    case "Articulo": nombreCampo = "articulo"; break;
                                                    case "Posicion": nombreCampo = "posicion"; break;
                                                    case "Valor": nombreCampo = "vinculo"; break;

                                                }

                                            }
                                            else
                                                if (nombreTabla == "familias")
                                                {
                                                    switch (nombreAtributo)
                                                    {
                                                        case "Nombre": nombreCampo = "nombre"; break;
                                                        case "Familia": nombreCampo = "familia"; break;
                                                        case "Unidad": nombreCampo = "unidad"; break;
                                                        case "TipoVariedad": nombreCampo = "tipovariedad"; break;
                                                    }

                                                }
                                                else
                                                    if (nombreTabla == "tipo_variedad")
                                                    {
                                                        switch (nombreAtributo)
                                                        {
                                                            case "Descripcion": nombreCampo = "des"; break;
                                                            case "Variedad": nombreCampo = "variedad"; break;
                                                        }

                                                    }
                                                    else
                                                        if (nombreTabla == "articulo_precio")
                                                        {
                                                            switch (nombreAtributo)
                                                            {
                                                                case "Articulo": nombreCampo = "articulo"; break;
                                                                case "Lista": nombreCampo = "lista"; break;
                                                                case "Moneda": nombreCampo = "moneda"; break;
                                                                case "Precio": nombreCampo = "precio"; break;
                                                                case "Fecha": nombreCampo = "fecha"; break;
                                                                case "Unidad": nombreCampo = "unidad"; break;
                                                            }

                                                        }
                                                        else
                                                            if (nombreTabla == "formas_de_pago")
                                                            {
                                                                switch (nombreAtributo)
                                                                {
                                                                    case "FormaPago": nombreCampo = "formapago"; break;
                                                                    case "Tipo": nombreCampo = "tipo"; break;
                                                                    case "Descripcion": nombreCampo = "des"; break;
                                                                    case "Fecha": nombreCampo = "fecha"; break;
                                                                    case "Desplazamiento1": nombreCampo = "desplaz1"; break;
                                                                    case "Desplazamiento2": nombreCampo = "desplaz2"; break;
                                                                    case "TipoDespCuo": nombreCampo = "tipodespcuo"; break;
                                                                    case "DesplazamientoEntreCuotas": nombreCampo = "desplazcuo"; break;
                                                                    case "CantidadCuotasTotal": nombreCampo = "cantcuotas"; break;
                                                                    case "FuerzaDiaDeSemana": nombreCampo = "fuerzadiasem"; break;
                                                                    case "CuotasEspeciales": nombreCampo = "cuotasespeciales"; break;
                                                                    case "Descuento": nombreCampo = "descuento"; break;
                                                                    case "Rutina": nombreCampo = "rutina"; break;
                                                                    case "Ajuste": nombreCampo = "ajuste"; break;
                                                                    case "AceptaDto": nombreCampo = "aceptadto"; break;
                                                                    case "AceptaComision": nombreCampo = "aceptacomi"; break;
                                                                    case "Comision": nombreCampo = "comision"; break;
                                                                    case "Documentar": nombreCampo = "documentar"; break;
                                                                    case "PrimeraCuota": nombreCampo = "primercuota"; break;
                                                                    case "DiaSemana": nombreCampo = "diasemana"; break;
                                                                    case "Lineas": nombreCampo = "lineas"; break;
                                                                    // Only formas_de_pago has an explicit default. For
                                                                    // the other tables, the initial empty string already
                                                                    // marks an unknown property.
                                                                    default: nombreCampo = ""; break;
                                                                }
                                                            }                  
                                                            else
                                                                if (nombreTabla == "articulos_unids")
                                                                {
                                                                    // articulos_unids has no fixed list. 'conversion'
                                                                    // maps to 'conver', and any other name is
                                                                    // lowercased, so 'Decimales' becomes 'decimales'.
                                                                    // Every eligible property of the filter object is
                                                                    // therefore treated as a column.
                                                                    if (nombreAtributo == "conversion")
                                                                        nombreCampo = "conver";
                                                                    else
                                                                        nombreCampo = nombreAtributo.ToLower(); //"Decimales"
                                                                }
                                                                else
                                                                    if (nombreTabla == "usuarios")
                                                                    {
                                                                        // The usuarios mapping includes the password
                                                                        // columns, but GetDatoUsuario filters through
                                                                        // DatoUsuarioAux with only Usuario set.
                                                                        switch (nombreAtributo)
                                                                        {
                                                                            case "Password": nombreCampo = "password"; break;
                                                                            case "Password1": nombreCampo = "password1"; break;
                                                                            case "Password2": nombreCampo = "password2"; break;
                                                                            case "Password3": nombreCampo = "password3"; break;
                                                                            case "Usuario": nombreCampo = "usuario"; break;
                                                                        }
                                                                    }
                         
                                                                    else
                                                                        if (nombreTabla == "escaldt2_cab")
                                                                        {
                                                                            switch (nombreAtributo)
                                                                            {
                                                                                // No date properties are mapped for escaldt2_cab.
                                                                                // That sends date filters down
                                                                                // GetWhereConditionGeneric's validity-range branch
                                                                                // instead of an equality test.
                                                                                case "Codigo": nombreCampo = "codigo"; break;                                                                        
                                                                                case "EsArticuloOFamilia": nombreCampo = "tipo"; break;
                                                                                case "ArticuloFamilia": nombreCampo = "artifami"; break;
                                                                            }
                                                                        }

            return nombreCampo;
        }

        //Devuelve pWhere= " WHERE ...condiciones validas de la tabla..."
        private String GetWhereConditionGeneric(object Objeto, String tabla, DALDataObject.TipoBD pTipoBD, OdbcCommand pCommand, bool pNot)
        {
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            // Every public property of the filter object is examined through reflection, in the
            // order GetProperties returns them. A property whose value is null is skipped, so null
            // means 'no filter' on that field.
            PropertyInfo[] propiedades = Objeto.GetType().GetProperties();

            String pWhere = "";

            // Conditions are built in pairs. The first condition found waits in
            // valorCoincidencia1; when a second arrives, both go to ConcatParameterWithAnd
            // together. contaCoincidencias flips between 0 and 1 to record whether a condition is
            // waiting.
            int contaCoincidencias = 0;
            UtilQuery.ParamValue valorCoincidencia1 = null;
            UtilQuery.ParamValue valorCoincidencia2;
            UtilQuery.ParamValue valorCod = null;

            foreach (PropertyInfo propiedadInfo in propiedades)
            {
                if (propiedadInfo != null && propiedadInfo.GetValue(Objeto, null) != null)
                {
                    // Strings, ints and floats. A non-nullable int or float is never null, so if
                    // it maps to a column it always adds a condition, even at its default of 0. A
                    // string of spaces trims to empty and is passed on with an empty value and no
                    // wildcard handling.
                    if (propiedadInfo.PropertyType == typeof(String) || propiedadInfo.PropertyType == typeof(Int32) ||
                       propiedadInfo.PropertyType == typeof(Single))
                    {
                        String valor = propiedadInfo.GetValue(Objeto, null).ToString().TrimEnd();
                        String campo = GetNombreCampoEnTabla(propiedadInfo.Name, tabla);

                        if (!String.IsNullOrEmpty(campo))
                        {
                            if ((propiedadInfo.PropertyType == typeof(String)) && !String.IsNullOrEmpty(valor))
                            {
                                OperadoresLogicos porcAux = OperadoresLogicos.OPERADOR_EQUAL;
                                // Wildcards at the ends are turned into the operator. For example,
                                // the filter Nombre '%SA' becomes value 'SA' with
                                // OPERADOR_LIKE_BEGINS.
                                valor = GetCampoLike(valor, out porcAux);
                                valorCod = new UtilQuery.ParamValue() { Name = campo, StrValue = valor, Tipo = typeof(String), Value = valor, Operador = porcAux };
                            }
                            else
                            {
                                // Ints, floats and empty strings go through here as text typed
                                // String, with no operator set explicitly.
                                valorCod = new UtilQuery.ParamValue() { Name = campo, StrValue = valor, Tipo = typeof(String), Value = valor };
                            }
                            if (contaCoincidencias == 0)
                            {
                                valorCoincidencia1 = valorCod;
                                contaCoincidencias = 1;
                            }
                            else
                            {
                                valorCoincidencia2 = valorCod;
                                String and = utilQuerys.ConcatParameterWithAnd(tabla, valorCoincidencia1, valorCoincidencia2, true);

                                // Each finished pair is joined to the earlier ones with ' AND ',
                                // so all field conditions must hold together.
                                if (pWhere != "")
                                {
                                    pWhere += " AND ";
                                }

                                pWhere += utilQuerys.ConcatStrWithAnd(and);
                                contaCoincidencias = 0;
                            }
                        }
                    }
                    else
                        if ((propiedadInfo.PropertyType == typeof(Nullable<int>) ||
                            propiedadInfo.PropertyType == typeof(Nullable<short>) ||
                            propiedadInfo.PropertyType == typeof(Nullable<float>)))
                        {
                            String valor = propiedadInfo.GetValue(Objeto, null).ToString().Trim();
                            String campo = GetNombreCampoEnTabla(propiedadInfo.Name, tabla);
                            if (!String.IsNullOrEmpty(campo))
                            {
                                valorCod = new UtilQuery.ParamValue() { Name = campo, StrValue = valor, Tipo = typeof(int), Value = valor };

                                if (contaCoincidencias == 0)
                                {
                                    valorCoincidencia1 = valorCod;
                                    contaCoincidencias = 1;
                                }
                                else
                                {
                                    valorCoincidencia2 = valorCod;
                                    String and = utilQuerys.ConcatParameterWithAnd(tabla, valorCoincidencia1, valorCoincidencia2, true);

                                    if (pWhere != "")
                                    {
                                        pWhere += " AND ";
                                    }

                                    pWhere += utilQuerys.ConcatStrWithAnd(and);
                                    contaCoincidencias = 0;
                                }
                            }
                        }
                        else
                            if ((propiedadInfo.PropertyType == typeof(Nullable<DateTime>) ||
                                propiedadInfo.PropertyType == typeof(DateTime)))
                            {
                                // Dates: on ACCESS and MDB the date is written into the text as
                                // formatted by UtilStr.FromDateTimeToString. On other databases a
                                // '?' marker stands in the text and the value is bound by
                                // parameter.
                                DateTime valor = Convert.ToDateTime(propiedadInfo.GetValue(Objeto, null));
                                String campo = GetNombreCampoEnTabla(propiedadInfo.Name, tabla);
                                if (!String.IsNullOrEmpty(campo))
                                {
                                    if ((pTipoBD == DALDataObject.TipoBD.ACCESS) || (pTipoBD == DALDataObject.TipoBD.MDB))
                                    {
                                        valorCod = new UtilQuery.ParamValue() { Name = campo, StrValue = UtilStr.FromDateTimeToString(valor), Tipo = typeof(String), Value = UtilStr.FromDateTimeToString(valor) };
                                    }
                                    else
                                    {
                                        valorCod = new UtilQuery.ParamValue() { Name = campo, StrValue = "?", Tipo = typeof(int), Value = valor };
                                    }

                                    // Every mapped date also appends an ODBC parameter to
                                    // pCommand. The command passed in must therefore be the one
                                    // that later executes this WHERE text, and the markers bind in
                                    // the order the date properties are visited.
                                    OdbcParameter odbcParam = new OdbcParameter("@" + campo, OdbcType.Date);
                                    odbcParam.Value = valor;
                                    pCommand.Parameters.Add(odbcParam);

                                    if (contaCoincidencias == 0)
                                    {
                                        valorCoincidencia1 = valorCod;
                                        contaCoincidencias = 1;
                                    }
                                    else
                                    {
                                        valorCoincidencia2 = valorCod;
                                        String and = utilQuerys.ConcatParameterWithAnd(tabla, valorCoincidencia1, valorCoincidencia2, true);

                                        if (pWhere != "")
                                        {
                                            pWhere += " AND ";
                                        }

                                        pWhere += utilQuerys.ConcatStrWithAnd(and);
                                        contaCoincidencias = 0;
                                    }
                                }
                                else
                                {
                                    // An unmapped date on escaldt2_cab means 'valid on that day':
                                    // a row matches when fvigdesde is null or on or before day D,
                                    // and fvighasta is null or on or after D. This text is
                                    // appended directly, outside the pairing, and it embeds the
                                    // date as a literal. For any other table an unmapped date is
                                    // ignored.
                                    if (tabla == "escaldt2_cab")
                                    {
                                        if (pWhere != "")
                                        {
                                            pWhere += " AND ";
                                        }

                                        //( (escaldt2_cab.fvigdesde is null) OR (escaldt2_cab.fvigdesde <= ? ) ) 
                                        pWhere += utilQuerys.ConcatStrWithOR(" ( " + tabla + ".fvigdesde is null", tabla + ".fvigdesde <= '" + UtilStr.FromDateTimeToString(valor) + "' ) ");
                                        //and ( (escaldt2_cab.fvighasta is null) OR (escaldt2_cab.fvighasta >= ? ) )
                                        pWhere += " AND ";
                                        pWhere += utilQuerys.ConcatStrWithOR(" ( " + tabla + ".fvighasta is null", tabla + ".fvighasta >= '" + UtilStr.FromDateTimeToString(valor) + "' ) ");
                                    }
                                }
                            }
                }
            }

            // An odd number of conditions leaves one waiting after the loop. It is emitted alone
            // with a null partner.
            if (contaCoincidencias == 1)
            {
                String and = utilQuerys.ConcatParameterWithAnd(tabla, valorCoincidencia1, null, true);

                if (pWhere != "")
                {
                    pWhere += " AND ";
                }

                pWhere += utilQuerys.ConcatStrWithAnd(and);
                if (pWhere.EndsWith(" AND "))
                {
                    pWhere = pWhere.Remove(pWhere.Length - 5, 4);
                }
            }
            // When no property produced a condition the result is the empty string, not ' WHERE ',
            // so callers can append it unconditionally.
            if (pWhere == "")
            {
                return pWhere;
            }
            else
            {
                // Negated form: WHERE ( not(conditions) OR <table>.key is null ). The null-key
                // alternative keeps rows where a LEFT JOIN found no child row, so 'has no
                // attribute X' also includes items with no attributes at all. Tables named
                // 'articulos…' use the articulo key; the others use codigo.
                if (pNot)
                {
                    return " WHERE ( " + utilQuerys.ConcatStrWithOR("not( " + pWhere + " ) ", tabla + (tabla.StartsWith("articulos") ? ".articulo" : ".codigo") + " is null ") + " ) ";
                }
                else
                {
                    return " WHERE " + pWhere;
                }
            }
        }

        //Devuelve pWhere= "... AND ... (condiciones para booleanos) ..."
        private String GetWhereConditionGeneric_Booleanos(object Objeto, String tabla)
        {
            // Only Nullable<bool> properties are considered, and a null one adds nothing. True
            // matches 'S' or blank and false matches only 'N', the same convention
            // GetCodigoNullFromDataReader uses when it reads flags back.
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            PropertyInfo[] propiedades = Objeto.GetType().GetProperties();
            String pWhere = "";

            int contaCoincidencias = 0;
            String valorCoincidencia1 = null;
            String valorCoincidencia2;
            String valorCod = null;

            foreach (PropertyInfo propiedadInfo in propiedades)
            {
                if (propiedadInfo != null && propiedadInfo.GetValue(Objeto, null) != null)
                {
                    if (propiedadInfo.PropertyType == typeof(Nullable<Boolean>))
                    {
                        bool valor = Convert.ToBoolean(propiedadInfo.GetValue(Objeto, null));
                        String campo = GetNombreCampoEnTabla(propiedadInfo.Name, tabla);

                        if (!String.IsNullOrEmpty(campo))
                        {
                            if (valor)
                            {
                                UtilQuery.ParamValue valueA = new UtilQuery.ParamValue() { Name = campo, StrValue = "S", Tipo = typeof(String), Value = "S" };
                                UtilQuery.ParamValue valueB = new UtilQuery.ParamValue() { Name = campo, StrValue = "", Tipo = typeof(String), Value = "" };
                                // For true, the two alternatives 'S' and '' are joined with OR and
                                // wrapped in parentheses, so the pair stays one term when ANDed
                                // with other flags.
                                valorCod = "( " + utilQuerys.ConcatParameterWithOr(tabla, valueA, valueB, true) + " )";
                            }
                            else
                            {
                                UtilQuery.ParamValue value = new UtilQuery.ParamValue() { Name = campo, StrValue = "N", Tipo = typeof(String), Value = "N" };
                                // For false, a single value is passed to ConcatParameterWithOr,
                                // giving one condition on 'N'.
                                valorCod = utilQuerys.ConcatParameterWithOr(tabla, value);
                            }

                            if (contaCoincidencias == 0)
                            {
                                valorCoincidencia1 = valorCod;
                                contaCoincidencias = 1;
                            }
                            else
                            {
                                valorCoincidencia2 = valorCod;
                                // Boolean conditions are already complete strings, so a pair is
                                // joined with ConcatStrWithAnd rather than ConcatParameterWithAnd.
                                String and = utilQuerys.ConcatStrWithAnd(valorCoincidencia1, valorCoincidencia2);

                                if (pWhere != "")
                                {
                                    pWhere += " AND ";
                                }

                                pWhere += utilQuerys.ConcatStrWithAnd(and);
                                contaCoincidencias = 0;
                            }
                        }
                    }
                }
            }

            if (contaCoincidencias == 1)
            {
                String and = valorCoincidencia1;

                if (pWhere != "")
                {
                    pWhere += " AND ";
                }

                pWhere += utilQuerys.ConcatStrWithAnd(and);
            }

            // The result has no leading WHERE. Callers decide whether to prefix WHERE or AND
            // depending on what they already have.
            return pWhere;
        }

        //Devuelve pWhere= "... AND ... (condiciones para atributos) ..."
        private String GetWhereConditionAtributos(List<AtributoNull> pLista, String pTabla, DALDataObject.TipoBD pTipoBD, OdbcCommand pCommand)
        {
            // Each attribute with a position or a value becomes its own condition, built by
            // GetWhereConditionGeneric against the attribute table. Entries with neither are
            // skipped. All kept conditions are joined with AND.
            String pWhere = "";
            if (pLista != null && pLista.Count > 0)
            {
                String sWhere = "";
                foreach (AtributoNull dato in pLista)
                {
                    if (dato.Posicion != null || !String.IsNullOrEmpty(dato.Valor))
                    {
                        // ValorNegado true asks for the negated form, meaning the item must not
                        // have that attribute; a null ValorNegado counts as false.
                        String where = GetWhereConditionGeneric(dato, pTabla, pTipoBD, pCommand, (dato.ValorNegado != null ? dato.ValorNegado.Value : false));
                        // Substring(6) strips the six characters ' WHERE' that
                        // GetWhereConditionGeneric puts before non-empty output, so ' WHERE x'
                        // becomes ' x'.
                        sWhere += where.Substring(6) + " AND "; //" atributos.codigo ='25'" + " AND "
                    }
                }
                // Removes the five characters of the final ' AND ' left by the loop.
                if (!String.IsNullOrEmpty(sWhere)) sWhere = sWhere.Substring(0, sWhere.Length - 5);
                pWhere = sWhere;

            }
            return pWhere;
        }
        //Devuelve pWhere= "... AND ... (condiciones para vinculos) ..."
        private String GetWhereConditionVinculos(List<VinculoNull> pLista, String pTabla, DALDataObject.TipoBD pTipoBD, OdbcCommand pCommand)
        {
            // Same as GetWhereConditionAtributos but for link entries. It builds one possibly
            // negated condition per entry, strips ' WHERE', and joins the conditions with AND.
            String pWhere = "";
            if (pLista != null && pLista.Count > 0)
            {
                String sWhere = "";
                foreach (VinculoNull dato in pLista)
                {
                    if (dato.Posicion != null || !String.IsNullOrEmpty(dato.Valor))
                    {
                        String where = GetWhereConditionGeneric(dato, pTabla, pTipoBD, pCommand, (dato.ValorNegado != null ? dato.ValorNegado.Value : false));
                        sWhere += where.Substring(6) + " AND "; //" vinculos.vinculo ='Ejemplo'" + " AND "
                    }
                }
                if (!String.IsNullOrEmpty(sWhere)) sWhere = sWhere.Substring(0, sWhere.Length - 5);
                pWhere = sWhere;
            }
            return pWhere;
        }
        //Devuelve pWhere= " WHERE ...condiciones para campos de uso comun en las entidades..."
        private String GetWhereConditionCampoSimple(String pValorCampo, String pNombreCampo, String pTabla)
        {
            // Builds a single-column filter with the same leading and trailing '%' handling as the
            // other filters. The empty ParamValue is passed as the second operand. An empty
            // fragment from UtilQueries gives no WHERE at all.
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();
            
            String pWhere;
            OperadoresLogicos op;
            pValorCampo = GetCampoLike(pValorCampo, out op);
            UtilQuery.ParamValue value = new UtilQuery.ParamValue() { Name = pNombreCampo, StrValue = pValorCampo, Tipo = typeof(String), Value = pValorCampo, Operador = op };
            pWhere = utilQuerys.ConcatParameterWithAnd(pTabla, value, new UtilQuery.ParamValue(), true);
            if (String.IsNullOrEmpty(pWhere)) return "";
            return " WHERE " + pWhere;
        }
        #endregion

        #region codigo
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContractsNull.DatoCodigoNull 
        private DatoCodigoNull GetCodigoNullFromDataReader(OdbcDataReader p_reader, bool pNecesitoCodigos, bool pCargarVinculos, bool pCargarAtributos, bool pCargarTxt, bool pCargaRuc, OdbcConnection pConn)
        {
            // Columns are read by name, so the query must return them all. Text columns are cast
            // straight to String, which throws InvalidCastException on NULL, while the nullable
            // fields are checked for DBNull before conversion.
            DatoCodigoNull codigo = new DatoCodigoNull();
            codigo.Cedula = ((String)p_reader["Cedula"]).Trim();
            codigo.Codigo = ((String)p_reader["Codigo"]).Trim();
            if (!(p_reader["Nombre"] is DBNull))
            {
                codigo.Nombre = ((String)p_reader["Nombre"]).Trim();
            }
            codigo.RazonSoc = ((String)p_reader["RazonSoc"]).Trim();

            // Ruc is read only when pCargaRuc asks for it, so a query without that column can
            // still be mapped.
            if (pCargaRuc)
            {
                codigo.Ruc = ((String)p_reader["Ruc"]).Trim();
            }

            // pNecesitoCodigos false means the row comes from codigos_por_cuenta alone. That table
            // is expected to carry only codigo, nombre, cedula, razonsoc and ruc, so the remaining
            // fields are left unset.
            if (pNecesitoCodigos)
            {
                if (p_reader["Comision"] is DBNull)
			    {
				    codigo.Comision = null;
			    }
                else
                {
                    // Double conversion: the ODBC value is unboxed as decimal and then narrowed to
                    // float. A column of another numeric type makes the unbox throw
                    // InvalidCastException.
                    codigo.Comision = (float)(decimal)p_reader["Comision"];
                }
                codigo.Contacto1 = ((String)p_reader["Contacto1"]).Trim();
                codigo.Contacto2 = ((String)p_reader["Contacto2"]).Trim();
                codigo.CPostal = ((String)p_reader["CPostal"]).Trim();
                codigo.Datos = ((String)p_reader["Datos"]).Trim();
                codigo.Depart = ((String)p_reader["Depart"]).Trim();
                codigo.Direccion = ((String)p_reader["Direccion"]).Trim();
                if (p_reader["Dto1"] is DBNull)
			    {
				    codigo.Dto1 = null;
			    }
                else
                {
                    codigo.Dto1 = (float)(decimal)p_reader["Dto1"];
                }
                if (p_reader["Dto2"] is DBNull)
			    {
                    codigo.Dto2 = null;
			    }
                else
			    {
                    codigo.Dto2 = (float)(decimal)p_reader["Dto2"];
			    }
                if (p_reader["Dto3"] is DBNull)
			    {
				    codigo.Dto3 = null;
			    }
                else
			    {
                    codigo.Dto3 = (float)(decimal)p_reader["Dto3"];
			    }
                codigo.ECivil = ((String)p_reader["ECivil"]).Trim();
                codigo.EMail = ((String)p_reader["EMail"]).Trim();
                if (p_reader["exento"] is DBNull)
			    {
				    codigo.Excento = null;
			    }
                else
			    {
				    // Flag columns hold 'S' or 'N'. In this reader a blank value also counts as
				    // true, so '' gives true and 'N' gives false; a NULL gives null.
				    codigo.Excento = ("S" == ((String)p_reader["exento"]).Trim()) || (((String)p_reader["exento"]).Trim() == "");
			    }
                if (p_reader["ExentoIAdic"] is DBNull)
			    {
				    codigo.ExentoIAdic = null;
			    }
			    else
			    {
				    codigo.ExentoIAdic = (((String)p_reader["ExentoIAdic"]).Trim() == "S") || (((String)p_reader["ExentoIAdic"]).Trim() == "");
			    }
                codigo.Fax = ((String)p_reader["Fax"]).Trim();
                if (p_reader["FechaAlta"] is DBNull)
			    {
				    codigo.FechaAlta = null;
			    }
                else
			    {
				    codigo.FechaAlta = (DateTime)p_reader["FechaAlta"];
			    }
                if (p_reader["FechaNac"] is DBNull)
			    {
				    codigo.FechaNac = null;
			    }
                else
			    {
				    codigo.FechaNac = (DateTime)p_reader["FechaNac"];
			    }
                codigo.FormaPago = ((String)p_reader["FormaPago"]).Trim();
                codigo.Grupo = ((String)p_reader["Grupo"]).Trim();
                if (p_reader["Habilitado"] is DBNull)
			    {
				    codigo.Habilitado = null;
			    }
                else
			    {
				    // Habilitado follows the same convention: 'S' or a blank value gives true, any
				    // other text gives false, and NULL gives null.
				    codigo.Habilitado = ((String)p_reader["Habilitado"]) == "S" || (((String)p_reader["Habilitado"]).Trim() == "");
			    }
                if (p_reader["Lineas"] is DBNull)
			    {
				    codigo.Lineas = null;
			    }
                else
			    {
				    // Convert.ToInt32 accepts any numeric column type here, unlike the direct
				    // (int) unbox used for TolCredito.
				    codigo.Lineas = Convert.ToInt32(p_reader["Lineas"]);
			    }
                codigo.Lista = ((String)p_reader["Lista"]).Trim();
                codigo.Localidad = ((String)p_reader["Localidad"]).Trim();
                codigo.MCredito = ((String)p_reader["MCredito"]).Trim();
                codigo.MFactura = ((String)p_reader["MFactura"]).Trim();
                codigo.Obs1 = ((String)p_reader["Obs1"]).Trim();
                codigo.Obs2 = ((String)p_reader["Obs2"]).Trim();
                codigo.Pais = ((String)p_reader["Pais"]).Trim();
                codigo.Sexo = ((String)p_reader["Sexo"]).Trim();
                if (p_reader["TCredito"] is DBNull)
			    {
				    codigo.TCredito = null;
			    }
                else
			    {
				    codigo.TCredito = (float)(decimal)p_reader["TCredito"];
			    }
                codigo.Telefono = ((String)p_reader["Telefono"]).Trim();
                if (p_reader["TImp"] is DBNull)
			    {
				    codigo.TImp = null;
			    }
                else
			    {
				    codigo.TImp = Convert.ToInt32(p_reader["TImp"]);
			    }
                if (p_reader["TIva"] is DBNull)
                {
					    codigo.TIva = null;
				    }
                else
                {
                            codigo.TIva = Convert.ToInt32(p_reader["TIva"]);
				    }
                if (p_reader["TolCredito"] is DBNull)
                {
					    codigo.TolCredito = null;
				    }
                else
                {
                    // The (int) unbox requires the column to arrive exactly as Int32. A short or
                    // decimal column throws InvalidCastException.
                    codigo.TolCredito = (int)p_reader["TolCredito"];
				    }
                codigo.Vendedor = ((String)p_reader["Vendedor"]).Trim();
            }

            // Each of these three options issues another query on pConn for every row while the
            // caller's reader is still open. This works only if the driver accepts a second active
            // statement on that connection.
            if (pCargarVinculos)
            {
                codigo.ListaVinculos = GetVinculosNullDeCodigo(codigo.Codigo, pConn).ToArray();
            }
            if (pCargarAtributos)
            {
                codigo.ListaAtributos = GetAtributosNullDeCodigo(codigo.Codigo, pConn).ToArray();
            }

            if (pCargarTxt)
            {
                // Datos is overwritten with the joined codigos_txt lines, replacing the column
                // value read above when pNecesitoCodigos was true.
                codigo.Datos = GetTxtDatosCodigo(codigo.Codigo, pConn);
            }

            return codigo;
        }
        //Precondicion: Fila en DataRow
        //Poscondicion: Obtiene un PSIGContractsNull.DatoCodigoNull 
        private DatoCodigoNull GetCodigoNullFromDataReader(DataRow pDr, OdbcConnection pConn)
        {
            // Reads every column unconditionally, including Ruc and all text fields, so the
            // DataRow must come from the full codigos table with non-NULL text columns.
            DatoCodigoNull codigo = new DatoCodigoNull();
            codigo.Cedula = ((String)pDr["Cedula"]).Trim();
            codigo.Codigo = ((String)pDr["Codigo"]).Trim();

            if (pDr["Comision"] is DBNull)
            {
                codigo.Comision = null;
            }
            else
            {
                codigo.Comision = (float)(decimal)pDr["Comision"];
            }
            codigo.Contacto1 = ((String)pDr["Contacto1"]).Trim();
            codigo.Contacto2 = ((String)pDr["Contacto2"]).Trim();
            codigo.CPostal = ((String)pDr["CPostal"]).Trim();
            codigo.Datos = ((String)pDr["Datos"]).Trim();
            codigo.Depart = ((String)pDr["Depart"]).Trim();
            codigo.Direccion = ((String)pDr["Direccion"]).Trim();
            if (pDr["Dto1"] is DBNull)
            {
                codigo.Dto1 = null;
            }
            else
            {
                codigo.Dto1 = (float)(decimal)pDr["Dto1"];
            }
            if (pDr["Dto2"] is DBNull)
            {
                codigo.Dto2 = null;
            }
            else
            {
                codigo.Dto2 = (float)(decimal)pDr["Dto2"];
            }
            if (pDr["Dto3"] is DBNull)
            {
                codigo.Dto3 = null;
            }
            else
            {
                codigo.Dto3 = (float)(decimal)pDr["Dto3"];

            }
            codigo.ECivil = ((String)pDr["ECivil"]).Trim();
            codigo.EMail = ((String)pDr["EMail"]).Trim();
            if (pDr["exento"] is DBNull)
            {
                codigo.Excento = null;
            }
            else
            {
                // In this overload only a trimmed 'S' is true; a blank exento gives false.
                codigo.Excento = ("S" == ((String)pDr["exento"]).Trim());
            }
            if (pDr["ExentoIAdic"] is DBNull)
            {
                codigo.ExentoIAdic = null;
            }
            else
            {
                // ExentoIAdic: a trimmed 'S' gives true and anything else gives false; NULL stays
                // null.
                codigo.ExentoIAdic = (((String)pDr["ExentoIAdic"]).Trim() == "S");
            }
            codigo.Fax = ((String)pDr["Fax"]).Trim();
            if (pDr["FechaAlta"] is DBNull)
            {
                codigo.FechaAlta = null;
            }
            else
            {
                codigo.FechaAlta = (DateTime)pDr["FechaAlta"];
            }
            if (pDr["FechaNac"] is DBNull)
            {
                codigo.FechaNac = null;

            }
            else
            {
                codigo.FechaNac = (DateTime)pDr["FechaNac"];
            }
            codigo.FormaPago = ((String)pDr["FormaPago"]).Trim();
            codigo.Grupo = ((String)pDr["Grupo"]).Trim();
            if (pDr["Habilitado"] is DBNull)
            {
                codigo.Habilitado = null;

            }
            else
            {
                // Habilitado is true only when the value equals 'S'.
                codigo.Habilitado = ((String)pDr["Habilitado"]) == "S";

            }
            if (pDr["Lineas"] is DBNull)
            {
                codigo.Lineas = null;

            }
            else
            {
                codigo.Lineas = Convert.ToInt32(pDr["Lineas"]);
            }
            codigo.Lista = ((String)pDr["Lista"]).Trim();
            codigo.Localidad = ((String)pDr["Localidad"]).Trim();
            codigo.MCredito = ((String)pDr["MCredito"]).Trim();
            codigo.MFactura = ((String)pDr["MFactura"]).Trim();

            if (!(pDr["Nombre"] is DBNull))
            {
                codigo.Nombre = ((String)pDr["Nombre"]).Trim();

            }

            codigo.Obs1 = ((String)pDr["Obs1"]).Trim();
            codigo.Obs2 = ((String)pDr["Obs2"]).Trim();
            codigo.Pais = ((String)pDr["Pais"]).Trim();
            codigo.RazonSoc = ((String)pDr["RazonSoc"]).Trim();
            codigo.Ruc = ((String)pDr["Ruc"]).Trim();

            codigo.Sexo = ((String)pDr["Sexo"]).Trim();

            if (pDr["TCredito"] is DBNull)
            {
                codigo.TCredito = null;

            }
            else
            {
                codigo.TCredito = (float)(decimal)pDr["TCredito"];
            }
            codigo.Telefono = ((String)pDr["Telefono"]).Trim();
            if (pDr["TImp"] is DBNull)
            {
                codigo.TImp = null;
            }
            else
            {
                codigo.TImp = Convert.ToInt32(pDr["TImp"]);

            }
            if (pDr["TIva"] is DBNull)
            {
                codigo.TIva = null;
            }
            else
            {
                codigo.TIva = Convert.ToInt32(pDr["TIva"]);
            }
            if (pDr["TolCredito"] is DBNull)
            {
                codigo.TolCredito = null;
            }
            else
            {
                codigo.TolCredito = (int)pDr["TolCredito"];

            }
            codigo.Vendedor = ((String)pDr["Vendedor"]).Trim();
            return codigo;
        }

        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoCodigo
        private DatoCodigo GetCodigoFromDataReader(OdbcDataReader p_reader, bool pNecesitoCodigos, bool pCargarVinculos, bool pCargarAtributos, bool pCargarTxt, bool pCargaRuc, OdbcConnection pConn)
        {
            // Non-null contract: database NULLs become defaults instead of null, with 0 for
            // numbers, false for flags and DateTime.MinValue for dates. Callers cannot tell a NULL
            // from a real zero.
            DatoCodigo codigo = new DatoCodigo();
            codigo.Cedula = ((String)p_reader["Cedula"]).Trim();
            codigo.Codigo = ((String)p_reader["Codigo"]).Trim();
			// Nombre is cast without a DBNull check, so this reader requires a non-NULL name.
			codigo.Nombre = ((String)p_reader["Nombre"]).Trim();
            codigo.RazonSoc = ((String)p_reader["RazonSoc"]).Trim();

            if (pCargaRuc)
            {
                codigo.Ruc = ((String)p_reader["Ruc"]).Trim();
            }

            if (pNecesitoCodigos)
            {
				if (p_reader["Comision"] is DBNull)
				{
					codigo.Comision = 0.0f;
				}
				else
				{
                    codigo.Comision = (float)(decimal)p_reader["Comision"];
				}
                codigo.Contacto1 = ((String)p_reader["Contacto1"]).Trim();
                codigo.Contacto2 = ((String)p_reader["Contacto2"]).Trim();
                codigo.CPostal = ((String)p_reader["CPostal"]).Trim();
                codigo.Datos = ((String)p_reader["Datos"]).Trim();
                codigo.Depart = ((String)p_reader["Depart"]).Trim();
                codigo.Direccion = ((String)p_reader["Direccion"]).Trim();
				if (p_reader["Dto1"] is DBNull)
				{
					codigo.Dto1 = 0.0f;
				}
				else
				{
                    codigo.Dto1 = (float)(decimal)p_reader["Dto1"];
				}
				if (p_reader["Dto2"] is DBNull)
				{
					codigo.Dto2 = 0.0f;
				}
				else
				{
                    codigo.Dto2 = (float)(decimal)p_reader["Dto2"];
				}
				if (p_reader["Dto3"] is DBNull)
				{
					codigo.Dto3 = 0.0f;
				}
				else
				{
                    codigo.Dto3 = (float)(decimal)p_reader["Dto3"];
				}
                codigo.ECivil = ((String)p_reader["ECivil"]).Trim();
                codigo.EMail = ((String)p_reader["EMail"]).Trim();
				if (p_reader["exento"] is DBNull)
				{
					codigo.Excento = false;
				}
				else
				{
                    // In this contract only a trimmed 'S' is true; blank and 'N' give false.
                    codigo.Excento = ("S" == ((String)p_reader["exento"]).Trim());
				}
				if (p_reader["ExentoIAdic"] is DBNull)
				{
					codigo.ExentoIAdic = false;
				}
				else
				{
                    codigo.ExentoIAdic = (((String)p_reader["ExentoIAdic"]).Trim() == "S");
				}
                codigo.Fax = ((String)p_reader["Fax"]).Trim();
				if (p_reader["FechaAlta"] is DBNull)
				{
					codigo.FechaAlta = DateTime.MinValue;
				}
				else
				{
                    codigo.FechaAlta = (DateTime)p_reader["FechaAlta"];
				}
                if (p_reader["FechaNac"] is DBNull)
				{
					codigo.FechaNac = DateTime.MinValue;
				}
				else
				{
                    codigo.FechaNac = (DateTime)p_reader["FechaNac"];
				}
                codigo.FormaPago = ((String)p_reader["FormaPago"]).Trim();
                codigo.Grupo = ((String)p_reader["Grupo"]).Trim();
				if (p_reader["Habilitado"] is DBNull)
				{
					codigo.Habilitado = false;
				}
				else
				{
                    // Habilitado is true only for the exact text 'S'; NULL was already mapped to
                    // false above.
                    codigo.Habilitado = ((String)p_reader["Habilitado"]) == "S";
				}
				if (p_reader["Lineas"] is DBNull)
				{
					codigo.Lineas = 0;
				}
				else
				{
                    codigo.Lineas = Convert.ToInt32(p_reader["Lineas"]);
				}
                codigo.Lista = ((String)p_reader["Lista"]).Trim();
                codigo.Localidad = ((String)p_reader["Localidad"]).Trim();
                codigo.MCredito = ((String)p_reader["MCredito"]).Trim();
                codigo.MFactura = ((String)p_reader["MFactura"]).Trim();
                codigo.Obs1 = ((String)p_reader["Obs1"]).Trim();
                codigo.Obs2 = ((String)p_reader["Obs2"]).Trim();
                codigo.Pais = ((String)p_reader["Pais"]).Trim();
                codigo.Sexo = ((String)p_reader["Sexo"]).Trim();
				if (p_reader["TCredito"] is DBNull)
				{
					codigo.TCredito = 0.0f;
				}
				else
				{
                    codigo.TCredito = (float)(decimal)p_reader["TCredito"];
				}
                codigo.Telefono = ((String)p_reader["Telefono"]).Trim();
				if (p_reader["TImp"] is DBNull)
				{
					codigo.TImp = 0;
				}
				else
				{
                    codigo.TImp = Convert.ToInt32(p_reader["TImp"]);
				}
                if (p_reader["TIva"] is DBNull)
				{
					codigo.TIva = 0;
				} else 
				{
                    codigo.TIva = Convert.ToInt32(p_reader["TIva"]);
				}
				if (p_reader["TolCredito"] is DBNull)
                {
					codigo.TolCredito = 0;
				}
				else
                {
                    codigo.TolCredito = (int)p_reader["TolCredito"];
				}
                codigo.Vendedor = ((String)p_reader["Vendedor"]).Trim();
            }

			// These options use the non-null attribute and link readers, which exclude empty
			// values in SQL and in code.
			if (pCargarVinculos)
			{
				codigo.ListaVinculos = GetVinculosDeCodigo(codigo.Codigo, pConn).ToArray();
			}
			if (pCargarAtributos)
			{
				codigo.ListaAtributos = GetAtributosDeCodigo(codigo.Codigo, pConn).ToArray();
			}

			if (pCargarTxt)
			{
				codigo.Datos = GetTxtDatosCodigo(codigo.Codigo, pConn);
			}

            return codigo;
        }

        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.Unidad
        private Unidad GetDatoArticuloUnidadesFromDataReader(OdbcDataReader pReader, OdbcConnection pConn)
        {
            // Any exception is swallowed. A missing or unconvertible column leaves the remaining
            // fields at their defaults, and the partly filled Unidad is still returned.
            Unidad unidad = new Unidad();

            try
            {
                unidad.FactorConversion = Utils.Util.GetDouble(pReader, "conver");
                unidad.Decimales = Utils.Util.GetDouble(pReader, "decimales");
                unidad.UnidadNombre = pReader["unidad"].ToString().Trim();
            }
            catch (Exception)
            {
            }
            return unidad;
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoArticulo
        private PSIGContracts.DatoArticulo GetDatoArticuloFromDataReader(OdbcDataReader pReader, DatoArticuloProyeccion pProyeccion, OdbcConnection pConn)
        {
            // Any exception is swallowed and the partly filled article is returned. A failing
            // column also skips everything after it, including the attribute, link and text
            // queries.
            PSIGContracts.DatoArticulo articulo = new DatoArticulo();
            try
            {
                articulo.Abc = pReader["abc"].ToString().Trim();
                articulo.Activo = pReader["activo"].ToString().Trim();
                articulo.Articulo = pReader["articulo"].ToString().Trim();
                articulo.Atributos = pReader["atributos"].ToString().Trim();
                articulo.Claveauxiliar = pReader["claveauxiliar"].ToString().Trim();
                articulo.Codigobarras = pReader["codigobarras"].ToString().Trim();
                articulo.Ctrlstock = pReader["ctrlstock"].ToString().Trim();
                articulo.Familia = pReader["familia"].ToString().Trim();
                articulo.Fechavto = pReader["fechavto"].ToString().Trim();
                articulo.Grar = pReader["grar"].ToString().Trim();
                // A blank Lineas_txt becomes 0; otherwise the trimmed text must parse as an Int32,
                // or the catch below ends the mapping.
                articulo.Lineas_txt = String.IsNullOrEmpty(pReader["Lineas_txt"].ToString().Trim()) ? 0 : Convert.ToInt32(pReader["Lineas_txt"].ToString().Trim());
                articulo.Lista = pReader["lista"].ToString().Trim();
                if (pProyeccion.ListaAtributos)
                {
                    articulo.ListaAtributos = GetAtributosDeArticulo(articulo.Articulo, pConn).ToArray();
                }
                if (pProyeccion.ListaVinculos)
                {
                    articulo.ListaVinculos = GetVinculosDeArticulo(articulo.Articulo, pConn).ToArray();
                }
                articulo.Nombre = pReader["nombre"].ToString().Trim();
                articulo.Nombreext = pReader["nombreext"].ToString().Trim();
                articulo.Partida = pReader["partida"].ToString().Trim();
                articulo.Porc1 = String.IsNullOrEmpty(pReader["porc1"].ToString().Trim()) ? 0 : Convert.ToInt32(pReader["porc1"].ToString().Trim());
                articulo.Porc2 = String.IsNullOrEmpty(pReader["porc2"].ToString().Trim()) ? 0 : Convert.ToInt32(pReader["porc2"].ToString().Trim());
                articulo.Serie = pReader["serie"].ToString().Trim();
                articulo.Ubicacion = pReader["ubicacion"].ToString().Trim();
                articulo.Zafra = pReader["zafra"].ToString().Trim();
                if (pProyeccion.Texto)
                {
                    articulo.Texto = GetTextoArticulo(articulo.Articulo, pConn);
                }
            }
            catch (Exception){ }
            return articulo;
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContractsNull.DatoArticuloNull 
        private DatoArticuloNull GetDatoArticuloNullFromDataReader(OdbcDataReader pReader, DatoArticuloNullProyeccion pProyeccion, ConnectionClass pConn, bool pEsLocal)
        {
            // No try/catch here, so a missing column or a bad number propagates to the caller.
            // Text fields go through Util.GetStr.
            DatoArticuloNull articulo = new DatoArticuloNull();
            articulo.Abc = Utils.Util.GetStr(pReader, "abc");
            articulo.Activo = Utils.Util.GetStr(pReader, "activo");
            articulo.Articulo = Utils.Util.GetStr(pReader, "articulo");
            articulo.Atributos = Utils.Util.GetStr(pReader, "atributos");
            articulo.Claveauxiliar = Utils.Util.GetStr(pReader, "claveauxiliar");
            if (pProyeccion.Codigobarras)
            {
                // With the barcode projection the caller joins articulos_codigos_de_barra, and its
                // 'codigodebarra' column is read here. An article with several barcodes produces
                // one row, and so one result, per barcode.
                articulo.Codigobarras = Utils.Util.GetStr(pReader, "codigodebarra");
            }
            articulo.Ctrlstock = Utils.Util.GetStr(pReader, "ctrlstock");
            articulo.Familia = Utils.Util.GetStr(pReader, "familia");
            articulo.Fechavto = Utils.Util.GetStr(pReader, "fechavto");
            articulo.Grar = Utils.Util.GetStr(pReader, "grar");
            // Images are loaded only when the projection asks for them and the row's 'objeto' flag
            // is 'S'. This avoids file access for articles without an image.
            if (pProyeccion.Imagen && Utils.Util.GetStr(pReader, "objeto") == "S")
            {
                articulo.Imagen = GetImagenArticulo(articulo.Articulo, pConn, pEsLocal);
            }
            // A blank Lineas_txt gives 0; other text must parse as an integer or Convert.ToInt32
            // throws.
            articulo.Lineas_txt = String.IsNullOrEmpty(Utils.Util.GetStr(pReader, "Lineas_txt")) ? 0 : Convert.ToInt32(Utils.Util.GetStr(pReader, "Lineas_txt"));
            articulo.Lista = Utils.Util.GetStr(pReader, "lista");
            if (pProyeccion.ListaAtributos)
            {
                articulo.ListaAtributos = GetAtributosNullDeArticulo(articulo.Articulo, pConn.OdbcConn).ToArray();
            }
            if (pProyeccion.ListaVinculos)
            {
                articulo.ListaVinculos = GetVinculosNullDeArticulo(articulo.Articulo, pConn.OdbcConn).ToArray();
            }
            articulo.Nombre = Utils.Util.GetStr(pReader, "nombre");
            articulo.Nombreext = Utils.Util.GetStr(pReader, "nombreext");
            articulo.Partida = Utils.Util.GetStr(pReader, "partida");
            articulo.Porc1 = String.IsNullOrEmpty(Utils.Util.GetStr(pReader, "porc1")) ? 0 : Convert.ToInt32(Utils.Util.GetStr(pReader, "porc1"));
            articulo.Porc2 = String.IsNullOrEmpty(Utils.Util.GetStr(pReader, "porc2")) ? 0 : Convert.ToInt32(Utils.Util.GetStr(pReader, "porc2"));
            articulo.Serie = Utils.Util.GetStr(pReader, "serie");
            if (pProyeccion.Ubicacion)
            {
                // The Ubicacion projection replaces the single ubicacion column with the per-local
                // list, and only when the stock parameter CtaUbicacion is non-empty. If the
                // projection is on and that parameter is empty, neither field is set. A null from
                // FirstOrDefault() throws NullReferenceException.
                if (!String.IsNullOrEmpty(BufferPSIG.Instance(pEsLocal, true).GetParStk(pConn).FirstOrDefault().CtaUbicacion.StrValue))
                {
                    articulo.ListaUbicaciones = GetUbicacionesNullDeArticulo(articulo.Articulo, pConn).ToArray();
                }
            }
            else articulo.Ubicacion = Utils.Util.GetStr(pReader, "ubicacion");
            articulo.Zafra = Utils.Util.GetStr(pReader, "zafra");
            if (pProyeccion.Texto)
            {
                articulo.Texto = GetTextoArticulo(articulo.Articulo, pConn.OdbcConn);
            }
            return articulo;
        }

        /// <summary>
        /// Loads the main image &lt;article&gt;.JPG and then the numbered extras
        /// &lt;article&gt;~1.JPG, ~2.JPG and so on, each with its MD5 hash. Example: files A.JPG,
        /// A~1.JPG and A~3.JPG yield two photos, because the gap at ~2 ends the search.
        /// </summary>
        private Foto[] GetImagenArticulo(String pArticulo, ConnectionClass pOdbcConn, bool pEsLocal)
        {
            List<Foto> lstFotos = new List<Foto>();
            Foto unaFoto = new Foto();
            // The folder comes from the stock parameter PathImagen. GetRutaImagen appends the file
            // name directly, so the value needs a trailing separator to name a folder.
            String path = BufferPSIG.Instance(pEsLocal, true).GetParStk(pOdbcConn).FirstOrDefault().PathImagen.StrValue;

            // The main image is read outside any try, so a missing <article>.JPG makes the whole
            // call throw; only the numbered extras are optional.
            String rutaImagen = GetRutaImagen(path, pArticulo + ".JPG");
            using (var md5 = MD5.Create())
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(rutaImagen))
                {
                    // The hash is computed over the file bytes as stored on disk, before the image
                    // is decoded.
                    var hash = md5.ComputeHash(stream);
                    StringBuilder sb = new StringBuilder(hash.Length);
                    for (int i = 0; i < hash.Length; ++i)
                    {
                        // 'X2' writes two uppercase hex digits per byte, so the 16-byte MD5
                        // becomes a 32-character string.
                        sb.Append(hash[i].ToString("X2"));
                    }
                    unaFoto.HashMD5 = sb.ToString();
                }
            }

            // The image is decoded and saved again as JPEG, so Imagen holds re-encoded bytes that
            // can differ from the hashed file. HashMD5 still identifies the file on disk.
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(rutaImagen))
            using (var stream = new System.IO.MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                unaFoto.Imagen = stream.ToArray();
            }
            unaFoto.Nombre = pArticulo + ".JPG";
            lstFotos.Add(unaFoto);

            int contador = 1;
            bool estanLasFotos = true;
            // Probes ~1, ~2 and so on until a file fails to open or decode; contador only advances
            // after a successful read.
            while (estanLasFotos)
            {
                try
                {
                    unaFoto = new Foto();
                    String rutaImagen2 = GetRutaImagen(path, pArticulo + "~" + contador + ".JPG");
                    using (var md5 = MD5.Create())
                    {
                        using (System.IO.FileStream stream = System.IO.File.OpenRead(rutaImagen2))
                        {
                            var hash = md5.ComputeHash(stream);
                            StringBuilder sb = new StringBuilder(hash.Length);
                            for (int i = 0; i < hash.Length; ++i)
                            {
                                sb.Append(hash[i].ToString("X2"));
                            }
                            unaFoto.HashMD5 = sb.ToString();
                        }
                    }

                    using (System.Drawing.Image image2 = System.Drawing.Image.FromFile(rutaImagen2))
                    using (var stream = new System.IO.MemoryStream())
                    {
                        image2.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        unaFoto.Imagen = stream.ToArray();
                    }
                    unaFoto.Nombre = pArticulo + "~" + contador + ".JPG";
                    lstFotos.Add(unaFoto);
                    contador++;
                }
                catch (Exception)
                {
                    // Any exception, not only a missing file, ends the sequence silently, and the
                    // photos gathered so far are returned.
                    estanLasFotos = false;
                }
            }
            return lstFotos.ToArray();
        }

        //Arma la ruta de una imagen y verifica que quede dentro de la carpeta de imagenes
        private static String GetRutaImagen(String pPath, String pNombre)
        {
            // Appending '_' before GetDirectoryName resolves both forms of pPath to a folder. Base
            // C:\img\ gives C:\img. Base C:\img\art gives C:\img, and names are then prefixed with
            // 'art'.
            String carpeta = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(pPath + "_"));
            String ruta = System.IO.Path.GetFullPath(pPath + pNombre);
            // The separator is added so that a sibling such as C:\img2\x does not pass the prefix
            // test for C:\img.
            String prefijo = carpeta.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? carpeta : carpeta + System.IO.Path.DirectorySeparatorChar;
            // Ordinal, case-insensitive comparison. A name that resolves outside the folder, for
            // example one containing ..\, throws ArgumentException. For the numbered extras that
            // exception simply ends the loop.
            if (!ruta.StartsWith(prefijo, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nombre de imagen no valido: " + pNombre);
            }
            return ruta;
        }


        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoArticuloPrecio
        private DatoArticuloPrecio GetArticuloPrecioFromDataReader(OdbcDataReader pReader)
        {
            // A NULL Fecha becomes today's date. The four key and text columns are cast directly
            // without trimming, so they keep any padding and throw on NULL.
            DatoArticuloPrecio datoArtPrecio = new DatoArticuloPrecio()
            {
                Fecha = (pReader["Fecha"] == System.DBNull.Value) ? DateTime.Today : (DateTime)pReader["Fecha"],
                Articulo = (String)pReader["Articulo"],
                Lista = (String)pReader["Lista"],
                Moneda = (String)pReader["Moneda"]
            };

            // The (Nullable<decimal>) unbox requires PrecioAct to arrive as decimal. A NULL
            // becomes price 0 after narrowing to float.
            decimal? pPrecio = (pReader["PrecioAct"] == System.DBNull.Value) ? null : (Nullable<decimal>)pReader["PrecioAct"];
            datoArtPrecio.Precio = pPrecio == null ? 0 : (float)pPrecio;

            datoArtPrecio.Unidad = (String)pReader["Unidad"];

            return datoArtPrecio;
        }

        //Precondicion: reader en la posicion de la fila que quiero traer, connection para obtener los decimales de la lista de precios
        //Poscondicion: Obtiene un PSIGContractsNull.DatoArticuloPrecioActualAnterior
        private DatoArticuloPrecioActualAnterior GetArticuloPrecio_PrecioAntFromDataReader(OdbcDataReader pReader, OdbcConnection connection, int? pCantDeci = null)
        {
            // Prices are rounded to the price list's decimals. When pCantDeci is null, the
            // decimals are read with an extra query for each row.
            DatoArticuloPrecioActualAnterior datoArtPrecio = new DatoArticuloPrecioActualAnterior();

            datoArtPrecio.Fecha = Utils.Util.GetDateTimeNull(pReader, "fecha");
            datoArtPrecio.Articulo = Utils.Util.GetStr(pReader, "articulo");
            datoArtPrecio.Lista = Utils.Util.GetStr(pReader, "lista");
            datoArtPrecio.Moneda = Utils.Util.GetStr(pReader, "moneda");

            datoArtPrecio.Precio = Utils.Util.GetDecimalNull(pReader, "precioact");
            // pCantDeci is supplied by GetArticuloPrecio_PrecioAnt when its filter names a list;
            // otherwise each row's own list is looked up.
            int cantDecimales = pCantDeci == null ? GetDecimalFromList(datoArtPrecio.Lista, connection) : pCantDeci.Value;
            if (datoArtPrecio.Precio != null)
            {
                // decimal.Round rounds midpoints to even. With 2 decimals, 1.005 becomes 1.00 and
                // 1.015 becomes 1.02.
                datoArtPrecio.Precio = decimal.Round(datoArtPrecio.Precio.Value, cantDecimales);
            }
            datoArtPrecio.PrecioAnterior = Utils.Util.GetDecimalNull(pReader, "precioant");
            if (datoArtPrecio.PrecioAnterior != null)
            {
                // Math.Round on a decimal uses the same to-even rule, so the previous price rounds
                // exactly like the current one.
                datoArtPrecio.PrecioAnterior = Math.Round(datoArtPrecio.PrecioAnterior.Value, cantDecimales);
            }
            datoArtPrecio.Unidad = Utils.Util.GetStr(pReader, "unidad");
            datoArtPrecio.Emite = Utils.Util.GetStr(pReader, "emite");

            return datoArtPrecio;
        }
        /// <summary>
        /// Returns the decimals of a price list, or 0 when the list is not found. Only the first
        /// row is read. Single quotes in the name are doubled; a null name makes Replace throw
        /// NullReferenceException.
        /// </summary>
        private int GetDecimalFromList(string listName, OdbcConnection pConn)
        {
            String odbcQuery = "lista_precios";
            OdbcCommand comRead = new OdbcCommand("SELECT p.decimales FROM " + odbcQuery + " p WHERE p.lista='" + listName.Replace("'", "''") + "'", pConn);
            OdbcDataReader reader = comRead.ExecuteReader();
            int decimales = 0;
            if  (reader.Read())
            {
                decimales = Utils.Util.GetInt(reader, "decimales");
            }
            reader.Dispose();
            comRead.Dispose();
            return decimales;
        }

        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoArticuloAlternativo
        private DatoArticuloAlternativo GetDatoArticuloAlternativoFromDataReader(OdbcDataReader p_reader) 
        {
            // Only the articulo column is mapped; the barcode that matched is not carried into the
            // result.
            return new DatoArticuloAlternativo()
            {
                Articulo = Utils.Util.GetStr(p_reader, "articulo")
            };
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoTipoVariedad
        private DatoTipoVariedad GetTipoVariedadFromDataReader(OdbcDataReader pReader)
        {
            return new DatoTipoVariedad()
            {
                Variedad = Utils.Util.GetStr(pReader, "variedad"),
                Descripcion = Utils.Util.GetStr(pReader, "des")
            };
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoRubro
        private DatoRubro GetRubroFromDataReader(OdbcDataReader pReader, OdbcConnection pConn)
        {
            // Maps one plan_de_cuentas row; every field is read as text through Util.GetStr.
            return new DatoRubro()
            {
                Apertura = Utils.Util.GetStr(pReader, "apertura"),
                DifCambio = Utils.Util.GetStr(pReader, "difcambio"),
                Documento = Utils.Util.GetStr(pReader, "documento"),
                FValor = Utils.Util.GetStr(pReader, "fvalor"),
                Moneda = Utils.Util.GetStr(pReader, "moneda"),
                Nombre = Utils.Util.GetStr(pReader, "nombre"),
                Rubro = Utils.Util.GetStr(pReader, "rubro"),
                Tecntr = Utils.Util.GetStr(pReader, "tecntr"),
                Tipo = Utils.Util.GetStr(pReader, "tipo"),
                TradCodigo = Utils.Util.GetStr(pReader, "tradcodigo")
            };
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoUsuario
        private DatoUsuario GetDatoUsuarioFromDataReader(OdbcDataReader pReader, OdbcConnection pConn)
        {
            // Only the user name is mapped directly. The password is rebuilt from three smallint
            // columns below.
            DatoUsuario usuario = new DatoUsuario()
            {
                Usuario = Utils.Util.GetStr(pReader, "usuario"),
            };

            // Each piece is negated after widening to int and then cast back to short. In the
            // default unchecked context, -32768 times -1 gives 32768, which wraps back to -32768.
            short p1 = (short)(Utils.Util.GetShort(pReader, "password1") * -1);
            short p2 = (short)(Utils.Util.GetShort(pReader, "password2") * -1);
            short p3 = (short)(Utils.Util.GetShort(pReader, "password3") * -1);

            // Each short's two bytes from BitConverter are reversed; on a little-endian machine
            // that yields big-endian order. They are then turned into text by Util.GetStr.
            String s1 = Utils.Util.GetStr(System.BitConverter.GetBytes(p1).Reverse().ToArray());
            String s2 = Utils.Util.GetStr(System.BitConverter.GetBytes(p2).Reverse().ToArray());
            String s3 = Utils.Util.GetStr(System.BitConverter.GetBytes(p3).Reverse().ToArray());
            String sP = s1 + s2 + s3;

            // The three text pieces are concatenated in column order 1, 2, 3 and converted by
            // ConvertStringHexaToStringAscii. GetDatoUsuario hashes this result for the
            // comparison.
            usuario.Password = Utils.Util.ConvertStringHexaToStringAscii(sP);
            
            return usuario;
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.ContactoCompleto
        private PSIGContracts.ContactoCompleto GetContactoCompletoFromDataReader(OdbcDataReader pReader, OdbcConnection pConn)
        {
            // Maps every contact column, work and personal addresses and up to five documents, as
            // text through Util.GetStr.
            ContactoCompleto retContacto = new ContactoCompleto()
            {
                Celular = Utils.Util.GetStr(pReader, "celular"),
                Codigo = Utils.Util.GetStr(pReader, "codigo"),
                Contacto = Utils.Util.GetStr(pReader, "contacto"),
                CPostalLab = Utils.Util.GetStr(pReader, "cpostal_lab"),
                CPostalPart = Utils.Util.GetStr(pReader, "cpostal_part"),
                DepartLab = Utils.Util.GetStr(pReader, "depart_lab"),
                DepartPart = Utils.Util.GetStr(pReader, "depart_part"),
                DireccionLab = Utils.Util.GetStr(pReader, "direccion_lab"),
                DireccionPart = Utils.Util.GetStr(pReader, "direccion_part"),
                Docu1 = Utils.Util.GetStr(pReader, "docu1"),
                Docu2 = Utils.Util.GetStr(pReader, "docu2"),
                Docu3 = Utils.Util.GetStr(pReader, "docu3"),
                Docu4 = Utils.Util.GetStr(pReader, "docu4"),
                Docu5 = Utils.Util.GetStr(pReader, "docu5"),
                ECivil = Utils.Util.GetStr(pReader, "ecivil"),
                Email = Utils.Util.GetStr(pReader, "email"),
                InternoLab = Utils.Util.GetStr(pReader, "interno_lab"),
                InternoPart = Utils.Util.GetStr(pReader, "interno_part"),
                LocalidadLab = Utils.Util.GetStr(pReader, "localidad_lab"),
                LocalidadPart = Utils.Util.GetStr(pReader, "localidad_part"),
                Objeto = Utils.Util.GetStr(pReader, "objeto"),
                PaisLab = Utils.Util.GetStr(pReader, "pais_lab"),
                PaisPart = Utils.Util.GetStr(pReader, "pais_part"),
                Sexo = Utils.Util.GetStr(pReader, "sexo"),
                Tdoc1 = Utils.Util.GetStr(pReader, "tdoc1"),
                Tdoc2 = Utils.Util.GetStr(pReader, "tdoc2"),
                Tdoc3 = Utils.Util.GetStr(pReader, "tdoc3"),
                Tdoc4 = Utils.Util.GetStr(pReader, "tdoc4"),
                Tdoc5 = Utils.Util.GetStr(pReader, "tdoc5"),
                TelefonoLab = Utils.Util.GetStr(pReader, "telefono_lab"),
                TelefonoPart = Utils.Util.GetStr(pReader, "telefono_part"),
                Titulo = Utils.Util.GetStr(pReader, "titulo")
            };
            
            return retContacto;
        }
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.FormaDePago
        private PSIGContracts.FormaDePago GetFormaPagoFromDataReader(OdbcDataReader pReader, OdbcConnection pConn)
        {
            // Several coded columns are replaced in place by readable Spanish labels, and codes
            // not listed keep their raw value. CuandoFuerzaDia becomes 'Siempre' for anything
            // other than 'S'. PrimeraCuota and Tipo keep their codes, with the labels going into
            // separate description properties.
            FormaDePago fp = new FormaDePago(); 
            fp.AceptaComision = Utils.Util.GetStr(pReader, "aceptacomi");
            fp.AceptaDto = Utils.Util.GetStr(pReader, "Aceptadto");
            fp.Ajuste = Utils.Util.GetShortNull(pReader, "ajuste");
            fp.CantidadCuotasTotal = Utils.Util.GetShortNull(pReader, "cantcuotas");
            fp.Comision = Utils.Util.GetShortNull(pReader, "comision");
            fp.CuandoFuerzaDia = Utils.Util.GetStr(pReader, "cuandofuerzadia");
            // Only 'S' gives 'Si fin de semana'. Blank, NULL and any other code all give
            // 'Siempre'.
            if (fp.CuandoFuerzaDia == "S")
			{
				fp.CuandoFuerzaDia = "Si fin de semana";
			}
			else
			{
				fp.CuandoFuerzaDia = "Siempre";
			}
            fp.CuotasEspeciales = Utils.Util.GetShortNull(pReader, "cuotasespeciales");
            fp.Descripcion = Utils.Util.GetStr(pReader, "des");
            fp.Descuento = Utils.Util.GetDecimalNull(pReader, "descuento");
            fp.Desplazamiento1 = Utils.Util.GetShortNull(pReader, "desplaz1");
            fp.Desplazamiento2 = Utils.Util.GetShortNull(pReader, "desplaz2");
            fp.DesplazamientoEntreCuotas = Utils.Util.GetShortNull(pReader, "desplazcuo");
            fp.DiaSemana = Utils.Util.GetStr(pReader, "diasemana");
            fp.Documentar = Utils.Util.GetStr(pReader, "documentar");
            fp.Fecha = Utils.Util.GetDateTimeNull(pReader, "fecha");
            fp.FormaPago = Utils.Util.GetStr(pReader, "formapago");
            fp.FuerzaDiaDeSemana = Utils.Util.GetStr(pReader, "fuerzadiasem");
			// Day codes start with '0' for Sabado, so '2' is Lunes and '6' is Viernes. Any other
			// value is kept unchanged.
			switch (fp.FuerzaDiaDeSemana)
			{
				case "0" :
					fp.FuerzaDiaDeSemana = "Sabado";
					break;
				case "1" :
					fp.FuerzaDiaDeSemana = "Domingo";
					break;
				case "2" :
					fp.FuerzaDiaDeSemana = "Lunes";
					break;
				case "3" :
					fp.FuerzaDiaDeSemana = "Martes";
					break;
				case "4" :
					fp.FuerzaDiaDeSemana = "Miercoles";
					break;
				case "5" :
					fp.FuerzaDiaDeSemana = "Jueves";
					break;
				case "6" :
					fp.FuerzaDiaDeSemana = "Viernes";
					break;
			}
            fp.PrimeraCuota = Utils.Util.GetStr(pReader, "primercuota");
			// The raw code stays in PrimeraCuota. Codes outside 1-3 leave PrimeraCuotaDescripcion
			// unset.
			switch (fp.PrimeraCuota)
			{
				case "1" :
					fp.PrimeraCuotaDescripcion = "La pide";
					break;
				case "2" :
					fp.PrimeraCuotaDescripcion = "Pide distinta de cero";
					break;
				case "3" :
					fp.PrimeraCuotaDescripcion = "Calcula automaticamente";
					break;
			}
            fp.Rutina = Utils.Util.GetStr(pReader, "rutina");
			fp.Tipo = Utils.Util.GetStr(pReader, "tipo");
			// Tipo codes run '1' to '9' and then 'A' to 'C'. An unknown code leaves
			// DescripcionTipo unset, while Tipo keeps the raw code.
			switch (fp.Tipo)
			{
				case "1" :
					fp.DescripcionTipo = "No tiene vencimiento";
					break;
				case "2" :
					fp.DescripcionTipo = "Solicita vencimiento por pantalla";
					break;
				case "3" :
					fp.DescripcionTipo = "Vencimiento es la fecha zafra (fecha)";
					break;
				case "4" :
					fp.DescripcionTipo = "Vencimiento es desp1 dias comerciales";
					break;
				case "5" :
					fp.DescripcionTipo = "Vencimiento es desp1 dias corridos";
					break;
				case "6" :
					fp.DescripcionTipo = "C.cuot. c/vto1 a los desp1 dias y las sgtes cuotas comenzando desp2 de la 1ra.";
					break;
				case "7" :
					fp.DescripcionTipo = "Pide vto. neto y vto. impuestos por pantalla";
					break;
				case "8" :
					fp.DescripcionTipo = "Pide dos vtos. e importe de la 1a. cuota";
					break;
				case "9" :
					fp.DescripcionTipo = "Vencimiento es desp1 dias de fin de semana";
					break;
				case "A" :
					fp.DescripcionTipo = "C.cuot. c/vto1 a los desp1 dias comerciales y las sgtes cuotas comenzando desp2 de la 1ra.";
					break;
				case "B" :
					fp.DescripcionTipo = "Solicita vencimientos e importes";
					break;
				case "C" :
					fp.DescripcionTipo = "Solicita vencimientos e importes y resto de cuotas calculadas (c/vto1 a los desp1 dias y las sgtes cuotas comenzando desp2 de la 1ra.)";
					break;
			}
			// The first displacement also accepts 'F' for the document date. The second
			// displacement and the installment displacement accept only D, S and M.
			fp.TipoDesplazamiento1 = Utils.Util.GetStr(pReader, "tipodesp1");
			switch (fp.TipoDesplazamiento1)
			{
				case "D" :
					fp.TipoDesplazamiento1 = "Dia";
					break;
				case "S" :
					fp.TipoDesplazamiento1 = "Semana";
					break;
				case "M" :
					fp.TipoDesplazamiento1 = "Mes";
					break;
				case "F" :
					fp.TipoDesplazamiento1 = "Fecha Docu.";
					break;
			}
			fp.TipoDesplazamiento2 = Utils.Util.GetStr(pReader, "tipodesp2");
			switch (fp.TipoDesplazamiento2)
			{
				case "D" :
					fp.TipoDesplazamiento2 = "Dia";
					break;
				case "S" :
					fp.TipoDesplazamiento2 = "Semana";
					break;
				case "M" :
					fp.TipoDesplazamiento2 = "Mes";
					break;
			}
			fp.TipoDesplazamientoCuotas = Utils.Util.GetStr(pReader, "tipodespcuo");
			switch (fp.TipoDesplazamientoCuotas)
			{
				case "D" :
					fp.TipoDesplazamientoCuotas = "Dia";
					break;
				case "S" :
					fp.TipoDesplazamientoCuotas = "Semana";
					break;
				case "M" :
					fp.TipoDesplazamientoCuotas = "Mes";
					break;
			}
            // Payment-form texts are loaded with a separate query per row while the caller's
            // reader is still open on the connection.
            fp.Texto = GetTxtFormaDePago(fp.FormaPago, pConn).ToArray();
            return fp;
        }

        
        //Obtiene el dato adicional de un codigo (desde la tabla "txt")
        //Hace la query y devuelve la descripcion del dato adicional ordenado por posicion
        public String GetTxtDatosCodigo(String pCodigo, OdbcConnection pConn)
        {
            // Each line is trimmed and followed by Environment.NewLine, so the result ends with a
            // newline when any row exists and is empty otherwise. Blank lines are kept.
            String odbcTable = "codigos_txt";
            String odbcQuery = 
                "SELECT * FROM " + odbcTable + 
                " WHERE " + odbcTable + ".codigo = '" + EscaparComillas(pCodigo) + "'";

            StringBuilder sb = new StringBuilder();
            String texto;

            OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(odbcQuery + " order by posicion asc", pConn);
            DataSet dataSet = new DataSet();
            odbcDataAdapter.Fill(dataSet);
            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                texto = dr["texto"].ToString().Trim();
                sb.AppendLine(texto);
            }
            odbcDataAdapter.Dispose();
            dataSet.Dispose();

            return sb.ToString();
        }

        //Obtiene la lista de atributos de un codigo (desde la tabla "atributos")
        //Hace la query y devuelve la descripcion de los atributos ordenado por posicion
        public List<Atributo> GetAtributosDeCodigo(String pCodigo, OdbcConnection pConn)
        {
            // Empty attributes are excluded twice: in SQL through atributo<>'' and in code through
            // IsNullOrEmpty. The code check also catches NULL values.
            List<Atributo> Atributos = new List<Atributo>();

            String odbcQuery = "codigos_atributos";
            // The ORDER BY posicion keeps attributes in position order for the callers that turn
            // the list into an array.
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".codigo = '" + EscaparComillas(pCodigo) + "' AND " + odbcQuery + ".atributo<>'' ORDER BY " + odbcQuery + ".posicion", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);
            
            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                String valorStr = Utils.Util.GetStr(dataRow, "atributo");
                if (!String.IsNullOrEmpty(valorStr))
                {
                    Atributo atribut = new Atributo() 
                    { 
                        Posicion = Utils.Util.GetInt(dataRow, "posicion"),
                        Valor = valorStr
                    };
                    Atributos.Add(atribut);
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Atributos;
        }

        //Obtiene la lista de vinculos de un codigo (desde la tabla "vinculos")
        //Hace la query y devuelve el valor de los vinculos ordenado por posicion
        public List<Vinculo> GetVinculosDeCodigo(String pCodigo, OdbcConnection pConn)
        {
            // Same as GetAtributosDeCodigo for links: empty links are excluded in SQL and in code,
            // and results are ordered by position.
            List<Vinculo> Vinculos = new List<Vinculo>();

            String odbcQuery = "codigos_vinculos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".codigo = '" + EscaparComillas(pCodigo) + "' AND " + odbcQuery + ".vinculo<>'' ORDER BY " + odbcQuery + ".posicion", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);
            
            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                String valorStr = Utils.Util.GetStr(dataRow, "vinculo");
                if (!String.IsNullOrEmpty(valorStr))
                {
                    Vinculo vinc = new Vinculo() 
                    { 
                        Posicion = Utils.Util.GetInt(dataRow, "posicion"), 
                        Valor = valorStr 
                    };
                    Vinculos.Add(vinc);
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Vinculos;
        }

        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoCodigo> GetCodigos(DatoCodigo Codigo, DatoCodigoProyeccion pProyeccion, ConnectionClass pConnectionClass)
        {
            // The command is created before the WHERE is built, so GetWhereConditionGeneric can
            // add date parameters to it; the final text is set afterwards. pNecesitoCodigos is
            // passed as true because SELECT * reads the full codigos table.
            List<DatoCodigo> lstDatoCodigo = new List<DatoCodigo>();

            String odbcQuery = "codigos";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(Codigo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                // From the projection only Vinculos, Atributos, Texto and Ruc are used here; every
                // other column is always mapped.
                lstDatoCodigo.Add(GetCodigoFromDataReader(odbcReader, true, pProyeccion.Vinculos, pProyeccion.Atributos, pProyeccion.Texto, pProyeccion.Ruc, pConnectionClass.OdbcConn));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoCodigo;
        }
        //Trae los Codigos de una cuenta auxiliar
        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoCodigo> GetCodigosFromCuentaAuxiliar(
            String CuentaAuxiliar,
            DatoCodigoProyeccion pProyeccion,
            ConnectionClass pConnectionClass)
        {
            // Joins codigos only when the projection needs fields that codigos_por_cuenta lacks.
            // Otherwise it reads codigos_por_cuenta alone and maps only the basic fields.
            List<DatoCodigo> lstDatoCodigo = new List<DatoCodigo>();

            string odbcCcodigos_por_cuenta = "codigos_por_cuenta";
            string odbcCcodigos = "codigos";
            String odbcCommand = "";

            //Determina si es necesario unir con la tabla de codigos
            bool cargarCodigosPrimero = NecesitoCodigos(pProyeccion, pConnectionClass.TipoBaseDatos, null, null, odbcCcodigos);
            // No filter is passed to NecesitoCodigos, so the projection alone decides whether the
            // join is made.
            if (cargarCodigosPrimero)
            {
                odbcCommand =
                  "SELECT " + odbcCcodigos + ".* FROM " +
                      odbcCcodigos_por_cuenta +
                      " INNER JOIN " + odbcCcodigos +
                      " ON " + odbcCcodigos_por_cuenta + ".codigo = " + odbcCcodigos + ".codigo " +
                      " WHERE " + odbcCcodigos_por_cuenta + ".tipo = '" + EscaparComillas(CuentaAuxiliar) + "'";

            }
            else
            {
                odbcCommand =
                  "SELECT " + odbcCcodigos_por_cuenta + ".* FROM " +
                      odbcCcodigos_por_cuenta + " " +
                      " WHERE " + odbcCcodigos_por_cuenta + ".tipo = '" + EscaparComillas(CuentaAuxiliar) + "'";

            }
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                // cargarCodigosPrimero is passed on, so the reader asks for the full column set
                // only when the codigos join supplies it.
                lstDatoCodigo.Add(GetCodigoFromDataReader(odbcReader, cargarCodigosPrimero, pProyeccion.Vinculos, pProyeccion.Atributos, pProyeccion.Texto, pProyeccion.Ruc, pConnectionClass.OdbcConn));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoCodigo;
        }

        //Determina si es necesario unir con la tabla de codigos
        public bool NecesitoCodigos(DatoCodigoProyeccion pProyeccion, DALDataObject.TipoBD pTipoBD, DatoCodigoNull pFiltro, List<String> pCamposCodigosPorCuenta, String pNombreTabla)
        {
            // Preguntamos si la consulta no contiene filtros con aperturas en campos de codigos
            if (pFiltro != null && pCamposCodigosPorCuenta != null)
            {
                // Any non-null filter property whose column is not in pCamposCodigosPorCuenta
                // forces the join. An unmapped property maps to '', which is never in the list, so
                // a non-null ListaAtributos also forces it.
                PropertyInfo[] propiedades = pFiltro.GetType().GetProperties();
                foreach (PropertyInfo propiedadInfo in propiedades)
                {
                    if (propiedadInfo != null && propiedadInfo.GetValue(pFiltro, null) != null)
                    {
                        String campo = GetNombreCampoEnTabla(propiedadInfo.Name, pNombreTabla);
                        if (!pCamposCodigosPorCuenta.Contains(campo))
                        {
                            return true;
                        }
                    }
                }
            }
            // Preguntamos si la proyeccion necesita campos en la tabla de codigos 
            return  pProyeccion.Comision ||
                    pProyeccion.Contacto1 ||
                    pProyeccion.Contacto2 ||
                    pProyeccion.CPostal ||
                    pProyeccion.Datos ||
                    pProyeccion.Depart ||
                    pProyeccion.Direccion ||
                    pProyeccion.Dto1 ||
                    pProyeccion.Dto2 ||
                    pProyeccion.Dto3 ||
                    pProyeccion.ECivil ||
                    pProyeccion.EMail ||
                    pProyeccion.EsGrupo||
                    pProyeccion.Excento ||
                    pProyeccion.ExentoIAdic ||
                    pProyeccion.Fax||
                    pProyeccion.FechaAlta ||
                    pProyeccion.FechaNac ||
                    pProyeccion.FormaPago ||
                    pProyeccion.Grupo ||
                    pProyeccion.Habilitado ||
                    pProyeccion.Lineas ||
                    pProyeccion.Lista ||
                    pProyeccion.Localidad ||
                    pProyeccion.MCredito ||
                    pProyeccion.MFactura ||
                    pProyeccion.Obs1 ||
                    pProyeccion.Obs2 ||
                    pProyeccion.Pais ||
                    pProyeccion.Sexo ||
                    pProyeccion.TCredito ||
                    pProyeccion.Telefono ||
                    pProyeccion.TImp ||
                    pProyeccion.TIva ||
                    pProyeccion.TolCredito ||
                    pProyeccion.TRuc ||
                    pProyeccion.Vendedor ||
                    ((pTipoBD == DALDataObject.TipoBD.ACCESS || pTipoBD == DALDataObject.TipoBD.MSSQLSERVER) && pProyeccion.Ruc);
        }
        //Obtiene la lista de atributos null de un codigo (desde la tabla "atributos")
        //Hace la query y devuelve la descripcion de los atributos ordenado por posicion
        public List<AtributoNull> GetAtributosNullDeCodigo(String pCodigo, OdbcConnection pConn)
        {
            // Unlike GetAtributosDeCodigo, empty values are filtered only in code, after trimming.
            // Convert.ToInt32 throws InvalidCastException on a NULL posicion.
            List<AtributoNull> Atributos = new List<AtributoNull>();

            String odbcQuery = "codigos_atributos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".codigo = '" + EscaparComillas(pCodigo) + "' ORDER BY " + odbcQuery + ".posicion", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                String valorStr = dataRow["atributo"].ToString().Trim();
                if (!String.IsNullOrEmpty(valorStr))
                {
                    AtributoNull atribut = new AtributoNull()
                    {
                        Posicion = Convert.ToInt32(dataRow["posicion"]),
                        Valor = valorStr
                    };
                    Atributos.Add(atribut);
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Atributos;
        }

        //Obtiene la lista de vinculos null de un codigo (desde la tabla "vinculos")
        //Hace la query y devuelve el valor de los vinculos ordenado por posicion
        public List<VinculoNull> GetVinculosNullDeCodigo(String pCodigo, OdbcConnection pConn)
        {
            // Link version of GetAtributosNullDeCodigo, ordered by position, with empty links
            // dropped after trimming.
            List<VinculoNull> Vinculos = new List<VinculoNull>();

            String odbcQuery = "codigos_vinculos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".codigo = '" + EscaparComillas(pCodigo) + "' ORDER BY " + odbcQuery + ".posicion", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                String valorStr = dataRow["vinculo"].ToString().Trim();
                if (!String.IsNullOrEmpty(valorStr))
                {
                    VinculoNull vinc = new VinculoNull()
                    {
                        Posicion = Convert.ToInt32(dataRow["posicion"]),
                        Valor = valorStr
                    };
                    Vinculos.Add(vinc);
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Vinculos;
        }

        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoCodigoNull> GetCodigosNull(String pGrupoEconomico, DatoCodigoNull Codigo, DatoCodigoProyeccion pProyeccion, ConnectionClass pConnectionClass)
        {
            // Produces SELECT codigos.* FROM codigos, then optionally INNER JOIN
            // codigos_por_grupo, LEFT JOIN codigos_atributos and LEFT JOIN codigos_vinculos, then
            // a WHERE. Joins and conditions are collected in separate strings, so all joins
            // precede the WHERE.
            List<DatoCodigoNull> lstDatoCodigo = new List<DatoCodigoNull>();

            String odbcQuery = "codigos";
            String odbcQueryAtrib = "codigos_atributos";
            String odbcQueryVinc = "codigos_vinculos"; 
            String odbcQueryCodigosPorGrupo = "codigos_por_grupo"; 
            // Selecting codigos.* keeps the columns of joined tables out of the result, so the
            // reader sees only codigos columns.
            String odbcCommand = "select " + odbcQuery + ".* from " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            // Field conditions and boolean conditions both read the same filter object. Their
            // fragments are merged with AND, or the boolean one opens the WHERE when it is first.
            String whereCodigos = GetWhereConditionGeneric(Codigo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            String whereBool = GetWhereConditionGeneric_Booleanos(Codigo, odbcQuery);
            if (! String.IsNullOrEmpty(whereBool))
            {
                if (!String.IsNullOrEmpty(whereCodigos))
                    whereCodigos += " AND ";
                else
                    whereCodigos += " WHERE ";

                whereCodigos += whereBool;
            }

            // An economic group restricts results through an inner join on codigos_por_grupo, so
            // codes outside the group are excluded.
            if (!String.IsNullOrEmpty(pGrupoEconomico))
            {
                String strInner = " INNER JOIN " + odbcQueryCodigosPorGrupo + " ON " + odbcQueryCodigosPorGrupo + ".codigo = " + odbcQuery + ".codigo ";
                String strWhere = odbcQueryCodigosPorGrupo + ".grupo = '" + EscaparComillas(pGrupoEconomico) + "'";
                if (!String.IsNullOrEmpty(whereCodigos))
                {
                    whereCodigos += " AND ";
                }
                else
                {
                    whereCodigos += " WHERE ";
                }
                whereCodigos += strWhere;
                odbcCommand += strInner;
            }
            

            // Attribute conditions are built against codigos_atributos and share comRead, so any
            // date parameters they add follow those of the main filter.
            if ((Codigo.ListaAtributos != null) && (Codigo.ListaAtributos.Length > 0))
            {
                String whereAtrib = GetWhereConditionAtributos(Codigo.ListaAtributos.ToList<AtributoNull>(), odbcQueryAtrib, pConnectionClass.TipoBaseDatos, comRead);
                if (! String.IsNullOrEmpty(whereAtrib))
                {
                    if (!String.IsNullOrEmpty(whereCodigos))
                        whereCodigos += " AND ";
                    else
                        whereCodigos += " WHERE ";

                    whereCodigos += whereAtrib;
                }

                // The join is added only when an attribute condition exists, since that condition
                // refers to codigos_atributos columns.
                if (!String.IsNullOrEmpty(whereAtrib))
                {
                    String strAtrib = " LEFT JOIN " + odbcQueryAtrib + " ON " + odbcQuery + ".codigo = " + odbcQueryAtrib + ".codigo ";
                    odbcCommand += strAtrib;
                }
            }
            

            if ((Codigo.ListaVinculos != null) && (Codigo.ListaVinculos.Length > 0))
            {
                String whereVinc = GetWhereConditionVinculos(Codigo.ListaVinculos.ToList<VinculoNull>(), odbcQueryVinc, pConnectionClass.TipoBaseDatos, comRead);
                if (! String.IsNullOrEmpty(whereVinc))
                {
                    if (!String.IsNullOrEmpty(whereCodigos))
                        whereCodigos += " AND ";
                    else
                        whereCodigos += " WHERE ";

                    whereCodigos += whereVinc;
                }
                
                if (!String.IsNullOrEmpty(whereVinc))
                {
                    String strVinc = " LEFT JOIN " + odbcQueryVinc + " ON " + odbcQuery + ".codigo = " + odbcQueryVinc + ".codigo ";
                    odbcCommand += strVinc;
                }
            }

            odbcCommand += whereCodigos;
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            // With attribute or link joins, a code that matches on several joined rows appears
            // once per row, because no DISTINCT is applied.
            while (odbcReader.Read())
            {
                lstDatoCodigo.Add(GetCodigoNullFromDataReader(odbcReader, true, pProyeccion.Vinculos, pProyeccion.Atributos, pProyeccion.Texto, pProyeccion.Ruc, pConnectionClass.OdbcConn));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoCodigo;
        }

        /// <summary>
        /// Like GetCodigosFromCuentaAuxiliar but with a DatoCodigoNull filter. Conditions are built
        /// against codigos, and their basic columns are then renamed to codigos_por_cuenta. The
        /// account condition is appended last.
        /// </summary>
        public List<DatoCodigoNull> GetCodigosFromCuentaAuxiliarFiltrado(
            String CuentaAuxiliar,
            DatoCodigoNull Filtro,
            DatoCodigoProyeccion pProyeccion,
            ConnectionClass pConnectionClass)
        {
            List<DatoCodigoNull> lstDatoCodigo = new List<DatoCodigoNull>();

            string odbcTableCodigosPorCuenta = "codigos_por_cuenta";
            string odbcTableCodigos = "codigos";

            string odbcTableAtributo = "codigos_atributos";
            string odbcTableVinculo = "codigos_vinculos";
            String odbcCommand = "";

            //Determina si es necesario unir con la tabla de codigos
            List<String> camposCodigosPorCuenta = new List<String>() { "codigo", "nombre", "cedula", "razonsoc", "ruc" };
            bool cargarCodigosPrimero = NecesitoCodigos(pProyeccion, pConnectionClass.TipoBaseDatos, Filtro, camposCodigosPorCuenta, odbcTableCodigos);
            if (cargarCodigosPrimero)
            {
                odbcCommand =
                  "SELECT " + odbcTableCodigos + ".* FROM " +
                      odbcTableCodigosPorCuenta +
                      " INNER JOIN " + odbcTableCodigos +
                      " ON " + odbcTableCodigosPorCuenta + ".codigo = " + odbcTableCodigos + ".codigo " ;

            }
            else
            {
                odbcCommand =
                  "SELECT " + odbcTableCodigosPorCuenta + ".* FROM " +
                      odbcTableCodigosPorCuenta + " " ;

            }
            String filtrosCodigo = "";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            if (Filtro != null)
            {
                filtrosCodigo = GetWhereConditionGeneric(Filtro, odbcTableCodigos, pConnectionClass.TipoBaseDatos, comRead, false);

                foreach (string campoACambiar in camposCodigosPorCuenta)
                {
                    // Plain text replacement, so codigos.nombre becomes codigos_por_cuenta.nombre.
                    // It runs before the boolean, attribute and link fragments are added, and
                    // those keep their own table names.
                    filtrosCodigo = filtrosCodigo.Replace(odbcTableCodigos + "." + campoACambiar, odbcTableCodigosPorCuenta + "." + campoACambiar);
                }

                String odbcWhereBool = GetWhereConditionGeneric_Booleanos(Filtro, odbcTableCodigos);
                if (!String.IsNullOrEmpty(odbcWhereBool))
                {
                    if (!String.IsNullOrEmpty(filtrosCodigo))
                        filtrosCodigo += " AND ";
                    else
                        filtrosCodigo += " WHERE ";

                    filtrosCodigo += odbcWhereBool;
                }

                if ((Filtro.ListaAtributos != null) && (Filtro.ListaAtributos.Length > 0))
                {
                    String whereAtrib = GetWhereConditionAtributos(Filtro.ListaAtributos.ToList<AtributoNull>(), odbcTableAtributo, pConnectionClass.TipoBaseDatos, comRead);
                    if (!String.IsNullOrEmpty(whereAtrib))
                    {
                        if (!String.IsNullOrEmpty(filtrosCodigo))
                            filtrosCodigo += " AND ";
                        else
                            filtrosCodigo += " WHERE ";

                        filtrosCodigo += whereAtrib;
                    }
                    
                    if (!String.IsNullOrEmpty(whereAtrib))
                    {
                        String strAtrib = " LEFT JOIN " + odbcTableAtributo + " ON " + odbcTableCodigos + ".codigo = " + odbcTableAtributo + ".codigo ";
                        odbcCommand += strAtrib;
                    }
                }
                

                if ((Filtro.ListaVinculos != null) && (Filtro.ListaVinculos.Length > 0))
                {
                    String whereVinc = GetWhereConditionVinculos(Filtro.ListaVinculos.ToList<VinculoNull>(), odbcTableVinculo, pConnectionClass.TipoBaseDatos, comRead);
                    if (!String.IsNullOrEmpty(whereVinc))
                    {
                        if (!String.IsNullOrEmpty(filtrosCodigo))
                            filtrosCodigo += " AND ";
                        else
                            filtrosCodigo += " WHERE ";

                        filtrosCodigo += whereVinc;
                    }
                    
                    if (!String.IsNullOrEmpty(whereVinc))
                    {
                        String strVinc = " LEFT JOIN " + odbcTableVinculo + " ON " + odbcTableCodigos + ".codigo = " + odbcTableVinculo + ".codigo ";
                        odbcCommand += strVinc;
                    }
                }
            }
            

            // The account condition is always present, so the query never returns codes from other
            // accounts.
            String whereCuenta = odbcTableCodigosPorCuenta + ".tipo = '" + EscaparComillas(CuentaAuxiliar) + "'";
            // 'WHERE ' needs no leading space because each select form above ends with a space.
            if (String.IsNullOrEmpty(filtrosCodigo))
                odbcCommand = odbcCommand + "WHERE " + whereCuenta;
            else
                odbcCommand = odbcCommand + filtrosCodigo + " AND " + whereCuenta;

            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();
            
            while (odbcReader.Read())
            {
                lstDatoCodigo.Add(GetCodigoNullFromDataReader(odbcReader, cargarCodigosPrimero, pProyeccion.Vinculos, pProyeccion.Atributos, pProyeccion.Texto, pProyeccion.Ruc, pConnectionClass.OdbcConn));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoCodigo;
        }
        #endregion

        #region familia
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoFamilia
        private DatoFamilia GetFamiliaFromDataReader(OdbcDataReader p_reader)
        {
            // variedad and vinculo are read inside try blocks. When a query lacks those columns
            // the exception is swallowed and the properties stay unset, so those rows still map.
            DatoFamilia retorno = new DatoFamilia();
            retorno.Familia = Utils.Util.GetStr(p_reader, "familia");
            retorno.Nombre = Utils.Util.GetStr(p_reader, "nombre");
            retorno.Unidad = Utils.Util.GetStr(p_reader, "unidad");
            try
            {
                retorno.TipoVariedad = Utils.Util.GetStr(p_reader, "variedad");
            }
            catch (Exception)
            {
            }

            try
            {
                retorno.Vinculo = Utils.Util.GetStr(p_reader, "vinculo");
            }
            catch (Exception)
            {
            }

            return retorno;
        }
        //realiza la query, devuelve una lista de familias
        public List<DatoFamilia> GetFamilias01(DatoFamilia pDatoFamilia, ConnectionClass pConnectionClass)
        {
            // Filters familias by the mapped properties (Nombre, Familia, Unidad, TipoVariedad)
            // and maps every row.
            List<DatoFamilia> lstFamilia = new List<DatoFamilia>();

            String odbcQuery = "familias";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(pDatoFamilia, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstFamilia.Add(GetFamiliaFromDataReader(odbcReader));
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return lstFamilia;
        }

        //realiza las querys correspondientes, devuelve una FamiliaGrupoSubGrupo con los datos
        public FamiliaGrupoSubGrupo ObtenerLargoFamiliaGrupoSubGrupo(ConnectionClass pConnectionClass, bool pEslocal)
        {
            // Reads the first stock parameter row from the buffer and returns its CaractFami,
            // CaractGrupo and CaractSubGrupo values. A null from FirstOrDefault() throws
            // NullReferenceException.
            DBParstk dbParstk = ConnectionUtils.BufferPSIG.Instance(pEslocal, true).GetParStk(pConnectionClass).FirstOrDefault();
            return new FamiliaGrupoSubGrupo { Familia = dbParstk.CaractFami.Value, Grupo= dbParstk.CaractGrupo.Value, SubGrupo = dbParstk.CaractSubGrupo.Value}; 

        }
        #endregion

        #region horario
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoHorario
        private DatoHorario GetHorarioFromDataReader(OdbcDataReader p_reader)
        {
            // The day is stored as two spans, hora1desde to hora1hasta and hora2desde to
            // hora2hasta; lunch is the gap between them.
            DatoHorario retorno = new DatoHorario()
            {
                TipoHora = Utils.Util.GetStr(p_reader, "tipohora"),
                DescripcionHora = Utils.Util.GetStr(p_reader, "deschora"),
                InicioJornada = Utils.Util.GetShort(p_reader, "hora1desde"),
                FinJornada = Utils.Util.GetShort(p_reader, "hora2hasta"),
                AlmuerzoInicio = Utils.Util.GetShort(p_reader, "hora1hasta"),
                AlmuerzoFin = Utils.Util.GetShort(p_reader, "hora2desde"),
                HoraTope = Utils.Util.GetShort(p_reader, "horatope"),
            };
            return retorno;
        }
        //realiza la query, devuelve una lista de objetos DatoHorario
        public List<DatoHorario> GetHorarios(DatoHorario pDatoHorario, ConnectionClass pConnectionClass)
        {
            // Filters horarios through the property-to-column mapping and maps each row with
            // GetHorarioFromDataReader.
            List<DatoHorario> lstHorario = new List<DatoHorario>();

            String odbcQuery = "horarios";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(pDatoHorario, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);

            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstHorario.Add(GetHorarioFromDataReader(odbcReader));
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return lstHorario;
        }
        #endregion horario

        #region promociones
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoEscalDtResponse
        private DatoEscalDtResponse GetEscalDtnFromDataReader(OdbcDataReader pReader, ConnectionClass pConnectionClass)
        {
            // Maps a promotion header row and then loads its lines with one more query per header,
            // while the header reader stays open.
            DatoEscalDtResponse escaldt = new DatoEscalDtResponse();
            escaldt.Tipo = Utils.Util.GetStr(pReader, "tipo");
            escaldt.ArticuloFamilia = Utils.Util.GetStr(pReader, "artifami");
            escaldt.Codigo = Utils.Util.GetStr(pReader, "codigo"); // depende de esto llevar / no llevar codigos / articulos
            escaldt.FechaVigenciaDesde = Utils.Util.GetDateTimeNull(pReader, "fvigdesde");
            escaldt.Condicion = Utils.Util.GetStrNull(pReader, "condicion");
            escaldt.FechaVigenciaHasta = Utils.Util.GetDateTimeNull(pReader, "fvighasta");
            // Any criterio other than 'I', including blank, is labelled 'Agrupando'.
            if (Utils.Util.GetStr(pReader, "criterio") == "I")
            {
                escaldt.Criterio = "Independiente";
            }
            else
            {
                escaldt.Criterio = "Agrupando";
            }

            // Unidad and Acumula may not exist as columns. When they are missing the reader throws
            // IndexOutOfRangeException, and the values come from the 'fillesp' bytes instead: the
            // first four bytes for Unidad and the fifth for Acumula, each converted through
            // ConvertStringHexaToStringAscii.
            try
            {
                escaldt.Unidad = Utils.Util.GetStr(pReader, "unidad");
            }
            catch (IndexOutOfRangeException)
            {
                byte[] lstFill = Utils.Util.GetByteNull(pReader, "fillesp");
                if (lstFill != null)
                {
                    escaldt.Unidad = Utils.Util.ConvertStringHexaToStringAscii(
                        Utils.Util.GetStr(lstFill.Take(4).ToArray()));
                }
            }
            try
            {
                escaldt.Acumula = Utils.Util.GetStr(pReader, "acumula");
            }
            catch (IndexOutOfRangeException)
            {
                byte[] lstFill = Utils.Util.GetByteNull(pReader, "fillesp");
                if (lstFill != null)
                {
                    escaldt.Acumula = Utils.Util.ConvertStringHexaToStringAscii(
                        Utils.Util.GetStr(lstFill.Skip(4).Take(1).ToArray()));
                }
                else
                {
                    // Acumula defaults to 'N' when neither the column nor fillesp is available. In
                    // the same situation Unidad stays unset.
                    escaldt.Acumula = "N";
                }
            }

            escaldt.EscalDtLineas = GetEscaldt_lin(escaldt, pConnectionClass.OdbcConn).ToArray();
            return escaldt;
        }
        //busca las lineas de la promocion
        public List<DatoEscalDtLineas> GetEscaldt_lin(DatoEscalDtResponse pDatoEscalDt, OdbcConnection pConn)
        {
            // Lines are matched on the full header key: tipo, artifami, codigo, fvigdesde and
            // condicion. Null header values are matched with IS NULL, because '= NULL' matches
            // nothing in SQL. fvighasta is not part of the key.
            List<DatoEscalDtLineas> escalDescuentosDeArticulo = new List<DatoEscalDtLineas>();

            String odbcQuery = "escaldt2_lin";
            String odbcCommand = "SELECT * FROM " + odbcQuery +
                " WHERE " + odbcQuery + ".tipo = '" + EscaparComillas(pDatoEscalDt.Tipo) + "'" +
                " AND " + odbcQuery + ".artifami = '" + EscaparComillas(pDatoEscalDt.ArticuloFamilia) + "'" +
                " AND " + odbcQuery + ".codigo ='" + EscaparComillas(pDatoEscalDt.Codigo) + "'";
            if (pDatoEscalDt.FechaVigenciaDesde != null)
            {
                // The start date is embedded as 'yyyy-MM-dd' text, independent of the current
                // culture.
                odbcCommand = odbcCommand +
                " AND " + odbcQuery + ".fvigdesde = '" + pDatoEscalDt.FechaVigenciaDesde.Value.ToString("yyyy-MM-dd") + "'";
            }
            else
            {
                odbcCommand = odbcCommand +
                " AND " + odbcQuery + ".fvigdesde is null";
            }
            if (pDatoEscalDt.Condicion != null)
            {
                odbcCommand = odbcCommand +
                " AND " + odbcQuery + ".condicion ='" + EscaparComillas(pDatoEscalDt.Condicion) + "'";
            }
            else
            {
                odbcCommand = odbcCommand +
                " AND " + odbcQuery + ".condicion is null";

            }

            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(odbcCommand, pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    // Convert.ToDecimal on a NULL column throws InvalidCastException, and that
                    // exception reaches the caller; all five amount columns must be non-NULL.
                    DatoEscalDtLineas escaldtlin = new DatoEscalDtLineas() { Cantidad = Convert.ToDecimal(dataRow["cantidad"]), Descuento = Convert.ToDecimal(dataRow["descuento"]), DtoComp1 = Convert.ToDecimal(dataRow["dtocomp1"]), DtoComp2 = Convert.ToDecimal(dataRow["dtocomp2"]), DtoComp3 = Convert.ToDecimal(dataRow["dtocomp3"]) };
                    escalDescuentosDeArticulo.Add(escaldtlin);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return escalDescuentosDeArticulo;
        }

        //realiza la query, devuelve una lista escalDescuentos con los datos
        public List<DatoEscalDtResponse> GetEscalDtn(DatoEscalDtRequest DatoEscalDt, ConnectionClass pConnectionClass)
        {
            // Headers are filtered by the request. Its date properties are not mapped for
            // escaldt2_cab, so they become the validity-window condition in
            // GetWhereConditionGeneric.
            List<DatoEscalDtResponse> lstDatoEscalDtn = new List<DatoEscalDtResponse>();

            String odbcQuery = "escaldt2_cab";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(DatoEscalDt, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);

            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoEscalDtn.Add(GetEscalDtnFromDataReader(odbcReader, pConnectionClass));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoEscalDtn;
        }
        #endregion promociones

        #region TipoCambio
        //Precondicion: reader en la posicion de la fila que quiero traer
        //Poscondicion: Obtiene un PSIGContracts.DatoTipoCambio
        private DatoTipoCambio GetTipoCambioFromDataReader(OdbcDataReader pReader)
        {
            // Uses non-null getters for date and amounts, so every column is expected to hold a
            // value.
            return new DatoTipoCambio()
            {
                Moneda = Utils.Util.GetStr(pReader, "moneda"),
                Fecha = Utils.Util.GetDateTime(pReader, "fecha"),
                TipoCambio = Utils.Util.GetDecimal(pReader, "tipocambio"),
                Vendedor = Utils.Util.GetDecimal(pReader, "vendedor"),
                Comprador = Utils.Util.GetDecimal(pReader, "comprador")
            };
        }

        //Crea la query. Si la fecha es exacta crea una query donde la fecha es
        //igual a la fecha que recibe. Sino, crea una query donde la fecha == max(fecha) and < pFecha
        private String GetQueryTipoCambio(string pMoneda, DateTime pFecha, bool pFechaExacta, OdbcCommand pCommand, DALDataObject.TipoBD pTipoBaseDeDatos)
        {
            String queryFinal;

            String odbcQuery = "tipo_cambio";
            queryFinal = "SELECT * FROM " + odbcQuery + " t1 ";

            //SELECT fecha, tipocambio FROM tipo_cambio 
            //WHERE moneda = '02' AND fecha = '2011-05-06''

            //***general***
            //SELECT * FROM tipo_cambio
            //  where moneda = '02' and fecha = (
            //    SELECT max(fecha) FROM tipo_cambio
            //      WHERE fecha < '2011-05-06' and moneda = '02'
            //  )

            String cuentaFiltros = "";
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            UtilQuery.ParamValue value1 = new UtilQuery.ParamValue() { Name = "moneda", StrValue = pMoneda, Tipo = typeof(string), Value = pMoneda };
            UtilQuery.ParamValue value2;
            // ACCESS and MDB receive the date as formatted text. Other databases get a '?' marker
            // whose value is added to pCommand.
            if ((pTipoBaseDeDatos == DALDataObject.TipoBD.ACCESS) || (pTipoBaseDeDatos == DALDataObject.TipoBD.MDB))
            {
                value2 = new UtilQuery.ParamValue() { Name = "fecha", StrValue = UtilStr.FromDateTimeToString(pFecha), Tipo = typeof(string), Value = pFecha };
            }
            else
            {
                value2 = new UtilQuery.ParamValue() { Name = "fecha", StrValue = "?", Tipo = typeof(int), Value = pFecha };
            }

            // Exact mode: moneda and fecha are both tested on t1, and one date parameter is added
            // for the marker.
            if (pFechaExacta)
            {
                cuentaFiltros = utilQuerys.ConcatParameterWithAnd("t1", value1, value2);

                OdbcParameter odbcParam = new OdbcParameter("@fecha", OdbcType.Date);
                odbcParam.Value = pFecha;
                pCommand.Parameters.Add(odbcParam);
            }
            else
            {
                // Otherwise the query finds the latest rate strictly before pFecha. MAX(t2.fecha)
                // picks the last earlier day for that currency, and the outer query returns t1's
                // rows on that day. Example: rates on days 1, 3 and 7 with pFecha on day 7 select
                // day 3.
                cuentaFiltros = utilQuerys.ConcatParameterWithAnd("t1", value1);
                
                value2.Operador = OperadoresLogicos.OPERADOR_LESS_THAN;
                String queryCod = "SELECT MAX(t2.fecha) FROM " + odbcQuery + " t2 ";
                String cod1 = "";
                cod1 = utilQuerys.ConcatParameterWithAnd("t2", value2);
                // The parameter is added only when the subquery has a date fragment, so marker and
                // parameter counts stay equal.
                if (!String.IsNullOrEmpty(cod1))
                {
                    OdbcParameter odbcParam = new OdbcParameter("@fecha", OdbcType.Date);
                    odbcParam.Value = pFecha;
                    pCommand.Parameters.Add(odbcParam);
                }
                
                // An empty moneda leaves the subquery without a currency filter, so the latest
                // earlier date is taken across all currencies.
                if (!String.IsNullOrEmpty(pMoneda))
                {
                    String cod2 = utilQuerys.ConcatParameterWithAnd("t2", value1);
                    cod1 = utilQuerys.ConcatStrWithAnd(cod1, cod2);
                }

                queryCod = queryCod + " WHERE " + cod1;
                if (!String.IsNullOrEmpty(cuentaFiltros))
                    cuentaFiltros = cuentaFiltros + " AND ";
                cuentaFiltros = cuentaFiltros + " t1.fecha = (" + queryCod + ")";
            }

            if (!String.IsNullOrEmpty(cuentaFiltros))
                queryFinal = queryFinal + " WHERE " + cuentaFiltros;
            
            return queryFinal;
        }

        //Obtiene los datos de tipocambio, busca por los parametros y devuelve las filas que encuentra
        public List<DatoTipoCambio> GetTipoCambio(
            String Moneda,
            DateTime Fecha,
            bool pFechaExacta,
            ConnectionClass pConnectionClass) 
        {
            // The command starts without text or connection, so GetQueryTipoCambio can add
            // parameters first. It may return several rows, one per currency on the chosen day, or
            // none.
            List<DatoTipoCambio> lstDatosTipoCambio = new List<DatoTipoCambio>();

            OdbcCommand odbcCommand = new OdbcCommand();
            String sCommandQuery = GetQueryTipoCambio(Moneda, Fecha, pFechaExacta, odbcCommand, pConnectionClass.TipoBaseDatos);
            odbcCommand.CommandText = sCommandQuery;
            odbcCommand.Connection = pConnectionClass.OdbcConn;

            OdbcDataReader odbcReader = odbcCommand.ExecuteReader();

            while (odbcReader.Read())
            {
                DatoTipoCambio datosTipoCambio = GetTipoCambioFromDataReader(odbcReader);
                lstDatosTipoCambio.Add(datosTipoCambio);
            }

            odbcReader.Dispose();
            odbcCommand.Dispose();

            return lstDatosTipoCambio;
        }
        #endregion TipoCambio

        #region articulos
        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoArticuloPrecio> GetArticulosPrecio01(DatoArticuloPrecio pDatoArticulo, ConnectionClass pConnectionClass)
        {
            // Price rows filtered by the articulo_precio mapping, with 'Precio' compared against
            // precioact.
            List<DatoArticuloPrecio> lstDatoArtPrecio = new List<DatoArticuloPrecio>();

            String odbcQuery = "articulo_precio";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            odbcCommand += GetWhereConditionGeneric(pDatoArticulo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);

            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoArtPrecio.Add(GetArticuloPrecioFromDataReader(odbcReader));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoArtPrecio;
        }

        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoArticuloPrecioActualAnterior> GetArticuloPrecio_PrecioAnt(DatoArticuloPrecioActualAnterior pDatoArticuloPrecio_PrecioAnt, ConnectionClass pConnectionClass, bool pEsLocal)
        {
            // When no price rows match, the article is looked up. If its Lista names a different
            // article, the search repeats with that one. Example: A has no price and Lista F, and
            // F has prices, so F's rows are returned. The caller's filter object is modified to F.
            List<DatoArticuloPrecioActualAnterior> lstDatoArtPrecio = new List<DatoArticuloPrecioActualAnterior>();

            String odbcQuery = "articulo_precio";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            
            String strQueryFormat = GetWhereConditionGeneric(pDatoArticuloPrecio_PrecioAnt, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);

            if (!String.IsNullOrEmpty(strQueryFormat))
                odbcCommand = odbcCommand + " " + strQueryFormat;

            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();
            // Decimals are fetched once when the filter names a list. Otherwise each row looks up
            // its own list's decimals.
            int? decimales = null;
            //Necesito saber cuantos decimales tiene la lista para redondear los decimales que vienen del smallint de la Db.
            if (!String.IsNullOrEmpty(pDatoArticuloPrecio_PrecioAnt.Lista))
                decimales = GetDecimalFromList(pDatoArticuloPrecio_PrecioAnt.Lista, pConnectionClass.OdbcConn);
            while (odbcReader.Read())
            {
                lstDatoArtPrecio.Add(GetArticuloPrecio_PrecioAntFromDataReader(odbcReader, pConnectionClass.OdbcConn, decimales));
            }

            odbcReader.Dispose();
            comRead.Dispose();

            //Si no esta definido el articulo en articulo_precio, el articulo es de una familia, no un codigo
            if (lstDatoArtPrecio.Count() == 0)
            {
                // Buscamos el articulo en codigos. Si no existe es una familia!
                DatoArticuloNull filtroArticulo = new DatoArticuloNull();
                filtroArticulo.Articulo = pDatoArticuloPrecio_PrecioAnt.Articulo;
                DatoArticuloNullProyeccion proyeccion = new DatoArticuloNullProyeccion(false);
                DatoArticuloNull dba = GetArticulos02(filtroArticulo, proyeccion, pConnectionClass, pEsLocal).FirstOrDefault();
                // Recursion stops when the article is not found, has no Lista, or lists itself.
                if ((dba != null) && (!String.IsNullOrEmpty(dba.Lista)) && (!dba.Articulo.Equals(dba.Lista)))
                {
                    // Una vez que yo se que es una familia, voy a buscar sus hijos (un hijo podria ser otra familia, y recursivamente buscaria los hijos de esa)
                    pDatoArticuloPrecio_PrecioAnt.Articulo = dba.Lista;
                    return GetArticuloPrecio_PrecioAnt(pDatoArticuloPrecio_PrecioAnt, pConnectionClass, pEsLocal);
                }
            }

            return lstDatoArtPrecio;
        }
        //realiza la query, devuelve una lista DatoArticuloAlternativo con los datos
        public List<PSIGContracts.DatoArticuloAlternativo> GetArticuloAlternativo(String pArticulo,  OdbcConnection pConn)
        {
            // Matches pArticulo against CodigoDeBarra, with the same leading and trailing '%'
            // handling as other filters, and returns the articles owning the matching barcodes.
            List<DatoArticuloAlternativo> articulosAlternativos = new List<DatoArticuloAlternativo>();

            String odbcTable = "articulos_codigos_de_barra";
            OdbcCommand odbcCommand = new OdbcCommand("SELECT * FROM " + odbcTable + " " + GetWhereConditionCampoSimple(pArticulo, "CodigoDeBarra", odbcTable), pConn);
            OdbcDataReader odbcReader = odbcCommand.ExecuteReader();

            while (odbcReader.Read())
            {
                DatoArticuloAlternativo artAlt = GetDatoArticuloAlternativoFromDataReader(odbcReader);
                articulosAlternativos.Add(artAlt);
            }

            odbcReader.Dispose();
            odbcCommand.Dispose();
            return articulosAlternativos;

        }
        //realiza la query, devuelve una lista de Atributo con los datos
        public List<PSIGContracts.Atributo> GetAtributosDeArticulo(String pArticulo, OdbcConnection pConn)
        {
            // There is no ORDER BY, so rows come in database order. A row whose position fails to
            // convert is skipped silently.
            List<Atributo> Atributos = new List<Atributo>();

            String odbcQuery = "articulos_atributos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".articulo = '" + EscaparComillas(pArticulo) + "'", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    String valorStr = dataRow["atributo"].ToString().Trim();
                    if (!String.IsNullOrEmpty(valorStr))
                    {
                        Atributo atribut = new Atributo() { Posicion = Convert.ToInt32(dataRow["posicion"]), Valor = valorStr };
                        Atributos.Add(atribut);
                    }
                }
                catch (Exception)
                {
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Atributos;
        }
        //realiza la query, devuelve una lista de Vinculo con los datos
        public List<PSIGContracts.Vinculo> GetVinculosDeArticulo(String pArticulo, OdbcConnection pConn)
        {
            // Link version of GetAtributosDeArticulo: database order, empty values dropped,
            // conversion failures skipped.
            List<Vinculo> Vinculos = new List<Vinculo>();

            String odbcQuery = "articulos_vinculos";
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter("SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".articulo = '" + EscaparComillas(pArticulo) + "'", pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    String valorStr = dataRow["vinculo"].ToString().Trim();
                    if (!String.IsNullOrEmpty(valorStr))
                    {
                        Vinculo vinc = new Vinculo() { Posicion = Convert.ToInt32(dataRow["posicion"]), Valor = valorStr };
                        Vinculos.Add(vinc);
                    }
                }
                catch (Exception)
                {
                }
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();
            return Vinculos;
        }
        //Hace la query del Texto del articulo
        //Luego, realiza la consulta y devuelve la informacion en formato string
        public String GetTextoArticulo(String pArticulo, OdbcConnection pConn)
        {
            // Lines are joined with newlines after empty ones are dropped. BEL characters ('\a',
            // U+0007) are then removed from the whole result.
            String odbcTable = "articulo_txt";
            //SELECT* FROM  articulo_txt WHERE (articulo_txt.articulo)='1001'
            OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(String.Format("select * from {0} where articulo = '{1}' ", odbcTable, EscaparComillas(pArticulo)), pConn);
            DataSet dataSet = new DataSet();
            odbcDataAdapter.Fill(dataSet);

            StringBuilder sb = new StringBuilder();

            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                try
                {
                    String texto = Utils.Util.GetStr(dr, "texto");
                    if (!String.IsNullOrEmpty(texto)) sb.AppendLine(texto);
                }
                catch (Exception)
                {
                }

            }

            odbcDataAdapter.Dispose();
            dataSet.Dispose();

            return sb.ToString().Replace("\a", "");
        }
        //Realiza la query con los filtros, luego llama al metodo GetDatoArticuloFromDataReader
        //y añade la info obtenida a una lista. Por cada fila de la base, le corresponde una fila de la lista
        public List<DatoArticulo> GetArticulos01(DatoArticulo pDatoArticulo, DatoArticuloProyeccion pProyeccion, ConnectionClass pConnectionClass)
        {
            // Uses the non-null article mapper; the projection controls the attribute, link and
            // text queries per row.
            List<DatoArticulo> lstDatoArticulo = new List<DatoArticulo>();

            String odbcQuery = "articulos";
            String odbcCommand = "select * from " + odbcQuery + " ";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(pDatoArticulo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoArticulo.Add(GetDatoArticuloFromDataReader(odbcReader, pProyeccion, pConnectionClass.OdbcConn));
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoArticulo;
        }

        /// <summary>
        /// Groups consecutive rows of the same article into one DatoArticuloUnidades with its unit
        /// list, skipping rows with an empty unit. Example: rows (A,u1), (A,u2), (B,u1) give A with
        /// two units and B with one.
        /// </summary>
        public List<DatoArticuloUnidades> GetArticulosUnidades(DatoArticuloUnidades pDatoArticulo, ConnectionClass pConnectionClass)
        {
            List<DatoArticuloUnidades> lstDatoArticulo = new List<DatoArticuloUnidades>();

            String odbcQuery = "articulos_unids";
            String odbcCommand = "select * from " + odbcQuery + " ";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(pDatoArticulo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            
            // The loop below groups rows by article, so they must come in that order.
            comRead.CommandText = odbcCommand + " ORDER BY " + odbcQuery + ".articulo, " + odbcQuery + ".posicion";
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            DatoArticuloUnidades actual = null;
            while (odbcReader.Read())
            {
                if (! Utils.Util.GetStr(odbcReader, "unidad").Equals(String.Empty))
                {
                    // A change of article closes the previous group. The last group is added after
                    // the loop.
                    if ((actual != null) && (Utils.Util.GetStr(odbcReader, "articulo").Equals(actual.Articulo)))
                    {
                        actual.ListaUnidades.Add(GetDatoArticuloUnidadesFromDataReader(odbcReader, pConnectionClass.OdbcConn));
                    }
                    else
                    {
                        if (actual != null)
                            lstDatoArticulo.Add(actual);
                        actual = new DatoArticuloUnidades();
                        actual.Articulo = Utils.Util.GetStr(odbcReader, "articulo");
                        actual.ListaUnidades = new List<Unidad>();
                        actual.ListaUnidades.Add(GetDatoArticuloUnidadesFromDataReader(odbcReader, pConnectionClass.OdbcConn));
                    }
                }
            }
            if (actual != null)
                lstDatoArticulo.Add(actual);
            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoArticulo;
        }

        //Crea la query con los datos y llama a la base de datos para obtener la informacion
        //de los atributos del articulo
        public List<AtributoNull> GetAtributosNullDeArticulo(String pArticulo, OdbcConnection pConn)
        {
            // Non-null attribute list of an article: trimmed values, empty ones dropped, rows with
            // unconvertible positions skipped.
            List<AtributoNull> Atributos = new List<AtributoNull>();

            String odbcQuery = "articulos_atributos";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".articulo = '" + EscaparComillas(pArticulo) + "'";

            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(odbcCommand, pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    String valorStr = dataRow["atributo"].ToString().Trim();
                    if (!String.IsNullOrEmpty(valorStr))
                    {
                        AtributoNull atribut = new AtributoNull() { Posicion = Convert.ToInt32(dataRow["posicion"]), Valor = valorStr };
                        Atributos.Add(atribut);
                    }
                }
                catch (Exception)
                {
                }
            }
            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Atributos;
        }
        //Crea la query con los datos y llama a la base de datos para obtener la informacion
        //de los vinculos del articulo
        public List<VinculoNull> GetVinculosNullDeArticulo(String pArticulo, OdbcConnection pConn)
        {
            // Non-null link list of an article, built the same way as GetAtributosNullDeArticulo.
            List<VinculoNull> Vinculos = new List<VinculoNull>();

            String odbcQuery = "articulos_vinculos";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".articulo = '" + EscaparComillas(pArticulo) + "'";


            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(odbcCommand, pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    String valorStr = dataRow["vinculo"].ToString().Trim();
                    if (!String.IsNullOrEmpty(valorStr))
                    {
                        VinculoNull vinc = new VinculoNull() { Posicion = Convert.ToInt32(dataRow["posicion"]), Valor = valorStr };
                        Vinculos.Add(vinc);
                    }
                }
                catch (Exception)
                {
                }
            }
            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Vinculos;
        }
        //Crea la query con los datos y llama a la base de datos para obtener la informacion
        //de las ubicaciones del articulo
        public List<UbicacionNull> GetUbicacionesNullDeArticulo(String pArticulo, ConnectionClass pConn)
        {
            // The local is read from 'codlocal' on MDB and ACCESS and from 'local' elsewhere.
            // Empty ubicaciones are dropped.
            List<UbicacionNull> Ubicaciones = new List<UbicacionNull>();

            String odbcQuery = "articulos_ubicacion";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " WHERE " + odbcQuery + ".articulo = '" + EscaparComillas(pArticulo) + "'";


            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(odbcCommand, pConn.OdbcConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);
            
            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                try
                {
                    String valorStr = dataRow["ubicacion"].ToString().Trim();
                    if (!String.IsNullOrEmpty(valorStr))
                    {
                        UbicacionNull vinc = new UbicacionNull();
                        if (pConn.TipoBaseDatos == DALDataObject.TipoBD.MDB || pConn.TipoBaseDatos == DALDataObject.TipoBD.ACCESS)
                        {
                            vinc.Local = dataRow["codlocal"].ToString().Trim();
                        }
                        else
                        {
                            vinc.Local = dataRow["local"].ToString().Trim();
                        }
                        vinc.Ubicacion = valorStr;
                        Ubicaciones.Add(vinc);
                    }
                }
                catch (Exception)
                {
                }
            }
            odbcAdapter.Dispose();
            dataSet.Dispose();

            return Ubicaciones;
        }
        //Realiza la query con los filtros, luego pasa las filas de datos a un objeto y lo añade a una lista
        public List<DatoArticuloNull> GetArticulos02(DatoArticuloNull pDatoArticulo, DatoArticuloNullProyeccion pProyeccion, ConnectionClass pConnectionClass, bool pEsLocal)
        {
            // Builds SELECT * FROM articulos with optional LEFT JOINs for attributes, links and
            // barcodes, then the WHERE. SELECT * also returns the joined columns, which is how the
            // barcode reaches the mapper.
            List<DatoArticuloNull> lstDatoArticulo = new List<DatoArticuloNull>();

            String odbcQuery = "articulos";
            String odbcQueryVinc = "articulos_vinculos";
            String odbcQueryAtrib = "articulos_atributos";
            String odbcQueryCdeb = "articulos_codigos_de_barra";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            String whereArt = GetWhereConditionGeneric(pDatoArticulo, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            

            if ((pDatoArticulo.ListaAtributos != null) && (pDatoArticulo.ListaAtributos.Length > 0))
            {
                String whereAtrib = GetWhereConditionAtributos(pDatoArticulo.ListaAtributos.ToList<AtributoNull>(), odbcQueryAtrib, pConnectionClass.TipoBaseDatos, comRead);
                if (!String.IsNullOrEmpty(whereAtrib))
                {
                    if (!String.IsNullOrEmpty(whereArt))
                        whereArt += " AND ";
                    else
                        whereArt += " WHERE ";

                    whereArt += whereAtrib;
                }
                if (!String.IsNullOrEmpty(whereAtrib))
                {
                    String strAtrib = " LEFT JOIN " + odbcQueryAtrib + " ON " + odbcQuery + ".articulo = " + odbcQueryAtrib + ".articulo ";
                    odbcCommand += strAtrib;
                }
            }
            

            if ((pDatoArticulo.ListaVinculos != null) && (pDatoArticulo.ListaVinculos.Length > 0))
            {
                String whereVinc = GetWhereConditionVinculos(pDatoArticulo.ListaVinculos.ToList<VinculoNull>(), odbcQueryVinc, pConnectionClass.TipoBaseDatos, comRead);
                if (!String.IsNullOrEmpty(whereVinc))
                {
                    if (!String.IsNullOrEmpty(whereArt))
                        whereArt += " AND ";
                    else
                        whereArt += " WHERE ";

                    whereArt += whereVinc;
                }
                if (!String.IsNullOrEmpty(whereVinc))
                {
                    String strVinc = " LEFT JOIN " + odbcQueryVinc + " ON " + odbcQuery + ".articulo = " + odbcQueryVinc + ".articulo ";
                    odbcCommand += strVinc;
                }
            }
            
            // The barcode join depends on the projection, not on the filter, and multiplies rows
            // per barcode.
            if (pProyeccion.Codigobarras)
            {
                String strCdeb = " LEFT JOIN " + odbcQueryCdeb + " ON " + odbcQuery + ".articulo = " + odbcQueryCdeb + ".articulo ";
                odbcCommand += strCdeb;
            }
            
            odbcCommand += whereArt;
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoArticulo.Add(GetDatoArticuloNullFromDataReader(odbcReader, pProyeccion, pConnectionClass, pEsLocal));
            }

            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoArticulo;
        }
        #endregion

        #region tipovariedad
        //realiza la query, devuelve una lista DatoTipoVariedadPartida llena con los datos
        public List<DatoTipoVariedadPartida> GetDatoTipoVariedadPartida(String p_variedad, OdbcConnection pConn)
        {
            // Partidas of a variety, filtered by a single 'variedad' column with wildcard
            // handling.
            List<DatoTipoVariedadPartida> datos = new List<DatoTipoVariedadPartida>();

            String odbcQuery = "tipo_variedad_partida";
            String odbcQueryWhere = GetWhereConditionCampoSimple(p_variedad, "variedad", odbcQuery);
            String odbcQueryString = "SELECT * FROM " + odbcQuery + " " + odbcQueryWhere;
            OdbcDataAdapter odbcAdapter = new OdbcDataAdapter(odbcQueryString, pConn);
            DataSet dataSet = new DataSet();
            odbcAdapter.Fill(dataSet);

            foreach (DataRow dataRow in dataSet.Tables[0].Rows)
            {
                DatoTipoVariedadPartida t_datoVariedadPartida = new DatoTipoVariedadPartida()
                {
                    Posicion= Utils.Util.GetInt(dataRow, "posicion"),
                    Partida= Utils.Util.GetStr(dataRow, "partida"),
                    Descripcion = Utils.Util.GetStr(dataRow, "des")
                };
                datos.Add(t_datoVariedadPartida);
            }

            odbcAdapter.Dispose();
            dataSet.Dispose();

            return datos;
        }

        //Realiza la query a la base de datos, y con cada fila que devuelve invoca
        //obtiene la informacion de cada fila y la añade a una lista de tipoVariedad
        //Luego, obtiene las partidas del tipo de variedad
        public List<DatoTipoVariedad> GetDatoTipoVariedad(DatoTipoVariedad pDato, ConnectionClass pConnectionClass) 
        {
            // Runs one extra partida query per variety while the variety reader is open.
            List<DatoTipoVariedad> lstTipoVariedad = new List<DatoTipoVariedad>();

            String odbcQuery = "tipo_variedad";
            String odbcCommand = "SELECT * FROM " + odbcQuery + " ";
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            odbcCommand += GetWhereConditionGeneric(pDato, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
             
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                DatoTipoVariedad oDatoTipoVariedad = GetTipoVariedadFromDataReader(odbcReader);
                oDatoTipoVariedad.Partidas = GetDatoTipoVariedadPartida(oDatoTipoVariedad.Variedad, pConnectionClass.OdbcConn);
                lstTipoVariedad.Add(oDatoTipoVariedad);
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return lstTipoVariedad;
        }
        #endregion

        #region rubro
        //realiza la query, devuelve una lista con los datos
        public List<DatoRubro> GetRubros(DatoRubro pRubro, ConnectionClass pConnectionClass)
        {
            // Accounts filtered through the plan_de_cuentas mapping and mapped by
            // GetRubroFromDataReader.
            List<PSIGContracts.DatoRubro> lstDatoRubro = new List<DatoRubro>();

            String odbcQuery = "plan_de_cuentas";
            String odbcCommand = "select * from " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(pRubro, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            comRead.CommandText = odbcCommand;

            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoRubro.Add(GetRubroFromDataReader(odbcReader, pConnectionClass.OdbcConn));
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return lstDatoRubro;
        }
        #endregion

        #region usuario
        //realiza la query, y devuelve lista con los datos
        public List<DatoUsuario> GetDatoUsuario(DatoUsuario pUsuario, ConnectionClass pConnectionClass)
        {
            // Login check. It filters by user name only, reads the first row, rebuilds the stored
            // password, takes its MD5 and compares it case-insensitively with pUsuario.Password,
            // which must therefore arrive as an MD5 hex string. An unknown user or a mismatch
            // gives an empty list.
            List<PSIGContracts.DatoUsuario> lstDatoRubro = new List<DatoUsuario>();

            String odbcQuery = "usuarios";
            String odbcCommand = "select * from " + odbcQuery + " ";
            DatoUsuarioAux filtroUsu = new DatoUsuarioAux();
            // Only the user name is copied to the filter object, so the password never becomes a
            // WHERE condition.
            filtroUsu.Usuario = pUsuario.Usuario;
            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);

            odbcCommand += GetWhereConditionGeneric(filtroUsu, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            
            comRead.CommandText = odbcCommand;
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstDatoRubro.Add(GetDatoUsuarioFromDataReader(odbcReader, pConnectionClass.OdbcConn));
                // Only the first matching row is read.
                break;
            }
            odbcReader.Dispose();
            comRead.Dispose();

            //si no se encontro el usuario se devuelve una lista vacia
            String passwordEncriptado = "";
            if (lstDatoRubro.FirstOrDefault() == null)
            {
                return new List<DatoUsuario>();
            }
            else
            {
                // Trailing spaces of the rebuilt password are removed before hashing.
                passwordEncriptado = Utils.Util.CreateMD5(lstDatoRubro.FirstOrDefault().Password.TrimEnd());
            }

            //El password ingresado es encriptado con la misma metodología que usamos para el password guardado
            // para comparar las cadenas encriptadas
            if (passwordEncriptado.ToLowerInvariant() == pUsuario.Password.ToLowerInvariant())
                return lstDatoRubro;
            else
                return new List<DatoUsuario>();
        }
        #endregion

        #region contacto
        //realiza la query, devuelve una lista con los datos
        //Luego, por cada fila hay un objeto EmpresaCategorias con un arreglo de categorias
        //Y por cada categoria su listado de contactos
        public List<EmpresaCategorias> GetContactos_Empresa(
            List<String> pEmpresas,
            List<String> pCategorias,
            List<String> pContacto,
            ConnectionClass pConnectionClass)
        {
            // Builds a company, then category, then contacts tree from a join ordered by company
            // and category. Empty filter lists mean no restriction. Grouping relies on that ORDER
            // BY.
            List<PSIGContracts.EmpresaCategorias> lstEmpCat = new List<EmpresaCategorias>();

            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            String odbcQueryCategorias = "categorias";
            String odbcQueryCatPorEmp = "cont_por_cate";
            String odbcQueryContactos = "contactos";
            String odbcQueryInicial = "SELECT * FROM " + odbcQueryCategorias + 
                " INNER JOIN " + odbcQueryCatPorEmp + " ON " + odbcQueryCategorias + ".categoria = " + odbcQueryCatPorEmp + ".categoria" + 
                " INNER JOIN " + odbcQueryContactos + " ON " + odbcQueryCatPorEmp + ".codigo = " + odbcQueryContactos + ".codigo" + 
                " AND " + odbcQueryCatPorEmp + ".contacto = " + odbcQueryContactos + ".contacto ";

            string odbcFilters1 = "";
            string odbcOrder = " ORDER BY " + odbcQueryContactos + ".codigo, " + odbcQueryCategorias + ".categoria";
            string odbcFilters2 = "";


            UtilQuery.ParamValue value;
            if (pEmpresas.Count() > 0)
            {
                // Value carries the list of codes for the IN operator.
                value = new UtilQuery.ParamValue() { Name = "codigo", StrValue = " ", Tipo = typeof(string), Value = pEmpresas, Operador = OperadoresLogicos.OPERADOR_IN };
                odbcFilters2 = utilQuerys.ConcatParameterWithAnd(odbcQueryContactos, value);
            }

            String sCodAand = "";
            if (pCategorias.Count() > 0)
            {
                value = new UtilQuery.ParamValue() { Name = "categoria", StrValue = " ", Tipo = typeof(string), Value = pCategorias, Operador = OperadoresLogicos.OPERADOR_IN };
                sCodAand = utilQuerys.ConcatParameterWithAnd(odbcQueryCategorias, value);
            }
                
            odbcFilters1 += utilQuerys.ConcatStrWithAnd(odbcFilters2, sCodAand);

            odbcFilters2 = "";

            if (pContacto.Count() > 0)
            {
                value = new UtilQuery.ParamValue() { Name = "contacto", StrValue = " ", Tipo = typeof(string), Value = pContacto, Operador = OperadoresLogicos.OPERADOR_IN };
                odbcFilters2 = utilQuerys.ConcatParameterWithAnd(odbcQueryContactos, value);
            }

            odbcFilters1 = utilQuerys.ConcatStrWithAnd(odbcFilters1, odbcFilters2);

            if (!String.IsNullOrEmpty(odbcFilters1))
                odbcQueryInicial = odbcQueryInicial + " WHERE " + odbcFilters1;
            
            odbcQueryInicial += odbcOrder;

            OdbcCommand comRead = new OdbcCommand(odbcQueryInicial, pConnectionClass.OdbcConn);
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            String codAnterior = "";
            String Categoria = "";
            EmpresaCategorias EmpCat = null;
            CategoriaContactos CatCont = null;
            List<ContactoCompleto> ContCom = new List<ContactoCompleto>();
            List<CategoriaContactos> CatContCom = new List<CategoriaContactos>();

            while (odbcReader.Read())
            {
                String codigo = Utils.Util.GetStr(odbcReader, "codigo");
                // A new company first closes the open category and then the previous company.
                if (codigo != codAnterior)
                {
                    if (EmpCat != null)
                    {
                        if (CatCont != null)
                        {
                            CatCont.Contactos = ContCom.ToArray();
                            CatContCom.Add(CatCont);
                        }
                        EmpCat.Categorias = CatContCom.ToArray();
                        lstEmpCat.Add(EmpCat);
                    }

                    EmpCat = new EmpresaCategorias() { Empresa = codigo };
                    CatContCom = new List<CategoriaContactos>();
                    codAnterior = codigo;
                    // The category is reset, so the first category of a new company always opens a
                    // group, even when it has the same code as the previous company's last one.
                    CatCont = null;
                    Categoria = "";
                }
                string sTipoCont = Utils.Util.GetStr(odbcReader, "categoria");
                if (sTipoCont != Categoria)
                {
                    if (CatCont != null)
                    {
                        CatCont.Contactos = ContCom.ToArray();
                        CatContCom.Add(CatCont);
                    }

                    CatCont = new CategoriaContactos()
                    {
                        Categoria = sTipoCont,
                        NombreCategoria = Utils.Util.GetStr(odbcReader, "nombre")
                    };
                    ContCom = new List<ContactoCompleto>();
                    Categoria = sTipoCont;
                }

                ContactoCompleto TipCon = GetContactoCompletoFromDataReader(odbcReader, pConnectionClass.OdbcConn);

                ContCom.Add(TipCon);
            }

            odbcReader.Dispose();
            comRead.Dispose();

            // Flushes the last open category and company after the loop.
            if (CatCont != null)
            {
                CatCont.Contactos = ContCom.ToArray();
                CatContCom.Add(CatCont);
            }
            if (EmpCat != null)
            {
                EmpCat.Categorias = CatContCom.ToArray();
                lstEmpCat.Add(EmpCat);
            }
            return lstEmpCat;
        }

        //realiza la query, devuelve una lista con los datos
        //Luego, por cada fila hay un objeto CategoriaEmpresas con un arreglo de empresas 
        //Y por cada empresa su listado de contactos
        public List<CategoriaEmpresas> GetContactos_Categoria(List<String> pCategorias, List<String> pEmpresas, ConnectionClass pConnectionClass)
        {
            // Inverse tree: category, then company, then contacts, ordered by category and then
            // code. Only the basic contact fields are mapped.
            List<PSIGContracts.CategoriaEmpresas> lstCatEmp = new List<CategoriaEmpresas>();

            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();
            
            String odbcQueryCategorias = "categorias";
            String odbcQueryCatPorEmp = "cont_por_cate";
            String odbcQueryContactos = "contactos";
            String odbcQueryInicial = "SELECT * FROM " + odbcQueryCategorias + 
                " INNER JOIN " + odbcQueryCatPorEmp + " ON " + odbcQueryCategorias + ".categoria = " + odbcQueryCatPorEmp + ".categoria" +
                " INNER JOIN " + odbcQueryContactos + " ON " + odbcQueryCatPorEmp + ".codigo = " + odbcQueryContactos + ".codigo" +
                " AND " + odbcQueryCatPorEmp + ".contacto = " + odbcQueryContactos + ".contacto ";


            string odbcFilters1 = "";
            string odbcOrder = " ORDER BY " + odbcQueryCategorias + ".categoria, " + odbcQueryContactos + ".codigo ";
            string odbcFilters2 = "";

            UtilQuery.ParamValue value;
            if (pEmpresas.Count() > 0)
            {
                value = new UtilQuery.ParamValue() { Name = "codigo", StrValue = " ", Tipo = typeof(string), Value = pEmpresas, Operador = OperadoresLogicos.OPERADOR_IN };
                odbcFilters2 = utilQuerys.ConcatParameterWithAnd(odbcQueryContactos, value);
            }

            string sCodAand = "";
            if (pCategorias.Count() > 0)
            {
                value = new UtilQuery.ParamValue() { Name = "categoria", StrValue = " ", Tipo = typeof(string), Value = pCategorias, Operador = OperadoresLogicos.OPERADOR_IN };
                sCodAand = utilQuerys.ConcatParameterWithAnd(odbcQueryCategorias, value);
            }

            odbcFilters1 += utilQuerys.ConcatStrWithAnd(odbcFilters2, sCodAand);
            if (!String.IsNullOrEmpty(odbcFilters1))
                odbcQueryInicial = odbcQueryInicial + " WHERE " + odbcFilters1;
            odbcQueryInicial += odbcOrder;

            OdbcCommand comRead = new OdbcCommand(odbcQueryInicial, pConnectionClass.OdbcConn);
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            String sCatAnterior = "";
            String codigo = "";
            CategoriaEmpresas CatEmp = null;
            EmpresaContactos EmpCon = null;
            List<ContactoBase> ContCom = new List<ContactoBase>();
            List<EmpresaContactos> EmpConCom = new List<EmpresaContactos>();


            while (odbcReader.Read())
            {
                string sCategoria = Utils.Util.GetStr(odbcReader, "categoria");
                if (sCategoria != sCatAnterior)
                {
                    if (CatEmp != null)
                    {
                        if (EmpCon != null)
                        {
                            EmpCon.Contactos = ContCom.ToArray();
                            EmpConCom.Add(EmpCon);
                        }
                        CatEmp.Empresas = EmpConCom.ToArray();
                        lstCatEmp.Add(CatEmp);
                    }

                    CatEmp = new CategoriaEmpresas()
                    {
                        Categoria = sCategoria,
                        NombreCategoria = Utils.Util.GetStr(odbcReader, "nombre")
                    };
                    EmpConCom = new List<EmpresaContactos>();
                    sCatAnterior = sCategoria;
                    EmpCon = null;
                    // The code is reset per category, so each category starts a fresh company
                    // group.
                    codigo = "";
                }

                string sCod = Utils.Util.GetStr(odbcReader, "codigo");
                if (sCod != codigo)
                {
                    if (EmpCon != null)
                    {
                        EmpCon.Contactos = ContCom.ToArray();
                        EmpConCom.Add(EmpCon);
                    }

                    EmpCon = new EmpresaContactos()
                    {
                        Empresa = sCod
                    };
                    ContCom = new List<ContactoBase>();
                    codigo = sCod;
                }
                ContactoBase TipCon = new ContactoBase()
                {
                    Celular = Utils.Util.GetStr(odbcReader, "celular"),
                    Contacto = Utils.Util.GetStr(odbcReader, "contacto"),
                    Email = Utils.Util.GetStr(odbcReader, "email"),
                    Titulo = Utils.Util.GetStr(odbcReader, "titulo")
                };
                ContCom.Add(TipCon);
            }

            odbcReader.Dispose();
            comRead.Dispose();
            if (EmpCon != null)
            {
                EmpCon.Contactos = ContCom.ToArray();
                EmpConCom.Add(EmpCon);
            }
            if (CatEmp != null)
            {
                CatEmp.Empresas = EmpConCom.ToArray();
                lstCatEmp.Add(CatEmp);
            }
            return lstCatEmp;
        }

        //Método para obtener los datos completos de un contacto deseado.
        public ContactoCompleto GetContacto(string pEmpresa, string pContacto, ConnectionClass pConnectionClass)
        {
            // Returns the first contact matching company and contact code, or an empty
            // ContactoCompleto, not null, when none matches.
            UtilQuery.UtilQueries utilQuerys = new UtilQuery.UtilQueries();

            String odbcQuery = "contactos";
            String odbcCommand = "SELECT * FROM " + odbcQuery;
            String sand = "";
            UtilQuery.ParamValue valComp1 = new UtilQuery.ParamValue() { Name = "codigo", StrValue = pEmpresa, Tipo = typeof(string), Value = pEmpresa };
            UtilQuery.ParamValue valComp2 = new UtilQuery.ParamValue() { Name = "contacto", StrValue = pContacto, Tipo = typeof(string), Value = pContacto };
            String sCodAand = utilQuerys.ConcatParameterWithAnd(odbcQuery, valComp1, valComp2);
            sand += utilQuerys.ConcatStrWithAnd(sCodAand);

            if (!String.IsNullOrEmpty(sand))
                odbcCommand = odbcCommand + " WHERE " + sand;

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            OdbcDataReader odbcReader = comRead.ExecuteReader();

            ContactoCompleto Cont = new ContactoCompleto();
            while (odbcReader.Read())
            {
                Cont = GetContactoCompletoFromDataReader(odbcReader, pConnectionClass.OdbcConn);
                break;
            }
            odbcReader.Dispose();
            comRead.Dispose();
            return Cont;
        }
        #endregion

        #region FormaDePago
        // Busca los textos de una forma de pago y devuelve una lista con los resultados
        public List<String> GetTxtFormaDePago(String pFormaDePago, OdbcConnection pConn)
        {
            // Trimmed non-empty texts are returned in database order, since there is no ORDER BY.
            String odbcTable = "formas_de_pago_txt";
            String odbcQuery =
                "SELECT * FROM " + odbcTable +
                " WHERE " + odbcTable + ".formapago = '" + EscaparComillas(pFormaDePago) + "'";

            List<String> ls = new List<String>();
            String texto = "";

            OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(odbcQuery, pConn);
            DataSet dataSet = new DataSet();
            odbcDataAdapter.Fill(dataSet);
            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                texto = dr["texto"].ToString().Trim();
                if (!String.IsNullOrEmpty(texto))
                {
                    ls.Add(texto);
                }
            }
            odbcDataAdapter.Dispose();
            dataSet.Dispose();

            return ls;
        }

        //Hace la query con los filtros, después llama al metodo GetFormaPagoFromDataReader
        //y añade la informacion obtenida a un objeto que será añadido a la lista
        public List<FormaDePago> GetFormaPago(FormaDePago pFormaPago, ConnectionClass pConnectionClass)
        {
            // Payment forms filtered by the formas_de_pago mapping. Each row triggers a text query
            // through GetFormaPagoFromDataReader.
            List<PSIGContracts.FormaDePago> lstFormaPago1 = new List<FormaDePago>();

            String odbcQuery = "formas_de_pago";
            String odbcCommand = "select * from " + odbcQuery + " ";

            OdbcCommand comRead = new OdbcCommand(odbcCommand, pConnectionClass.OdbcConn);
            odbcCommand += GetWhereConditionGeneric(pFormaPago, odbcQuery, pConnectionClass.TipoBaseDatos, comRead, false);
            comRead.CommandText = odbcCommand;


            OdbcDataReader odbcReader = comRead.ExecuteReader();

            while (odbcReader.Read())
            {
                lstFormaPago1.Add(GetFormaPagoFromDataReader(odbcReader, pConnectionClass.OdbcConn));
            }

            odbcReader.Dispose();
            comRead.Dispose();

            return lstFormaPago1;
        }
        #endregion FormaDePago
    }
}
