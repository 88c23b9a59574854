#!/bin/bash
# Installs what the machine lacks, builds the solution and runs every test.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
export MONO_IOMAP=all
dotnet build MelteTro.slnx
dotnet test MelteTro.slnx --no-build
