#!/bin/bash
# Installs what this machine lacks from Debian's packages (once; later runs find them there).
set -e
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v apache2 >/dev/null || need+=(apache2)
[ -e /usr/lib/apache2/modules/mod_mono.so ] || need+=(libapache2-mod-mono)
command -v mod-mono-server4 >/dev/null || need+=(mono-apache-server4)
[ -x /usr/lib/postgresql/15/bin/initdb ] || need+=(postgresql-15)
command -v curl >/dev/null || need+=(curl)
command -v node >/dev/null || need+=(nodejs)
[ -n "${need[*]}" ] || exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q "${need[@]}"
