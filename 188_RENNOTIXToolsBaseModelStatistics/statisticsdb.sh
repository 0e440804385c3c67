#!/usr/bin/env bash
# Starts or stops the statistics database: a private MariaDB server on 127.0.0.1:33061 (the port
# project-settings.ini names) with its data in a folder beside this script, loaded with
# statistics-schema.sql and the other *-schema.sql files beside it (tables of other tools). Needs Debian's mariadb-server (and unixodbc, odbc-mariadb for the tools).
#   statisticsdb.sh start   - creates the data folder on first use, starts the server, loads the schema
#   statisticsdb.sh stop    - stops the server it started
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dir="${STATISTICSDB_DIR:-$here/statisticsdb}"
port="${STATISTICSDB_PORT:-33061}"
case "${1:-}" in
start)
    mkdir -p "$dir"
    if [ ! -d "$dir/data/mysql" ]; then
        mariadb-install-db --no-defaults --datadir="$dir/data" --user="$(id -un)" --auth-root-authentication-method=normal --skip-test-db > "$dir/install.log" 2>&1
    fi
    if [ -f "$dir/pid" ] && kill -0 "$(cat "$dir/pid")" 2>/dev/null; then
        echo "statistics database already running"; exit 0
    fi
    mariadbd --no-defaults --datadir="$dir/data" --socket="$dir/sock" --port="$port" --bind-address=127.0.0.1 \
        --user="$(id -un)" --skip-grant-tables --pid-file="$dir/pid" --log-error="$dir/error.log" &
    for _ in $(seq 1 100); do
        if mariadb --no-defaults --protocol=TCP -h127.0.0.1 -P"$port" -uroot -e "SELECT 1" > /dev/null 2>&1; then
            mariadb --no-defaults --protocol=TCP -h127.0.0.1 -P"$port" -uroot < "$here/statistics-schema.sql"
            for schema in "$here"/*-schema.sql; do
                [ "$schema" = "$here/statistics-schema.sql" ] || mariadb --no-defaults --protocol=TCP -h127.0.0.1 -P"$port" -uroot < "$schema"
            done
            echo "statistics database running on 127.0.0.1:$port"; exit 0
        fi
        sleep 0.2
    done
    echo "statistics database did not start, see $dir/error.log" >&2; exit 1
    ;;
stop)
    if [ -f "$dir/pid" ]; then
        pid="$(cat "$dir/pid")"
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 1 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        rm -f "$dir/pid"
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
