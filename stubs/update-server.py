#!/usr/bin/env python3
"""Stand-in for the W update server that W2300AutoUpdate asks (src/W2300AutoUpdate.cs).

It serves, on 127.0.0.1 only, the update feed /feed.json and the package /ww.zip that it makes
from its input: a folder is zipped as it is (it should hold W-Update.ps1, the installer the feed
names), a ready .zip file is served unchanged. Point the program at it with the setting
W2300_UPDATE_FEED=http://127.0.0.1:PORT/feed.json. Prints "READY <feed address>" once listening.

    python3 stubs/update-server.py INPUT --version 7.10.2600.0 [--display 2.0.1-R1] [--port 8765]
"""
import argparse, hashlib, io, json, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument("input", help="folder to zip, or a .zip file")
parser.add_argument("--version", required=True, help="offered version, e.g. 7.10.2600.0")
parser.add_argument("--display", help="version text shown to the user (default: --version)")
parser.add_argument("--installer", default="W-Update.ps1", help="installer entry inside the package")
parser.add_argument("--port", type=int, default=0, help="port on 127.0.0.1 (0 = any free port)")
args = parser.parse_args()

if os.path.isdir(args.input):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
        for folder, _, files in os.walk(args.input):
            for name in sorted(files):
                path = os.path.join(folder, name)
                archive.write(path, os.path.relpath(path, args.input).replace(os.sep, "/"))
    package = buffer.getvalue()
else:
    with open(args.input, "rb") as handle:
        package = handle.read()

feed = json.dumps({
    "version": args.version,
    "displayVersion": args.display or args.version,
    "package": "ww.zip",
    "size": len(package),
    "sha256": hashlib.sha256(package).hexdigest(),
    "installer": args.installer,
}).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body, kind = {"/feed.json": (feed, "application/json"), "/ww.zip": (package, "application/zip")}.get(self.path, (None, None))
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *values):
        sys.stderr.write("update-server: " + (fmt % values) + "\n")


server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
print("READY http://127.0.0.1:%d/feed.json" % server.server_address[1], flush=True)
try:
    server.serve_forever()
except KeyboardInterrupt:
    pass
