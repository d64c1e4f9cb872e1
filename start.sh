#!/usr/bin/env bash
# Starts the site the way it is hosted: the SQL Server stand-in, a local SMTP server, Mono's
# FastCGI server on the web root and nginx in front of it. Builds first when a source is newer
# than the build. Stops what it started when it ends (Ctrl-C or SIGTERM).
# Settings (environment): PORT (8080), SQL_PORT (14330), SMTP_PORT (2525), FCGI_PORT (PORT+1000),
# RUN_DIR (./run: the site folder, the data file, the mailbox and the logs).
set -eu
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
SQL_PORT=${SQL_PORT:-14330}
SMTP_PORT=${SMTP_PORT:-2525}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
RUN_DIR=$(mkdir -p "${RUN_DIR:-$ROOT/run}" && cd "${RUN_DIR:-$ROOT/run}" && pwd)
# Mono compiles the views under TMPDIR; each run gets its own, so that sites running side by side
# do not share compiled views.
export TMPDIR="$RUN_DIR/tmp"
mkdir -p "$TMPDIR"

bin="$ROOT/web/bin/Selvavex.Framework.SqlServer.dll"
if [ ! -f "$bin" ] || [ -n "$(find "$ROOT" -path "$ROOT/run" -prune -o -path "$ROOT/tests" -prune -o \( -name '*.cs' -o -name '*.csproj' -o -name '*.sql' \) -newer "$bin" -print -quit)" ]; then
  flock /tmp/selvavex-build.lock dotnet build "$ROOT/Selvavex.slnx" -nologo -v q >&2
fi

# The site folder: the web root's files, with Web.config pointing at this run's ports. What the
# site folder already holds of its own (a content folder with other skins, say) is kept.
SITE="$RUN_DIR/site"
mkdir -p "$SITE/uploads" "$RUN_DIR/logs" "$RUN_DIR/nginx"
for f in "$ROOT"/web/*; do
  name=$(basename "$f")
  if [ "$name" = Web.config ] || { [ -e "$SITE/$name" ] && [ "$(readlink "$SITE/$name")" != "$f" ]; }; then continue; fi
  ln -sfn "$f" "$SITE/$name"
done
sed -e "s/127\.0\.0\.1,14330/127.0.0.1,$SQL_PORT/" \
    -e "s/\"smtpPort\" value=\"2525\"/\"smtpPort\" value=\"$SMTP_PORT\"/" \
    -e "s/\"Host\" value=\"127\.0\.0\.1:8080\"/\"Host\" value=\"127.0.0.1:$PORT\"/" \
    "$ROOT/web/Web.config" > "$SITE/Web.config"

pids=()
stop() {
  trap - EXIT INT TERM
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  wait 2>/dev/null || true
}
trap stop EXIT
trap 'exit 0' INT TERM

wait_port() { # port, name
  for _ in $(seq 1 300); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.1
  done
  echo "$2 did not start on port $1" >&2
  exit 1
}

if [ -f "$ROOT/stubs/SqlServer/bin/SqlServerStandIn.dll" ]; then
  dotnet "$ROOT/stubs/SqlServer/bin/SqlServerStandIn.dll" --port "$SQL_PORT" --data "$RUN_DIR/sqlserver.json" \
    > "$RUN_DIR/logs/sqlserver.log" 2>&1 &
  pids+=($!)
  wait_port "$SQL_PORT" "SQL Server stand-in"
fi

/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN_DIR/mailbox" \
  > "$RUN_DIR/logs/smtp.log" 2>&1 &
pids+=($!)

fastcgi-mono-server4 "/applications=/:$SITE" "/socket=tcp:127.0.0.1:$FCGI_PORT" \
  > "$RUN_DIR/logs/fastcgi.log" 2>&1 &
pids+=($!)

cat > "$RUN_DIR/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN_DIR/nginx/nginx.pid;
error_log $RUN_DIR/logs/nginx-error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $RUN_DIR/nginx/body;
  fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
  proxy_temp_path $RUN_DIR/nginx/proxy;
  uwsgi_temp_path $RUN_DIR/nginx/uwsgi;
  scgi_temp_path $RUN_DIR/nginx/scgi;
  client_max_body_size 20m;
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
nginx -c "$RUN_DIR/nginx/nginx.conf" -p "$RUN_DIR/nginx" &
pids+=($!)
wait_port "$FCGI_PORT" "fastcgi-mono-server4"
wait_port "$PORT" "nginx"
echo "Selvavex.MVC is on http://127.0.0.1:$PORT/"
wait
