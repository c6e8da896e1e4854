#!/usr/bin/env python3
"""Stand-in for the print server: logs each POST /computer; POST /getjobs/<hash> queues its JSON body as a job,
GET /getjobs/<hash> answers the oldest queued job (200) or 204."""
import collections, http.server

jobs = collections.defaultdict(collections.deque)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"]))
        if self.path == "/computer":
            print("computer:", body.decode(), flush=True)
        else:
            jobs[self.path].append(body)
        self.send_response(200)
        self.end_headers()

    def do_GET(self):
        body = jobs[self.path].popleft() if jobs[self.path] else b""
        self.send_response(200 if body else 204)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


http.server.ThreadingHTTPServer(("localhost", 8080), Handler).serve_forever()
