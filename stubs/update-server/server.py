#!/usr/bin/env python3
"""Stand-in for the update server setup-updates.example. Serves the files of FOLDER on
127.0.0.1:PORT by the last segment of the requested path, also when asked in proxy form
(GET http://setup-updates.example/...), so that the program reaches it through
http_proxy=http://127.0.0.1:PORT. Usage: server.py PORT FOLDER"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

TYPES = {".xml": "text/xml", ".txt": "text/plain"}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        name = self.path.split("?")[0].rsplit("/", 1)[-1]
        path = os.path.join(sys.argv[2], name)
        if not name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Type", TYPES.get(os.path.splitext(name)[1], "application/octet-stream"))
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
