-- Tables the library reads, in PostgreSQL. Safe to load twice.
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS altadoc (
  rubro char(10),
  codigo char(15),
  documento integer,
  fvto date,
  fecha date,
  impmn numeric(15,4),
  impme numeric(15,4),
  lote char(10),
  asiento numeric(15,4)
);

CREATE TABLE IF NOT EXISTS analisis_estad (
  analisis char(10),
  nombre char(50),
  rubro char(10),
  largo11 char(2),
  largo12 char(2),
  largo13 char(2),
  largo14 char(2),
  largo21 char(2),
  largo22 char(2),
  largo23 char(2),
  largo24 char(2)
);

CREATE TABLE IF NOT EXISTS articulo_precio (
  articulo char(20),
  lista char(10),
  moneda char(10),
  unidad char(10),
  emite char(1),
  fecha date,
  precioact numeric(15,4),
  precioant numeric(15,4)
);

CREATE TABLE IF NOT EXISTS articulo_proveedor (
  articulo char(20),
  proveedor char(15),
  moneda char(10),
  precbase double precision,
  fechabase date,
  unidades char(10)
);

CREATE TABLE IF NOT EXISTS articulo_txt (
  articulo char(20),
  texto char(80)
);

CREATE TABLE IF NOT EXISTS articulos (
  articulo char(20),
  nombre char(50),
  nombreext char(60),
  grar char(10),
  lista char(20),
  familia char(10),
  ctrlstock char(1),
  atributos char(1),
  activo char(1),
  codigobarras char(30),
  claveauxiliar char(20),
  ubicacion char(20),
  abc char(1),
  zafra char(10),
  partida char(1),
  serie char(1),
  tipovar char(10),
  fechavto char(1),
  lineas_txt integer,
  porc1 integer,
  porc2 integer,
  objeto char(1)
);

CREATE TABLE IF NOT EXISTS articulos_atributos (
  articulo char(20),
  posicion integer,
  atributo char(20)
);

CREATE TABLE IF NOT EXISTS articulos_codigos_de_barra (
  articulo char(20),
  codigodebarra char(30)
);

CREATE TABLE IF NOT EXISTS articulos_ubicacion (
  articulo char(20),
  ubicacion char(20),
  local char(10)
);

CREATE TABLE IF NOT EXISTS articulos_unids (
  articulo char(20),
  posicion integer,
  unidad char(10),
  conver double precision,
  decimales integer
);

CREATE TABLE IF NOT EXISTS articulos_vinculos (
  articulo char(20),
  posicion integer,
  vinculo char(20)
);

CREATE TABLE IF NOT EXISTS asientos (
  fecha date,
  tipo smallint,
  asiento numeric(15,4),
  diario smallint,
  lote char(10),
  fechafa date,
  tipodoc char(10),
  numerofa integer
);

CREATE TABLE IF NOT EXISTS bases (
  base char(10),
  nombre char(50),
  formula char(100)
);

CREATE TABLE IF NOT EXISTS cab_bolepro (
  cliente char(15),
  boleta numeric(15,4),
  fecha date,
  tipohora char(10),
  antecedente char(40),
  encargado char(15),
  solicitante char(40)
);

CREATE TABLE IF NOT EXISTS categorias (
  categoria char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS codigos (
  codigo char(15),
  nombre char(50),
  cedula char(15),
  razonsoc char(60),
  ruc char(15),
  truc char(10),
  contacto1 char(40),
  contacto2 char(40),
  cpostal char(10),
  datos char(80),
  depart char(40),
  direccion char(60),
  ecivil char(1),
  email char(60),
  fax char(20),
  formapago char(10),
  grupo char(10),
  lista char(10),
  localidad char(40),
  mcredito char(10),
  mfactura char(10),
  obs1 char(80),
  obs2 char(80),
  pais char(40),
  sexo char(1),
  telefono char(20),
  vendedor char(10),
  exento char(1),
  exentoiadic char(1),
  habilitado char(1),
  comision numeric(15,4),
  dto1 numeric(15,4),
  dto2 numeric(15,4),
  dto3 numeric(15,4),
  tcredito numeric(15,4),
  fechaalta date,
  fechanac date,
  lineas integer,
  timp integer,
  tiva integer,
  tolcredito integer
);

CREATE TABLE IF NOT EXISTS codigos_atributos (
  codigo char(15),
  posicion integer,
  atributo char(20)
);

CREATE TABLE IF NOT EXISTS codigos_cfg (
  posicion integer,
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS codigos_por_cuenta (
  codigo char(15),
  tipo char(10),
  nombre char(50),
  cedula char(15),
  razonsoc char(60),
  ruc char(15)
);

CREATE TABLE IF NOT EXISTS codigos_por_grupo (
  codigo char(15),
  grupo char(10)
);

CREATE TABLE IF NOT EXISTS codigos_txt (
  codigo char(15),
  posicion integer,
  texto char(80)
);

CREATE TABLE IF NOT EXISTS codigos_vinculos (
  codigo char(15),
  posicion integer,
  vinculo char(20)
);

CREATE TABLE IF NOT EXISTS cont_por_cate (
  categoria char(10),
  codigo char(15),
  contacto char(15)
);

CREATE TABLE IF NOT EXISTS contactos (
  codigo char(15),
  contacto char(15),
  celular char(20),
  email char(60),
  titulo char(20),
  objeto char(1),
  sexo char(1),
  ecivil char(1),
  cpostal_lab char(10),
  cpostal_part char(10),
  depart_lab char(40),
  depart_part char(40),
  direccion_lab char(60),
  direccion_part char(60),
  interno_lab char(10),
  interno_part char(10),
  localidad_lab char(40),
  localidad_part char(40),
  pais_lab char(40),
  pais_part char(40),
  telefono_lab char(20),
  telefono_part char(20),
  docu1 char(20),
  docu2 char(20),
  docu3 char(20),
  docu4 char(20),
  docu5 char(20),
  tdoc1 char(10),
  tdoc2 char(10),
  tdoc3 char(10),
  tdoc4 char(10),
  tdoc5 char(10)
);

CREATE TABLE IF NOT EXISTS cuentas_auxiliares (
  cuenta char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS doc_difcambio (
  rubro char(10),
  codigo char(15),
  documento integer,
  fecha date,
  imp numeric(15,4)
);

CREATE TABLE IF NOT EXISTS documentos (
  rubro char(10),
  codigo char(15),
  documento bigint,
  rubrolv char(10),
  codigolv char(15),
  documentolv bigint,
  refe char(20)
);

CREATE TABLE IF NOT EXISTS enlaces (
  tipodoc char(10),
  numero integer,
  fecha date,
  tipodoc_enlace char(10),
  numero_enlace integer,
  fecha_enlace date
);

CREATE TABLE IF NOT EXISTS escaldt2_cab (
  codigo char(15),
  tipo char(10),
  artifami char(20),
  fvigdesde date,
  fvighasta date,
  condicion char(10),
  criterio char(10),
  unidad char(10),
  acumula char(1),
  fillesp bytea
);

CREATE TABLE IF NOT EXISTS escaldt2_lin (
  tipo char(10),
  artifami char(20),
  codigo char(15),
  fvigdesde date,
  condicion char(10),
  cantidad numeric(15,4),
  descuento numeric(15,4),
  dtocomp1 numeric(15,4),
  dtocomp2 numeric(15,4),
  dtocomp3 numeric(15,4)
);

CREATE TABLE IF NOT EXISTS estados_de_cuentas (
  rubro char(10),
  fecha date,
  tipo smallint,
  dbcr char(1),
  asiento numeric(15,4),
  diario smallint,
  lote char(10),
  dife smallint,
  codigo char(15)
);

CREATE TABLE IF NOT EXISTS estados_de_cuentas_vistas (
  rubro char(10),
  fecha date,
  tipo smallint,
  dbcr char(1),
  asiento numeric(15,4),
  diario smallint,
  lote char(10),
  dife smallint,
  vista char(10),
  codigo1 char(15),
  codigo2 char(15),
  codigo3 char(15),
  codigo4 char(15),
  codigo5 char(15),
  codigo6 char(15)
);

CREATE TABLE IF NOT EXISTS estados_de_stock (
  estado char(10),
  deposito char(10),
  valoradeposito char(1)
);

CREATE TABLE IF NOT EXISTS facserie (
  serie char(10),
  tipodoc char(10),
  numero integer,
  fecha date
);

CREATE TABLE IF NOT EXISTS facturas_cabezal (
  fecha date,
  tipodoc char(10),
  numero integer,
  asiento numeric(15,4),
  lote char(10),
  fechaasto date
);

CREATE TABLE IF NOT EXISTS facturas_enlaces (
  tipodoc char(10),
  numero integer,
  fecha date,
  numeroenlace integer
);

CREATE TABLE IF NOT EXISTS facturas_linea (
  tipodoc char(10),
  numero integer,
  fecha date,
  posicion integer
);

CREATE TABLE IF NOT EXISTS familias (
  familia char(10),
  nombre char(50),
  unidad char(10),
  variedad char(10),
  tipovariedad char(10),
  vinculo char(20)
);

CREATE TABLE IF NOT EXISTS formas_de_pago (
  formapago char(10),
  tipo char(10),
  des char(50),
  fecha date,
  tipodesp1 char(1),
  tipodesp2 char(1),
  tipodespcuo char(1),
  desplaz1 smallint,
  desplaz2 smallint,
  desplazcuo smallint,
  cantcuotas smallint,
  cuotasespeciales smallint,
  ajuste smallint,
  comision smallint,
  descuento numeric(15,4),
  fuerzadiasem char(1),
  cuandofuerzadia char(1),
  rutina char(20),
  aceptadto char(1),
  aceptacomi char(1),
  documentar char(1),
  primercuota char(1),
  diasemana char(1),
  lineas integer
);

CREATE TABLE IF NOT EXISTS formas_de_pago_txt (
  formapago char(10),
  texto char(80)
);

CREATE TABLE IF NOT EXISTS horarios (
  tipohora char(10),
  deschora char(50),
  hora1desde smallint,
  hora1hasta smallint,
  hora2desde smallint,
  hora2hasta smallint,
  horatope smallint
);

CREATE TABLE IF NOT EXISTS lin_bolepro (
  cliente char(15),
  boleta numeric(15,4),
  fecha date,
  tecnico char(15),
  tiempo integer,
  horasafact char(10),
  diferenciador integer,
  tarea char(40),
  estado char(10),
  horacom integer,
  horafin integer,
  clientelv char(15),
  fechalv date,
  boletalv numeric(15,4)
);

CREATE TABLE IF NOT EXISTS lista_precios (
  lista char(10),
  decimales integer
);

CREATE TABLE IF NOT EXISTS lprefcha (
  articulo char(20),
  lista char(10),
  moneda char(10),
  fecha date,
  precio double precision
);

CREATE TABLE IF NOT EXISTS mayor (
  rubro char(10),
  fecha date,
  tipo smallint,
  dbcr char(1),
  asiento numeric(15,4),
  diario smallint,
  lote char(10),
  dife smallint,
  codigo char(15),
  documento numeric(15,4),
  refe char(20),
  fvalor date,
  impmn numeric(15,4),
  impme numeric(15,4),
  imptr numeric(15,4)
);

CREATE TABLE IF NOT EXISTS mdlin (
  tipodoc char(10),
  numero integer,
  fecha date,
  posicion integer
);

CREATE TABLE IF NOT EXISTS medios_de_pago (
  tipodoc char(10),
  numero integer,
  fecha date,
  posicion integer
);

CREATE TABLE IF NOT EXISTS monedas (
  moneda char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS mov_stk_res (
  estado char(10),
  articulo char(20),
  deposito char(10),
  fecha date,
  altabaja char(1),
  tiporemito char(1),
  documento integer,
  linea integer
);

CREATE TABLE IF NOT EXISTS movimientos_partidas (
  estado char(10),
  articulo char(20),
  deposito char(10),
  partida char(20),
  cantidad numeric(15,4),
  cantini numeric(15,4),
  fultmov date,
  fechavto date,
  descripcion char(60)
);

CREATE TABLE IF NOT EXISTS movimientos_stk (
  estado char(10),
  articulo char(20),
  deposito char(10),
  partida char(20),
  fecha date,
  tipomov char(1),
  cantidad numeric(15,4),
  imp numeric(15,4),
  impmn numeric(15,4),
  imptr numeric(15,4),
  altabaja char(1),
  tiporemito char(1),
  documento integer,
  linea integer
);

CREATE TABLE IF NOT EXISTS pagos (
  rubro char(10),
  codigo char(15),
  documento integer,
  docasig integer,
  fvtoasig date,
  fecha date,
  lote char(10),
  asiento numeric(15,4),
  impme numeric(15,4),
  impmn numeric(15,4),
  recibo bigint,
  fvalor date
);

CREATE TABLE IF NOT EXISTS param_adic_codigos (
  posicion integer,
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS param_capitulos (
  capitulo char(10),
  nombre char(50),
  signo smallint
);

CREATE TABLE IF NOT EXISTS param_control (
  aaaejer integer
);

CREATE TABLE IF NOT EXISTS param_grupos (
  grupo char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS param_sistema (
  monesis char(10),
  mmmejer integer
);

CREATE TABLE IF NOT EXISTS paramdoc (
  tipodoc char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS paramfac (
  moneda1 char(10),
  moneda2 char(10),
  moneda3 char(10),
  moneda4 char(10),
  moneda5 char(10),
  moneda6 char(10),
  moneda7 char(10),
  moneda8 char(10),
  moneda9 char(10),
  moneda10 char(10),
  moneda11 char(10),
  moneda12 char(10),
  moneda13 char(10),
  moneda14 char(10),
  moneda15 char(10),
  redto1 double precision,
  redto2 double precision,
  redto3 double precision,
  redto4 double precision,
  redto5 double precision,
  redto6 double precision,
  redto7 double precision,
  redto8 double precision,
  redto9 double precision,
  redto10 double precision,
  redto11 double precision,
  redto12 double precision,
  redto13 double precision,
  redto14 double precision,
  redto15 double precision
);

CREATE TABLE IF NOT EXISTS paramfac_monedas (
  posicion integer,
  moneda char(10),
  redondeo numeric(15,4)
);

CREATE TABLE IF NOT EXISTS parstk (
  caractfami integer,
  caractgrupo integer,
  caractsubgrupo integer,
  ctaubicacion char(10),
  pathimagen char(100)
);

CREATE TABLE IF NOT EXISTS parstk_adic (
  posicion integer,
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS parstk_atributos (
  posicion integer,
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS partidas (
  articulo char(20),
  partida char(20),
  fechavto date,
  descripcion char(60)
);

CREATE TABLE IF NOT EXISTS permisos_datos (
  empresa char(10),
  entidad char(20),
  accion char(20),
  valor char(40)
);

CREATE TABLE IF NOT EXISTS plan_de_cuentas (
  rubro char(10),
  moneda char(10),
  nombre char(50),
  apertura char(1),
  tipo char(10),
  tradcodigo char(1),
  documento char(1),
  fvalor char(1),
  tecntr char(1),
  difcambio char(1),
  puntero integer
);

CREATE TABLE IF NOT EXISTS plan_de_cuentas_vistas (
  rubro char(10),
  vista char(10)
);

CREATE TABLE IF NOT EXISTS punteros_stk (
  puntero integer,
  analisis char(10),
  campo61 char(6),
  campo121 char(12),
  campo261 char(6),
  campo2121 char(12),
  campo62 char(6),
  campo122 char(12),
  campo262 char(6),
  campo2122 char(12),
  campo63 char(6),
  campo123 char(12),
  campo263 char(6),
  campo2123 char(12),
  campo64 char(6),
  campo124 char(12),
  campo264 char(6),
  campo2124 char(12)
);

CREATE TABLE IF NOT EXISTS roles_vistas (
  rol char(10),
  vista char(10)
);

CREATE TABLE IF NOT EXISTS saldos_por_codigo (
  codigo char(15),
  rubro char(10),
  puntero integer
);

CREATE TABLE IF NOT EXISTS saldos_por_mes (
  mes date,
  puntero integer,
  concepto char(10),
  saldo numeric(15,4),
  debito numeric(15,4),
  credito numeric(15,4),
  ajuste integer,
  ultimaact timestamp,
  ejercicio date
);

CREATE TABLE IF NOT EXISTS saldos_por_vistas (
  rubro char(10),
  vista char(10),
  codigo1 char(15),
  codigo2 char(15),
  codigo3 char(15),
  codigo4 char(15),
  codigo5 char(15),
  codigo6 char(15),
  puntero integer
);

CREATE TABLE IF NOT EXISTS stkfisresumido (
  estado char(10),
  articulo char(20),
  fexistenci date,
  existencia numeric(15,4),
  puntero integer
);

CREATE TABLE IF NOT EXISTS stock_por_mes (
  puntero integer,
  fecha date,
  saldo numeric(15,4),
  entradas numeric(15,4),
  salidas numeric(15,4),
  ajuste integer,
  fultmov date
);

CREATE TABLE IF NOT EXISTS stockfisico (
  estado char(10),
  articulo char(20),
  deposito char(10),
  puntero integer,
  existencia numeric(15,4),
  fexistenci date,
  fechavto date,
  descripcion char(60)
);

CREATE TABLE IF NOT EXISTS stockvalorado (
  estado char(10),
  articulo char(20),
  deposito char(10),
  fecha date,
  existencia numeric(15,4),
  valor numeric(15,4),
  valortr numeric(15,4),
  valormn numeric(15,4),
  puntcant integer,
  puntvalor integer,
  puntvalortr integer,
  puntvalormn integer
);

CREATE TABLE IF NOT EXISTS tabmestk_saldos_por_mes (
  mes date,
  puntero integer,
  concepto char(10),
  saldo numeric(15,4),
  debito numeric(15,4),
  credito numeric(15,4),
  ajuste integer,
  ultimaact timestamp
);

CREATE TABLE IF NOT EXISTS tdocrutn (
  tabla char(20),
  tipodoc char(10),
  rutina char(20)
);

CREATE TABLE IF NOT EXISTS tipo_cambio (
  moneda char(10),
  fecha date,
  tipocambio numeric(15,4),
  vendedor numeric(15,4),
  comprador numeric(15,4)
);

CREATE TABLE IF NOT EXISTS tipo_por_vista (
  vista char(10),
  tipo char(10)
);

CREATE TABLE IF NOT EXISTS tipo_variedad (
  variedad char(10),
  des char(50)
);

CREATE TABLE IF NOT EXISTS tipo_variedad_partida (
  variedad char(10),
  partida char(20),
  des char(50),
  posicion integer
);

CREATE TABLE IF NOT EXISTS unidades (
  unidad char(10),
  nombre char(50)
);

CREATE TABLE IF NOT EXISTS usuarios (
  usuario char(20),
  password char(20),
  password1 smallint,
  password2 smallint,
  password3 smallint
);

CREATE TABLE IF NOT EXISTS vencimientos (
  rubro char(10),
  codigo char(15),
  documento integer,
  rubrolv char(10),
  codigolv char(15),
  documentolv integer,
  fvto date,
  altamn numeric(15,4),
  bajamn numeric(15,4),
  altame numeric(15,4),
  bajame numeric(15,4),
  fechaalta date,
  fechabaja date
);

CREATE TABLE IF NOT EXISTS vistas (
  vista char(10),
  nombre char(50)
);
