#!/usr/bin/env python3
"""Stand-in for the two licensing servers that the code calls and that can't be had:
http://licensing.example/remoteChecker.php (licence and update check of LicensingSystem)
and http://customerapi.licensing.example/api/ (islicensevalid, issaleopen, registersoftware
of BridaRex). Callers reach it as their HTTP proxy, so it reads the whole address from the
request line. As a licence server's stand-in it always refuses.
Usage: licensing.py PORT LATEST_VERSION, e.g. licensing.py 8099 2.1.0"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

LATEST = [int(part) for part in sys.argv[2].split('.')]


class Handler(BaseHTTPRequestHandler):
    def log_message(self, format, *args):
        pass

    def answer(self, text):
        body = text.encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        query = {k: v[0] for k, v in parse_qs(urlsplit(self.path).query, keep_blank_values=True).items()}
        print('GET', self.path, query, flush=True)
        if 'versionMajor' in query:
            asked = [int(query[k] or 0) for k in ('versionMajor', 'versionMinor', 'buildNumber')]
            if asked < LATEST:
                version = '.'.join(map(str, LATEST))
                self.answer('true\nhttp://licensing.example/download/%s\nVersion %s is available.\n' % (version, version))
            else:
                self.answer('false\n\n\n')
        else:
            # user exists, expired, licences left: a user who isn't registered
            self.answer('false\nfalse\nfalse\n')

    def do_POST(self):
        length = int(self.headers.get('Content-Length', 0))
        fields = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode(), keep_blank_values=True).items()}
        print('POST', self.path, fields, flush=True)
        self.answer('false')


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
