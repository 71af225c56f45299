#!/usr/bin/python3
"""Stand-in mail server for e-mailing invoices: a local SMTP server (Debian's python3-aiosmtpd)
that requires STARTTLS on a certificate it makes at start, and saves every message it receives
as an .eml file in a folder. The certificate is for 127.0.0.1; whoever runs the program trusts it
(SSL_CERT_FILE), the program itself never does.

    /usr/bin/python3 stubs/smtp/server.py --port 2525 --spool /tmp/mail --cert-dir /tmp/mail-cert
"""
import argparse
import pathlib
import ssl
import subprocess
import time
import uuid

from aiosmtpd.controller import Controller


class SpoolHandler:
    def __init__(self, spool):
        self.spool = spool

    async def handle_DATA(self, server, session, envelope):
        name = f"{time.strftime('%Y%m%d-%H%M%S')}-{uuid.uuid4().hex[:8]}.eml"
        (self.spool / name).write_bytes(envelope.original_content or envelope.content)
        print(f"saved {name} from {envelope.mail_from} to {', '.join(envelope.rcpt_tos)}", flush=True)
        return "250 Message accepted for delivery"


def make_certificate(directory):
    directory.mkdir(parents=True, exist_ok=True)
    cert, key = directory / "cert.pem", directory / "key.pem"
    subprocess.run(
        ["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "7",
         "-keyout", str(key), "-out", str(cert), "-subj", "/CN=127.0.0.1",
         "-addext", "subjectAltName=IP:127.0.0.1,DNS:localhost"],
        check=True, capture_output=True)
    return cert, key


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=2525)
    parser.add_argument("--spool", required=True)
    parser.add_argument("--cert-dir", required=True)
    args = parser.parse_args()

    spool = pathlib.Path(args.spool)
    spool.mkdir(parents=True, exist_ok=True)
    cert, key = make_certificate(pathlib.Path(args.cert_dir))
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(cert, key)

    controller = Controller(SpoolHandler(spool), hostname="127.0.0.1", port=args.port,
                            tls_context=context, require_starttls=True)
    controller.start()
    print(f"listening on 127.0.0.1:{args.port}, certificate {cert}", flush=True)
    try:
        while True:
            time.sleep(3600)
    except KeyboardInterrupt:
        controller.stop()


if __name__ == "__main__":
    main()
