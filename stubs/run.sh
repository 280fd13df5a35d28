#!/usr/bin/env bash
# Starts the stub backend on 127.0.0.1:5080 (its log in $TMPDIR/mirinex-server.log) and the app on
# the host stand-in, which fetches web pages from it (MIRINEX_WEB_ROOT); the server stops with the app.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Server/Server.csproj -nologo -v q
dotnet build stubs/Host/Host.csproj -nologo -v q
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 > "${TMPDIR:-/tmp}/mirinex-server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do kill -0 $server; sleep 0.5; done
MIRINEX_WEB_ROOT=${MIRINEX_WEB_ROOT:-http://127.0.0.1:5080} dotnet stubs/Host/bin/Debug/net10.0/Host.dll
