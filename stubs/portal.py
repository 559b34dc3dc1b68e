"""Stand-in for the Taltevan Health portal: python3 stubs/portal.py [port] [inbox] [username] [password]
Uploads are stored in the inbox; a GET of the login page (/) ends the session."""
import os, re, secrets, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, INBOX, USERNAME, PASSWORD = sys.argv[1:] + ["8080", "Received", "YOUR_USERNAME", "YOUR_PASSWORD"][len(sys.argv) - 1:]
SESSIONS = set()
LOGIN = ('<title>Taltevan Health Login</title>%s<form action="/login" method="post"><input type="text" name="username">'
         '<input type="password" name="password"><input type="checkbox" name="agree" value="on"> I agree'
         '<input type="submit" id="loginButton"></form>')
HOME = "<title>Taltevan Health Home</title>%s"
UPLOAD = ('<title>Taltevan Health Claims File Upload</title>%s<form action="/upload" method="post" '
          'enctype="multipart/form-data"><input type="file" id="claimsFile" name="claimsFile">'
          '<input type="submit" id="uploadButton"></form>')


class Portal(BaseHTTPRequestHandler):
    def send(self, page, note="", location=None, cookie=None):
        body = (page % note).encode()
        self.send_response(303 if location else 200)
        location and self.send_header("Location", location)
        cookie and self.send_header("Set-Cookie", "session=%s; Path=/" % cookie)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def session(self):
        token = re.search(r"session=(\w+)", self.headers.get("Cookie", ""))
        return token and token.group(1) in SESSIONS and token.group(1)

    def do_GET(self):
        if self.path == "/":
            SESSIONS.discard(self.session())
            self.send(LOGIN)
        else:
            self.send(UPLOAD if self.path == "/upload" else HOME, location=not self.session() and "/")

    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"]))
        if self.path == "/login":
            form = urllib.parse.parse_qs(body.decode())
            if form.get("username") == [USERNAME] and form.get("password") == [PASSWORD] and "agree" in form:
                token = secrets.token_hex(8)
                SESSIONS.add(token)
                return self.send(HOME, location="/home", cookie=token)
            return self.send(LOGIN, "<p>Login failed</p>")
        if not self.session():
            return self.send(LOGIN, location="/")
        boundary = re.search(r'boundary="?([^";]+)', self.headers["Content-Type"]).group(1).encode()
        for part in body.split(b"--" + boundary):
            head, _, data = part.partition(b"\r\n\r\n")
            name = re.search(rb'filename="?([^";\r\n]+)', head)
            if name:
                os.makedirs(INBOX, exist_ok=True)
                with open(os.path.join(INBOX, os.path.basename(name.group(1).decode())), "wb") as f:
                    f.write(data[:-2])
                return self.send(UPLOAD, "<p>File was uploaded successfully</p><script>alert('File uploaded')</script>")
        self.send(UPLOAD)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("localhost", int(PORT)), Portal)
    print("Portal stand-in on port %d" % server.server_port, flush=True)
    server.serve_forever()
