#!/usr/bin/env bash
# Builds every part and runs all tests under Mono, with a virtual X display for the forms.
set -eu
cd "$(dirname "$0")"
dotnet build MicroficheServer.slnx -nologo -v q
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :87 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null' EXIT
  export DISPLAY=:87
  sleep 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
mono "$runner" tests/*/bin/Debug/*.Tests.dll -noshadow -parallel none | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
set -e
# The plain closing line: N passed, N failed.
awk -F'[ ,]+' '/Total: /{for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1);if($i=="Failed:")f+=$(i+1);if($i=="Errors:")f+=$(i+1);if($i=="Skipped:")s+=$(i+1)}} END{print t-f-s " passed, " f " failed, " s " skipped"}' /tmp/xunit.out
exit $rc
