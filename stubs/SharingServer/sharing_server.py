#!/usr/bin/env python3
"""Stand-in for the vendor's sharing server (the experience publishing service that
LandeRa.ExperienceClient talks to under <BaseUrl>/xp/v2) and for its CMS server (CmsHelper, under
<CMSServerUrl>, here /cms on the same port). A small working replacement for runs and tests on this
machine: it keeps what is uploaded on disk and serves it back. HTTP on 127.0.0.1 only.

    python3 sharing_server.py --port 0 --data DIR [--file-storage DIR] [--private-storage TYPE CONFIG]

--port 0 takes a free port; the first line on stdout is "LISTENING <port>".
--file-storage DIR: experiences are kept in a private File storage with that base directory (the
client writes there itself through StorageFactory); without it the server keeps them.
--private-storage TYPE CONFIG: the same with a private storage of any StorageFactory type and
configuration text.
Signed calls (key = MD5 in Base64 of key+deviceid+userid+licenseid+application+version, as the
client signs them) are checked against the key the composer signs that call with (KEYS).

Routes (those the client uses):
  POST /xp/v2/info/status?key=K                 configuration: the storages
  POST /xp/v2/<id>/cmd/open|manage?key=K        open a session (reader|writer), gives the storage
  POST /xp/v2/<id>/cmd/lock|dismiss|status|ping?key=K
  POST /xp/v2/<id>/cmd/completed|close?status=  end of session, the form is kept as the record
  GET|DELETE /xp/v2/<id>/<path>                 a file of the experience
  POST|PUT /xp/v2/<id>/<path>?type=T            a file as multipart/form-data; a "Chunk: n|last"
                                                header sends it in pieces
  GET|PUT /cms/dictionary/<id>, /cms/values/<id>  dictionary texts (PUT body: a JSON string)
  GET|PUT /cms/values/<id>/<key>                raw bytes of one value
Files: DATA/xp/<id>/<path>, records DATA/xp/<id>.json, CMS under DATA/cms/.
"""
import argparse
import base64
import hashlib
import json
import os
import sys
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

ARGS = None
# The key each signed call is signed with: the configuration with 046 TelveFenMCHelper.SECURITY_KEY,
# open/manage (and the status/ping of that session) with the key of StartupPanelVM's Open, lock and
# dismiss with the keys of StartupPanelVM's Lock and Dismiss.
KEYS = {"configuration": "YOUR-MC-SECURITY-KEY", "open": "00000000-0000-0000-0000-000000000000",
        "manage": "00000000-0000-0000-0000-000000000000", "status": "00000000-0000-0000-0000-000000000000",
        "ping": "00000000-0000-0000-0000-000000000000", "lock": "YOUR-EXPERIENCE-SERVICE-APP-ID",
        "dismiss": "YOUR-APPLICATION-ID"}
PREFIX = "/xp/v2/"
CMS_PREFIX = "/cms/"


def segments(path):
    """Decoded path segments; '.' and empty ones dropped, '..' refused."""
    parts = [urllib.parse.unquote(p) for p in path.split("/")]
    parts = [p for p in parts if p not in ("", ".")]
    if any(p == ".." or "/" in p or "\\" in p for p in parts):
        raise ValueError("bad path")
    return parts


def public_key(message):
    return base64.b64encode(hashlib.md5(message.encode("ascii", "replace")).digest()).decode("ascii")


def storages():
    result = []
    if ARGS.file_storage:
        ARGS.private_storage = ["File", ("<?xml version=\"1.0\" encoding=\"utf-16\"?><FileStorageConfiguration>"
                                "<BaseDirectory>%s</BaseDirectory></FileStorageConfiguration>" % escape(ARGS.file_storage))]
    if ARGS.private_storage:
        result.append({"Id": 2, "Name": "Private files", "Order": 1, "IsDefault": True, "TotalSpace": 0,
                       "UsedSpace": 0, "Status": 1, "IsPrivate": True, "IsReadOnly": False,
                       "StorageType": ARGS.private_storage[0], "Configuration": ARGS.private_storage[1]})
    result.append({"Id": 1, "Name": "Sharing server", "Order": 2, "IsDefault": not ARGS.private_storage,
                   "TotalSpace": 0, "UsedSpace": 0, "Status": 1, "IsPrivate": False, "IsReadOnly": False,
                   "StorageType": "TelveFenCloud", "Configuration": ""})
    return result


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        sys.stderr.write("%s\n" % (fmt % args))

    # --- plumbing ---
    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0].strip(), 16)
                if size == 0:
                    self.rfile.readline()
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def reply(self, code, data=b"", ctype="application/octet-stream"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def json(self, obj, code=200):
        text = json.dumps(obj).replace('"@DATE@"', '"\\/Date(%d)\\/"' % int(time.time() * 1000))
        self.reply(code, text.encode("utf-8"), "application/json; charset=utf-8")

    def error(self, code, title, message):
        self.json({"result": False, "errorCode": str(code), "errorTitle": title, "errorMessage": message}, code)

    def form(self, data):
        return {k: v[0] for k, v in urllib.parse.parse_qs(data.decode("utf-8"), keep_blank_values=True).items()}

    def signed(self, call, query, form):
        message = KEYS[call] + "".join(form.get(f, "") for f in
                                              ("deviceid", "userid", "licenseid", "application", "version"))
        if query.get("key", [""])[0] != public_key(message):
            self.error(403, "Access denied", "The key of the request is not valid.")
            return False
        return True

    def multipart(self, data):
        ctype = self.headers.get("Content-Type", "")
        if "boundary=" not in ctype:
            return data
        boundary = b"--" + ctype.split("boundary=", 1)[1].strip().strip('"').encode("ascii")
        part = data.split(boundary, 2)[1]
        start = part.index(b"\r\n\r\n") + 4
        return part[start:part.rindex(b"\r\n")]

    # --- dispatch ---
    def do_GET(self):
        self.route()

    def do_POST(self):
        self.route()

    def do_PUT(self):
        self.route()

    def do_DELETE(self):
        self.route()

    def route(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        data = self.body()
        try:
            if url.path.startswith(PREFIX):
                parts = segments(url.path[len(PREFIX):])
                if parts == ["info", "status"]:
                    return self.configuration(query, self.form(data))
                if len(parts) == 3 and parts[1] == "cmd":
                    return self.command_(parts[0], parts[2], query, self.form(data))
                if len(parts) >= 2:
                    return self.file(os.path.join(ARGS.data, "xp", *parts), data)
            elif url.path.startswith(CMS_PREFIX):
                parts = segments(url.path[len(CMS_PREFIX):])
                if len(parts) == 2 and parts[0] in ("dictionary", "values"):
                    return self.cms_text(os.path.join(ARGS.data, "cms", parts[0], parts[1] + ".xml"), data)
                if len(parts) == 3 and parts[0] == "values":
                    return self.file(os.path.join(ARGS.data, "cms", *parts), data, raw=True)
        except ValueError:
            return self.error(400, "Bad request", "The path is not valid.")
        self.error(404, "Not found", "Unknown route.")

    # --- sharing server ---
    def configuration(self, query, form):
        if self.signed("configuration", query, form):
            self.json({"Date": "@DATE@", "Storages": storages()})

    def record_path(self, xp):
        return os.path.join(ARGS.data, "xp", xp + ".json")

    def record(self, xp):
        try:
            with open(self.record_path(xp)) as f:
                return json.load(f)
        except (OSError, ValueError):
            return {"id": xp, "locked": False}

    def save(self, xp, record):
        os.makedirs(os.path.join(ARGS.data, "xp"), exist_ok=True)
        with open(self.record_path(xp), "w") as f:
            json.dump(record, f)

    def command_(self, xp, cmd, query, form):
        if cmd in ("completed", "close"):
            record = self.record(xp)
            if cmd == "completed" and query.get("status", [""])[0] == "True":
                record.update(form)
                record["published"] = True
            self.save(xp, record)
            return self.json({"result": True})
        if cmd not in ("open", "manage", "lock", "dismiss", "status", "ping"):
            return self.error(404, "Not found", "Unknown command.")
        if not self.signed(cmd, query, form):
            return
        record = self.record(xp)
        if cmd in ("open", "manage"):
            if not os.path.exists(self.record_path(xp)) and cmd == "open":
                return self.error(404, "Not found", "This experience is not on the sharing server.")
            self.save(xp, record)
            storage = storages()[0]
            return self.json({"result": True, "storage": storage})
        if cmd == "lock":
            record["locked"] = form.get("lock") == "True"
            self.save(xp, record)
            return self.json({"result": True})
        if cmd == "dismiss":
            folder = os.path.join(ARGS.data, "xp", xp)
            for root, dirs, files in os.walk(folder, topdown=False):
                for name in files:
                    os.remove(os.path.join(root, name))
                for name in dirs:
                    os.rmdir(os.path.join(root, name))
            if os.path.isdir(folder):
                os.rmdir(folder)
            if os.path.exists(self.record_path(xp)):
                os.remove(self.record_path(xp))
            return self.json({"result": True})
        # status and ping: uploads are stored as they arrive, so nothing is ever pending.
        self.json({"result": True, "status": "2", "bytestotransfer": "0", "bytestransferred": "0"})

    def file(self, path, data, raw=False):
        if self.command == "GET":
            if not os.path.isfile(path):
                return self.error(404, "Not found", "No such file.")
            with open(path, "rb") as f:
                return self.reply(200, f.read())
        if self.command == "DELETE":
            if os.path.isfile(path):
                os.remove(path)
            return self.json({"result": True})
        content = data if raw else self.multipart(data)
        chunk = self.headers.get("Chunk")
        os.makedirs(os.path.dirname(path), exist_ok=True)
        # A file in pieces grows in <path>.part from chunk 0 and takes its name at "last".
        if chunk is None:
            with open(path, "wb") as f:
                f.write(content)
        else:
            with open(path + ".part", "wb" if chunk == "0" else "ab") as f:
                f.write(content)
            if chunk == "last":
                os.replace(path + ".part", path)
        self.json({"result": True})

    # --- CMS server ---
    def cms_text(self, path, data):
        if self.command == "GET":
            if not os.path.isfile(path):
                return self.error(404, "Not found", "No such dictionary.")
            with open(path, "rb") as f:
                return self.reply(200, f.read(), "text/xml; charset=utf-8")
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(json.loads(data.decode("utf-8")).encode("utf-8"))
        self.json({"result": True})


def main():
    global ARGS
    parser = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--data", required=True)
    parser.add_argument("--file-storage")
    parser.add_argument("--private-storage", nargs=2)
    ARGS = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler)
    print("LISTENING %d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
