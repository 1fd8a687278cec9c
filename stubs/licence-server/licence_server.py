#!/usr/bin/env python3
"""Stand-in for the licence server that Once.UserBase.Manager talks to (the real one can't be had).

A small HTTP server on 127.0.0.1 that answers the Manager's requests the way the real server
answers a request it refuses: an error status and JSON {"message": "..."}. It ALWAYS refuses:
it knows no licence token, issues no licence and has no autocam worker. It holds no key.

    POST /v1/licence/download    (multipart LicenceToken, MachineId; header api-key)
    POST /v1/licence/deactivate  (multipart LicenceToken; header api-key)
    GET  /v1/autocam/worker?licenceId=...&machineId=...  (headers api-key, machine-id)

Usage: python3 licence_server.py [--port N]   (N = 0, the default, picks a free port)
Prints "listening on http://127.0.0.1:PORT" as its first line, then serves until killed.
"""
import argparse
import json
import sys
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs


def form_fields(content_type, body):
    """Names and values of a multipart/form-data body."""
    if not content_type or not content_type.startswith("multipart/form-data"):
        return {}
    msg = BytesParser(policy=HTTP).parsebytes(
        b"Content-Type: " + content_type.encode() + b"\r\n\r\n" + body)
    fields = {}
    for part in msg.iter_parts():
        name = part.get_param("name", header="content-disposition")
        if name:
            fields[name] = part.get_payload(decode=True).decode("utf-8", "replace")
    return fields


class Handler(BaseHTTPRequestHandler):
    def refuse(self, status, message):
        data = json.dumps({"message": message}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_request(self, method):
        url = urlsplit(self.path)
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        if not url.path.startswith(("/v1/licence/", "/v1/autocam/")):
            return self.refuse(404, "Not found")
        if not self.headers.get("api-key"):
            return self.refuse(401, "Missing api-key")
        if url.path in ("/v1/licence/download", "/v1/licence/deactivate") and method == "POST":
            token = form_fields(self.headers.get("Content-Type"), body).get("LicenceToken")
            if not token:
                return self.refuse(400, "LicenceToken missing")
            return self.refuse(404, "Licence token not found")
        if url.path == "/v1/autocam/worker" and method == "GET":
            if not parse_qs(url.query).get("licenceId", [""])[0]:
                return self.refuse(400, "licenceId missing")
            return self.refuse(404, "No autocam worker for this licence")
        return self.refuse(405, "Method not allowed")

    def do_GET(self):
        self.handle_request("GET")

    def do_POST(self):
        self.handle_request("POST")

    def log_message(self, fmt, *args):
        sys.stderr.write("licence-server: " + (fmt % args) + "\n")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"listening on http://127.0.0.1:{server.server_address[1]}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
