#!/usr/bin/env bash
# The start: runs the stand-in server on 127.0.0.1 and the program against it; the input script comes
# from the file named (or standard input). The server stops when the program ends.
set -euo pipefail
cd "$(dirname "$0")"
port="${STANDIN_PORT:-5080}"
dotnet build -v q -nologo stubs/Server/Server.csproj >/dev/null
dotnet build -v q -nologo App.csproj >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/StandInServer.dll --urls "http://127.0.0.1:$port" --Logging:LogLevel:Default=Warning >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 1 100); do
    (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
STANDIN_SERVER="http://127.0.0.1:$port" dotnet bin/Debug/net10.0/App.dll "$@"
