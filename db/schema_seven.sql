-- Tablas de las bases SQLite que hacen de servidor Seven: las de la empresa que lee PsigEntities
-- y permisos_datos de la base del sistema. Se puede cargar dos veces.
-- Fechas: texto 'yyyy-MM-dd HH:mm:ss', el formato con que el proveedor pasa los DateTime; los
-- disparadores llevan a ese formato las fechas que se escriban de otro modo ('2024-01-31').
-- Las columnas de las entidades no admiten NULL (las propiedades no son anulables).

CREATE TABLE IF NOT EXISTS saldos_por_mes (
  mes date NOT NULL,
  puntero integer NOT NULL,
  concepto char(10) NOT NULL,
  saldo numeric(15,4) NOT NULL DEFAULT 0,
  debito numeric(15,4) NOT NULL DEFAULT 0,
  credito numeric(15,4) NOT NULL DEFAULT 0,
  ajuste integer NOT NULL DEFAULT 0,
  ultimaact timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ejercicio date,
  PRIMARY KEY (mes, puntero, concepto, ajuste)
);

CREATE TABLE IF NOT EXISTS tabmestk_saldos_por_mes (
  mes date NOT NULL,
  puntero integer NOT NULL,
  concepto char(10) NOT NULL,
  saldo numeric(15,4) NOT NULL DEFAULT 0,
  debito numeric(15,4) NOT NULL DEFAULT 0,
  credito numeric(15,4) NOT NULL DEFAULT 0,
  ajuste integer NOT NULL DEFAULT 0,
  ultimaact timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (mes, puntero, concepto, ajuste)
);

CREATE TABLE IF NOT EXISTS mayor (
  rubro char(10) NOT NULL,
  fecha date NOT NULL,
  tipo smallint NOT NULL,
  dbcr char(1) NOT NULL,
  asiento numeric(15,4) NOT NULL,
  diario smallint NOT NULL,
  lote char(10) NOT NULL,
  dife smallint NOT NULL,
  codigo char(15) NOT NULL DEFAULT '',
  documento numeric(15,4),
  refe char(20),
  fvalor date,
  impmn numeric(15,4) NOT NULL DEFAULT 0,
  impme numeric(15,4) NOT NULL DEFAULT 0,
  imptr numeric(15,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (rubro, fecha, tipo, dbcr, asiento, diario, lote, dife)
);

CREATE TABLE IF NOT EXISTS estados_de_cuentas (
  rubro char(10) NOT NULL,
  fecha date NOT NULL,
  tipo smallint NOT NULL,
  dbcr char(1) NOT NULL,
  asiento numeric(15,4) NOT NULL,
  diario smallint NOT NULL,
  lote char(10) NOT NULL,
  dife smallint NOT NULL,
  codigo char(15) NOT NULL DEFAULT '',
  PRIMARY KEY (rubro, fecha, tipo, dbcr, asiento, diario, lote, dife)
);

CREATE TABLE IF NOT EXISTS estados_de_cuentas_vistas (
  rubro char(10) NOT NULL,
  fecha date NOT NULL,
  tipo smallint NOT NULL,
  dbcr char(1) NOT NULL,
  asiento numeric(15,4) NOT NULL,
  diario smallint NOT NULL,
  lote char(10) NOT NULL,
  dife smallint NOT NULL,
  vista char(10) NOT NULL,
  codigo1 char(15) NOT NULL DEFAULT '',
  codigo2 char(15) NOT NULL DEFAULT '',
  codigo3 char(15) NOT NULL DEFAULT '',
  codigo4 char(15) NOT NULL DEFAULT '',
  codigo5 char(15) NOT NULL DEFAULT '',
  codigo6 char(15) NOT NULL DEFAULT '',
  PRIMARY KEY (rubro, fecha, tipo, dbcr, asiento, diario, lote, dife, vista)
);

CREATE TABLE IF NOT EXISTS codigos_por_grupo (
  codigo char(15) NOT NULL,
  grupo char(10) NOT NULL,
  PRIMARY KEY (grupo, codigo)
);

CREATE TABLE IF NOT EXISTS permisos_datos (
  empresa char(10),
  entidad char(20),
  accion char(20),
  valor char(40)
);

CREATE TRIGGER IF NOT EXISTS saldos_por_mes_fechas_alta AFTER INSERT ON saldos_por_mes
BEGIN
  UPDATE saldos_por_mes SET mes = COALESCE(datetime(mes), mes), ejercicio = COALESCE(datetime(ejercicio), ejercicio)
  WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS saldos_por_mes_fechas_cambio AFTER UPDATE ON saldos_por_mes
BEGIN
  UPDATE saldos_por_mes SET mes = COALESCE(datetime(mes), mes), ejercicio = COALESCE(datetime(ejercicio), ejercicio)
  WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS tabmestk_saldos_por_mes_fechas_alta AFTER INSERT ON tabmestk_saldos_por_mes
BEGIN
  UPDATE tabmestk_saldos_por_mes SET mes = COALESCE(datetime(mes), mes) WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS tabmestk_saldos_por_mes_fechas_cambio AFTER UPDATE ON tabmestk_saldos_por_mes
BEGIN
  UPDATE tabmestk_saldos_por_mes SET mes = COALESCE(datetime(mes), mes) WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS mayor_fechas_alta AFTER INSERT ON mayor
BEGIN
  UPDATE mayor SET fecha = COALESCE(datetime(fecha), fecha), fvalor = COALESCE(datetime(fvalor), fvalor)
  WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS mayor_fechas_cambio AFTER UPDATE ON mayor
BEGIN
  UPDATE mayor SET fecha = COALESCE(datetime(fecha), fecha), fvalor = COALESCE(datetime(fvalor), fvalor)
  WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS estados_de_cuentas_fechas_alta AFTER INSERT ON estados_de_cuentas
BEGIN
  UPDATE estados_de_cuentas SET fecha = COALESCE(datetime(fecha), fecha) WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS estados_de_cuentas_fechas_cambio AFTER UPDATE ON estados_de_cuentas
BEGIN
  UPDATE estados_de_cuentas SET fecha = COALESCE(datetime(fecha), fecha) WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS estados_de_cuentas_vistas_fechas_alta AFTER INSERT ON estados_de_cuentas_vistas
BEGIN
  UPDATE estados_de_cuentas_vistas SET fecha = COALESCE(datetime(fecha), fecha) WHERE rowid = NEW.rowid;
END;

CREATE TRIGGER IF NOT EXISTS estados_de_cuentas_vistas_fechas_cambio AFTER UPDATE ON estados_de_cuentas_vistas
BEGIN
  UPDATE estados_de_cuentas_vistas SET fecha = COALESCE(datetime(fecha), fecha) WHERE rowid = NEW.rowid;
END;
