#!/usr/bin/env bash
# Builds and runs the example (examples/Inventory) against the SQL Server stand-in (stubs/SqlServer)
# on a fresh database: src/DataAccessSchema.sql plus examples/Inventory/Inventory.sql. Stops the
# stand-in afterwards, also on failure.
set -euo pipefail
cd "$(dirname "$0")/.."

port=14330    # the port in examples/Inventory/DataAccess.config
work=$(mktemp -d)
server=
stop()
{
    if [ -n "$server" ] && kill -0 "$server" 2>/dev/null; then
        kill "$server"
        wait "$server" 2>/dev/null || true
    fi
    rm -rf "$work"
}
trap stop EXIT

# Builds the example, the component and the stand-in (a build-only reference of the example);
# the build's output is shown only when it fails.
if ! dotnet build examples/Inventory -nologo > "$work/build.log" 2>&1; then
    cat "$work/build.log" >&2
    exit 1
fi

{ cat src/DataAccessSchema.sql; printf '\nGO\n'; cat examples/Inventory/Inventory.sql; } > "$work/schema.sql"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll \
    --port "$port" --db "$work/inventory.db" --script "$work/schema.sql" > "$work/server.log" 2>&1 &
server=$!

# Waits until it listens (or has exited).
for _ in $(seq 1 100); do
    grep -qs "listening" "$work/server.log" && break
    kill -0 "$server" 2>/dev/null || break
    sleep 0.2
done
if ! grep -qs "listening" "$work/server.log"; then
    cat "$work/server.log" >&2
    echo "the stand-in did not start" >&2
    exit 1
fi
cat "$work/server.log"

dotnet examples/Inventory/bin/Debug/net10.0/Inventory.dll
