#!/usr/bin/env bash
# Builds the stand-in "SQL Server" ODBC setup library (sqlserversetup.c) and the odbcinst.ini
# that registers it, into stubs/odbc/build/.
# Installs nothing: it expects the Debian packages odbcinst and unixodbc-dev (.ci/run installs them).
# Usage: stubs/odbc/build.sh [OUTPUT_DIR]
#   With OUTPUT_DIR (e.g. the component's build output), it also puts there libODBCCP32.dll.so,
#   a link to the machine's libodbcinst.so.2, the name .NET probes for [DllImport("ODBCCP32.dll")].
set -euo pipefail

here="$(cd "$(dirname "$0")" && pwd)"
build="$here/build"
mkdir -p "$build"

gcc -shared -fPIC -O2 -Wall -o "$build/libsqlserversetup.so" "$here/sqlserversetup.c" -lodbcinst
sed "s|@SETUP_LIB@|$build/libsqlserversetup.so|g" "$here/odbcinst.ini.in" > "$build/odbcinst.ini"
echo "built $build/libsqlserversetup.so and $build/odbcinst.ini"

if [ $# -ge 1 ]; then
    multiarch="$(gcc -print-multiarch)"
    odbcinst=""
    for dir in "/usr/lib/$multiarch" "/lib/$multiarch"; do
        if [ -e "$dir/libodbcinst.so.2" ]; then
            odbcinst="$dir/libodbcinst.so.2"
            break
        fi
    done
    if [ -z "$odbcinst" ]; then
        echo "libodbcinst.so.2 not found for $multiarch: install the Debian package odbcinst" >&2
        exit 1
    fi
    mkdir -p "$1"
    ln -sfn "$odbcinst" "$1/libODBCCP32.dll.so"
    echo "linked $1/libODBCCP32.dll.so -> $odbcinst"
fi
