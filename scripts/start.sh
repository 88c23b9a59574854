#!/bin/bash
# Builds the program and brings it up on 127.0.0.1.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build MelteTro.slnx
