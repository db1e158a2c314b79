#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono (WinForms tests under Xvfb).
# Ends with one plain line: "N passed, N failed".
set -eu
cd "$(dirname "$0")"
dotnet build PickMaster.slnx -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
xvfb-run -a mono "$runner" tests/PickMaster.Tests/bin/Release/net48/PickMaster.Tests.dll -parallel none -xml test-results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
root = ET.parse("test-results.xml").getroot()
passed = sum(int(a.get("passed", 0)) for a in root.iter("assembly"))
failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in root.iter("assembly"))
print(f"{passed} passed, {failed} failed")
PY
exit $status
