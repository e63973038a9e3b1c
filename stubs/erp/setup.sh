#!/bin/sh
# Stand-in of the ERP server's database (PostgreSQL on loopback): installs PostgreSQL with apt-get
# when it is missing, starts it on 127.0.0.1 and creates the database "erp" from nothing
# (schema.sql: tables, Oracle compatibility, stand-ins of the ERP API packages).
# Idempotent; run as root. Settings: ERP_PORT (5432), ERP_DB (erp), ERP_USER/ERP_PASSWORD (the
# ERP user the programs and tests log on as, oasuser/oasuser).
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
PORT=${ERP_PORT:-5432}
DB=${ERP_DB:-erp}
USER_NAME=${ERP_USER:-oasuser}
USER_PASSWORD=${ERP_PASSWORD:-oasuser}

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | awk '{print $1"/"$2}' | grep -qx "$VERSION/main"; then
    pg_createcluster "$VERSION" main -p "$PORT" >/dev/null
fi
CONF=/etc/postgresql/$VERSION/main
pg_conftool "$VERSION" main remove listen_addresses
pg_conftool "$VERSION" main set port "$PORT"
mkdir -p "$CONF/conf.d"
echo "listen_addresses = '127.0.0.1'" > "$CONF/conf.d/erp-standin.conf"
if ! pg_lsclusters -h | awk -v v="$VERSION" '$1==v && $2=="main" {print $4}' | grep -q online; then
    pg_ctlcluster "$VERSION" main start
fi

psql_admin() { su postgres -c "psql -q -v ON_ERROR_STOP=1 -p $PORT $*"; }
psql_admin "-d postgres" <<SQL
SET client_min_messages = warning;
DO \$\$ BEGIN PERFORM pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = '$DB' AND pid <> pg_backend_pid(); END \$\$;
DROP DATABASE IF EXISTS $DB;
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ifsapp') THEN CREATE ROLE ifsapp; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$USER_NAME') THEN CREATE ROLE $USER_NAME LOGIN; END IF;
END \$\$;
ALTER ROLE $USER_NAME WITH LOGIN PASSWORD '$USER_PASSWORD';
GRANT ifsapp TO $USER_NAME;
CREATE DATABASE $DB OWNER ifsapp;
SQL
{ echo "SET client_min_messages = warning;"; cat "$HERE/schema.sql"; } | psql_admin "-d $DB"
psql_admin "-d $DB" <<SQL
ALTER DATABASE $DB SET search_path = ifsapp, public;
INSERT INTO ifsapp.fnd_user (identity, description) VALUES (upper('$USER_NAME'), 'Office automation user');
INSERT INTO ifsapp.person_info (person_id, name, user_id) VALUES (upper('$USER_NAME'), 'Office automation user', upper('$USER_NAME'));
SQL
echo "ERP stand-in ready: Host=127.0.0.1;Port=$PORT;Database=$DB (user $USER_NAME)"
