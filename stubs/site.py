# Stand-in for the wallpaper site, reached by the program as its HTTP proxy (http_proxy=http://127.0.0.1:PORT).
# It answers a GET of a listing page, /wallpaper/downloads/date/widescreen/<W>x<H>/index<N>.html, from the
# small catalogue below, newest first and a few to a page; any other path, or a page past the last, is a 404.
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

CATALOGUE = [  # (id, file, title), newest first
    ("0905", "harbour_dawn", "Harbour at Dawn"),
    ("0904", "pine_ridge", "Pine Ridge"),
    ("0903", "salt_flats", "Salt Flats"),
    ("0902", "city_rain", "City in the Rain"),
    ("0901", "glacier_bay", "Glacier Bay"),
]
PER_PAGE = 2
LISTING = re.compile(r"/wallpaper/downloads/date/widescreen/(\d+x\d+)/index(\d+)\.html")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        match = LISTING.fullmatch(urlsplit(self.path).path)
        first = (int(match.group(2)) - 1) * PER_PAGE if match else -1
        if first < 0 or first >= len(CATALOGUE):
            self.send_error(404)
            return
        size = match.group(1)
        lines = ["<html><body>"]
        for wallpaper_id, name, title in CATALOGUE[first:first + PER_PAGE]:
            lines.append("<h1>%s</h1>" % title)
            lines.append('<a href="wallpaper/%s/%s_%s.jpg"><img src="/img/download.png" alt="" '
                         'align="center" width="77" height="27" /></a>' % (wallpaper_id, name, size))
        lines.append("</body></html>")
        body = "\r\n".join(lines).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
