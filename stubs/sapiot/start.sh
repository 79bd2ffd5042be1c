#!/usr/bin/env bash
# Stand-in for the cloud IoT service, on this machine: makes a test PKI (CA, server certificate for
# localhost, device certificate as PKCS#12 and as PEM with an encrypted key, both under one secret),
# trusts the CA, starts mosquitto (MQTT over TLS 1.2 on 127.0.0.1:8883, client certificate required)
# and gateway.py (HTTPS on 127.0.0.1:443, and the measures/ack relay), then prints the provider's
# option strings. Needs root; safe to run twice.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/run"
mkdir -p "$run"
cd "$run"

if [ ! -f device.pem ]; then
  openssl rand -hex 12 > secret
  secret=$(cat secret)
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=IoT service stand-in CA $(openssl rand -hex 4)" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=localhost" 2>/dev/null
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 3650 \
    -extfile <(printf 'subjectAltName=DNS:localhost,IP:127.0.0.1') 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout device.key -out device.csr -subj "/CN=device" 2>/dev/null
  openssl x509 -req -in device.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out device.crt -days 3650 2>/dev/null
  openssl pkcs12 -export -in device.crt -inkey device.key -out device.p12 -passout "pass:$secret" \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  openssl pkey -in device.key -aes256 -passout "pass:$secret" | cat device.crt - > device.pem
fi
secret=$(cat secret)
cp ca.crt /usr/local/share/ca-certificates/iot-service-stand-in.crt
update-ca-certificates >/dev/null 2>&1

# The gateway runs in a process group of its own, with its mosquitto_sub.
[ -f gateway.pid ] && kill -- "-$(cat gateway.pid)" 2>/dev/null || true
[ -f mosquitto.pid ] && kill "$(cat mosquitto.pid)" 2>/dev/null || true
sleep 0.5

cat > mosquitto.conf <<CONF
user root
pid_file $run/mosquitto.pid
log_dest file $run/mosquitto.log
listener 8883 127.0.0.1
cafile $run/ca.crt
certfile $run/server.crt
keyfile $run/server.key
require_certificate true
tls_version tlsv1.2
allow_anonymous true
CONF
mosquitto -c mosquitto.conf -d 2>>mosquitto.log

wait_port() {
  for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.2
  done
  echo "port $1 did not open" >&2
  return 1
}
wait_port 8883
setsid python3 "$here/gateway.py" "$run" > gateway.log 2>&1 &
echo $! > gateway.pid
wait_port 443

# The relay is ready once a probe measure comes back recorded.
for _ in $(seq 50); do
  mosquitto_pub -h localhost -p 8883 --cafile ca.crt --cert server.crt --key server.key \
    -t measures/start-probe -m '"probe"' 2>/dev/null || true
  grep -q '"start-probe"' measures.jsonl 2>/dev/null && break
  sleep 0.2
done
grep -q '"start-probe"' measures.jsonl || { echo "the measures relay did not start" >&2; exit 1; }

echo "MQTT:  AlternateID=device1,Hostname=localhost,SecretKey=$secret,Certificate=$run/device.p12"
echo "HTTPS: AlternateID=device1,Hostname=localhost,SecretKey=$secret,Certificate=$run/device.pem,Protocol=2"
