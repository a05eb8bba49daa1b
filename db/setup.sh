#!/bin/bash
# Installs and starts the PostgreSQL host the library and its tests use, then loads db/schema.sql.
# Runs as root with no standard input; safe to run twice.
# PSIG_DB names the database (default psig); the role psig/psig owns it.
set -e
cd "$(dirname "$0")"
DB="${PSIG_DB:-psig}"
PAQUETES=""
command -v pg_ctlcluster >/dev/null 2>&1 || PAQUETES="$PAQUETES postgresql"
dpkg -s unixodbc >/dev/null 2>&1 || PAQUETES="$PAQUETES unixodbc"
dpkg -s odbc-postgresql >/dev/null 2>&1 || PAQUETES="$PAQUETES odbc-postgresql"
dpkg -s libgdiplus >/dev/null 2>&1 || PAQUETES="$PAQUETES libgdiplus"
if [ -n "$PAQUETES" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q < /dev/null
  apt-get install -y -q $PAQUETES < /dev/null
fi
VERSION=$(ls /usr/lib/postgresql | sort -V | tail -1)
pg_lsclusters -h | grep -q "^$VERSION main" || pg_createcluster "$VERSION" main
pg_ctlcluster "$VERSION" main start >/dev/null 2>&1 || true
for i in $(seq 1 30); do
  su postgres -c "pg_isready -q -h 127.0.0.1" && break
  sleep 1
done
psql_pg() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*" < /dev/null; }
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='psig'\"" < /dev/null | grep -q 1 \
  || psql_pg "-c \"CREATE ROLE psig LOGIN PASSWORD 'psig'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='$DB'\"" < /dev/null | grep -q 1 \
  || psql_pg "-c \"CREATE DATABASE $DB OWNER psig\""
PGPASSWORD=psig psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U psig -d "$DB" -f schema.sql < /dev/null
