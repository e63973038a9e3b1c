#!/usr/bin/env bash
# Builds the suite and runs every test under Mono and Xvfb. Stand-in services the tests need are set up first.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
log=$(mktemp)
set +e
xvfb-run -a dotnet test Enterprise.sln "$@" 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
# One closing line for all test assemblies together.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\1 \2 \3/p' "$log" \
  | awk '{f+=$1; p+=$2; s+=$3} END {printf "%d passed, %d failed, %d skipped\n", p, f, s}'
rm -f "$log"
exit "$status"
