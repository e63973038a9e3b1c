#!/usr/bin/env bash
# Builds the suite and runs every test under Mono and Xvfb. Stand-in services the tests need are set up first.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# The ERP database stand-in (PostgreSQL on 127.0.0.1), made anew from stubs/erp/schema.sql.
sh stubs/erp/setup.sh
log=$(mktemp)
set +e
dotnet build Enterprise.sln 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
# Mono's class loader is not safe under many test threads at once: assemblies run one after another,
# and each runs its tests in sequence.
[ "$status" -ne 0 ] || { xvfb-run -a dotnet test Enterprise.sln --no-build -m:1 "$@" -- xUnit.ParallelizeTestCollections=false 2>&1 | tee -a "$log"; status=${PIPESTATUS[0]}; }
set -e
# One closing line for all test assemblies together.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\1 \2 \3/p' "$log" \
  | awk '{f+=$1; p+=$2; s+=$3} END {printf "%d passed, %d failed, %d skipped\n", p, f, s}'
rm -f "$log"
exit "$status"
