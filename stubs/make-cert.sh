#!/usr/bin/env bash
# Makes the certificate of the HTTPS stand-ins (127.0.0.1, localhost) and has this machine trust it (root).
set -euo pipefail
dir=/etc/qrpay-stub
if [ ! -f "$dir/stub.pfx" ] || [ ! -f /usr/local/share/ca-certificates/qrpay-stub.crt ]; then
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
  -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -addext "basicConstraints=critical,CA:TRUE" \
  -keyout "$dir/stub.key" -out "$dir/stub.crt" 2>/dev/null
openssl pkcs12 -export -in "$dir/stub.crt" -inkey "$dir/stub.key" -out "$dir/stub.pfx" -passout pass:
cp "$dir/stub.crt" /usr/local/share/ca-certificates/qrpay-stub.crt
update-ca-certificates >/dev/null
fi
# Mono keeps a trust store of its own.
if command -v cert-sync >/dev/null; then cert-sync --quiet /etc/ssl/certs/ca-certificates.crt; fi
