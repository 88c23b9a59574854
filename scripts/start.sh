#!/bin/bash
# Builds the program and brings it up on 127.0.0.1; it stays up until this command is stopped.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
export MONO_IOMAP=all
dotnet build MelteTro.slnx
trap 'bash scripts/services.sh stop' EXIT
bash scripts/services.sh start
echo "Running; press Ctrl+C to stop."
while sleep 3600; do :; done
