#!/bin/bash
# Starts the service: fastcgi-mono-server4 on the web root, nginx in front on 127.0.0.1:port.
# Usage: ./run.sh [web-root] [port]    (defaults: src 8080)
set -e
root=$(realpath "${1:-src}")
port=${2:-8080}
tmp=$(mktemp -d)
chmod 755 "$tmp"

stop() {
    trap - EXIT INT TERM
    kill $nginx $mono 2>/dev/null || true
    wait $nginx $mono 2>/dev/null || true
    rm -rf "$tmp"
}
trap stop EXIT INT TERM

MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$root" --socket=unix --filename="$tmp/fcgi.sock" &
mono=$!
until [ -S "$tmp/fcgi.sock" ]; do kill -0 $mono; sleep 0.2; done
# nginx's workers do not run as root: let them reach the socket.
chmod 666 "$tmp/fcgi.sock"

cat > "$tmp/nginx.conf" <<CONF
pid $tmp/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $tmp/body;
    fastcgi_temp_path $tmp/fastcgi;
    proxy_temp_path $tmp/proxy;
    uwsgi_temp_path $tmp/uwsgi;
    scgi_temp_path $tmp/scgi;
    server {
        listen 127.0.0.1:$port;
        root $root;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass unix:$tmp/fcgi.sock;
        }
    }
}
CONF
nginx -e stderr -c "$tmp/nginx.conf" -g 'daemon off;' &
nginx=$!
echo "AldeRo: http://127.0.0.1:$port/AldeRoService.svc/Ping"
wait $nginx
