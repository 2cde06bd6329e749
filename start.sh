#!/usr/bin/env bash
# Starts the service on http://127.0.0.1:8080: the stand-ins, fastcgi-mono-server4 on 127.0.0.1:9000 and nginx.
set -e
cd "$(dirname "$0")"
bash stubs/start.sh
dotnet build src/API.ConsultaIdentidad
RUC_API_URL=http://127.0.0.1:8081/api/beta/ruc setsid fastcgi-mono-server4 /applications=/:$PWD/src/API.ConsultaIdentidad \
    /socket=tcp:127.0.0.1:9000 > /tmp/fastcgi-mono-server4.log 2>&1 < /dev/null &
mkdir -p /tmp/nginx
nginx -c "$PWD/nginx.conf" -p /tmp/nginx
