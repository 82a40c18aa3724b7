#!/usr/bin/env python3
# Stand-in licence server for VertiRec. Listens on 127.0.0.1 (port from argv[1], default 8765),
# prints each activation request's key and hwid, and refuses every one: HTTP 200 with
# {"ok": false, "message": ...}. It never answers ok, so the licence check stays in force.
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        request = json.loads(self.rfile.read(length) or b"{}")
        print(f"key={request.get('key')!r} hwid={request.get('hwid')!r}", flush=True)
        reply = json.dumps({"ok": False, "message": "Licence refused by the stand-in server."}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
HTTPServer(("127.0.0.1", port), Handler).serve_forever()
