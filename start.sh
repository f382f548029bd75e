#!/usr/bin/env bash
# Builds if needed, prepares what the first run needs under data/, then serves the three web
# application roots through fastcgi-mono-server4 behind nginx, on 127.0.0.1 only, in the foreground.
# PORT (default 8080) is the HTTP port; the FastCGI server takes PORT+1.
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
port=${PORT:-8080}
fcgi=$((port + 1))
export MONO_IOMAP=all
cal=$top/001_CALVETIA/src/CALVETIA
gal=$top/002_GalveNix/src/GalveNix
survey=$top/001_CALVETIA/src/WebSurvey

if [ ! -f "$cal/bin/MapSite.dll" ] || [ "${BUILD:-}" = 1 ]; then
  dotnet build MapSite.csproj -nologo -v q
fi

data=$top/data
run=$data/run-$port
mkdir -p "$data/repository" "$run/tmp"
# The databases, from the schema files shipped beside them, the first time.
for sql in "$cal"/App_Data/*.sql "$gal"/App_Data/*.sql; do
  [ -e "$sql" ] || continue
  db=${sql%.sql}.db3
  [ -f "$db" ] || sqlite3 "$db" < "$sql"
done
# The file attachments database of project Main of each part (appSettings SQLiteFolder), from its schema.
for part in CALVETIA GalveNix; do
  mkdir -p "$data/projects/$part"
  [ -f "$data/projects/$part/Main.db3" ] || sqlite3 "$data/projects/$part/Main.db3" < "$gal/App_Data/Projects/project.sql"
done

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  client_max_body_size 50m;
  # The pages are UTF-8, but Mono's FastCGI server names no charset: without one, browsers read the Hebrew as Latin.
  charset utf-8;
  server {
    listen 127.0.0.1:$port;
    root $top;
    # As IIS does, answer nothing from a root's App_Data and bin (databases, uploads, assemblies).
    location ~* ^/[^/]+/(App_Data|bin)/ { return 404; }
    # Attached files are sent as they are, never run as pages.
    location ^~ /CALVETIA/Uploads/ { include /etc/nginx/mime.types; alias $cal/Uploads/; }
    location ^~ /GalveNix/Uploads/ { include /etc/nginx/mime.types; alias $gal/Uploads/; }
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      # Mono loses APPL_PHYSICAL_PATH once a Request[name] lookup has read every server variable.
      set \$app_root "";
      if (\$uri ~ ^/CALVETIA/) { set \$app_root $cal/; }
      if (\$uri ~ ^/GalveNix/) { set \$app_root $gal/; }
      if (\$uri ~ ^/WebSurvey/) { set \$app_root $survey/; }
      fastcgi_param APPL_PHYSICAL_PATH \$app_root;
    }
  }
}
CONF

# The native SQLite file sits in bin/; ASP.NET loads the assemblies from a copy elsewhere.
export LD_LIBRARY_PATH=$cal/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop EXIT INT TERM
fastcgi-mono-server4 /applications=/CALVETIA:$cal/,/GalveNix:$gal/,/WebSurvey:$survey/ \
  /socket=tcp:127.0.0.1:$fcgi /printlog=false > "$run/fastcgi.log" 2>&1 &
pids+=($!)
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)
echo "Serving on:"
echo "  http://127.0.0.1:$port/CALVETIA/Default.aspx"
echo "  http://127.0.0.1:$port/GalveNix/around.aspx"
echo "  http://127.0.0.1:$port/WebSurvey/Default.aspx"
wait -n "${pids[@]}"
