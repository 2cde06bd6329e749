#!/usr/bin/env bash
# Starts the stand-ins that are not up yet (SQL Server on 127.0.0.1:1433, the RUC service on 127.0.0.1:8081)
# and points modConexion's host VM16745AD at this machine.
cd "$(dirname "$0")"
grep -q ' VM16745AD$' /etc/hosts || echo '127.0.0.1 VM16745AD' >> /etc/hosts
arriba() { (exec 3<> "/dev/tcp/127.0.0.1/$1") 2> /dev/null; }
for servicio in SqlServer:1433 RucServicio:8081; do
    arriba "${servicio#*:}" || setsid dotnet run "${servicio%:*}.cs" > "/tmp/${servicio%:*}.log" 2>&1 < /dev/null &
done
for puerto in 1433 8081; do
    for intento in $(seq 300); do arriba $puerto && continue 2; sleep 1; done
    echo "stand-in on port $puerto did not start: see /tmp/*.log" >&2; exit 1
done
