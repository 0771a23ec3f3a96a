#!/usr/bin/env bash
# Starts a throwaway MariaDB on 127.0.0.1:3306 without logins (--skip-grant-tables) in a temp data folder,
# unless one answers there already, and creates the database "fenvito" (fenvito.reg) with the tenant table.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
# Any user gets in only where the grant tables are skipped.
ping() { mariadb -h127.0.0.1 -P3306 -uanyone -e "SELECT 1" >/dev/null 2>&1; }
if ! ping; then
  D=$(mktemp -d /tmp/fenvito-db.XXXXXX)
  mariadb-install-db --user=root --datadir="$D/data" >"$D/install.log" 2>&1
  nohup mariadbd --user=root --datadir="$D/data" --socket="$D/sock" --port=3306 --bind-address=127.0.0.1 \
    --skip-grant-tables >"$D/server.log" 2>&1 &
  for i in $(seq 60); do ping && break; sleep 1; done
  ping || { echo "MariaDB did not start: $D/server.log" >&2; exit 1; }
fi
mariadb -h127.0.0.1 -P3306 -uroot -e "CREATE DATABASE IF NOT EXISTS fenvito"
mariadb -h127.0.0.1 -P3306 -uroot fenvito < "$top/src/FENVITO_Client_Update/Mandanten.sql"
