#!/usr/bin/env bash
# Starts the local PostgreSQL cluster (Debian's package) behind the SQL Server stand-in and creates
# the test role "eco" (password "eco") and the web application's database "appdb.example".
set -eu
cluster=$(pg_lsclusters -h | head -n 1)
set -- $cluster
pg_ctlcluster "$1" "$2" start 2>/dev/null || true
psql_pg() { su postgres -c "psql -v ON_ERROR_STOP=1 -q -tA $*"; }
for i in $(seq 30); do su postgres -c "pg_isready -q" && break; sleep 1; done
[ "$(psql_pg "-c \"SELECT 1 FROM pg_roles WHERE rolname='eco'\"")" = 1 ] || psql_pg "-c \"CREATE ROLE eco LOGIN PASSWORD 'eco'\""
[ "$(psql_pg "-c \"SELECT 1 FROM pg_database WHERE datname='appdb.example'\"")" = 1 ] || psql_pg "-c 'CREATE DATABASE \"appdb.example\" OWNER eco'"
for f in schema.sql date-exemplu.sql; do PGPASSWORD=eco psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U eco -d appdb.example -f "$(dirname "$0")/$f"; done
