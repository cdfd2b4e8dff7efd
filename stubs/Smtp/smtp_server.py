# Stand-in for the mail server that SMTPEmailClient.SendMail talks to: an SMTP server on 127.0.0.1
# with STARTTLS, AUTH checked against one user and password, and each message kept as a file in a
# Maildir folder (<folder>/new/). Needs Debian's python3-aiosmtpd (run it with /usr/bin/python3).
# Usage: smtp_server.py <port> <user> <password> <folder> <certificate.pem> <key.pem>
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, user, password, folder, certificate, key = sys.argv[1:7]

context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(certificate, key)
context.set_ciphers("DEFAULT@SECLEVEL=0")  # else OpenSSL 3 refuses Mono's signature algorithms


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data.login == user.encode() and auth_data.password == password.encode())


controller = Controller(Mailbox(folder), hostname="127.0.0.1", port=int(port), tls_context=context,
                        authenticator=authenticate, auth_require_tls=True)
controller.start()
threading.Event().wait()
