#!/usr/bin/env bash
# Runs the site's "Catalog" import job as EPiServer's scheduler would (example/JobCommand), against the licence
# server's stand-in on the port that Web.config's Storefront:LicenseServerUrl names. Exit code: the job's.
set -e
cd "$(dirname "$0")"
build() { out=$(dotnet build -nologo -v q "$1" 2>&1) || { echo "$out"; exit 1; }; }
build JobCommand/Prinerio.Storefront.Example.JobCommand.csproj
build ../stubs/LicenseServer/LicenseServer.StandIn.csproj
mkdir -p App_Data/logs
prefix=$(sed -n 's|.*key="Storefront:LicenseServerUrl" value="\([^"]*\)".*|\1|p' Web.config)
mono ../stubs/LicenseServer/bin/Debug/net48/LicenseServer.StandIn.exe --prefix "$prefix" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
port=${prefix##*:}; port=${port%/}
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
set +e
mono JobCommand/bin/Prinerio.Storefront.Example.JobCommand.exe
