#!/bin/bash
# Installs what the machine lacks, builds the solution, starts the services the tests talk to,
# runs every test and stops the services again.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
export MONO_IOMAP=all
dotnet build MelteTro.slnx
trap 'bash scripts/services.sh stop' EXIT
bash scripts/services.sh start
mkdir -p .run; set -o pipefail
dotnet test MelteTro.slnx --no-build 2>&1 | tee .run/test.log
grep -E "^(Passed|Failed)!" .run/test.log | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/\2 passed, \1 failed, \3 skipped/'
