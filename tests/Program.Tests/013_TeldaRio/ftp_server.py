# FTP server for the Ftp storage provider's tests, on 127.0.0.1 only: Debian's python3-pyftpdlib.
# Usage: python3 ftp_server.py PORT USER PASSWORD DIRECTORY
# Mono's FtpWebRequest sends SIZE (the provider's Exists) without TYPE I first; pyftpdlib refuses
# SIZE in ASCII mode, so this handler answers it as IIS and vsftpd do.
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        current, self._current_type = self._current_type, 'i'
        try:
            return FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = current


port, user, password, directory = sys.argv[1:5]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, directory, perm='elradfmwMT')
Handler.authorizer = authorizer
FTPServer(('127.0.0.1', int(port)), Handler).serve_forever()
