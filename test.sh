#!/usr/bin/env bash
# Builds and tests: starts PostgreSQL, applies db/schema.sql to a fresh test database, runs dotnet test.
set -euo pipefail
cd "$(dirname "$0")"
. db/pg.sh
TEST_DB=${TEST_DB:-enterprise_test}
create_db "$TEST_DB" fresh
export ConnectionStrings__DefaultConnection="Host=127.0.0.1;Port=5432;Database=$TEST_DB;Username=enterprise;Password=enterprise"
export ConnectionStrings__JallaNoContext="$ConnectionStrings__DefaultConnection"
export ConnectionStrings__EvtaZaContext="$ConnectionStrings__DefaultConnection"
dotnet test tests/App.Tests/App.Tests.csproj "$@"
