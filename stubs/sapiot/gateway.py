"""Stand-in for the cloud IoT service's gateway, on this machine.

HTTPS on 127.0.0.1:443: GET /<label>/iot/core/api/v1/about answers 401 (it takes no credentials);
POST /iot/gateway/rest/measures/<id> needs a verified client certificate and a JSON body, records it
and answers 202. It also takes each MQTT measure on measures/<id> from mosquitto, records it and
publishes an acknowledgement built from it on ack/<id>. Records go to <run>/measures.jsonl.
Usage: gateway.py <run folder made by start.sh>
"""
import http.server
import json
import os
import re
import ssl
import subprocess
import sys
import threading

RUN = sys.argv[1]
lock = threading.Lock()


def path(name):
    return os.path.join(RUN, name)


def record(via, device, body):
    with lock, open(path('measures.jsonl'), 'a') as f:
        f.write(json.dumps({'via': via, 'id': device, 'body': body}) + '\n')


class Gateway(http.server.BaseHTTPRequestHandler):
    def reply(self, status):
        self.send_response(status)
        self.send_header('Content-Length', '0')
        self.end_headers()

    def do_GET(self):
        self.reply(401 if re.fullmatch(r'/[^/]+/iot/core/api/v1/about', self.path) else 404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8', 'replace')
        match = re.fullmatch(r'/iot/gateway/rest/measures/([^/]+)', self.path)
        if not match:
            return self.reply(404)
        if not self.connection.getpeercert():
            return self.reply(403)
        try:
            json.loads(body)
        except ValueError:
            return self.reply(400)
        record('https', match.group(1), body)
        self.reply(202)


def mqtt(tool, *args):
    return [tool, '-h', 'localhost', '-p', '8883', '--cafile', path('ca.crt'),
            '--cert', path('server.crt'), '--key', path('server.key'), *args]


def relay():
    sub = subprocess.Popen(mqtt('mosquitto_sub', '-q', '2', '-t', 'measures/+', '-F', '%t %x'),
                           stdout=subprocess.PIPE, text=True)
    for line in sub.stdout:
        topic, _, payload = line.rstrip('\n').partition(' ')
        body = bytes.fromhex(payload).decode('utf-8', 'replace')
        device = topic.split('/', 1)[1]
        record('mqtt', device, body)
        ack = json.dumps({'code': 202, 'topic': topic, 'measures': body})
        subprocess.run(mqtt('mosquitto_pub', '-q', '2', '-t', 'ack/' + device, '-m', ack))


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(path('server.crt'), path('server.key'))
context.load_verify_locations(path('ca.crt'))
context.verify_mode = ssl.CERT_OPTIONAL
server = http.server.ThreadingHTTPServer(('127.0.0.1', 443), Gateway)
server.socket = context.wrap_socket(server.socket, server_side=True)
threading.Thread(target=relay, daemon=True).start()
server.serve_forever()
