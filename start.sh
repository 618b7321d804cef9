#!/bin/bash
# Installs what a new machine lacks (Debian packages, NuGet restores), builds, then starts the site and
# leaves it running: PostgreSQL, the SQL Server stand-in (port from src/Web.config) with the schema
# loaded, fastcgi-mono-server4 serving src/, and nginx on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
packages="mono-devel mono-fastcgi-server4 nginx-light postgresql"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
dotnet build src/ExcelNote.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o .run/sqlserver
./stop.sh
run=$PWD/.run
pg_bin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
# The database lives where the postgres user can reach it, one for each checkout.
pg=/var/tmp/excelnote-pg-$(pwd | cksum | cut -d' ' -f1)
mkdir -p "$pg"
chown postgres "$pg"
if [ ! -f "$pg/PG_VERSION" ]; then
    su postgres -s /bin/sh -c "$pg_bin/initdb -D '$pg' -A trust -U postgres" >"$run/initdb.log"
fi
su postgres -s /bin/sh -c "$pg_bin/pg_ctl -D '$pg' -l '$pg/server.log' -w -o '-p 54330 -k /tmp -c listen_addresses=127.0.0.1' start" >/dev/null
sql_port=$(grep -o 'Data Source=127.0.0.1,[0-9]*' src/Web.config | cut -d, -f2)
nohup dotnet .run/sqlserver/SqlServer.dll "$sql_port" "Host=127.0.0.1;Port=54330;Username=postgres;Database=postgres" \
    src/App_Data/Schema.sql >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9090 >"$run/mono.log" 2>&1 &
echo $! >"$run/mono.pid"
nginx -p "$PWD/" -c "$PWD/nginx.conf"
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break
    sleep 2
done
echo "ExcelNote: http://127.0.0.1:8080/Default.aspx"
