#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a fresh database, runs the tests, then ends it.
set -e
cd "$(dirname "$0")/.."
dotnet build Security.sln
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$data/DorteLix.db" DaldaVio/sql/DorteLix.sql &
pid=$!
# the vendor's web API stand-in: serves the mail template (its host name points at 127.0.0.1 in /etc/hosts)
python3 -m http.server 80 --bind 127.0.0.1 --directory DaldaVio/web > /dev/null 2>&1 &
web=$!
# the mail server stand-in, with a certificate for 127.0.0.1 that Mono trusts; the tests read its folder
certs="$HOME/.config/DorteLix"
if [ ! -f "$certs/cert.pem" ]; then
    mkdir -p "$certs"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1" \
        -keyout "$certs/key.pem" -out "$certs/cert.pem" 2> /dev/null
fi
# twice: where the store held another certificate of this name, the first leaves none in Mono's BTLS store
cert-sync --quiet --user "$certs/cert.pem"
cert-sync --quiet --user "$certs/cert.pem"
export DORTELIX_MAIL="$data/mail"
/usr/bin/python3 stubs/Smtp/smtp_server.py 2525 care@vault-vendor.example DorteLixMail "$DORTELIX_MAIL" "$certs/cert.pem" "$certs/key.pem" &
mail=$!
trap 'kill $pid $web $mail' EXIT
for port in 14330 2525; do
    for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
dotnet test Security.sln --no-build
