#!/usr/bin/env python3
# Stand-in for the update server named by the registry's GalrotroUpdateServer, which the update
# agent (stubs/FNCClient11Lib) calls. Python 3 standard library only; listens on 127.0.0.1 only.
#
#   python3 update_server.py PORT NOTIFICATIONS_FILE PROFILES_FILE
#
# NOTIFICATIONS_FILE: one notification a line, six tab-separated fields
#   product  version  language  id  status  text
# (language is the Windows language id, e.g. 1033; status "0" = pending). Empty lines and lines
# starting with # are skipped. The file is read at each request.
# PROFILES_FILE: each uploaded profile is appended, one value a line: product  group  name  value
#
# Requests (answered as the agent asks them):
#   GET  /                                                  "ok"
#   GET  /notifications?product=P&version=V&language=L      lines "id<TAB>status<TAB>text"
#   POST /profile?product=P   body lines "group<TAB>name<TAB>value"
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs

port, notifications_file, profiles_file = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Handler(BaseHTTPRequestHandler):
    def answer(self, text):
        body = text.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == "/":
            self.answer("ok")
        elif url.path == "/notifications":
            query = parse_qs(url.query)
            wanted = [query.get(k, [""])[0] for k in ("product", "version", "language")]
            lines = []
            with open(notifications_file, encoding="utf-8") as f:
                for line in f:
                    fields = line.rstrip("\r\n").split("\t")
                    if len(fields) == 6 and not fields[0].startswith("#") and fields[:3] == wanted:
                        lines.append("\t".join(fields[3:]) + "\n")
            self.answer("".join(lines))
        else:
            self.send_error(404)

    def do_POST(self):
        url = urlsplit(self.path)
        if url.path != "/profile":
            self.send_error(404)
            return
        product = parse_qs(url.query).get("product", [""])[0]
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        with open(profiles_file, "a", encoding="utf-8") as f:
            for line in body.splitlines():
                f.write(product + "\t" + line + "\n")
        self.answer("ok")


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
