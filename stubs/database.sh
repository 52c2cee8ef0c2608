#!/usr/bin/env bash
# Prepares the stand-in of the host's database (PostgreSQL here, SQL Server in the host): starts the
# local PostgreSQL cluster when it is down, makes the database named in ERP_DB anew and loads
# stubs/schema.sql. ERP_DB is an Npgsql connection string; unset, it is the local server's "erp".
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
ERP_DB="${ERP_DB:-Host=localhost;Username=postgres;Password=postgres;Database=erp}"

setting() { # the value of one key of ERP_DB, or the default given
    local value
    value="$(tr ';' '\n' <<<"$ERP_DB" | sed -n "s/^ *$1 *= *//Ip" | tail -n 1)"
    echo "${value:-$2}"
}
host="$(setting Host localhost)"; port="$(setting Port 5432)"
user="$(setting Username postgres)"; password="$(setting Password '')"; database="$(setting Database erp)"

if [[ "$host" == localhost || "$host" == 127.0.0.1 ]] && command -v pg_lsclusters >/dev/null; then
    if [[ -z "$(pg_lsclusters -h)" ]]; then
        pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main
    fi
    read -r version cluster status <<<"$(pg_lsclusters -h | awk '{print $1, $2, $4; exit}')"
    if [[ "$status" != online* ]]; then
        pg_ctlcluster "$version" "$cluster" start
    fi
    # The local server's own account gets the user and password that ERP_DB names.
    runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -p "$port" -v user="$user" -v password="$password" <<'SQL'
select format('create role %I login superuser', :'user') where not exists (select from pg_roles where rolname = :'user') \gexec
select format('alter role %I password %L', :'user', :'password') \gexec
SQL
fi

export PGPASSWORD="$password"
psql -q -v ON_ERROR_STOP=1 -h "$host" -p "$port" -U "$user" -d postgres \
    -c "drop database if exists \"$database\"" -c "create database \"$database\""
psql -q -v ON_ERROR_STOP=1 -h "$host" -p "$port" -U "$user" -d "$database" -f "$here/schema.sql"
echo "database $database on $host:$port is ready"
