#!/bin/bash
# start|stop every service of the program, each from its own script, all on 127.0.0.1.
cd "$(dirname "$0")/.."
mkdir -p .run
case "$1" in
  start) for s in db web; do [ -f scripts/$s.sh ] && { bash scripts/$s.sh start || exit 1; }; done ;;
  stop)  for s in web db; do [ -f scripts/$s.sh ] && bash scripts/$s.sh stop; done ;;
esac
exit 0
