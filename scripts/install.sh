#!/bin/bash
# Installs what this machine lacks from Debian's packages (once; later runs find them there).
set -e
need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -n "${need[*]}" ] || exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q "${need[@]}"
