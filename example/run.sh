#!/bin/sh
# Starts the example site on http://127.0.0.1:8480/ (fastcgi-mono-server4 behind nginx); "run.sh stop" stops it.
set -e
cd "$(dirname "$0")"
state=/tmp/prinerio-example

stop() {
    [ -f $state/nginx.pid ] && kill "$(cat $state/nginx.pid)" 2>/dev/null || true
    [ -f $state/fastcgi.pid ] && kill "$(cat $state/fastcgi.pid)" 2>/dev/null || true
    rm -f $state/nginx.pid $state/fastcgi.pid
}

if [ "$1" = stop ]; then stop; exit 0; fi
stop
stamp=bin/.built
if [ ! -f $stamp ] || [ -n "$(find ../src ../stubs . -name '*.cs*' -newer $stamp -not -path '*/obj/*' | head -1)" ]; then
    dotnet build Prinerio.Storefront.Example.csproj
    touch $stamp
fi
mkdir -p $state App_Data/logs
fastcgi-mono-server4 /applications=/:"$(pwd)" /socket=tcp:127.0.0.1:9480 >$state/fastcgi.log 2>&1 &
echo $! >$state/fastcgi.pid
nginx -p "$(pwd)/" -c nginx.conf
echo "http://127.0.0.1:8480/ (logs in $state and example/App_Data/logs)"
