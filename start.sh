#!/usr/bin/env bash
# Starts PostgreSQL (schema applied on first run), the StandIns server on 127.0.0.1:5100 and the
# program on http://127.0.0.1:5000.
set -euo pipefail
cd "$(dirname "$0")"
. db/pg.sh
create_db enterprise
mkdir -p data/TemporaryUploads
dotnet build stubs/StandIns/StandIns.csproj -v q -nologo
dotnet run --no-build --project stubs/StandIns/StandIns.csproj -- "$PWD/data/standins" &
STANDINS=$!
trap 'kill $STANDINS 2>/dev/null' EXIT
dotnet run --project App.csproj --urls http://127.0.0.1:5000
