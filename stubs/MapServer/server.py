# Stand-in for the map server (GeoServer WMS) and the municipality's web files: answers WMS GetMap with a blank PNG
# of the requested size, and a "?cartilla=NAME" query on a folder of files/ with NAME.xml in it.
import os, struct, sys, zlib
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qsl, unquote

FILES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "files")

def png(w, h):
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    rows = b"".join(b"\0" + b"\xff" * (3 * w) for _ in range(h))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        q = {k.upper(): v for k, v in parse_qsl(url.query)}
        if url.path.lower().endswith("/wms") and q.get("REQUEST", "").lower() == "getmap":
            body, kind = png(int(q.get("WIDTH", 256)), int(q.get("HEIGHT", 256))), "image/png"
        else:
            path = os.path.join(FILES, unquote(url.path).strip("/"), os.path.basename(q.get("CARTILLA", "")) + ".xml")
            if ".." in path or not os.path.isfile(path):
                return self.send_error(404)
            with open(path, "rb") as f:
                body, kind = f.read(), "text/xml"
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 18080), Handler).serve_forever()
