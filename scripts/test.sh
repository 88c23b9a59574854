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
# ServerApiTests run in a process of their own: once System.Web's configuration system has taken
# over in a test process (HttpUtility and friends install it), it no longer reads the test
# assembly's config file, where their transport setting lies.
dotnet test MelteTro.slnx --no-build --filter "FullyQualifiedName~ServerApiTests" 2>&1 | tee .run/test.log
dotnet test MelteTro.slnx --no-build --filter "FullyQualifiedName!~ServerApiTests" 2>&1 | tee -a .run/test.log
grep -E "^(Passed|Failed)!" .run/test.log | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/\2 \1 \3/' |
  awk '{p+=$1; f+=$2; s+=$3} END {print p " passed, " f " failed, " s " skipped"}'
