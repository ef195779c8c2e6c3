#!/usr/bin/env bash
# Installs what is missing (Mono, its Windows Forms, Xvfb), builds, and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null ||
   [ ! -e /usr/lib/mono/4.5/System.Windows.Forms.dll ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil xvfb xauth
fi
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 MONO_IOMAP=all
dotnet build example -c Release -v q
dotnet build tests -c Release -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
log=$(mktemp)
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/net48/PELDEBEX.Client.Entity.Tests.dll 2>&1 | tee "$log" || status=$?
# The plain closing line: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' "$log" |
  awk '{ print ($1 - $2 - $3) " passed, " ($2 + $3) " failed" }'
rm -f "$log"
exit $status
