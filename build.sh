#!/usr/bin/env bash
# build.sh [test]: installs Mono, WinForms, Xvfb (Debian), builds ZalreTix.sln into out/, and with
# "test" runs the xunit tests under Mono and prints "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v gcc >/dev/null || [ ! -e /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ]; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil \
    libmono-sqlite4.0-cil libsqlite3-0 xvfb xauth gcc >/dev/null
fi
[ -f stubs/win32/build.sh ] && bash stubs/win32/build.sh
dotnet build ZalreTix.sln -nologo -v q -clp:ErrorsOnly || exit 1
[ "${1:-}" = test ] || exit 0
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
# the run's own temporary folder: the programs' IPC sockets (fixed port names) are made there
export TMPDIR=$(mktemp -d); trap 'rm -rf "$TMPDIR"' EXIT
log=$(mktemp)
xvfb-run -a mono "$runner" tests/ZalreTix.Tests/bin/Debug/ZalreTix.Tests.dll -noshadow -parallel none | tee "$log"
rc=${PIPESTATUS[0]}
line=$(grep -E "Total: [0-9]+" "$log" | tail -1)
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
failed=$((${failed:-0} + ${errors:-0}))
echo "$((${total:-0} - failed - ${skipped:-0})) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "${total:-0}" -gt 0 ]
