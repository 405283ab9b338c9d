# Sourced by test.sh and start.sh: installs PostgreSQL when missing, starts the local server and
# makes the role "enterprise" that the connection strings in appsettings.json use.
if ! command -v pg_ctlcluster >/dev/null 2>&1; then
    apt-get update && apt-get install -y postgresql
fi
PG_VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$PG_VERSION main" || pg_createcluster "$PG_VERSION" main
pg_ctlcluster "$PG_VERSION" main status >/dev/null 2>&1 || pg_ctlcluster "$PG_VERSION" main start
pg_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA -c \"$1\""; }
[ "$(pg_admin "SELECT 1 FROM pg_roles WHERE rolname='enterprise'")" = 1 ] ||
    pg_admin "CREATE ROLE enterprise LOGIN PASSWORD 'enterprise' CREATEDB"
# create_db NAME [fresh]: creates the database and applies db/schema.sql; "fresh" drops it first.
create_db() {
    [ "${2:-}" = fresh ] && pg_admin "DROP DATABASE IF EXISTS \\\"$1\\\" WITH (FORCE)"
    if [ "$(pg_admin "SELECT 1 FROM pg_database WHERE datname='$1'")" != 1 ]; then
        pg_admin "CREATE DATABASE \\\"$1\\\" OWNER enterprise"
        PGPASSWORD=enterprise psql -h 127.0.0.1 -U enterprise -d "$1" -v ON_ERROR_STOP=1 -q -o /dev/null -f db/schema.sql
    fi
}
