#!/usr/bin/env bash
# Stand-in for the Oracle server: MariaDB in its Oracle mode (--sql-mode=ORACLE) on 127.0.0.1 port 3307,
# its data folder outside the checkout, holding the database and user that src/Esquemas.xml names and
# the schema of src/CG_QUERIES.sql. Running it again while the server answers is harmless.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
data=${RALLATOR_DB_DIR:-/tmp/rallator-db}
sock=$data/mariadb.sock
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
	mkdir -p "$data"
	[ -d "$data/mysql" ] || mariadb-install-db --user=root --datadir="$data" >"$data/install.log" 2>&1
	mariadbd --user=root --datadir="$data" --bind-address=127.0.0.1 --port=3307 --socket="$sock" \
		--sql-mode=ORACLE --skip-name-resolve >"$data/server.log" 2>&1 &
	for i in $(seq 60); do
		mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break
		sleep 1
	done
fi
if ! mariadb --socket="$sock" -e 'USE rallator' 2>/dev/null; then
	mariadb --socket="$sock" -e "CREATE DATABASE rallator; CREATE USER rallator@'127.0.0.1' IDENTIFIED BY 'rallator'; GRANT ALL ON rallator.* TO rallator@'127.0.0.1';"
	mariadb --socket="$sock" rallator < "$here/../src/CG_QUERIES.sql"
fi
