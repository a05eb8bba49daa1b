/*
 * Builds and runs paging queries over database tables and returns field metadata plus each row's
 * values as strings. GetPagingEntity supplies the table name, key columns and join flag that
 * callers pass back into PaginacionEntidad (position-based paging) or PaginacionEntidadPagina
 * (page-number paging). Both build a SELECT * whose FROM is the table or, for complex entities, a
 * configured join, add a WHERE and an ORDER BY, and run it over the ODBC connection or through
 * BufferPSIG. Each reader row goes to GetListObject_DbFieldFromDataReader, which materializes the
 * row, checks a per-record permission on its first key column and projects the chosen fields. In
 * PaginacionEntidad the dia entity never touches the database; its day numbers are generated in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using PSIGContracts;
using ConnectionUtils;
using UtilQuery;

namespace DALDataObjectEspecificos
{
    /// <summary>
    /// Holds no per-call state apart from the shared utility instance, so one object can serve
    /// several calls. On the normal path each paging call creates its own command and reader and
    /// disposes them before returning.
    /// </summary>
    public class DALPaginacion
    {
        #region ATRIBUTOS

        /// <summary>
        /// Shared instance taken in the constructor; it is used only to build the start and end
        /// bound strings for like filters.
        /// </summary>
        private UtilDalDataObjectEspecificos util;
        #endregion

        public DALPaginacion()
        {
            util = UtilDalDataObjectEspecificos.Instance;
        }


        #region PAGINACION POR ENTIDAD


        #region METODOS PAGINACION

        /// <summary>
        /// Retorna el nombre en constante de la entidad a paginar, para poder consultar el privilegio. 
        /// </summary>
        /// <param name="pEntidadPaginar"></param>
        /// <returns></returns>
        private string GetEntidadConstanteFromEntidadPaginar(EntidadPaginar pEntidadPaginar)
        {//posiblemente este no sea el lugar correcto
             // An empty result means the entity has no permission constant, and
             // ValidarPermisoSobreDato then skips the per-record check. Every entity not listed in
             // this switch, dia included, falls through to the empty string.
             string retorno = "";
             switch (pEntidadPaginar)
             {
                 case EntidadPaginar.Articulo:
                     retorno = "ARTICULO";
                     break;
                 case EntidadPaginar.Codigos:
                     retorno = "CODIGOS";
                     break;
                 case EntidadPaginar.ConsultaTK:
                     retorno = "CONSULTASTK";
                     break;
                 case EntidadPaginar.Analisis:
                     retorno = "ANALEST"; 
                     break;
                 case EntidadPaginar.Familia:
                     retorno = "FAMILIAS";
                     break;
                 case EntidadPaginar.ListaPrecio:
                     retorno = "LISTAPRE";
                     break;
                 case EntidadPaginar.PlanDeCuentas:
                     retorno = "PLACUE";
                     break;
                 // Both chart-of-accounts variants share one permission constant, so a permission
                 // on PLACUE governs local and non-local paging alike.
                 case EntidadPaginar.PlanDeCuentasLocal:
                     retorno = "PLACUE";
                     break;
             }

            return retorno;
        }

        /// <summary>
        /// Determina si tiene permiso sobre un dato determinado
        /// </summary>
        /// <param name="pDatosLlamada"></param>
        /// <param name="pEntidadPaginar"></param>
        /// <param name="dato"></param>
        /// <returns></returns>
        private bool ValidarPermisoSobreDato(DatosLlamada pDatosLlamada, EntidadPaginar pEntidadPaginar, object dato, ConnectionClass pConnectionClass, string pConnectionString)
        {
            //Sin ConnectionClass, la base del sistema es la de pConnectionString, como en new ConnectionClass(string)
            DALDataObject.TipoBD tipoBD = GetTipoBD(pConnectionClass, pConnectionString, pDatosLlamada.EsLocalLlamada);
            // This runs once for every row read by the paging loops, so the database type lookup
            // and the component retrieval are repeated per record.
            Utils.ComponenteValidacion cv = Utils.ComponenteValidacion.GetInstance(tipoBD);
            string constanteEntidad = GetEntidadConstanteFromEntidadPaginar(pEntidadPaginar);
            // Defaults to allowed, so entities without a permission constant return true without
            // any permission query.
            bool validarPermisoSobreDato = true;

            //Se valida permiso sobre dato
            if (!String.IsNullOrEmpty(constanteEntidad))
            {
                // Checks the "Consulta" action on the record identified by dato's text form. dato
                // must be non-null, since ToString is called on it.
                validarPermisoSobreDato = cv.ValidarPermisoDato(pDatosLlamada, constanteEntidad, "Consulta", dato.ToString(),
                                                                tipoBD, pConnectionClass == null ? pConnectionString : pConnectionClass.ConnectionStringSistemaSeven, pConnectionClass?.ContextoSevenSistema);
            }

            return validarPermisoSobreDato;
        }


        /// <summary>
        /// Tipo de base de la ConnectionClass, o el de pConnectionString cuando no hay ConnectionClass
        /// </summary>
        private DALDataObject.TipoBD GetTipoBD(ConnectionClass pConnectionClass, string pConnectionString, bool pLocal)
        {
            // With a ConnectionClass this uses the class's own TipoBaseDatos. GetPagingEntity
            // instead asks BufferPSIG for the type by company.
            return pConnectionClass == null ? BufferPSIG.Instance(pLocal, true).GetTipoBDDiagnosticos(pConnectionString) : pConnectionClass.TipoBaseDatos;
        }

        #endregion

        //Este metodo es publico y lo llama el negocio de paginacion
        /// <summary>
        /// Retorna la entidad paginar pasada como parametro (luego el bis, el gestor de datos la trasforma en un objeto paginacion)
        /// Es publico, lo usa negocio
        /// </summary>
        /// <param name="pEntidadPaginar"></param>
        /// <param name="pConnectionClass"></param>
        /// <param name="pConnectionString"></param>
        /// <param name="pEmpresa"></param>
        /// <param name="pLocal"></param>
        /// <returns></returns>
        public PagingEntity GetPagingEntity (EntidadPaginar pEntidadPaginar, ConnectionClass pConnectionClass, string pConnectionString, string pEmpresa, bool pLocal)
        {
            DALDataObject.DBDataObject dbDataObject;
            // The days entity is described by hand with the single key "numero" and no join.
            // PaginacionEntidad generates its rows in memory instead of querying a table.
            if (pEntidadPaginar == EntidadPaginar.dia)
            {
                dbDataObject = new DALDataObject.DBDataObject();
                dbDataObject.TableName = "dia";
                dbDataObject.PK = new List<string>() { "numero" };
                dbDataObject.Complejo = false;
            }
            else
            {
                BufferPSIG bufferPSIG = BufferPSIG.Instance(pLocal, true);
                // This initial value is always replaced by one of the two branches below.
                DALDataObject.TipoBD tipoBD = DALDataObject.TipoBD.Sqlserver;
                if (pConnectionClass == null)
                {
                    tipoBD = bufferPSIG.GetTipoBDDiagnosticos(pConnectionString);
                }
                else
                {
                    tipoBD = bufferPSIG.GetTipoBD(pConnectionClass, pEmpresa, false);
                }
                DALDatosEntidades dalDatosEntidad = new DALDatosEntidades(tipoBD);

                // For every entity other than dia, DALDatosEntidades decides the table, the key
                // list and the Complejo flag.
                dbDataObject = dalDatosEntidad.GetDBDataObjectFromEntidadPaginar(pEntidadPaginar, tipoBD);
            }
           
            PagingEntity entity = new PagingEntity();
            // When no data object is found, the caller gets a PagingEntity with none of TableName,
            // PK or Complejo assigned here.
            if (dbDataObject != null)
            {
                entity.TableName = dbDataObject.TableName;
                entity.PK = dbDataObject.PK;
                entity.Complejo = dbDataObject.Complejo;

            }

            return entity;
        }

        /// <summary>
        /// Retorna una lista de cadenas con los valores del dataobject
        /// </summary>
        /// <param name="pDataObject"></param>
        /// <param name="pProyeccion"></param>
        /// <returns></returns>
        private List<string> GetDbFieldFromDataObject(EntidadPaginar pEntidadPaginar, DALDataObject.DBDataObject pDataObject, List<string> pProyeccion, List<DbFieldBase> pListaBase)
        {
            List<string> listaDbField = new List<string>();
            bool crearListaBase = false;
            // pListaBase is shared across all rows of one paging call and is empty only while
            // handling the first accepted row. Column names and types are therefore recorded once,
            // from that row.
            if (pListaBase.Count == 0)
            {
                crearListaBase = true;// si pListaBase esta vacia la llenamos con la info del dbo
            }

            // A null or empty projection means every property of the data object, in the order
            // GetListNameProperties returns them.
            if (((pProyeccion == null) || (pProyeccion.Count == 0)))
            {
                pProyeccion = pDataObject.GetListNameProperties();
            
            }

            // Values are added in projection order, so each string[] in the result lines up with
            // the Campos list built on the first accepted row.
            foreach (string return_item in pProyeccion)
            {
                // Each projected name must exist on the data object, because customField is used
                // directly afterwards.
                DALDataObject.CCustomField customField = pDataObject.GetFieldDeName(return_item);
                //aki crear lista basica
                if (crearListaBase)
                {
                    DbFieldBase dbFieldBase = new DbFieldBase();
                    dbFieldBase.Nombre = customField.PropertyName;
                    // The type is stored as its full name, the same form this class later passes
                    // to Type.GetType when reading DbField.TypeField.
                    dbFieldBase.TypeField = customField.PropertyType.FullName;
                    pListaBase.Add(dbFieldBase);
                }
                // Every result value is a string, whatever the column type.
                string strValue = customField.StrValue;
                listaDbField.Add(strValue);
            }
            return listaDbField;

        }

        private List<string> GetListObject_DbFieldFromDataReader(EntidadPaginar pEntidadPaginar, System.Data.Common.DbDataReader pReader, List<string> pProyeccion, List<DbFieldBase> pListaBase, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, string pConnectionString)
        {
            // Builds a data object from the reader's current row, so the reader must already be
            // positioned by a successful Read.
            DALDatosEntidades dalDatosEntidad = new DALDatosEntidades(GetTipoBD(pConnectionClass, pConnectionString, pDatosLlamada.EsLocalLlamada));
            DALDataObject.DBDataObject dbDataObject = dalDatosEntidad.GetDataObjectFromDataReader(pEntidadPaginar, pReader, pConnectionClass, pConnectionString, pDatosLlamada.EsLocalLlamada);

            List<string> listaObj = new List<string>();
            //Para saber si tiene PK:

            List<string> listaPK = (List<string>)dbDataObject.GetType().InvokeMember("PK", System.Reflection.BindingFlags.GetField, null, dbDataObject, null);
            // The key list is read by reflection from the PK member, and only its first column is
            // used. The property whose lower-cased FieldName equals PK[0] supplies the value for
            // the permission check, so a composite key is checked on its leading column alone.
            DALDataObject.CCustomField campo = dbDataObject.Properties.Find(prop => { return string.Equals(prop.FieldName.ToLowerInvariant(), listaPK[0]); });
            //Se valida informacion, Validar permisos con campo:
            if (ValidarPermisoSobreDato(pDatosLlamada, pEntidadPaginar, campo.StrValue, pConnectionClass, pConnectionString))
            {
                // A denied row yields an empty list. Both paging loops treat that as a skipped row
                // and do not count it toward the requested quantity.
                listaObj = GetDbFieldFromDataObject(pEntidadPaginar, dbDataObject, pProyeccion, pListaBase);
            }

            return listaObj;
        }

        /// <summary>
        /// Retorna la entidad paginar correspondiente al nombre de la tabla pasada como parametro
        /// La utiliza el has, es privado
        /// </summary>
        /// <param name="pTabla"></param>
        /// <returns></returns>
        private EntidadPaginar GetEntidadPaginarFromStringTabla(string pTabla)
        {
            // Codigos is the fallback for any table name not matched below. Matching is exact and
            // case-sensitive, so an unknown or differently cased name is paged as Codigos, and
            // "bases" maps to PlanDeCuentasLocal.
            EntidadPaginar entidad = EntidadPaginar.Codigos;
            switch(pTabla)
            {
                case "articulos":
                    entidad = EntidadPaginar.Articulo;
                    break;
                case "bases":
                    entidad = EntidadPaginar.PlanDeCuentasLocal;
                    break;
                case "familias":
                    entidad = EntidadPaginar.Familia;
                    break;
                case "plan_de_cuentas":
                    entidad = EntidadPaginar.PlanDeCuentas;
                    break;
                case "monedas":
                    entidad = EntidadPaginar.Moneda;
                    break;
                case "estados_de_stock":
                    entidad = EntidadPaginar.EstadoStock;
                    break;
                case "codigos_por_cuenta":
                    entidad = EntidadPaginar.codigosXCuenta;
                    break;
                case "cuentas_auxiliares":
                    entidad = EntidadPaginar.CuentasAuxiliares;
                    break;
                case "lista_precios":
                    entidad = EntidadPaginar.ListaPrecio;
                    break;
                case "articulo_precio":
                    entidad = EntidadPaginar.ListaPrecioArticulo;
                    break;
                case "documentos":
                    entidad = EntidadPaginar.Documentos;
                    break;
                case "analisis_estad":
                    entidad = EntidadPaginar.Analisis;
                    break;
                case "listaArticulo":
                    entidad = EntidadPaginar.listaarticuloCab;
                    break;
                case "articuloProveedor_Codigos":
                    entidad = EntidadPaginar.AcuerdoXArticuloCodigo;
                    break;
                case "articuloProveedor_Articulos":
                    entidad = EntidadPaginar.AcuerdoXArticuloArticulo;
                    break;
                case "unidades":
                    entidad = EntidadPaginar.unidades;
                    break;
                case "articulos_unids":
                    entidad = EntidadPaginar.articulos_unids;
                    break;
                case "dia":
                    entidad = EntidadPaginar.dia;
                    break;
                case "vistas":
                    entidad = EntidadPaginar.Vistas;
                    break;
                case "tipo_por_vista":
                    entidad = EntidadPaginar.tipos_por_vista;
                    break;
                case "roles_vistas":
                    entidad = EntidadPaginar.roles_de_vistas;
                    break;
                case "param_grupos":
                    entidad = EntidadPaginar.parametro_de_grupo;
                    break;
                case "param_sistema":
                    entidad = EntidadPaginar.parametro_de_sistema;
                    break;
                case "plan_de_cuentas_vistas":
                    entidad = EntidadPaginar.plan_de_cuenta_de_vista;
                    break;
            }
            return entidad;
        }

        /// <summary>
        /// Reads the "consultasComplejas" configuration entry keyed by the table name. Callers put
        /// the returned text straight after FROM, so the entry must hold the whole joined table
        /// expression.
        /// </summary>
        private string GetJoinCondition(PagingEntity pPagingEntity, bool pLocal)
        {
            string condition = "";

            string tableName = pPagingEntity.TableName;

            //Se obtienen todas las conditions de la tabla
            condition = Utils.Util.GetParametroFromConfig("consultasComplejas", tableName, pLocal);

            return condition;
        }
        
        /// <summary>
        /// Builds the keyset condition that picks rows beyond the current position, then ANDs the
        /// filters onto it. Example: key [a,b] with paging values a=1 and b=5 and no non-key field
        /// gives (a op 1) OR (a = 1 AND b op 5). Each op is that field's own Operador, while
        /// earlier key columns are always compared with equality, joined through ConcatStrWithAnd.
        /// </summary>
        private string GetWhereCondition(PagingEntity pPagingEntity, List<DbField> pParamPagingFields, List<DbField> pFiltros, bool OrdenaPorCampoNoPK, DALDataObject.DBDataObject dbDataObj1, DALDataObject.DBDataObject dbDataObj2, ConnectionClass pConnectionClass, string pConnectionString, string pEmpresa, bool pEsLocal)
        {
            string tableName = pPagingEntity.TableName;
            UtilQuery.UtilQueries utilQuery = new UtilQuery.UtilQueries();
            //Preguntar si ordena por campo no pk
            DbField ParamCampoNoPK = null;
            //hasta p1 los pk
            //desde p2-pn los no pk
            if (OrdenaPorCampoNoPK)
            {
                // If several paging fields lie outside the key, the last one in the list wins;
                // only that one takes part in the WHERE.
                foreach (DbField paramF in pParamPagingFields)
                {
                    if (!pPagingEntity.PK.Exists(pk => { return (String.Equals(pk.ToLower(), paramF.Nombre.ToLower())); }))
                    {
                        ParamCampoNoPK = paramF;
                    }
                }
            }

            string clausulaWhere = "";

            // ParamCampoNoPK is set whenever this is true, because PaginacionEntidad derives
            // OrdenaPorCampoNoPK from the same non-key test on the same list.
            if (OrdenaPorCampoNoPK)
            {
                ParamValue objParamCampoNoPK = new ParamValue { Name = ParamCampoNoPK.Nombre.ToLower(), StrValue = ParamCampoNoPK.Value.ToString(), Tipo = Type.GetType(ParamCampoNoPK.TypeField), Value = ParamCampoNoPK.Value, Operador = ParamCampoNoPK.Operador };
                if (pPagingEntity.Complejo)
                {
                    // For a join, the column is qualified with whichever of the two data objects
                    // has that property, the first one taking precedence.
                    tableName = dbDataObj1.ExistePropertieName(ParamCampoNoPK.Nombre) ? dbDataObj1.TableName : dbDataObj2.TableName;
                }
                string clausulaPKP1 = utilQuery.ConcatParameterWithAnd(tableName, objParamCampoNoPK, null, false);

                if (!String.IsNullOrEmpty(clausulaPKP1))
                {
                    // The non-key field, compared with its own operator, forms the first OR
                    // alternative, ahead of the per-key clauses.
                    clausulaWhere = "(" + clausulaPKP1 + ") OR ";
                }

                ////Luego concat el resto de los parametros como OR siguiendo la logica de usar la primera Clave
            }
            //Agremo el resto de los campos
            if (pParamPagingFields.Count() != 0)
            {
                // Adds one OR alternative per key column: equality on all earlier key columns plus
                // the field's own operator on this column.
                foreach (string pk in pPagingEntity.PK)
                {
                    int posicionEnLaPK = pPagingEntity.PK.IndexOf(pk);
                    string clausulaPK = "";
                    string clausulaConditionPK = "";
                    // posicionEnLaPK counts the earlier key columns. IndexOf returns the first
                    // match, so key names are expected to be distinct.
                    for (int i = 0; i < posicionEnLaPK; i++)
                    {
                        // Every earlier key column needs a paging field with the same name,
                        // compared case-insensitively, because objDbField is used directly.
                        DbField objDbField = pParamPagingFields.Find(dbfield => { return string.Equals(dbfield.Nombre.ToLower(), pPagingEntity.PK[i].ToLower()); });
                        ParamValue param = new ParamValue { Name = objDbField.Nombre.ToLower(), StrValue = objDbField.Value.ToString(), Tipo = Type.GetType(objDbField.TypeField), Value = objDbField.Value, Operador = OperadoresLogicos.igual };

                        // Join qualification: a name found in neither data object raises an
                        // exception rather than producing an unqualified column. The same rule is
                        // repeated for every column below.
                        if (pPagingEntity.Complejo)
                        {
                            if (dbDataObj1.ExistePropertieName(objDbField.Nombre))
                            {
                                tableName = dbDataObj1.TableName;
                            }
                            else if (dbDataObj2.ExistePropertieName(objDbField.Nombre))
                            {
                                tableName = dbDataObj2.TableName;
                            }
                            else
                            {
                                throw new Exception("ERROR: no existe el parametro de nombre:" + objDbField.Nombre + " en ninguno de los objetos");
                            }
                        }

                        clausulaConditionPK = utilQuery.ConcatParameterWithAnd(tableName, param, null, false);

                        if (!String.IsNullOrEmpty(clausulaConditionPK))
                        {
                            clausulaPK = utilQuery.ConcatStrWithAnd(clausulaPK, clausulaConditionPK);
                        }
                    }


                    // Picks up the current key column's own value and operator. A paging field is
                    // required for every key column.
                    DbField dbField = pParamPagingFields.Find(dbfield => { return (string.Equals(dbfield.Nombre.ToLower(), pk)); });
                    ParamValue pk_param = new ParamValue { Name = dbField.Nombre.ToLower(), StrValue = dbField.Value.ToString(), Tipo = Type.GetType(dbField.TypeField), Value = dbField.Value, Operador = dbField.Operador };
                    if (pPagingEntity.Complejo)
                    {
                        if (dbDataObj1.ExistePropertieName(dbField.Nombre))
                        {
                            tableName = dbDataObj1.TableName;
                        }
                        else if (dbDataObj2.ExistePropertieName(dbField.Nombre))
                        {
                            tableName = dbDataObj2.TableName;
                        }
                        else
                        {
                            throw new Exception("ERROR: no existe el parametro de nombre:" + dbField.Nombre + " en ninguno de los objetos");
                        }
                    }

                    clausulaConditionPK = utilQuery.ConcatParameterWithAnd(tableName, pk_param, null, false);

                    if (!String.IsNullOrEmpty(clausulaConditionPK))
                    {
                        clausulaPK = utilQuery.ConcatStrWithAnd(clausulaPK, clausulaConditionPK);
                    }
                    // When sorting by a non-key field, each key alternative is also pinned to
                    // equality on that field. Key tie-breaks then apply only among rows that share
                    // the current sort value.
                    if (OrdenaPorCampoNoPK)
                    {
                        ParamValue param = new ParamValue();
                        param.Name = ParamCampoNoPK.Nombre.ToLower();
                        param.StrValue = ParamCampoNoPK.Value.ToString();
                        param.Tipo = Type.GetType(ParamCampoNoPK.TypeField);
                        param.Value = ParamCampoNoPK.Value;
                        param.Operador = OperadoresLogicos.igual;
                        if (pPagingEntity.Complejo)
                        {
                            if (dbDataObj1.ExistePropertieName(ParamCampoNoPK.Nombre))
                            {
                                tableName = dbDataObj1.TableName;
                            }
                            else if (dbDataObj2.ExistePropertieName(ParamCampoNoPK.Nombre))
                            {
                                tableName = dbDataObj2.TableName;
                            }
                            else
                            {
                                throw new Exception("ERROR: no existe el parametro de nombre:" + ParamCampoNoPK.Nombre + " en ninguno de los objetos");
                            }
                        }

                        clausulaConditionPK = utilQuery.ConcatParameterWithAnd(tableName, param, null, false);

                        if (!String.IsNullOrEmpty(clausulaConditionPK))
                        {
                            clausulaPK = utilQuery.ConcatStrWithAnd(clausulaPK, clausulaConditionPK);
                        }
                    }

                    if (!String.IsNullOrEmpty(clausulaPK))
                    {
                        clausulaWhere = clausulaWhere + "(" + clausulaPK + ") OR ";
                    }

                }
            }

            if (!String.IsNullOrEmpty(clausulaWhere))
            {
                // Strips the trailing " OR " (four characters) left after the last alternative.
                clausulaWhere = clausulaWhere.Remove((clausulaWhere.Length - 4));
            }

            //Ahora determino los filtros que van como And con la seccion de arriba...
            string clausulaWhereFiltros = "";

            // Filters are ANDed with one another and, as a group, with the keyset part. An empty
            // filter list leaves only the keyset condition.
            foreach (DbField dbField in pFiltros)
            {
                string clausulaConditionFiltros = "";
                ParamValue paramStart = null;
                ParamValue paramEnd = null;
                // A like filter with a non-empty value becomes a range: an igual_que_mayor start
                // bound and an igual_que_menor end bound, both built from the trimmed value. An
                // empty like value falls to the else branch and keeps its own operator.
                if ((dbField.Operador == OperadoresLogicos.like) && (!String.IsNullOrEmpty(dbField.Value.ToString())))
                {
                    string valorStart, valorEnd;
                    // String columns use " " and "z" as the fill arguments for the two bounds, and
                    // other types use "0" and "9". Each call also passes the entity resolved from
                    // the table name.
                    if (Type.GetType(dbField.TypeField) == typeof(string))
                    {
                        valorStart = util.LlenarParametro(" ", dbField.Value.ToString().TrimEnd(), dbField.Nombre, GetEntidadPaginarFromStringTabla(pPagingEntity.TableName), pConnectionClass, pConnectionString, pEmpresa, pEsLocal);
                        valorEnd = util.LlenarParametro("z", dbField.Value.ToString().TrimEnd(), dbField.Nombre, GetEntidadPaginarFromStringTabla(pPagingEntity.TableName), pConnectionClass, pConnectionString, pEmpresa, pEsLocal);
                    }
                    else
                    {
                        valorStart = util.LlenarParametro("0", dbField.Value.ToString().TrimEnd(), dbField.Nombre, GetEntidadPaginarFromStringTabla(pPagingEntity.TableName), pConnectionClass, pConnectionString, pEmpresa, pEsLocal);
                        valorEnd = util.LlenarParametro("9", dbField.Value.ToString().TrimEnd(), dbField.Nombre, GetEntidadPaginarFromStringTabla(pPagingEntity.TableName), pConnectionClass, pConnectionString, pEmpresa, pEsLocal);
                    }

                    paramStart = new ParamValue { Name = dbField.Nombre.ToLower(), StrValue = valorStart, Tipo = Type.GetType(dbField.TypeField), Value = valorStart, Operador = OperadoresLogicos.igual_que_mayor };
                    paramEnd = new ParamValue { Name = dbField.Nombre.ToLower(), StrValue = valorEnd, Tipo = Type.GetType(dbField.TypeField), Value = valorEnd, Operador = OperadoresLogicos.igual_que_menor };
                }
                else
                {
                    paramStart = new ParamValue { Name = dbField.Nombre.ToLower(), StrValue = dbField.Value.ToString(), Tipo = Type.GetType(dbField.TypeField), Value = dbField.Value, Operador = dbField.Operador };
                }
                if (pPagingEntity.Complejo)
                {
                    if (dbDataObj1.ExistePropertieName(dbField.Nombre))
                    {
                        tableName = dbDataObj1.TableName;
                    }
                    else if (dbDataObj2.ExistePropertieName(dbField.Nombre))
                    {
                        tableName = dbDataObj2.TableName;
                    }
                    else
                    {
                        throw new Exception("ERROR: no existe el parametro de nombre:" + dbField.Nombre + " en ninguno de los objetos");
                    }
                }

                // Single-bound filters go through GetConditionDeParam with their own operator,
                // while range filters combine both bounds.
                if (paramEnd == null)
                {
                    clausulaConditionFiltros = utilQuery.GetConditionDeParam(tableName, paramStart, paramStart.Operador);
                }
                else
                {
                    clausulaConditionFiltros = utilQuery.ConcatParameterWithAnd(tableName, paramStart, paramEnd, false);
                }

                if (!String.IsNullOrEmpty(clausulaConditionFiltros))
                {
                    clausulaWhereFiltros = utilQuery.ConcatStrWithAnd(clausulaWhereFiltros, clausulaConditionFiltros);
                }
            }

            // Example: a keyset part K and filters F give "(K) AND (F)". With no keyset part the
            // result is just "(F)", and with no filters it stays K.
            if (!String.IsNullOrEmpty(clausulaWhereFiltros))
            {
                if (!String.IsNullOrEmpty(clausulaWhere))
                {
                    clausulaWhere = "(" + clausulaWhere + ") AND ";
                }
                clausulaWhere = clausulaWhere + "(" + clausulaWhereFiltros + ")";
            }
            return clausulaWhere;
        }
        
        /// <summary>
        /// Produces the comma-separated, table-qualified ORDER BY list without the keyword: non-key
        /// paging fields first, then every key column in PK order. Example: PK [codigo] on table
        /// art plus a non-key paging field Descripcion give "art.descripcion,art.codigo". Backward
        /// paging turns each comma into " DESC,", so the items must not contain commas themselves.
        /// </summary>
        private string GetOrderBy(PagingEntity pPagingEntity, List<DbField> pParamPagingFields, bool OrdenaPorCampoNoPK, bool anterior, DALDataObject.DBDataObject dbDataObj1, DALDataObject.DBDataObject dbDataObj2)
        {
            string clausulaOrderBy = "";

            string subQuery = "";
            string tableName = pPagingEntity.TableName;
            if (pPagingEntity.PK.Count() > 0 | anterior)
            {
                //Recorro las claves y voy formando la clausula.
                foreach (string pk in pPagingEntity.PK)
                {
                    if (pPagingEntity.Complejo)
                    {
                        if (dbDataObj1.ExistePropertieName(pk))
                        {
                            tableName = dbDataObj1.TableName;
                        }
                        else if (dbDataObj2.ExistePropertieName(pk))
                        {
                            tableName = dbDataObj2.TableName;
                        }
                        else
                        {
                            throw new Exception("ERROR: no existe el parametro de nombre:" + pk + " en ninguno de los objetos");
                        }
                    }
                    subQuery = subQuery + tableName + "." + pk + ",";
                }
            }
            // Uses the same non-key test as GetWhereCondition but lists every non-key field, not
            // only the last one.
            if (OrdenaPorCampoNoPK)
            {
                foreach (DbField field in pParamPagingFields)
                {
                    if (!pPagingEntity.PK.Exists(pk => String.Equals(pk.ToLower(), field.Nombre.ToLower())))
                    {
                        if(pPagingEntity.Complejo)
                        {
                            if(dbDataObj1.ExistePropertieName(field.Nombre))
                            {
                                tableName = dbDataObj1.TableName;
                            }
                            else if(dbDataObj2.ExistePropertieName(field.Nombre))
                            {
                                tableName = dbDataObj2.TableName;
                            }
                            else
                            {
                                throw new Exception("ERROR: no existe el parametro de nombre:" + field.Nombre + " en ninguno de los objetos");
                            }
                        }
                        clausulaOrderBy += tableName + "." + field.Nombre.ToLower() + ",";
                    }
                }
            }
            if (!String.IsNullOrEmpty(clausulaOrderBy))
            {
                // Drops the trailing comma.
                clausulaOrderBy = clausulaOrderBy.Remove(clausulaOrderBy.Length - 1);
            }
            // Key columns follow the non-key fields, so the non-key field is the primary sort and
            // the key breaks ties.
            if (!String.IsNullOrEmpty(subQuery))
            {
                if (!String.IsNullOrEmpty(clausulaOrderBy))
                {
                    clausulaOrderBy = clausulaOrderBy + ",";
                }
                clausulaOrderBy = clausulaOrderBy + subQuery.Remove(subQuery.Length - 1);
            }

            return clausulaOrderBy;
        }

        /// <summary>
        /// Devuelve un string con los registros que cumplen con las condiciones pasadas como parametro. Define la cantidad de registros devueltos, si es negativa los registros devueltos son los anteriores. 
        /// </summary>
        /// <param name="pPagingEntity"></param>
        /// <param name="pParamPagingFields"></param>
        /// <param name="pCantidad"></param>
        /// <param name="pProyeccion"></param>
        /// <param name="pFiltros"></param>
        /// <param name="pConnectionClass"></param>
        /// <param name="pDatosLlamada"></param>
        /// <param name="pConnectionString"></param>
        /// <returns></returns>
        public PagingResult PaginacionEntidad(PagingEntity pPagingEntity, List<DbField> pParamPagingFields, int pCantidad, List<string> pProyeccion, List<DbField> pFiltros, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, string pConnectionString)
        {
            // A command exists only when there is a ConnectionClass; otherwise the query runs
            // through BufferPSIG using pConnectionString.
            OdbcCommand cmd = null;
            if (pConnectionClass != null)
            {
                cmd = new OdbcCommand();
                cmd.Connection = pConnectionClass.OdbcConn;
            }

            PagingResult retorno = new PagingResult();

            // The entity is derived from the table name, so only a PagingEntity whose TableName is
            // exactly "dia" reaches the in-memory branch.
            EntidadPaginar entidadPaginar = GetEntidadPaginarFromStringTabla(pPagingEntity.TableName);
            if (entidadPaginar != EntidadPaginar.dia)
            {
                bool OrdenaPorCampoNoPK = false;
                // Any paging field whose name is not a key column (compared case-insensitively)
                // switches both the WHERE and the ORDER BY to non-key sorting.
                foreach (DbField param in pParamPagingFields)
                {
                    if (!pPagingEntity.PK.Exists(pk => { return (String.Equals(pk.ToLower(), param.Nombre.ToLower())); }))
                    {
                        OrdenaPorCampoNoPK = true;
                    }
                }

                string selectClause = "SELECT * ";

                string tableName = pPagingEntity.TableName;
                DALDataObject.DBDataObject dbDataObj1 = null;
                DALDataObject.DBDataObject dbDataObj2 = null;
                DALDatosEntidades dalDataEntidad = new DALDatosEntidades(GetTipoBD(pConnectionClass, pConnectionString, pDatosLlamada.EsLocalLlamada));
                // For a join, the FROM text comes from configuration and the two data objects
                // decide which table each column belongs to. The returned list must hold at least
                // two objects.
                if (pPagingEntity.Complejo)
                {
                    tableName = GetJoinCondition(pPagingEntity, pDatosLlamada.EsLocalLlamada);

                    List<DALDataObject.DBDataObject> dbDataObjetos = dalDataEntidad.GetDBDataObjectsFromEntidadPaginarCompleja(entidadPaginar, pConnectionClass, pDatosLlamada.EsLocalLlamada, pConnectionString);
                    dbDataObj1 = dbDataObjetos[0];
                    dbDataObj2 = dbDataObjetos[1];
                }
                selectClause = selectClause + " FROM " + tableName;

                string whereAnteriorCadena = "";
                string orderByAnteriorCadena = "";

                // WHERE and ORDER BY are built from the same paging fields and the same non-key
                // flag, so the keyset condition matches the sort.
                whereAnteriorCadena = GetWhereCondition(pPagingEntity, pParamPagingFields, pFiltros, OrdenaPorCampoNoPK, dbDataObj1, dbDataObj2, pConnectionClass, pConnectionString, pDatosLlamada.Empresa, pDatosLlamada.EsLocalLlamada);
                orderByAnteriorCadena = GetOrderBy(pPagingEntity, pParamPagingFields, OrdenaPorCampoNoPK, false, dbDataObj1, dbDataObj2);

                if (!String.IsNullOrEmpty(orderByAnteriorCadena))
                {
                    orderByAnteriorCadena = " ORDER BY " + orderByAnteriorCadena;
                }

                //que se puede negativizar
                if (pCantidad < 0)
                {
                    if (String.IsNullOrEmpty(orderByAnteriorCadena))
                    {
                        orderByAnteriorCadena = GetOrderBy(pPagingEntity, pParamPagingFields, OrdenaPorCampoNoPK, true, dbDataObj1, dbDataObj2);
                        if (!String.IsNullOrEmpty(orderByAnteriorCadena))
                        {
                            orderByAnteriorCadena = " ORDER BY " + orderByAnteriorCadena;
                        }
                    }
                    // Backward paging makes every sort item descending. For example, " ORDER BY
                    // art.descripcion,art.codigo" becomes " ORDER BY art.descripcion
                    // DESC,art.codigo DESC", so the rows nearest the current position come first;
                    // they are put back in ascending order later.
                    orderByAnteriorCadena = orderByAnteriorCadena.Replace(",", " DESC,") + " DESC";
                }

                if (!String.IsNullOrEmpty(whereAnteriorCadena))
                {
                    whereAnteriorCadena = " WHERE " + whereAnteriorCadena;
                }
                
                selectClause += whereAnteriorCadena;
                //Ahora creo la consulta final y le agrego comando.
                List<DbFieldBase> listaBase = new List<DbFieldBase>();
                List<string[]> listaArrayValores = new List<string[]>();
                int i = 0;
                System.Data.Common.DbDataReader resultado;
                // The same query text runs either on the ConnectionClass's ODBC connection or
                // through BufferPSIG with the connection string.
                if (pConnectionClass != null)
                {
                    cmd.CommandText = selectClause + orderByAnteriorCadena;
                    resultado = cmd.ExecuteReader();
                }
                else
                {
                    BufferPSIG psigBuffer = BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true);

                    resultado = psigBuffer.EjecutarSentencia(pConnectionString, selectClause + orderByAnteriorCadena);
                }

                // Reading stops at |pCantidad| accepted rows or at the end of data. Read is
                // evaluated before the count test, so the reader advances once more after the
                // limit is reached.
                while (resultado.Read() && (i < Math.Abs(pCantidad)))
                {
                    List<string> tupla = GetListObject_DbFieldFromDataReader(entidadPaginar, resultado, pProyeccion, listaBase, pConnectionClass, pDatosLlamada, pConnectionString);
                    //Si la tupla es vacía no lo agrego
                    if (tupla.Count > 0)
                    {
                        // Only permitted, non-empty rows count toward the quantity, so a denied
                        // row is replaced by a later one.
                        i++;
                        listaArrayValores.Add(tupla.ToArray());
                    }
                }

                resultado.Dispose();
                // Without a ConnectionClass, the buffered connections for this connection string
                // are closed. With one, only the command is disposed and the class's connection is
                // left to its owner.
                if (pConnectionClass == null)
                {
                    BufferPSIG.Instance(pDatosLlamada.EsLocalLlamada, true).CerrarConexiones(pConnectionString);
                }
                else
                {
                    cmd.Dispose();
                }


                // Campos stays empty if no row was accepted, because the field list is filled only
                // from the first accepted row.
                retorno.Campos = listaBase;
                if (pCantidad < 0)
                {
                    // Backward pages were read in descending order; reversing them returns them
                    // ascending, like forward pages.
                    listaArrayValores.Reverse();
                }
                retorno.Valores = listaArrayValores;
            }
            //Como asumi que devolia una tabla vacia, se me ocurrio poner aqui la logica de dias que antes estaba en procedures

            else
            {
                //days table is small, no need to perform a query. Just creating the values.
                int numInicial = 1;
                // The starting day comes from the first paging field's value, which must parse as
                // an int, and is itself included. Without paging fields the days start at 1.
                if (pParamPagingFields.Count() != 0)
                {
                    numInicial = int.Parse(pParamPagingFields.First().Value);
                }

                //El campo es siempre numero
                retorno.Campos = new List<DbFieldBase> { new DbFieldBase { Nombre = "numero" } };
                retorno.Valores = new List<string[]>();
                //Con cantidad negativa se recorren los dias anteriores, y se devuelven en orden ascendente
                for (int i = 0; (numInicial <= 31) && (numInicial >= 1) && ((i < Math.Abs(pCantidad))); numInicial += Math.Sign(pCantidad), i++)
                {
                    // The loop steps by Math.Sign(pCantidad) while the day stays within 1 to 31.
                    // Start 10 with pCantidad -3 yields 10, 9, 8, reversed below to 8, 9, 10;
                    // start 30 with pCantidad 5 yields only 30 and 31; pCantidad 0 yields nothing.
                    List<string> tupla = new List<string> { numInicial.ToString() };
                    retorno.Valores.Add(tupla.ToArray());
                }
                if (pCantidad < 0)
                {
                    retorno.Valores.Reverse();
                }
            }

            return retorno;
        }
        
        #endregion
        #region PAGINACIONPAGINA

        /// <summary>
        /// Devuelve un string con los registros que cumplen con las condiciones pasadas como parametro. Define el numero de pagina a retornar. 
        /// </summary>
        /// <param name="pPagingEntity"></param>
        /// <param name="pPagina"></param>
        /// <param name="pCantidad"></param>
        /// <param name="pProyeccion"></param>
        /// <param name="pFiltros"></param>
        /// <returns></returns>
        public PagingResult PaginacionEntidadPagina(PagingEntity pPagingEntity, int pPagina, int pCantidad, List<string> pProyeccion, List<DbField> pFiltros, ConnectionClass pConnectionClass, DatosLlamada pDatosLlamada, string pConnectionString)
        {
            // A ConnectionClass is required: its ODBC connection and database type are used
            // directly. pConnectionString reaches only the bound builder and the per-row
            // permission checks.
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = pConnectionClass.OdbcConn;
            EntidadPaginar entidadPaginar = GetEntidadPaginarFromStringTabla(pPagingEntity.TableName);
            UtilQuery.UtilQueries utilQuery = new UtilQuery.UtilQueries();

            PagingResult retorno = new PagingResult();

            string selectClause = "SELECT * ";

            string tableName = pPagingEntity.TableName;
            DALDataObject.DBDataObject dbDataObj1 = null;
            DALDataObject.DBDataObject dbDataObj2 = null;
            DALDatosEntidades dalDataEntidad = new DALDatosEntidades(pConnectionClass.TipoBaseDatos);
            if (pPagingEntity.Complejo)
            {
                tableName = GetJoinCondition(pPagingEntity, pDatosLlamada.EsLocalLlamada);

                List<DALDataObject.DBDataObject> dbDataObjetos = dalDataEntidad.GetDBDataObjectsFromEntidadPaginarCompleja(entidadPaginar, pConnectionClass, pDatosLlamada.EsLocalLlamada);
                dbDataObj1 = dbDataObjetos[0];
                dbDataObj2 = dbDataObjetos[1];
            }
            selectClause = selectClause + " FROM " + tableName;

            string whereAnteriorCadena = "";
            // Sorts by the key columns only and passes no paging fields, so the page is chosen by
            // counting rows rather than by a keyset condition.
            string orderByAnteriorCadena = " ORDER BY " + GetOrderBy(pPagingEntity, new List<DbField>(), false, false, dbDataObj1, dbDataObj2);

            //que se puede negativizar
            if (pCantidad < 0)
            {
                // A negative quantity sorts descending, and unlike PaginacionEntidad the rows are
                // not reversed afterwards.
                orderByAnteriorCadena = orderByAnteriorCadena.Replace(",", " DESC,") + " DESC";
            }

            // Only the filters form the WHERE. Unlike GetWhereCondition, field names are kept as
            // given rather than lower-cased, and single-bound filters also go through
            // ConcatParameterWithAnd with a null end bound.
            foreach (DbField param in pFiltros)
            {
                string clausulaCondition = "";
                ParamValue paramStart = null;
                ParamValue paramEnd = null;

                if ((param.Operador == OperadoresLogicos.like) && (!String.IsNullOrEmpty(param.Value.ToString())))
                {
                    // Both string and non-string like filters use " " and "z" here, with the
                    // entity resolved from the table name above.
                    string valorStart = util.LlenarParametro(" ", param.Value.ToString().TrimEnd(), param.Nombre, entidadPaginar, pConnectionClass, pConnectionString, pDatosLlamada.Empresa, pDatosLlamada.EsLocalLlamada);
                    string valorEnd = util.LlenarParametro("z", param.Value.ToString().TrimEnd(), param.Nombre, entidadPaginar, pConnectionClass, pConnectionString, pDatosLlamada.Empresa, pDatosLlamada.EsLocalLlamada);

                    paramStart = new ParamValue { Name = param.Nombre, StrValue = valorStart, Tipo = Type.GetType(param.TypeField), Value = valorStart, Operador = OperadoresLogicos.igual_que_mayor };
                    paramEnd = new ParamValue { Name = param.Nombre, StrValue = valorEnd, Tipo = Type.GetType(param.TypeField), Value = valorEnd, Operador = OperadoresLogicos.igual_que_menor };
                }
                else
                {
                    paramStart = new ParamValue { Name = param.Nombre, StrValue = param.Value.ToString(), Tipo = Type.GetType(param.TypeField), Value = param.Value, Operador = param.Operador };
                }

                if (pPagingEntity.Complejo)
                {
                    if (dbDataObj1.ExistePropertieName(param.Nombre))
                    {
                        tableName = dbDataObj1.TableName;
                    }
                    else if (dbDataObj2.ExistePropertieName(param.Nombre))
                    {
                        tableName = dbDataObj2.TableName;
                    }
                    else
                    {
                        throw new Exception("ERROR: no existe el parametro de nombre:" + param.Nombre + " en ninguno de los objetos");
                    }
                }

                clausulaCondition = utilQuery.ConcatParameterWithAnd(tableName, paramStart, paramEnd, false);
                if (!String.IsNullOrEmpty(clausulaCondition))
                {
                    whereAnteriorCadena = utilQuery.ConcatStrWithAnd(whereAnteriorCadena, clausulaCondition);
                }
            }

            if (!String.IsNullOrEmpty(whereAnteriorCadena))
            {
                whereAnteriorCadena = " WHERE " + whereAnteriorCadena;
            }
                             
            selectClause += whereAnteriorCadena;

            //Ahora creo la consulta final y la ejecuto para recorrerla en el reader.
            cmd.CommandText = selectClause + orderByAnteriorCadena;
            List<DbFieldBase> listaBase = new List<DbFieldBase>();
            List<string[]> listaArrayValores = new List<string[]>();
            OdbcDataReader resultado = cmd.ExecuteReader();

            int i = 0;
            // The page window is counted in accepted-row positions, with pages numbered from 1.
            // pPagina 3 with pCantidad 10 gives pagIni 20 and pagFin 29, so rows 20 to 29 are kept
            // and reading stops once i reaches 30; page 0 gives pagFin -1 and reads nothing.
            int pagFin = pPagina * Math.Abs(pCantidad) - 1;
            int pagIni = pPagina * Math.Abs(pCantidad) - Math.Abs(pCantidad);
            while (resultado.Read() && (i <= pagFin))
            {
                List<string> tupla = GetListObject_DbFieldFromDataReader(entidadPaginar, resultado, pProyeccion, listaBase, pConnectionClass, pDatosLlamada, pConnectionString);
                //Si la tupla es vacía no lo agrego
                if (tupla.Count() > 0)
                {
                    // Rows before the window are read, permission-checked and counted but not
                    // kept, so every page is found by reading from the first matching row.
                    if (i >= pagIni)
                    {
                        listaArrayValores.Add(tupla.ToArray());
                    }
                    i++;
                }
            }


            // Only the reader and the command are disposed; the ConnectionClass's connection stays
            // with its owner.
            resultado.Dispose();
            cmd.Dispose();

            retorno.Campos = listaBase;
            retorno.Valores = listaArrayValores;

            return retorno;

        }

        #endregion

    }
}
