#!/usr/bin/env python3
"""Stand-in for the public lobby listing web service (lobbylist.example), which can't be had here.

A lobby server started with /public POSTs its UDP port to /lobbyadd.php, and again every few
minutes; the listing records the sender's address with that port. The game's lobby selection GETs
/lobbylist.php and gets one live lobby a line, as "address:port", newest first. A lobby that has
not posted for ten minutes is dropped.

Runs point the host name at this machine with a hosts-file line "127.0.0.1 lobbylist.example".
Usage: python3 stubs/lobbylist.py [port]   (default 80)
"""
import sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LIFETIME = 600.0
lobbies = {}          # (address, port) -> time of the last post
lock = threading.Lock()

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path.split('?')[0] != '/lobbyadd.php':
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('ascii', 'replace').strip()
        if not body.isdigit() or not 0 < int(body) < 65536:
            return self.send_error(400, 'the body must be a port number')
        with lock:
            lobbies[(self.client_address[0], int(body))] = time.time()
        self.answer('added\n')

    def do_GET(self):
        if self.path.split('?')[0] != '/lobbylist.php':
            return self.send_error(404)
        now = time.time()
        with lock:
            for key in [k for k, t in lobbies.items() if now - t > LIFETIME]:
                del lobbies[key]
            live = sorted(lobbies, key=lobbies.get, reverse=True)
        self.answer(''.join('%s:%d\n' % k for k in live))

    def answer(self, text):
        data = text.encode('ascii')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 80
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
