#!/usr/bin/env bash
# Builds the launcher into out/, puts the core stand-in and the java link beside it, starts the
# licence server's stand-in on a free loopback port and runs `mono out/Launcher.exe [arguments]`.
# Headless: xvfb-run -a ./run.sh [arguments]
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/out"
log=$(mktemp)
ports=$(mktemp)
stub=
trap '[ -n "$stub" ] && kill $stub 2>/dev/null; rm -f "$log" "$ports"' EXIT
dotnet build "$here/src/Launcher.csproj" -nologo -o "$out" >"$log" 2>&1 || { cat "$log" >&2; exit 1; }
bash "$here/stubs/build-core.sh" "$out"

java "$here/stubs/LicenseServerStub.java" 0 >"$ports" &
stub=$!
until [ -s "$ports" ]; do
  kill -0 $stub 2>/dev/null || { echo "licence server stand-in did not start" >&2; exit 1; }
  sleep 0.2
done
export DORNETOR_API="http://127.0.0.1:$(head -n 1 "$ports")"

set +e
mono "$out/Launcher.exe" "$@"
exit $?
