#!/usr/bin/env bash
# Runs every test. PostgreSQL and MariaDB come from Debian's packages: they are installed when missing,
# started on this machine (loopback only), given a user and a database for the tests, and their
# connection strings are handed to the tests in PAGECHARM_POSTGRESQL and PAGECHARM_MARIADB.
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || missing+=(postgresql)
[ -x /usr/sbin/mariadbd ] || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null
fi

pg_version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$pg_version main" || pg_createcluster "$pg_version" main >/dev/null
pg_isready -q || pg_ctlcluster "$pg_version" main start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE pagecharm LOGIN CREATEDB PASSWORD ''pagecharm'''
WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'pagecharm') \gexec
SELECT 'CREATE DATABASE pagecharm OWNER pagecharm'
WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'pagecharm') \gexec
SQL

mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
for _ in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'pagecharm'@'127.0.0.1' IDENTIFIED BY 'pagecharm';
GRANT ALL PRIVILEGES ON `pagecharm%`.* TO 'pagecharm'@'127.0.0.1';
CREATE DATABASE IF NOT EXISTS pagecharm;
SQL

export PAGECHARM_POSTGRESQL="Host=127.0.0.1;Port=5432;Database=pagecharm;Username=pagecharm;Password=pagecharm"
export PAGECHARM_MARIADB="Server=127.0.0.1;Port=3306;Database=pagecharm;User ID=pagecharm;Password=pagecharm"
dotnet test PageCharm.sln
