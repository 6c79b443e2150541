#!/usr/bin/env python3
"""Stand-in for the game's web site (www.game-site.example), which can't be had here.

After the main menu opens, the game GETs /version.txt: its first line is the latest version, then
"os: installer URL" lines (os being Windows, Linux or MacOSX) and a "default: installer URL" line.
A first line other than the game's own version shows the new-version message. The stand-in serves
the version file given on its command line, read afresh on each request.

The error box's Report button POSTs /ereport.php: the contact, the description, the error's trace
and the game's extra info (its OS and version), as plain text. The stand-in appends each report to
the report file given on its command line and answers a short acknowledgement naming what it got,
which the error box shows.

Runs point the host name at this machine with a hosts-file line such as
"127.0.0.2 www.game-site.example" (another loopback address than stubs/lobbylist.py's).
Usage: python3 stubs/gamesite.py VERSIONFILE REPORTFILE [address [port]]   (default 127.0.0.2 80)
"""
import sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

lock = threading.Lock()

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path.split('?')[0] != '/version.txt':
            return self.send_error(404)
        with open(version_file, encoding='utf-8') as f:
            self.answer(f.read())

    def do_POST(self):
        if self.path.split('?')[0] != '/ereport.php':
            return self.send_error(404)
        report = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8', 'replace')
        stamp = time.strftime('%Y-%m-%d %H:%M:%S')
        with lock, open(report_file, 'a', encoding='utf-8') as f:
            f.write('=== report from %s at %s ===\n%s\n\n' % (self.client_address[0], stamp, report))
        contact = report.split('\n', 1)[0].strip() or 'no contact given'
        self.answer('Report received at %s (%d lines, contact: %s). Thank you.\n'
                    % (stamp, len(report.splitlines()), contact))

    def answer(self, text):
        data = text.encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

if __name__ == '__main__':
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    version_file, report_file = sys.argv[1], sys.argv[2]
    address = sys.argv[3] if len(sys.argv) > 3 else '127.0.0.2'
    port = int(sys.argv[4]) if len(sys.argv) > 4 else 80
    ThreadingHTTPServer((address, port), Handler).serve_forever()
