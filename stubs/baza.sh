#!/bin/bash
# Stand-in for the host's SQL Server: starts PostgreSQL (installed when missing), makes database optima afresh.
set -e
cd "$(dirname "$0")/.."
command -v pg_ctlcluster >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql; }
pg_lsclusters -h | grep -q online || pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1{print $1}')" main start
sql() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }
sql "-c \"ALTER USER postgres PASSWORD 'postgres'\""
sql "-c 'DROP DATABASE IF EXISTS optima' -c 'CREATE DATABASE optima'"
cat stubs/optima.sql src/Sql/OptimaExt.sql | sql "-d optima"
