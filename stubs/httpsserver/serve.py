#!/usr/bin/env python3
"""Stands in for the maker's update server over https: python's http.server serves a folder through
TLS on 127.0.0.1, with a self-signed certificate for the server's name made with openssl when it starts
(the key and the certificate live in a temporary folder for as long as it runs).

usage: serve.py PORT DIRECTORY [NAME]
  NAME  the name the certificate is for (CN), default update.rendavan.test: the program accepts the
        server when NAME is among its accepted domains (HTTPSPackageDomains)
"""
import functools, http.server, os, ssl, subprocess, sys, tempfile

port, directory = int(sys.argv[1]), sys.argv[2]
name = sys.argv[3] if len(sys.argv) > 3 else "update.rendavan.test"
with tempfile.TemporaryDirectory() as keys:
    key, cert = os.path.join(keys, "key.pem"), os.path.join(keys, "cert.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=" + name,
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=directory)
    server = http.server.HTTPServer(("127.0.0.1", port), handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()
