#!/usr/bin/env bash
# Builds the module, lays out the site folder ($SITE, default site/) and serves it with
# fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (default 8080) until stopped.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1))}
SITE=$(realpath -m "${SITE:-site}")
MODULE=$SITE/DesktopModules/LanraVexGallery/Controls

dotnet build src/LanraVexGallery.csproj -nologo -v q
mkdir -p "$SITE/bin" "$SITE/App_Data" "$MODULE"
cp src/bin/Debug/net48/*.dll "$SITE/bin/"
cp host/Default.aspx host/web.config "$SITE/"
cp -r src/ChameleonGallery.ascx src/App_LocalResources src/Settings "$MODULE/"
[ -f "$SITE/App_Data/LanraVexGallery.db" ] || sqlite3 "$SITE/App_Data/LanraVexGallery.db" < src/LanraVexGallery.sql

cat > "$SITE/nginx.conf" <<CONF
daemon off;
pid $SITE/nginx.pid;
error_log $SITE/nginx-error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
nginx -c "$SITE/nginx.conf" &
echo "Serving http://127.0.0.1:$PORT/Default.aspx?mid=1"
wait -n
