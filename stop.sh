#!/bin/bash
# Stops what start.sh started.
cd "$(dirname "$0")"
[ -f .run/nginx.pid ] && nginx -p "$PWD/" -c "$PWD/nginx.conf" -s quit 2>/dev/null
for p in .run/mono.pid .run/sqlserver.pid; do
    [ -f $p ] && kill "$(cat $p)" 2>/dev/null && rm $p
done
pg=/var/tmp/excelnote-pg-$(pwd | cksum | cut -d' ' -f1)
[ -f $pg/postmaster.pid ] && su postgres -s /bin/sh -c "$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)/pg_ctl -D '$pg' -w stop" >/dev/null
sleep 1
exit 0
