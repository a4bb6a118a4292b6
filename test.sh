#!/usr/bin/env bash
# Builds everything and runs all tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q Soltalin.Integration.Agent.slnx || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
./azurite.sh mono "$runner" tests/bin/Debug/net48/Soltalin.Integration.Agent.Tests.dll -noshadow | tee /tmp/xunit.$$.log
status=${PIPESTATUS[0]}
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/xunit.$$.log | tail -1)
rm -f /tmp/xunit.$$.log
read -r total errors failed skipped <<< "$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
echo "${total:-0} $errors $failed $skipped" | awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
[ -n "$summary" ] && exit $status || exit 1
