#!/usr/bin/env python3
# Stands in for the web server that publishes the sideload (non-store) Android build: it serves the
# version file (android/setup.ver) and the package (android/package.apk) that the update check in
# 003 MainActivity reads, from this machine on 127.0.0.1. Point the game at it with
#   PATHOS_UPDATE_ADDRESS=http://127.0.0.1:<port>/
# Usage: python3 server.py [--port 8765] [--version 1.0.0]
import argparse
import http.server

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8765)
parser.add_argument("--version", default="1.0.0", help="the version the file announces")
options = parser.parse_args()

files = {
    "/android/setup.ver": (options.version + "\n").encode(),
    "/android/package.apk": b"placeholder package " + options.version.encode(),
}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        body = files.get(self.path)
        self.send_response(200 if body is not None else 404)
        self.send_header("Content-Length", str(len(body or b"")))
        self.end_headers()
        self.wfile.write(body or b"")


print(f"serving version {options.version} on http://127.0.0.1:{options.port}/", flush=True)
http.server.HTTPServer(("127.0.0.1", options.port), Handler).serve_forever()
