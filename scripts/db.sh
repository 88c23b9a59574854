#!/bin/bash
# start|stop the database side, all on 127.0.0.1: PostgreSQL 15 in its own data folder (.run/pgdata, port 54329),
# loaded fresh on every start from stubs/database/*.sql and then 002_MelteTroAPIiDAPIInternal/sql/*.sql,
# and the SQL Server stand-in (stubs/SqlServer) on port 14330 in front of it.
cd "$(dirname "$0")/.."
ROOT=$PWD
RUN=$ROOT/.run
PGBIN=/usr/lib/postgresql/15/bin
PGDATA=$RUN/pgdata
SOCK=$RUN/pgsock
PGPORT=54329
TDSPORT=14330
PGCONN="Host=127.0.0.1;Port=$PGPORT;Database=meltetro;Username=meltetro;Password=meltetro"
DLL=stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll
export LC_ALL=C

# PostgreSQL refuses to run as root: as root, run its tools as the postgres user.
aspg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
sql() { PGOPTIONS="-c client_min_messages=warning" "$PGBIN/psql" -X -q -v ON_ERROR_STOP=1 -h "$SOCK" -p $PGPORT "$@"; }

stop_standin() {
  [ -f "$RUN/sqlserver.pid" ] && kill "$(cat "$RUN/sqlserver.pid")" 2>/dev/null
  rm -f "$RUN/sqlserver.pid"
}

start() {
  mkdir -p "$RUN" "$SOCK" "$PGDATA"
  if [ "$(id -u)" = 0 ]; then
    chown postgres: "$SOCK" "$PGDATA"
    chmod 700 "$PGDATA"
    # postgres must be able to reach .run: give the folders on the way the search (x) bit where it lacks it.
    d=
    for part in $(echo "${RUN#/}" | tr / ' '); do
      d=$d/$part
      runuser -u postgres -- test -x "$d" || { echo "db.sh: chmod o+x $d so postgres can reach .run"; chmod o+x "$d"; }
    done
  fi
  if [ ! -f "$PGDATA/PG_VERSION" ]; then
    aspg "$PGBIN/initdb" -D "$PGDATA" -U postgres -E UTF8 --no-locale --auth-local=trust --auth-host=scram-sha-256 >"$RUN/initdb.log" 2>&1 \
      || { cat "$RUN/initdb.log"; exit 1; }
  fi
  if ! aspg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    aspg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w -t 60 \
      -o "-c listen_addresses=127.0.0.1 -p $PGPORT -c unix_socket_directories=$SOCK" start >/dev/null \
      || { cat "$PGDATA/server.log"; exit 1; }
  fi
  # a fresh database on every start, so a run starts from the seed
  sql -U postgres -d postgres <<'EOF' || exit 1
DROP DATABASE IF EXISTS meltetro WITH (FORCE);
DO $$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'meltetro') THEN CREATE ROLE meltetro LOGIN PASSWORD 'meltetro'; END IF;
END $$;
ALTER ROLE meltetro SET search_path = dbo, public;
CREATE DATABASE meltetro OWNER meltetro;
EOF
  sql -U meltetro -d meltetro -c "CREATE SCHEMA dbo; CREATE SCHEMA api;" || exit 1
  for f in stubs/database/*.sql 002_MelteTroAPIiDAPIInternal/sql/*.sql; do
    [ -f "$f" ] || continue
    sql -U meltetro -d meltetro -f "$f" || { echo "db.sh: loading $f failed"; exit 1; }
  done

  stop_standin
  [ -f "$DLL" ] || dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo >"$RUN/sqlserver-build.log" || { cat "$RUN/sqlserver-build.log"; exit 1; }
  nohup dotnet "$DLL" --pg "$PGCONN" --port $TDSPORT >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  for i in $(seq 1 100); do
    (exec 3<>/dev/tcp/127.0.0.1/$TDSPORT) 2>/dev/null && return 0
    kill -0 "$(cat "$RUN/sqlserver.pid")" 2>/dev/null || break
    sleep 0.2
  done
  echo "db.sh: the SQL Server stand-in did not start"; cat "$RUN/sqlserver.log"; exit 1
}

stop() {
  stop_standin
  [ -f "$PGDATA/PG_VERSION" ] && aspg "$PGBIN/pg_ctl" -D "$PGDATA" -m fast -w stop >/dev/null 2>&1
  return 0
}

case "$1" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop"; exit 2 ;;
esac
