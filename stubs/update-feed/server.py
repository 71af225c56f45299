#!/usr/bin/python3
"""Stand-in release feed: GET /api/v1/manifest?channel=&version= answers with the manifest file, and
GET /files/<name> serves the installer it names. It cannot sign with the seller's key, so it signs
with a key of its own made at start (openssl, Ed25519); the program must refuse such manifests.

    /usr/bin/python3 stubs/update-feed/server.py --port 8765 --dir /tmp/feed
"""
import argparse
import base64
import hashlib
import http.server
import json
import pathlib
import subprocess
import urllib.parse


def build_manifest(folder, port, version, channel):
    installer = folder / "SyviNiaSetup.exe"
    if not installer.exists():
        installer.write_bytes(b"stand-in installer for SyviNia " + version.encode())
    payload = json.dumps({
        "version": version,
        "downloadUrl": f"http://127.0.0.1:{port}/files/{installer.name}",
        "sha256": hashlib.sha256(installer.read_bytes()).hexdigest(),
        "sizeBytes": installer.stat().st_size,
        "channel": channel,
        "notes": "A release from the stand-in feed.",
    }).encode()
    key, data, signature = folder / "feed-key.pem", folder / "payload.json", folder / "payload.sig"
    subprocess.run(["openssl", "genpkey", "-algorithm", "ed25519", "-out", str(key)], check=True, capture_output=True)
    data.write_bytes(payload)
    subprocess.run(["openssl", "pkeyutl", "-sign", "-rawin", "-inkey", str(key), "-in", str(data), "-out", str(signature)],
                   check=True, capture_output=True)
    manifest = folder / "manifest.json"
    manifest.write_text(json.dumps({
        "payload": base64.b64encode(payload).decode(),
        "signature": base64.b64encode(signature.read_bytes()).decode(),
    }))
    return manifest


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--dir", required=True)
    parser.add_argument("--version", default="99.0.0")
    parser.add_argument("--channel", default="stable")
    args = parser.parse_args()
    folder = pathlib.Path(args.dir)
    folder.mkdir(parents=True, exist_ok=True)
    manifest = build_manifest(folder, args.port, args.version, args.channel)

    class Handler(http.server.BaseHTTPRequestHandler):
        def do_GET(self):
            url = urllib.parse.urlparse(self.path)
            if url.path == "/api/v1/manifest":
                self.answer(manifest.read_bytes(), "application/json")
            elif url.path.startswith("/files/") and (folder / url.path[len("/files/"):]).is_file():
                self.answer((folder / url.path[len("/files/"):]).read_bytes(), "application/octet-stream")
            else:
                self.send_error(404)

        def answer(self, body, kind):
            self.send_response(200)
            self.send_header("Content-Type", kind)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

    print(f"listening on 127.0.0.1:{args.port}", flush=True)
    http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
