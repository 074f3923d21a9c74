#!/usr/bin/env bash
# 启动程序：SQL Server 替身（stubs/SqlServerStandIn）、fastcgi-mono-server4 和 nginx，地址 http://127.0.0.1:8080/
# 先用 README 的构建命令构建。Ctrl+C 或 SIGTERM 停止全部进程。
set -eu
top=$(cd "$(dirname "$0")" && pwd)
run=/tmp/agvwebapi
mkdir -p "$run/nginx"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

dotnet "$top/stubs/SqlServerStandIn/bin/SqlServerStandIn.dll" "$top/src/sql/schema.sql" 1433 &
fastcgi-mono-server4 /applications=/:"$top/src/" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/nginx/body;
    fastcgi_temp_path $run/nginx/fastcgi;
    proxy_temp_path $run/nginx/proxy;
    uwsgi_temp_path $run/nginx/uwsgi;
    scgi_temp_path $run/nginx/scgi;
    server {
        listen 127.0.0.1:8080;
        root $top/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" &
echo "http://127.0.0.1:8080/"
wait
