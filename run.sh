#!/usr/bin/env bash
# Installs what is missing, starts MariaDB, builds, and serves src/ on http://127.0.0.1:8089/.
# bash run.sh: serve until Ctrl-C.  bash run.sh test: serve, run the tests, stop.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx-light mariadb-server curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
started=""
trap 'nginx -p "$PWD/" -c nginx.conf -s stop; kill $(jobs -p); [ -z "$started" ] || service mariadb stop' EXIT
mysqladmin ping >/dev/null 2>&1 || { service mariadb start; started=1; }
if ! mysql -e "USE quasalia" 2>/dev/null; then
    mysql -e "CREATE DATABASE quasalia CHARACTER SET utf8mb4;
        CREATE USER IF NOT EXISTS 'quasalia'@'localhost' IDENTIFIED BY 'quasalia';
        GRANT ALL ON quasalia.* TO 'quasalia'@'localhost';"
    mysql quasalia < db/schema.sql
    mysql quasalia < db/seed.sql
fi

dotnet build QuasaLia/QuasaLia.csproj
dotnet build stubs/Bingo.Infrastructure/Bingo.Infrastructure.csproj
mkdir -p run src/App_Data/Mail
fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9089 > run/fastcgi.log 2>&1 &
nginx -p "$PWD/" -c nginx.conf
# The first request compiles the site.
curl -sf -o /dev/null --retry 60 --retry-all-errors --retry-delay 2 http://127.0.0.1:8089/Login.aspx

if [ "${1:-}" = test ]; then
    dotnet test tests
else
    echo "Open http://127.0.0.1:8089/ProposalDetail.aspx?ProposalID=1 as editor / editor; Ctrl-C stops."
    wait
fi
