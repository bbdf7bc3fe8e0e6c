#!/usr/bin/env bash
# Starts the site: ./run.sh [port] [data-folder]
# Builds if needed, lays the site out in the data folder (web.config, Global.asax, config, markup, bin/,
# App_Data/) and serves it with fastcgi-mono-server4 behind nginx on 127.0.0.1:<port>.
# A second environment is a second port and data folder.
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$PWD"
PORT="${1:-8080}"
DATA="$(mkdir -p "${2:-.sites/$PORT}" && cd "${2:-.sites/$PORT}" && pwd)"
export MONO_IOMAP=all

# Build when a source file is newer than the last build.
STAMP="$ROOT/.sites/.built"
mkdir -p "$ROOT/.sites"
if [ ! -f "$STAMP" ] || [ -n "$(find . -path ./.sites -prune -o -newer "$STAMP" \( -name '*.cs' -o -name '*.csproj' -o -name '*.props' -o -name '*.sql' -o -name '*.resx' \) -print -quit)" ]; then
  dotnet build "$ROOT/Umbraco.Addons.sln" -c Release -nologo -v q
  touch "$STAMP"
fi

# Lay the site out: the site's files, the parts' markup, then every part's and stand-in's assemblies.
mkdir -p "$DATA/bin" "$DATA/App_Data"
# The host's registries (config/, umbraco/config/) are the environment's own once laid out: the parts' installers
# add to them, so only what is missing is copied there.
mkdir -p "$DATA/umbraco"
cp -rn "$ROOT/site/config" "$DATA/"
cp -rn "$ROOT/site/umbraco/config" "$DATA/umbraco/"
tar -C "$ROOT/site" --exclude=./config --exclude=./umbraco/config -cf - . | tar -C "$DATA" -xf -
mkdir -p "$DATA/umbraco/lib/jquery"
cp -u /usr/share/javascript/jquery/jquery.min.js "$DATA/umbraco/lib/jquery/"   # Debian's libjs-jquery
for out in "$ROOT"/0*/bin/Release "$ROOT"/stubs/*/bin/Release; do
  [ -d "$out" ] && cp -u "$out"/*.dll "$DATA/bin/" 2>/dev/null || true
done

# Serve it.
NGX="$DATA/.nginx"
mkdir -p "$NGX/tmp"
SOCK="$NGX/fastcgi.sock"
rm -f "$SOCK"
USER_LINE=""
[ "$(id -u)" = 0 ] && USER_LINE="user root;"   # the workers must reach the socket and the data folder
cat > "$NGX/nginx.conf" <<CONF
$USER_LINE
worker_processes 1;
pid $NGX/nginx.pid;
error_log $NGX/error.log;
daemon off;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log $NGX/access.log;
  client_body_temp_path $NGX/tmp/body;
  fastcgi_temp_path $NGX/tmp/fastcgi;
  proxy_temp_path $NGX/tmp/proxy;
  uwsgi_temp_path $NGX/tmp/uwsgi;
  scgi_temp_path $NGX/tmp/scgi;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$PORT;
    root $DATA;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 600;
      fastcgi_pass unix:$SOCK;
    }
  }
}
CONF
fastcgi-mono-server4 --applications=/:"$DATA" --socket=unix --filename="$SOCK" --loglevels=Standard &
FCGI=$!
trap 'kill $FCGI $NGINX 2>/dev/null || true' EXIT INT TERM
for _ in $(seq 50); do [ -S "$SOCK" ] && break; sleep 0.2; done
nginx -c "$NGX/nginx.conf" &
NGINX=$!
echo "Site on http://127.0.0.1:$PORT/ (data in $DATA); back office: http://127.0.0.1:$PORT/umbraco/umbraco.aspx"
wait $FCGI
