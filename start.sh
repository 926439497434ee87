#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, then the service on
# http://127.0.0.1:5000. Usage: ./start.sh [database file] [data.sql ...]
# A database file that does not exist yet (default garravik_wms.db) is made from db/garravik_wms.sql
# and the given scripts; an existing one is used as it is. Ctrl-C stops both.
set -e
root=$(dirname "$0")
db=${1:-garravik_wms.db}
[ -e "$db" ] && set -- || set -- "$root/db/garravik_wms.sql" "${@:2}"
dotnet build -v q "$root/stubs/SqlServer" && dotnet build -v q "$root/src"
coproc SQL { exec dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$db" "$@"; }
trap 'kill $SQL_PID 2>/dev/null' EXIT
# The stand-in prints "listening on 127.0.0.1:1433" once its scripts have run, or exits on an error.
read -r line <&"${SQL[0]}" && echo "$line"
[[ $line == listening* ]]
dotnet "$root/src/bin/Debug/net10.0/PDAService.dll" --urls http://127.0.0.1:5000
