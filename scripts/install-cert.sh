#!/usr/bin/env bash
# One-time step: a self-signed TLS certificate for *.fiche-server.example, with its private key,
# in the current user's "My" store (Mono's certmgr), where the server's WebSocket listener finds it.
# Also leaves fiche-server.pfx (password "fiche") and fiche-server.pem in the folder given (default: ~/.fiche-cert).
set -eu
dir=${1:-$HOME/.fiche-cert}
mkdir -p "$dir"
if [ -f "$dir/fiche-server.pfx" ] && certmgr -list -c My 2>/dev/null | grep -q "CN=\*.fiche-server.example"; then
  echo "certificate for *.fiche-server.example already in the user's store"
  exit 0
fi
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/fiche-server.key" -out "$dir/fiche-server.crt" \
  -days 825 -subj "/CN=*.fiche-server.example" 2>/dev/null
cat "$dir/fiche-server.key" "$dir/fiche-server.crt" > "$dir/fiche-server.pem"
# Mono reads PKCS#12 files with the older 3DES/SHA-1 protection.
openssl pkcs12 -export -out "$dir/fiche-server.pfx" -inkey "$dir/fiche-server.key" -in "$dir/fiche-server.crt" \
  -passout pass:fiche -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c My "$dir/fiche-server.crt" >/dev/null
certmgr -importKey -c -p fiche My "$dir/fiche-server.pfx" >/dev/null
echo "installed: *.fiche-server.example in the user's My store; files in $dir"
