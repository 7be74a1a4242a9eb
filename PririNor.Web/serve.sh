#!/bin/sh
# Serves the web app on http://127.0.0.1:$PORT (default 8090). Debian's xsp4 (4.2) cannot start on
# Mono 6.8 (it needs the Mono.Security TLS classes that Mono 6 removed), so the site runs in
# fastcgi-mono-server4 (the same XSP 4.2 hosting, without its TLS) behind nginx.
# Needs: apt-get install -y mono-fastcgi-server4 nginx-light; the project built (bin/ filled).
set -e
cd "$(dirname "$0")"
root=$(pwd)
port=${PORT:-8090}
fcgi=${FCGI_PORT:-9090}
run=${RUN_DIR:-/tmp/pririnor-web}
mkdir -p "$run"
cat > "$run/nginx.conf" <<EOF
pid $run/nginx.pid;
error_log $run/error.log;
daemon off;
events {}
http {
  access_log $run/access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$port;
    root $root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 600s;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
EOF
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fcgi /loglevels=Standard > "$run/fastcgi.log" 2>&1 &
fcgi_pid=$!
trap 'kill $fcgi_pid 2>/dev/null' EXIT INT TERM
nginx -c "$run/nginx.conf"
