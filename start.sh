#!/bin/bash
# Builds and starts the BlackBox sub-site on 127.0.0.1: the SQL Server stand-in (stubs/SqlServer) with db/schema.sql
# and the T-SQL data scripts given as arguments, fastcgi-mono-server4, and nginx in front of it. Ctrl-C stops all three.
# Usage: [PORT=8080] ./start.sh [data.sql ...]
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
dotnet build -nologo -v q src/Site.csproj
dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
mono stubs/SqlServer/bin/SqlServer.exe 11433 db/schema.sql "$@" &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$((PORT + 1)) &
cat > "$run/nginx.conf" <<CONF
daemon off;
user root;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy;
    scgi_temp_path $run/scgi; uwsgi_temp_path $run/uwsgi;
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/src;
        location / {
            fastcgi_pass 127.0.0.1:$((PORT + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -p "$run" -c "$run/nginx.conf" &
echo "BlackBox sub-site: http://127.0.0.1:$PORT/BlackBox.aspx"
wait
