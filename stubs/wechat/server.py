"""Stand-in for WeChat's servers api.weixin.qq.com and mp.weixin.qq.com: an HTTPS proxy on loopback that
answers CONNECT itself, ends TLS with the certificate it is given and serves the calls Program makes.
Usage: server.py CERT KEY PORT_FILE"""
import hashlib, json, secrets, ssl, struct, sys, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

tokens, tickets = {}, {}


def digest(*parts):
    return hashlib.sha256('|'.join(parts).encode()).hexdigest()


def png(text):
    """A 21x21 grid drawn from the text's hash, scaled 8 times, with the text in a tEXt chunk."""
    bits = bin(int(digest(text), 16))[2:].zfill(256) * 2
    rows = []
    for y in range(168):
        row = bytes(0 if bits[(y // 8) * 21 + x // 8] == '1' else 255 for x in range(168))
        rows.append(b'\0' + row)
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', 168, 168, 8, 0, 0, 0, 0))
            + chunk(b'tEXt', b'Comment\0' + text.encode()) + chunk(b'IDAT', zlib.compress(b''.join(rows)))
            + chunk(b'IEND', b''))


def error(code, message):
    return {'errcode': code, 'errmsg': message}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def do_CONNECT(self):
        self.send_response(200, 'Connection Established')
        self.end_headers()
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile('rb')
        self.wfile = self.connection.makefile('wb')
        self.close_connection = False

    def do_GET(self):
        self.answer(None)

    def do_POST(self):
        length = int(self.headers.get('Content-Length') or 0)
        self.answer(json.loads(self.rfile.read(length) or b'{}'))

    def answer(self, body):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        host = (self.headers.get('Host') or '').split(':')[0]
        if host == 'mp.weixin.qq.com' and url.path == '/cgi-bin/showqrcode':
            scene = tickets.get(query.get('ticket', ''))
            return self.send(200, png(scene), 'image/jpeg') if scene is not None else self.send(404, b'', 'text/plain')
        result = self.api(url.path, query, body or {}) if host == 'api.weixin.qq.com' else error(-1, 'unknown host')
        if isinstance(result, bytes):
            return self.send(200, result, 'image/jpeg')
        self.send(200, json.dumps(result).encode(), 'application/json; encoding=utf-8')

    def api(self, path, query, body):
        appid, secret = query.get('appid', ''), query.get('secret', '')
        if path in ('/cgi-bin/token', '/sns/oauth2/access_token', '/sns/jscode2session'):
            if not appid:
                return error(41002, 'appid missing')
            if not secret:
                return error(41004, 'appsecret missing')
        if path == '/cgi-bin/token':
            token = secrets.token_urlsafe(32)
            tokens[token] = appid
            return {'access_token': token, 'expires_in': 7200}
        if path in ('/sns/oauth2/access_token', '/sns/jscode2session'):
            code = query.get('code') or query.get('js_code') or ''
            if not code:
                return error(40029, 'invalid code')
            person = {'openid': 'o' + digest(appid, code)[:27], 'unionid': 'u' + digest(code)[:27]}
            if path == '/sns/jscode2session':
                return dict(person, session_key=digest('session', appid, code)[:24])
            return dict(person, access_token=secrets.token_urlsafe(32), expires_in=7200,
                        refresh_token=secrets.token_urlsafe(32), scope='snsapi_base')
        appid = tokens.get(query.get('access_token', ''))
        if appid is None:
            return error(40001, 'invalid credential, access_token is invalid or not latest')
        if path == '/cgi-bin/ticket/getticket':
            return dict(error(0, 'ok'), ticket=secrets.token_urlsafe(48), expires_in=7200)
        if path == '/cgi-bin/qrcode/create':
            scene = body.get('action_info', {}).get('scene', {})
            ticket = secrets.token_urlsafe(36)
            tickets[ticket] = str(scene.get('scene_str', scene.get('scene_id', '')))
            return {'ticket': ticket, 'expire_seconds': body.get('expire_seconds'),
                    'url': 'http://weixin.qq.com/q/' + ticket[:22]}
        if path == '/wxa/getwxacodeunlimit':
            scene = body.get('scene') or ''
            return png(scene) if 0 < len(scene) <= 32 else error(40169, 'invalid length for scene')
        if path in ('/cgi-bin/wxaapp/createwxaqrcode', '/wxa/get_qrcode'):
            page = body.get('path') or query.get('path') or ''
            return png(page) if page else error(40159, 'invalid length for path')
        if path == '/cgi-bin/user/info':
            openid = query.get('openid', '')
            if not openid:
                return error(40003, 'invalid openid')
            return {'subscribe': 1, 'openid': openid, 'language': 'zh_CN', 'subscribe_time': int(time.time())}
        if path == '/wxa/business/getuserphonenumber':
            code = body.get('code') or ''
            if not code:
                return error(40029, 'invalid code')
            number = '1' + str(int(digest('phone', code), 16))[:10]
            return dict(error(0, 'ok'), phone_info={'phoneNumber': '+86' + number, 'purePhoneNumber': number,
                        'countryCode': '86', 'watermark': {'timestamp': int(time.time()), 'appid': appid}})
        return error(-1, 'unknown path')

    def send(self, status, data, content_type):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        self.wfile.flush()


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', 0), Handler)
    server.daemon_threads = True
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(sys.argv[1], sys.argv[2])
    with open(sys.argv[3], 'w') as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()
