#!/usr/bin/env python3
"""Stand-in for a FreeDB/CDDB server (freedb.org is gone and this machine has no network).

Serves the CDDB protocol over HTTP at /~cddb/cddb.cgi on a loopback port, from xmcd entry files
kept as FOLDER/category/discid. "cddb query" answers 200 for one entry with the disc id, 210 with
the list for several, 211 with the list of inexact matches (same track count, disc length within
ten seconds, as the entry's "# Disc length:" comment gives it) and 202 for none; "cddb read" gives
210 and the entry, or 401.

    python3 stubs/cddb_server.py [--port 8880] [--dir stubs/cddb]
"""
import argparse
import os
import re
import urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer


def entries(folder):
    for category in sorted(os.listdir(folder)) if os.path.isdir(folder) else []:
        path = os.path.join(folder, category)
        for discid in sorted(os.listdir(path)) if os.path.isdir(path) else []:
            with open(os.path.join(path, discid), encoding="utf-8") as f:
                yield category, discid, f.read()


def field(text, name):
    found = re.search(r"^%s=(.*)$" % name, text, re.M)
    return found.group(1) if found else ""


def query(folder, args):
    discid, tracks, length = args[0].lower(), int(args[1]), int(args[-1])
    exact, inexact = [], []
    for category, entry_id, text in entries(folder):
        line = "%s %s %s" % (category, entry_id, field(text, "DTITLE"))
        disc_length = re.search(r"^#\s*Disc length:\s*(\d+)", text, re.M)
        if entry_id.lower() == discid:
            exact.append(line)
        elif (len(re.findall(r"^TTITLE\d+=", text, re.M)) == tracks and disc_length
              and abs(int(disc_length.group(1)) - length) <= 10):
            inexact.append(line)
    if len(exact) == 1:
        return "200 " + exact[0] + "\r\n"
    if exact:
        return "210 Found exact matches, list follows (until terminating `.')\r\n" + "\r\n".join(exact) + "\r\n.\r\n"
    if inexact:
        return "211 Found inexact matches, list follows (until terminating `.')\r\n" + "\r\n".join(inexact) + "\r\n.\r\n"
    return "202 No match found\r\n"


def read(folder, category, discid):
    path = os.path.join(folder, category, discid)
    if not os.path.isfile(path):
        return "401 %s %s No such CD entry in database\r\n" % (category, discid)
    with open(path, encoding="utf-8") as f:
        text = f.read().replace("\r\n", "\n").rstrip("\n")
    return "210 %s %s CD database entry follows (until terminating `.')\r\n%s\r\n.\r\n" % (
        category, discid, text.replace("\n", "\r\n"))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        cmd = urllib.parse.parse_qs(url.query).get("cmd", [""])[0].split()
        if url.path != "/~cddb/cddb.cgi":
            self.send_error(404)
            return
        if cmd[:2] == ["cddb", "query"] and len(cmd) >= 5:
            body = query(self.server.folder, cmd[2:])
        elif cmd[:2] == ["cddb", "read"] and len(cmd) == 4:
            body = read(self.server.folder, cmd[2], cmd[3])
        else:
            body = "500 Unrecognized command\r\n"
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8880)
    parser.add_argument("--dir", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "cddb"))
    options = parser.parse_args()
    server = HTTPServer(("127.0.0.1", options.port), Handler)
    server.folder = options.dir
    server.serve_forever()
