#!/usr/bin/env bash
# Runs the given command beside a throwaway PostgreSQL on 127.0.0.1 and a free port, with
# DictionaryDbSettings__ConnectionString pointing at it, and stops the cluster whatever the outcome.
# A connection string already set is used as it is.
set -euo pipefail
if [ -n "${DictionaryDbSettings__ConnectionString:-}" ]; then
  exec "$@"
fi

as_root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }
pg_bin() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
if ! command -v initdb >/dev/null && [ -z "$(pg_bin)" ]; then
  as_root apt-get update -qq
  as_root env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
PATH="$(pg_bin):$PATH"

dir=$(mktemp -d)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$dir"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')

as_pg initdb -D "$dir/data" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
trap 'as_pg pg_ctl -D "$dir/data" -m fast stop >/dev/null || true; rm -rf "$dir"' EXIT
as_pg pg_ctl -D "$dir/data" -l "$dir/log" -w -o "-h 127.0.0.1 -p $port -k $dir" start >/dev/null

export DictionaryDbSettings__ConnectionString="Host=127.0.0.1;Port=$port;Database=dictionary;Username=postgres"
"$@"
