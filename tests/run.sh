#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a fresh database, runs the tests, then ends it.
set -e
cd "$(dirname "$0")/.."
dotnet build Security.sln
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$data/DorteLix.db" 002_DaldaVio/sql/DorteLix.sql &
pid=$!
# the vendor's web API stand-in: serves the mail template (its host name points at 127.0.0.1 in /etc/hosts)
python3 -m http.server 80 --bind 127.0.0.1 --directory 002_DaldaVio/web > /dev/null 2>&1 &
web=$!
trap 'kill $pid $web' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
dotnet test Security.sln --no-build
