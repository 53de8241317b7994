#!/usr/bin/env bash
# build | start | stop | test for the back-office web site (see README.md).
set -eu
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/.run"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=14330          # as DBConnectionDefault in src/web.config says
DB=backoffice           # database, role and password of the SQL Server stand-in
SQL_FILES=/tmp/backoffice-sql   # SaveCSVsql in src/web.config

as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi; }

build() {
    dotnet build "$ROOT/stubs/DevExpress" -c Release -v q -nologo
    dotnet build "$ROOT/BusinessLogicLayer" -c Release -v q -nologo
    dotnet build "$ROOT/stubs/sqlserver" -c Release -v q -nologo -o "$RUN/sqlserver"
    dotnet build "$ROOT/tests" -c Release -v q -nologo
}

started() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }

database() {
    cluster=$(pg_lsclusters -h | head -n 1)
    set -- $cluster
    [ "$4" = online ] || as_postgres pg_ctlcluster "$1" "$2" start
    as_postgres psql -q -p "$3" -c "select 1" >/dev/null
    PG_PORT=$3
    export PGOPTIONS="-c client_min_messages=warning"
    as_postgres psql -q -p "$PG_PORT" >/dev/null <<SQL
select pg_terminate_backend(pid) from pg_stat_activity where datname = '$DB';
drop database if exists $DB;
do \$\$ begin
  if not exists (select from pg_roles where rolname = '$DB') then create role $DB login password '$DB'; end if;
end \$\$;
grant pg_read_server_files to $DB;
create database $DB owner $DB;
\\c $DB
grant execute on function pg_read_file(text) to $DB;
SQL
    for f in stubs/sqlserver/tsql.sql db/schema.sql db/seed.sql; do
        PGPASSWORD=$DB psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PG_PORT" -U $DB -d $DB -f "$ROOT/$f" >/dev/null
    done
}

start() {
    stop >/dev/null
    mkdir -p "$RUN" "$SQL_FILES/CDSL Signatures" "$ROOT/src/Documents/CDSL_Signatures"   # SaveCSVsql; SaveCSV and the signatures
    chmod 777 "$SQL_FILES" "$SQL_FILES/CDSL Signatures"
    find "$SQL_FILES" -maxdepth 1 -type f -delete   # copies left by failed imports into the old database
    database
    dotnet "$RUN/sqlserver/sqlserver.dll" $SQL_PORT "Host=127.0.0.1;Port=$PG_PORT;Username=$DB;Password=$DB;Database=$DB" \
        >"$RUN/sqlserver.log" 2>&1 &
    echo $! >"$RUN/sqlserver.pid"
    fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:$FCGI_PORT \
        >"$RUN/fastcgi.log" 2>&1 &
    echo $! >"$RUN/fastcgi.pid"
    cat >"$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx-master.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx-body;
    client_body_buffer_size 4m;
    client_max_body_size 16m;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        index Default.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_read_timeout 300;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
    nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" -p "$RUN" >"$RUN/nginx.log" 2>&1 &
    echo $! >"$RUN/nginx.pid"
    for i in $(seq 1 120); do
        code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/Default.aspx" || true)
        [ "$code" = 200 ] && break
        sleep 1
    done
    echo "http://127.0.0.1:$PORT/Default.aspx"
}

stop() {
    for name in nginx fastcgi sqlserver; do
        if started $name; then kill "$(cat "$RUN/$name.pid")"; fi
        rm -f "$RUN/$name.pid"
    done
}

case "${1:-}" in
    build) build ;;
    start) start ;;
    stop) stop ;;
    test)
        build
        start
        trap stop EXIT
        SITE_URL="http://127.0.0.1:$PORT/" PG_CONNECTION="Host=127.0.0.1;Port=$PG_PORT;Username=$DB;Password=$DB;Database=$DB" \
            dotnet test "$ROOT/tests" -c Release --no-build -nologo
        ;;
    *) echo "usage: $0 build|start|stop|test" >&2; exit 2 ;;
esac
