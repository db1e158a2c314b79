#!/usr/bin/env bash
# Runs the line simulation example (003): builds if needed, starts the remote service stand-in in
# the background, waits until it listens, runs the example and stops the stand-in afterwards.
# Usage: ./run-line.sh [projectPath]   (default: a new temporary folder). Exit code: the example's.
set -eu
cd "$(dirname "$0")"
server=stubs/RisServer/bin/Release/net48/RisServer.exe
example=examples/LineSimulation/bin/Release/net48/LineSimulation.exe
if [ ! -f "$server" ] || [ ! -f "$example" ]; then
  dotnet build PickMaster.slnx -c Release -nologo -v q
fi
log=$(mktemp)
mono "$server" >"$log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null || true; wait $pid 2>/dev/null || true; rm -f "$log"' EXIT
for _ in $(seq 1 100); do
  grep -q "listening" "$log" && break
  kill -0 $pid 2>/dev/null || { cat "$log"; echo "RisServer stand-in did not start" >&2; exit 1; }
  sleep 0.1
done
grep -q "listening" "$log" || { cat "$log"; echo "RisServer stand-in is not listening after 10 s" >&2; exit 1; }
echo "RisServer stand-in: $(head -n 1 "$log")"
status=0
mono "$example" "$@" || status=$?
echo "What the RisServer stand-in printed:"
sed 's/^/  | /' "$log"
exit $status
