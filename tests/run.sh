#!/usr/bin/env bash
# Builds everything and runs every test under Mono; prints "N passed, N failed" last.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Telsalin.sln -nologo -v q || exit 1
mono examples/Session/bin/Debug/net48/Session.exe >/dev/null || { echo "the example session failed"; exit 1; }
out=tests/Telsalin.Tests/bin/Debug/net48
log=$(mktemp)
# Windows Forms needs an X display: without one, the runner gets one from Xvfb.
x=""
[ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
$x mono "$out/runner/xunit.console.exe" "$out/Telsalin.Tests.dll" -noshadow -parallel none 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
line=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -1)
total=$(echo "$line" | sed 's/Total: \([0-9]*\).*/\1/')
errors=$(echo "$line" | sed 's/.*Errors: \([0-9]*\).*/\1/')
failed=$(echo "$line" | sed 's/.*Failed: \([0-9]*\).*/\1/')
skipped=$(echo "$line" | sed 's/.*Skipped: \([0-9]*\).*/\1/')
if [ -z "$line" ]; then echo "no test ran"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $rc
