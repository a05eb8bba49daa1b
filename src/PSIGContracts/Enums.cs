/*
 * Defines two enums in which each extra spelling is declared equal to an earlier member, so
 * OperadoresLogicos has eleven distinct values (0 to 10) and EntidadPaginar twenty-eight (0 to
 * 27). UtilQueries reads OperadoresLogicos to choose the SQL operator of a ParamValue. Because
 * aliases share a value, comparing or switching on one spelling matches all of them, and
 * Enum.ToString of an aliased value may return any of its names.
 */
namespace PSIGContracts
{
  /// <summary>Comparison operator of a query parameter; every spelling of one operator is an alias of the same value.</summary>
  public enum OperadoresLogicos
  {
    /// <summary>
    /// Zero is the default of an unset Operador, so a ParamValue with no operator gets "=" from
    /// GetSigno.
    /// </summary>
    OPERADOR_EQUAL = 0,
    IgualQue = OPERADOR_EQUAL,
    IGUALQUE = OPERADOR_EQUAL,
    igual = OPERADOR_EQUAL,

    DistintoQue = 1,

    Mayor = 2,

    OPERADOR_LESS_THAN = 3,

    MAYOR_O_IGUAL = 4,
    MayorIGualQue = MAYOR_O_IGUAL,
    AD_MAYORIGUALQUE = MAYOR_O_IGUAL,
    igual_que_mayor = MAYOR_O_IGUAL,

    /// <summary>
    /// Values 0 to 5 are the plain comparisons: GetCondicion tests Operador &lt;= MENOR_O_IGUAL
    /// before writing an empty value as a comparison with '', so renumbering can move an operator
    /// into or out of that case.
    /// </summary>
    MENOR_O_IGUAL = 5,
    MenorIGualQue = MENOR_O_IGUAL,
    AD_MENORIGUALQUE = MENOR_O_IGUAL,
    igual_que_menor = MENOR_O_IGUAL,
    IgualOMenor = MENOR_O_IGUAL,

    /// <summary>
    /// IN takes its list from Value, which can be any enumerable except a string. StrValue must
    /// still be non-empty, and an empty list leaves the condition out.
    /// </summary>
    OPERADOR_IN = 6,
    IN = OPERADOR_IN,
    In = OPERADOR_IN,
    EnLista = OPERADOR_IN,

    OPERADOR_IS = 7,
    IsNull = OPERADOR_IS,

    OPERADOR_LIKE = 8,
    like = OPERADOR_LIKE,

    OPERADOR_LIKE_BEGINS = 9,

    OPERADOR_LIKE_ENDS = 10
  }

  /// <summary>Pageable entity; the upper-case and the camel-case spellings alias the same values.</summary>
  public enum EntidadPaginar
  {
    CODIGO = 0,
    Codigos = CODIGO,

    ARTICULO = 1,
    Articulo = ARTICULO,

    BASE = 2,
    PlanDeCuentasLocal = BASE,

    FAMILIA = 3,
    Familia = FAMILIA,

    RUBRO = 4,
    PlanDeCuentas = RUBRO,

    MONEDA = 5,
    Moneda = MONEDA,

    ARTICULOUNIDADES = 6,
    unidades = ARTICULOUNIDADES,

    ARTICULOUNIDADESLISTA = 7,
    articulos_unids = ARTICULOUNIDADESLISTA,

    ESTADOSSTOCK = 8,
    EstadoStock = ESTADOSSTOCK,

    CODIGOSPORCUENTA = 9,
    codigosXCuenta = CODIGOSPORCUENTA,

    LISTAPRECIOS = 10,
    ListaPrecio = LISTAPRECIOS,

    ARTICULOPRECIO = 11,
    ListaPrecioArticulo = ARTICULOPRECIO,

    DOCUMENTOS = 12,
    Documentos = DOCUMENTOS,

    ESTADISTICA = 13,
    Analisis = ESTADISTICA,

    ARTICULOPROVEEDOR = 14,

    ARTICULOPRECIOLISTA = 15,
    listaarticuloCab = ARTICULOPRECIOLISTA,

    ARTICULOPROVEEDORCODIGO = 16,
    AcuerdoXArticuloCodigo = ARTICULOPROVEEDORCODIGO,

    ARTICULOPROVEEDORARTICULO = 17,
    AcuerdoXArticuloArticulo = ARTICULOPROVEEDORARTICULO,

    VISTAS = 18,
    Vistas = VISTAS,

    VISTASCONTABILIDAD = 19,

    CUENTASAUXILIARES = 20,
    CuentasAuxiliares = CUENTASAUXILIARES,

    TIPOPORVISTA = 21,
    tipos_por_vista = TIPOPORVISTA,

    ROLESPORVISTA = 22,
    roles_de_vistas = ROLESPORVISTA,

    HASHGRUPOS = 23,
    parametro_de_grupo = HASHGRUPOS,

    PARAMSIST = 24,
    parametro_de_sistema = PARAMSIST,

    VISTARUBROS = 25,
    plan_de_cuenta_de_vista = VISTARUBROS,

    ConsultaTK = 26,

    dia = 27
  }
}
