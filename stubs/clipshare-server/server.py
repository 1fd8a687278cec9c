#!/usr/bin/env python3
"""Stand-in for the clip share server that 007's ClipShare talks to (the real one can't be had here).

Python standard library only. Usage: server.py PORT API_KEY DIR  (listens on 127.0.0.1:PORT, 0 for any free port,
prints "Serving on http://127.0.0.1:PORT" once it listens, keeps files in DIR)
  GET  /upload               with header API-KEY: API_KEY -> a new token as plain text (401 for another key)
  POST /upload/{token}       multipart field "file": the whole clip
  POST /upload-chunk/{token} multipart field "chunk", file name "{name}.part{n}": one piece, joined in order of n
  GET  /download/{token}     the clip (the whole file, or the pieces joined)
"""
import email.parser
import email.policy
import os
import re
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, API_KEY, DIR = int(sys.argv[1]), sys.argv[2], sys.argv[3]
TOKEN = re.compile(r"^[0-9a-f]{32}$")


def parts(handler):
    """The multipart/form-data body as a list of (field name, file name, bytes)."""
    length = int(handler.headers.get("Content-Length", "0"))
    body = handler.rfile.read(length)
    head = f"Content-Type: {handler.headers.get('Content-Type', '')}\r\n\r\n".encode()
    msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head + body)
    if not msg.is_multipart():
        return []
    return [(p.get_param("name", header="content-disposition"), p.get_filename(), p.get_payload(decode=True))
            for p in msg.iter_parts()]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep-alive, as the client expects

    def reply(self, code, data=b"", ctype="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def token_dir(self, token):
        path = os.path.join(DIR, token)
        return path if TOKEN.match(token) and os.path.isdir(path) else None

    def do_GET(self):
        if self.path == "/upload":
            if self.headers.get("API-KEY") != API_KEY:
                return self.reply(401, b"wrong api key")
            token = uuid.uuid4().hex
            os.makedirs(os.path.join(DIR, token))
            return self.reply(200, token.encode())
        m = re.match(r"^/download/([^/]+)$", self.path)
        folder = self.token_dir(m.group(1)) if m else None
        if folder is None:
            return self.reply(404, b"not found")
        whole = os.path.join(folder, "file")
        if os.path.exists(whole):
            names = ["file"]
        else:
            names = sorted((n for n in os.listdir(folder) if n.startswith("part")), key=lambda n: int(n[4:]))
            if not names:
                return self.reply(404, b"nothing uploaded")
        data = b"".join(open(os.path.join(folder, n), "rb").read() for n in names)
        return self.reply(200, data, "video/mp4")

    def do_POST(self):
        m = re.match(r"^/(upload|upload-chunk)/([^/]+)$", self.path)
        folder = self.token_dir(m.group(2)) if m else None
        if folder is None:
            self.rfile.read(int(self.headers.get("Content-Length", "0")))  # keep the connection usable
            return self.reply(404, b"unknown token")
        if m.group(1) == "upload":
            found = [data for name, _, data in parts(self) if name == "file"]
            if not found:
                return self.reply(400, b"no file field")
            target = "file"
        else:
            found = [(fn, data) for name, fn, data in parts(self) if name == "chunk"]
            n = re.search(r"\.part(\d+)$", found[0][0] or "") if found else None
            if n is None:
                return self.reply(400, b"no chunk field named *.partN")
            target, found = "part" + n.group(1), [found[0][1]]
        with open(os.path.join(folder, target), "wb") as f:
            f.write(found[0])
        return self.reply(200, b"ok")

    def log_message(self, *args):
        pass


server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
print(f"Serving on http://127.0.0.1:{server.server_address[1]}", flush=True)
server.serve_forever()
