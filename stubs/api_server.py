#!/usr/bin/env python3
"""Stand-in for the service's web API (and its sign-in and billing), which can't be reached here.

python3 stubs/api_server.py PORT  -- serves the data of api_data.json on 127.0.0.1:PORT and
prints each request. It answers unpaid: every account is on the free level, so only free nodes
are NORMAL. "{root}" in the data becomes this server's own address.
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

FREE_LEVEL = "0"


def load(root):
    path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "api_data.json")
    with open(path, encoding="utf-8") as f:
        return json.loads(f.read().replace("{root}", root))


def duration_text(seconds):
    days, rest = divmod(seconds, 86400)
    hours, rest = divmod(rest, 3600)
    if days:
        return f"{days}天{hours}小时"
    if hours:
        return f"{hours}小时{rest // 60}分钟"
    return f"{rest // 60}分钟"


def size_text(size):
    mb = size / 1048576
    return f"{mb / 1024:.2f}G" if mb >= 1024 else f"{mb:.0f}M"


class Handler(BaseHTTPRequestHandler):
    def account(self):
        header = self.headers.get("Authorization", "")
        token = header[len("Bearer "):] if header.startswith("Bearer ") else None
        found = [a for a in self.server.data["accounts"] if a["token"] == token]
        return token, found[0] if found else None

    def do_GET(self):
        url = urlparse(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        token, account = self.account()
        if url.path == "/system/default/init":
            init = dict(self.server.data["init"])
            if query.get("config_version") == init["config_version"]:
                init["config_version"] = None
            self.reply({"code": 0, "message": "ok", "data": init})
        elif url.path == "/user/node/get-list":
            if token is not None and account is None:
                return self.reply({"code": 30001, "message": "login expired"})
            rows = [dict(n, connect_status="NORMAL" if n["vip_level"] == FREE_LEVEL else "NEED_VIP")
                    for n in self.server.data["nodes"] if n["net_type"] == query.get("net_type")]
            self.reply({"code": 0, "message": "ok",
                        "data": {"total": len(rows), "rows": rows[:int(query.get("limit") or len(rows))]}})
        elif url.path == "/user/info/get":
            if account is None:
                return self.reply({"code": 30001, "message": "login expired"})
            user = dict(account, vip_level=FREE_LEVEL, vip_time_text=duration_text(account["vip_time"]),
                        flow_cycle_left_text=size_text(account["flow_cycle_total"] - account["flow_cycle_used"]))
            self.reply({"code": 0, "message": "ok", "data": user})
        else:
            self.send(404, b"not found", "text/plain")

    def reply(self, body):
        self.send(200, json.dumps(body, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8")

    def send(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        print("api stand-in: " + format % args, flush=True)


def main():
    port = int(sys.argv[1])
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.data = load(f"http://127.0.0.1:{port}")
    print(f"api stand-in listening on http://127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
