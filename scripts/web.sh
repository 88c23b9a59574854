#!/bin/bash
# start|stop the web apps under Apache 2.4 with mod_mono (Debian's xsp4 does not run on Mono 6.8),
# listening only on 127.0.0.1. Config, pid, logs and sockets live under .run/apache.

# Apps, one a line: PORT|URLPATH|PHYSICAL_DIR (dir relative to the repository root).
# Each gets its own mod-mono-server (own app domain); "/" of a port must come before its sub-paths.
APPS="
8081|/|001_RichTextBoxControl/example
80|/|.run/site/Intranet/www
80|/apps/api/ExampleApp|.run/site/Intranet/API/Apps/ExampleApp/www
"

# Build outputs each app needs in its bin/, one a line: PHYSICAL_DIR|FILE... (globs allowed).
BINS="
001_RichTextBoxControl/example|001_RichTextBoxControl/bin/Debug/net48/RichTextBoxControl.dll
.run/site/Intranet/www|002_MelteTroAPIiDAPIInternal/bin/Debug/net48/*.dll
.run/site/Intranet/API/Apps/ExampleApp/www|003_MelteTroAPI/example/bin/*.dll
"

# Folders the apps write to (made writable by www-data).
WRITABLE="
001_RichTextBoxControl/example/uploadimg
001_RichTextBoxControl/example/content
.run/site/Intranet/www/.run
.run/site/Intranet/www/cfr/api
.run/site/Intranet/API/Apps/ExampleApp/www/App_Data
.run/site/Intranet/API/Apps/ExampleApp/www/log
"

# The main site and its API apps laid out as 002 and 003 expect them (<Site>/www,
# <Site>/API/Apps/<Folder>/www), copied afresh on every start, one a line: PLACE|SOURCE.
SITE="
.run/site/Intranet/www|stubs/MainSite
.run/site/Intranet/www/admin/apps/API|002_MelteTroAPIiDAPIInternal/views
.run/site/Intranet/API/Apps/ExampleApp/www|003_MelteTroAPI/example
"

cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN=$ROOT/.run/apache
CONF=$RUN/httpd.conf
MODS=/usr/lib/apache2/modules
USER_=www-data

apps() { echo "$APPS" | grep '|' ; }

lay_out() {
  rm -rf "$ROOT/.run/site"
  mkdir -p "$ROOT/.run/site/Intranet/API/Apps"
  echo "$SITE" | grep '|' | while IFS='|' read -r place src; do
    mkdir -p "$ROOT/$place" && cp -r "$ROOT/$src/." "$ROOT/$place/"
  done
}

copy_bins() {
  echo "$BINS" | grep '|' | while IFS='|' read -r dir files; do
    mkdir -p "$ROOT/$dir/bin"
    for f in $files; do
      [ -f "$ROOT/$f" ] || { echo "web.sh: missing $f (build first)" >&2; exit 1; }
      cp "$ROOT/$f" "$ROOT/$dir/bin/"
    done
  done
}

# www-data must be able to reach the tree and write where the apps write.
grant() {
  local d=$ROOT
  while [ "$d" != "/" ]; do
    runuser -u $USER_ -- test -x "$d" 2>/dev/null || chmod o+x "$d"
    d=$(dirname "$d")
  done
  for w in $WRITABLE; do mkdir -p "$ROOT/$w"; chown -R $USER_: "$ROOT/$w"; done
  mkdir -p "$RUN/mono"; chown $USER_: "$RUN/mono"
  # Mono keeps machine key containers (APISigner's) in a system folder, which root alone may create.
  mkdir -p /usr/share/.mono/keypairs; chown $USER_: /usr/share/.mono/keypairs
}

write_conf() {
  cat > "$CONF" <<EOF
ServerRoot /etc/apache2
ServerName 127.0.0.1
PidFile $RUN/httpd.pid
ErrorLog $RUN/error.log
LogLevel warn
DefaultRuntimeDir $RUN
Mutex file:$RUN default
User $USER_
Group $USER_
LoadModule mpm_prefork_module $MODS/mod_mpm_prefork.so
LoadModule authz_core_module $MODS/mod_authz_core.so
LoadModule mime_module $MODS/mod_mime.so
LoadModule dir_module $MODS/mod_dir.so
LoadModule alias_module $MODS/mod_alias.so
LoadModule mono_module $MODS/mod_mono.so
TypesConfig /etc/mime.types
AddType application/x-asp-net .aspx .ashx .asmx .ascx .asax .config .svc
DirectoryIndex Default.aspx default.aspx index.aspx index.html
MonoAutoApplication disabled
<Directory />
  Require all denied
</Directory>
EOF
  local port path dir alias
  for port in $(apps | cut -d'|' -f1 | sort -u); do
    echo "Listen 127.0.0.1:$port" >> "$CONF"
    echo "<VirtualHost 127.0.0.1:$port>" >> "$CONF"
    dir=$(apps | awk -F'|' -v p=$port '$1==p && $2=="/" {print $3}')
    mkdir -p "$RUN/empty"
    echo "  DocumentRoot \"${dir:+$ROOT/}${dir:-$RUN/empty}\"" >> "$CONF"
    apps | awk -F'|' -v p=$port '$1==p' | while IFS='|' read -r port path dir; do
      alias=app$port$(echo "$path" | tr -c 'A-Za-z0-9\n' '_')
      [ "$path" = "/" ] || echo "  Alias \"$path\" \"$ROOT/$dir\"" >> "$CONF"
      cat >> "$CONF" <<EOF
  MonoServerPath $alias /usr/bin/mod-mono-server4
  MonoUnixSocket $alias $RUN/mono/$alias.sock
  MonoSetEnv $alias MONO_IOMAP=all;HOME=$RUN/mono
  MonoApplications $alias "$path:$ROOT/$dir"
  <Directory "$ROOT/$dir">
    Require all granted
  </Directory>
  <Location "$path">
    MonoSetServerAlias $alias
    SetHandler mono
  </Location>
EOF
    done
    echo "</VirtualHost>" >> "$CONF"
  done
}

wait_apps() {
  local port path dir code i
  apps | while IFS='|' read -r port path dir; do
    for i in $(seq 1 120); do
      code=$(curl -s -o /dev/null -m 60 -w '%{http_code}' "http://127.0.0.1:$port${path%/}/" || true)
      case "$code" in 000|5*) sleep 1 ;; *) echo "web: http://127.0.0.1:$port$path answers ($code)"; continue 2 ;; esac
    done
    echo "web.sh: http://127.0.0.1:$port$path did not answer; see $RUN/error.log" >&2; exit 1
  done
}

stop() {
  [ -f "$CONF" ] && [ -f "$RUN/httpd.pid" ] && apache2 -f "$CONF" -k stop 2>/dev/null
  for i in $(seq 1 40); do pgrep -f -- "-f $CONF" >/dev/null || break; sleep 0.5; done
  # mod-mono-server processes of this run are the ones on our sockets.
  for pid in $(pgrep -f -- "--filename $RUN/" || true); do kill "$pid" 2>/dev/null; done
  rm -f "$RUN"/mono/*.sock
}

case "$1" in
  start)
    mkdir -p "$RUN"
    stop
    lay_out
    copy_bins || exit 1
    grant
    write_conf
    apache2 -f "$CONF" -k start || exit 1
    wait_apps ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
