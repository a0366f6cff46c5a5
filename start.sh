#!/usr/bin/env bash
# Starts the site: PostgreSQL with the seed data, fastcgi-mono-server4 behind nginx on 127.0.0.1.
# "./start.sh stop" stops both servers. Settings come from site.conf.
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
. "$top/site.conf"
site=$top/site
mkdir -p "$RUN_DIR"
exec 9>"$RUN_DIR/start.lock"
flock 9 # one start or stop at a time

stop() {
	for f in "$RUN_DIR/nginx.pid" "$RUN_DIR/fastcgi.pid"; do
		[ -f "$f" ] || continue
		pid=$(cat "$f")
		if kill "$pid" 2>/dev/null; then
			for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
			kill -9 "$pid" 2>/dev/null || true
		fi
		rm -f "$f"
	done
}
stop
[ "${1:-}" = stop ] && exit 0

pg_ctlcluster 15 main start >/dev/null 2>&1 9>&- || pg_ctlcluster 15 main status >/dev/null
(cd / && runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -v u="$DB_USER" -v p="$DB_PASSWORD" -v d="$DB_NAME") <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'u', :'p') WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'u') \gexec
SELECT format('CREATE DATABASE %I OWNER %I', :'d', :'u') WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = :'d') \gexec
SQL
PGPASSWORD=$DB_PASSWORD psql -q -h "$PGHOST" -p "$PGPORT" -U "$DB_USER" "$DB_NAME" -v ON_ERROR_STOP=1 -f "$top/stubs/Compass2000Server/seed.sql" >/dev/null

dotnet build "$top/Webserver.csproj" -nologo -v q "-clp:ErrorsOnly;NoSummary"
mkdir -p "$site/temp" "$WORK_DIR"
rm -rf "$WORK_DIR/documents" && cp -R "$top/stubs/Compass2000Server/documents" "$WORK_DIR/documents" # the seed records' files (the stand-in's container)
WEBSERVER_WORK=$WORK_DIR setsid fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$FASTCGI_PORT \
	</dev/null >"$RUN_DIR/fastcgi.log" 2>&1 9>&- &
fcgi=$!
echo $fcgi >"$RUN_DIR/fastcgi.pid"

cat >"$RUN_DIR/nginx.conf" <<CONF
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/error.log;
events {}
http {
	access_log $RUN_DIR/access.log;
	client_body_temp_path $RUN_DIR/body;
	fastcgi_temp_path $RUN_DIR/fastcgi;
	proxy_temp_path $RUN_DIR/proxy;
	scgi_temp_path $RUN_DIR/scgi;
	uwsgi_temp_path $RUN_DIR/uwsgi;
	client_max_body_size 100m;
	server {
		listen 127.0.0.1:$HTTP_PORT;
		root $site;
		location / {
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
			fastcgi_read_timeout 600s;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
CONF
nginx -p "$RUN_DIR" -e "$RUN_DIR/error.log" -c "$RUN_DIR/nginx.conf" </dev/null >>"$RUN_DIR/error.log" 2>&1 9>&-

url=http://127.0.0.1:$HTTP_PORT/Login.aspx
for i in $(seq 180); do
	kill -0 $fcgi 2>/dev/null || break
	code=$(curl -s -o /dev/null -m 170 -w '%{http_code}' "$url" || true)
	case $code in 000|502|504) sleep 1 ;; *) echo "site running at $url (HTTP $code)"; exit 0 ;; esac
done
echo "site did not answer at $url; see $RUN_DIR/fastcgi.log" >&2
exit 1
