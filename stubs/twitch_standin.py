#!/usr/bin/env python3
# Stand-in for Twitch's services, on loopback only, so the bot's Twitch side can run here:
# chat (IRC, 127.0.0.1:16667), the Helix API (http://127.0.0.1:18080/helix) and PubSub (ws://127.0.0.1:18081).
# It prints all that the bot sends; a person speaks as viewers, sends sub/raid events, switches the stream
# live or offline, follows and redeems by typing commands on stdin or on the control port (127.0.0.1:16668,
# one command per line). Type `help` for the commands. Python 3, standard library only.
import argparse, base64, contextlib, hashlib, json, os, socketserver, struct, sys, threading, time, uuid, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

ap = argparse.ArgumentParser(description="Twitch stand-in: chat, Helix and PubSub on 127.0.0.1")
ap.add_argument("--channel", default="testchannel")
for name, port in (("irc", 16667), ("helix", 18080), ("pubsub", 18081), ("control", 16668)):
    ap.add_argument("--%s-port" % name, type=int, default=port)
ap.add_argument("--ping", type=int, default=120, help="seconds between the chat server's PINGs")
ap.add_argument("-v", "--verbose", action="store_true", help="print the full lines (tags included) sent to the bot")
ARGS = ap.parse_args()
CHAN = ARGS.channel.lower().lstrip("#")
PRINT_LOCK, SINK = threading.Lock(), threading.local()

def out(msg):
    with PRINT_LOCK:
        print(msg, flush=True)
    conn = getattr(SINK, "conn", None)
    with contextlib.suppress(OSError):
        conn and conn.sendall((msg + "\n").encode())

def now_iso():
    return time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime())

# ---- state held in memory -------------------------------------------------------------------------
IDS, DISPLAY, GAMES = {}, {}, {}          # user id -> login, login -> display name, game id -> name

def uid(login):
    login = login.lower()
    i = str(10000000 + zlib.crc32(login.encode()) % 90000000)   # stable across runs
    IDS[i] = login
    return i

def display(user):
    DISPLAY[user.lower()] = user
    return user

def game_id(name):
    i = str(100000 + zlib.crc32(name.lower().encode()) % 900000)
    GAMES.setdefault(i, name)
    return i

BID = uid(CHAN)
S = {"title": "Stand-in stream", "game": "Just Chatting", "live": False, "started": "", "chatters": set()}
game_id(S["game"])

def badge_set(set_id, versions):
    def url(v, size):
        return "https://static-cdn.jtvnw.net/badges/v1/%s/%d" % (uuid.uuid5(uuid.NAMESPACE_URL, set_id + "/" + v), size)
    return {"set_id": set_id, "versions": [{"id": v, "image_url_1x": url(v, 1), "image_url_2x": url(v, 2),
                                            "image_url_4x": url(v, 3)} for v in versions]}

GLOBAL_BADGES = [badge_set("moderator", ["1"]), badge_set("subscriber", ["0", "1"]), badge_set("vip", ["1"]),
                 badge_set("broadcaster", ["1"])]
CHANNEL_BADGES = [badge_set("subscriber", ["0", "3", "6", "9", "12", "24"])]
EMOTES = {"Kappa": "25", "LUL": "425618", "PogChamp": "305954156", "Kreygasm": "41", "4Head": "354",
          "BibleThump": "86", "HeyGuys": "30259", "SeemsGood": "64138"}
COLORS = ["#FF0000", "#1E90FF", "#008000", "#B22222", "#FF7F50", "#9ACD32", "#FF4500", "#2E8B57", "#DAA520",
          "#D2691E", "#5F9EA0", "#8A2BE2"]
PLANS = {"prime": "Prime", "1000": "1000", "2000": "2000", "3000": "3000", "t1": "1000", "t2": "2000", "t3": "3000"}
TIER = {"Prime": "Prime", "1000": "Tier 1", "2000": "Tier 2", "3000": "Tier 3"}

# ---- chat (IRC) -----------------------------------------------------------------------------------
BOTS = []

def esc(v):
    return str(v).replace("\\", "\\\\").replace(";", "\\:").replace(" ", "\\s").replace("\r", "\\r").replace("\n", "\\n")

def irc_send(me, line):
    with contextlib.suppress(OSError), me["lock"]:
        me["sock"].sendall((line + "\r\n").encode())

def to_bots(line, shown=None):
    bots = [b for b in BOTS if "#" + CHAN in b["chans"]]
    for b in bots:
        irc_send(b, line)
    shown = line if ARGS.verbose or not shown else shown
    out("[irc] -> %s%s" % (shown, "" if bots else "   (no bot in #%s: not delivered)" % CHAN))

def emote_tag(text):
    found, pos = {}, 0
    for w in text.split(" "):
        if w in EMOTES:
            found.setdefault(EMOTES[w], []).append("%d-%d" % (pos, pos + len(w) - 1))
        pos += len(w) + 1
    return "/".join(k + ":" + ",".join(v) for k, v in found.items())

def user_tags(user, badges="", info="", extra=None):
    login = display(user).lower()
    if login == CHAN:
        badges = ",".join(x for x in ("broadcaster/1", badges) if x)
    t = {"badge-info": info, "badges": badges, "color": COLORS[zlib.crc32(login.encode()) % len(COLORS)],
         "display-name": user, "emotes": "", "id": str(uuid.uuid4()), "mod": "1" if "moderator/" in badges else "0",
         "room-id": BID, "subscriber": "1" if "subscriber/" in badges else "0",
         "tmi-sent-ts": str(int(time.time() * 1000)), "turbo": "0", "user-id": uid(login),
         "user-type": "mod" if "moderator/" in badges else ""}
    if "vip/" in badges:
        t["vip"] = "1"
    t.update(extra or {})
    return t

def tagstr(t):
    return "@" + ";".join("%s=%s" % (k, esc(v)) for k, v in t.items())

def chat(user, text, badges="", info="", extra=None):
    login = user.lower()
    S["chatters"].add(login)
    t = user_tags(user, badges, info, extra)
    t["emotes"] = emote_tag(text)
    to_bots("%s :%s!%s@%s.tmi.twitch.tv PRIVMSG #%s :%s" % (tagstr(t), login, login, login, CHAN, text),
            "PRIVMSG #%s <%s%s> %s" % (CHAN, user, " [%s]" % " ".join(x for x in (t["badges"], "bits=" + t["bits"] if "bits" in t else "") if x) if t["badges"] or "bits" in t else "", text))

def usernotice(msg_id, user, params, system, text="", badges="", info=""):
    t = user_tags(user, badges, info, {"login": user.lower(), "msg-id": msg_id})
    t.update(params)
    t["system-msg"] = system
    to_bots("%s :tmi.twitch.tv USERNOTICE #%s%s" % (tagstr(t), CHAN, " :" + text if text else ""),
            "USERNOTICE %s %s: %s%s" % (msg_id, user, system, "  | " + text if text else ""))

def bot_said(me, target, text):
    who, w = me["nick"], text.split(" ")
    c = w[0].lower()
    if c in ("/timeout", ".timeout") and len(w) > 1:
        out("[chat] %s TIMES OUT %s for %ss%s" % (who, w[1], w[2] if len(w) > 2 else "600",
                                                 "  reason: " + " ".join(w[3:]) if len(w) > 3 else ""))
    elif c in ("/ban", ".ban") and len(w) > 1:
        out("[chat] %s BANS %s%s" % (who, w[1], "  reason: " + " ".join(w[2:]) if len(w) > 2 else ""))
    else:
        out("[chat] %s <%s> %s" % (target, who, text))

def irc_line(me, line):
    if line.startswith("@"):
        line = line.split(" ", 1)[1] if " " in line else ""
    cmd, _, rest = line.partition(" ")
    cmd = cmd.upper()
    if cmd == "PASS":
        out("[irc] PASS %s" % ("oauth:****" if rest.strip() else "(empty)"))
    elif cmd == "CAP":
        if rest.upper().startswith("REQ"):
            irc_send(me, ":tmi.twitch.tv CAP * ACK " + rest[4:].strip())
        out("[irc] CAP " + rest)
    elif cmd == "NICK":
        n = me["nick"] = rest.strip().lower()
        for code, text in (("001", "Welcome, GLHF!"), ("002", "Your host is tmi.twitch.tv"), ("003", "This server is rather new"),
                           ("004", "-"), ("375", "-"), ("372", "You are in a maze of twisty passages, all alike."), ("376", ">")):
            irc_send(me, ":tmi.twitch.tv %s %s :%s" % (code, n, text))
        out("[irc] NICK %s (welcomed)" % n)
    elif cmd == "JOIN":
        n = me["nick"]
        for ch in rest.strip().lower().split(","):
            me["chans"].add(ch)
            irc_send(me, ":%s!%s@%s.tmi.twitch.tv JOIN %s" % (n, n, n, ch))
            irc_send(me, ":%s.tmi.twitch.tv 353 %s = %s :%s" % (n, n, ch, n))
            irc_send(me, ":%s.tmi.twitch.tv 366 %s %s :End of /NAMES list" % (n, n, ch))
            irc_send(me, "@emote-only=0;followers-only=-1;r9k=0;room-id=%s;slow=0;subs-only=0 :tmi.twitch.tv ROOMSTATE %s" % (BID, ch))
            out("[irc] %s joined %s%s" % (n, ch, "" if ch == "#" + CHAN else "   (stand-in channel is #%s!)" % CHAN))
    elif cmd == "PART":
        me["chans"].discard(rest.strip().lower())
        out("[irc] %s left %s" % (me["nick"], rest.strip()))
    elif cmd == "PING":
        irc_send(me, "PONG " + (rest or ":tmi.twitch.tv"))
    elif cmd == "PONG":
        pass
    elif cmd == "PRIVMSG":
        target, _, text = rest.partition(" :")
        bot_said(me, target, text)
    elif line:
        out("[irc] %s sent: %s" % (me["nick"], line))

class Irc(socketserver.StreamRequestHandler):
    def handle(self):
        me = {"nick": "?", "sock": self.request, "lock": threading.Lock(), "chans": set()}
        BOTS.append(me)
        out("[irc] bot connected from port %d" % self.client_address[1])
        try:
            with contextlib.suppress(OSError):
                for raw in self.rfile:
                    irc_line(me, raw.decode("utf-8", "replace").rstrip("\r\n"))
        finally:
            BOTS.remove(me)
            out("[irc] %s disconnected" % me["nick"])

def pinger():
    while True:
        time.sleep(ARGS.ping)
        for b in list(BOTS):
            irc_send(b, "PING :tmi.twitch.tv")

# ---- Helix ----------------------------------------------------------------------------------------

def user_obj(login):
    return {"id": uid(login), "login": login, "display_name": DISPLAY.get(login, login), "type": "",
            "broadcaster_type": "", "description": "", "created_at": "2020-01-01T00:00:00Z"}

def channel_obj():
    return {"broadcaster_id": BID, "broadcaster_login": CHAN, "broadcaster_name": DISPLAY.get(CHAN, CHAN),
            "broadcaster_language": "en", "title": S["title"], "game_id": game_id(S["game"]) if S["game"] else "",
            "game_name": S["game"], "delay": 0}

def stream_obj():
    return {"id": str(zlib.crc32(S["started"].encode())), "user_id": BID, "user_login": CHAN,
            "user_name": DISPLAY.get(CHAN, CHAN), "game_id": game_id(S["game"]) if S["game"] else "",
            "game_name": S["game"], "type": "live", "title": S["title"], "viewer_count": len(S["chatters"]),
            "started_at": S["started"], "language": "en",
            "thumbnail_url": "https://static-cdn.jtvnw.net/previews-ttv/live_user_%s-{width}x{height}.jpg" % CHAN}

class Helix(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    def log_message(self, *a):
        pass
    def reply(self, code, obj=None, note=""):
        body = b"" if obj is None else json.dumps(obj).encode()
        self.send_response(code)
        for k, v in (("Content-Type", "application/json"), ("Content-Length", str(len(body)))):
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)
        out("[helix] %s %s -> %d%s" % (self.command, self.path, code, note))
    def fail(self, code, msg):
        self.reply(code, {"error": {400: "Bad Request", 404: "Not Found"}.get(code, "Error"), "status": code, "message": msg}, "   " + msg)
    def do_GET(self):
        u = urlsplit(self.path)
        q, p = parse_qs(u.query), u.path.rstrip("/")
        p = p[6:] if p.startswith("/helix") else p
        n = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(n) if n else b""
        get = self.command == "GET"
        if get and p == "/users":
            logins = [l.lower() for l in q.get("login", [])] + [IDS[i] for i in q.get("id", []) if i in IDS]
            self.reply(200, {"data": [user_obj(l) for l in (logins or ([] if "id" in q else [CHAN]))]})
        elif get and p == "/channels":
            self.reply(200, {"data": [channel_obj() for i in q.get("broadcaster_id", []) if i == BID]})
        elif self.command == "PATCH" and p == "/channels":
            if q.get("broadcaster_id", [""])[0] != BID:
                return self.fail(400, "broadcaster_id must be %s (#%s)" % (BID, CHAN))
            try:
                d = json.loads(body or b"{}")
            except ValueError:
                return self.fail(400, "body is not JSON")
            g = d.get("game_id")
            if g not in (None, "", "0") and g not in GAMES:
                return self.fail(400, "unknown game_id " + str(g))
            if "title" in d and not str(d["title"]).strip():
                return self.fail(400, "title must not be empty")
            S["title"] = d.get("title", S["title"])
            S["game"] = S["game"] if g is None else GAMES.get(g, "")
            self.reply(204, note="   channel now: title=%r game=%r" % (S["title"], S["game"]))
        elif get and p == "/games":
            data = [{"id": game_id(nm), "name": GAMES[game_id(nm)]} for nm in q.get("name", [])]
            data += [{"id": i, "name": GAMES[i]} for i in q.get("id", []) if i in GAMES]
            self.reply(200, {"data": data, "pagination": {}})
        elif get and p == "/streams":
            want = [l.lower() for l in q.get("user_login", [])] + [IDS.get(i, "") for i in q.get("user_id", [])]
            hit = S["live"] and (not want or CHAN in want)
            self.reply(200, {"data": [stream_obj()] if hit else [], "pagination": {}})
        elif get and p == "/chat/badges/global":
            self.reply(200, {"data": GLOBAL_BADGES})
        elif get and p == "/chat/badges":
            self.reply(200, {"data": CHANNEL_BADGES if q.get("broadcaster_id", [""])[0] == BID else []})
        else:
            self.fail(404, "no such endpoint in the stand-in")
    do_PATCH = do_GET

# ---- PubSub (WebSocket) ---------------------------------------------------------------------------
WS = []
WS_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"

def ws_send(c, op, data):
    n = len(data)
    head = struct.pack("!BB", 0x80 | op, n) if n < 126 else \
        struct.pack("!BBH", 0x80 | op, 126, n) if n < 65536 else struct.pack("!BBQ", 0x80 | op, 127, n)
    with contextlib.suppress(OSError), c["lock"]:
        c["sock"].sendall(head + data)

def ws_json(c, obj):
    ws_send(c, 1, json.dumps(obj).encode())

def push(what, topic, message):
    clients = [c for c in WS if topic in c["topics"]]
    for c in clients:
        ws_json(c, {"type": "MESSAGE", "data": {"topic": topic, "message": json.dumps(message)}})
    out("[pubsub] -> %s: pushed to %d client(s)%s" % (what, len(clients), "" if clients else "   (nobody listens to %s)" % topic))

class PubSub(socketserver.StreamRequestHandler):
    def handle(self):
        heads = {}
        while True:
            line = self.rfile.readline().decode("latin-1").strip()
            if not line:
                break
            k, _, v = line.partition(":")
            heads[k.strip().lower()] = v.strip()
        key = heads.get("sec-websocket-key")
        if not key or heads.get("upgrade", "").lower() != "websocket":
            self.request.sendall(b"HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n")
            return
        acc = base64.b64encode(hashlib.sha1((key + WS_GUID).encode()).digest()).decode()
        self.request.sendall(("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                              "Sec-WebSocket-Accept: %s\r\n\r\n" % acc).encode())
        c = {"sock": self.request, "lock": threading.Lock(), "topics": set()}
        WS.append(c)
        out("[pubsub] client connected from port %d" % self.client_address[1])
        try:
            self.frames(c)
        except (OSError, struct.error):
            pass
        finally:
            WS.remove(c)
            out("[pubsub] client disconnected")
    def frames(self, c):
        buf = b""
        while True:
            h = self.rfile.read(2)
            if len(h) < 2:
                return
            fin, op, masked, n = h[0] & 0x80, h[0] & 15, h[1] & 0x80, h[1] & 127
            if n == 126:
                n = struct.unpack("!H", self.rfile.read(2))[0]
            elif n == 127:
                n = struct.unpack("!Q", self.rfile.read(8))[0]
            mask = self.rfile.read(4) if masked else b""
            data = self.rfile.read(n)
            if not masked:
                out("[pubsub] unmasked frame from the client: closing (protocol error)")
                return ws_send(c, 8, struct.pack("!H", 1002))
            data = bytes(b ^ mask[i % 4] for i, b in enumerate(data))
            if op == 8:
                return ws_send(c, 8, data[:2])
            if op == 9:
                ws_send(c, 10, data)
            elif op in (0, 1):
                buf += data
                if fin:
                    self.text(c, buf.decode("utf-8", "replace"))
                    buf = b""
    def text(self, c, text):
        try:
            m = json.loads(text)
        except ValueError:
            return out("[pubsub] not JSON: " + text)
        t = m.get("type")
        if t == "PING":
            ws_json(c, {"type": "PONG"})
            out("[pubsub] PING -> PONG")
        elif t in ("LISTEN", "UNLISTEN"):
            topics = (m.get("data") or {}).get("topics") or []
            bad = [x for x in topics if x.rsplit(".", 1)[0] not in ("channel-points-channel-v1", "following")]
            err = "ERR_BADMESSAGE" if not topics else "ERR_BADTOPIC" if bad else ""
            if not err:
                (c["topics"].update if t == "LISTEN" else c["topics"].difference_update)(topics)
            ws_json(c, {"type": "RESPONSE", "nonce": m.get("nonce", ""), "error": err})
            other = [x for x in topics if not x.endswith("." + BID)]
            out("[pubsub] %s %s -> %s%s" % (t, " ".join(topics), err or "ok",
                                           "   (channel id is %s)" % BID if other else ""))
        else:
            out("[pubsub] client sent: " + text)

# ---- the person's commands ------------------------------------------------------------------------
CMDS = {}

def command(*usages):
    def reg(f):
        for u in usages:
            CMDS[u.split()[0]] = (f, u)
        return f
    return reg

def tail(rest, n):
    return rest.split(None, n)[n]

def plan_of(a, i):
    return PLANS.get(a[i].lower(), "1000") if len(a) > i else "1000"

def sub_params(plan, months):
    return {"msg-param-cumulative-months": str(months), "msg-param-months": "0", "msg-param-should-share-streak": "0",
            "msg-param-sub-plan": plan, "msg-param-sub-plan-name": "Channel Subscription (%s)" % CHAN}

def subscribed(user, p):
    return "%s subscribed %s %s." % (user, "with" if p == "Prime" else "at", TIER[p])

KINDS = {"say": ("", ""), "mod": ("moderator/1", ""), "sub": ("subscriber/3", "subscriber/3"), "vip": ("vip/1", "")}

@command("say <user> <text…>         chat line from a plain viewer (badges empty)",
         "mod <user> <text…>         chat line from a moderator", "sub <user> <text…>         chat line from a subscriber (3 months)",
         "vip <user> <text…>         chat line from a VIP")

def c_say(name, rest, a):
    chat(a[0], tail(rest, 1), *KINDS[name])

@command("bits <user> <n> <text…>    cheer of n bits (bits tag)")
def c_bits(name, rest, a):
    n, text = int(a[1]), tail(rest, 2) if len(a) > 2 else ""
    chat(a[0], text if "cheer" in text.lower() else ("Cheer%d %s" % (n, text)).strip(), extra={"bits": str(n)})

@command("join <user>                viewer joins the chat", "part <user>                viewer leaves the chat")
def c_join(name, rest, a):
    (S["chatters"].add if name == "join" else S["chatters"].discard)(a[0].lower())
    to_bots(":{0}!{0}@{0}.tmi.twitch.tv {1} #{2}".format(display(a[0]).lower(), name.upper(), CHAN))

@command("raw <IRC line>             sent to the bot as is (any tags)")
def c_raw(name, rest, a):
    to_bots(rest or a[0])

@command("usernotice <msg-id> <user> [key=value …] [:message]")
def c_usernotice(name, rest, a):
    head, _, text = rest.partition(" :")
    w = head.split()
    params = dict(kv.split("=", 1) for kv in w[2:])
    usernotice(w[0], w[1], params, params.pop("system-msg", "%s: %s" % (w[1], w[0])), text)

@command("newsub <user> [plan]       new sub (plan: prime 1000 2000 3000 or t1 t2 t3; default 1000)")
def c_newsub(name, rest, a):
    p = plan_of(a, 1)
    usernotice("sub", a[0], sub_params(p, 1), subscribed(a[0], p), "", "subscriber/0", "subscriber/1")

@command("resub <user> <months> [plan] <message…>")
def c_resub(name, rest, a):
    m, skip = int(a[1]), 3 if len(a) > 2 and a[2].lower() in PLANS else 2
    p = plan_of(a, 2) if skip == 3 else "1000"
    usernotice("resub", a[0], sub_params(p, m), subscribed(a[0], p) + " They've subscribed for %d months!" % m,
               tail(rest, skip) if len(a) > skip else "", "subscriber/%d" % max(x for x in (0, 3, 6, 9, 12, 24) if x <= m),
               "subscriber/%d" % m)

@command("gift <gifter> <recipient> [plan]")
def c_gift(name, rest, a):
    p, r = plan_of(a, 2), display(a[1])
    params = {"msg-param-months": "1", "msg-param-gift-months": "1", "msg-param-recipient-display-name": r,
              "msg-param-recipient-id": uid(r), "msg-param-recipient-user-name": r.lower(), "msg-param-sub-plan": p,
              "msg-param-sub-plan-name": "Channel Subscription (%s)" % CHAN}
    usernotice("subgift", a[0], params, "%s gifted a %s sub to %s!" % (a[0], TIER[p], r))

@command("communitygift <gifter> <count> [plan]")
def c_communitygift(name, rest, a):
    n, p = int(a[1]), plan_of(a, 2)
    params = {"msg-param-mass-gift-count": str(n), "msg-param-sender-count": str(n), "msg-param-sub-plan": p}
    usernotice("submysterygift", a[0], params, "%s is gifting %d %s Subs to %s's community!" % (a[0], n, TIER[p], CHAN))

@command("raid <user> <viewers>")
def c_raid(name, rest, a):
    n = int(a[1])
    params = {"msg-param-displayName": a[0], "msg-param-login": a[0].lower(), "msg-param-viewerCount": str(n),
              "msg-param-profileImageURL": "https://static-cdn.jtvnw.net/jtv_user_pictures/%s-profile_image-70x70.png" % a[0].lower()}
    usernotice("raid", a[0], params, "%d raiders from %s have joined!" % (n, a[0]))

@command("continuegift <user> <gifter>   (gifter anon = anonymous)")
def c_continuegift(name, rest, a):
    if a[1].lower() in ("anon", "anonymous"):
        return usernotice("anongiftpaidupgrade", a[0], {}, "%s is continuing the Gift Sub they got from an anonymous user!" % a[0])
    params = {"msg-param-sender-login": a[1].lower(), "msg-param-sender-name": display(a[1])}
    usernotice("giftpaidupgrade", a[0], params, "%s is continuing the Gift Sub they got from %s!" % (a[0], a[1]))

@command("live [title]               stream goes live", "offline                    stream goes offline")
def c_live(name, rest, a):
    S["title"] = rest or S["title"]
    S["live"], S["started"] = name == "live", now_iso()
    out("[stream] LIVE: %r playing %r" % (S["title"], S["game"]) if S["live"] else "[stream] offline")

@command("title <text…>              channel title changed on Twitch", "game <name…>               channel game changed on Twitch")
def c_title(name, rest, a):
    S[name] = tail(rest, 0)
    out("[stream] %s: %r%s" % (name, S[name], " (id %s)" % game_id(S[name]) if name == "game" else ""))

@command("follow <user>              follow event through PubSub")
def c_follow(name, rest, a):
    push("follow by " + a[0], "following." + BID, {"display_name": display(a[0]), "username": a[0].lower(), "user_id": uid(a[0])})

@command("redeem <user> <cost> <title…> [: user input]   channel-point redemption")
def c_redeem(name, rest, a):
    cost, (title, _, text) = int(a[1]), tail(rest, 2).partition(":")
    title, ts = title.strip(), now_iso()
    redemption = {"id": str(uuid.uuid4()), "user": {"id": uid(a[0]), "login": a[0].lower(), "display_name": display(a[0])},
                  "channel_id": BID, "redeemed_at": ts,
                  "reward": {"id": str(uuid.uuid5(uuid.NAMESPACE_URL, CHAN + "/" + title)), "channel_id": BID,
                             "title": title, "prompt": "", "cost": cost, "is_user_input_required": bool(text.strip())},
                  "user_input": text.strip(), "status": "UNFULFILLED"}
    push("%s redeems %r for %d%s" % (a[0], title, cost, ", input %r" % text.strip() if text.strip() else ""),
         "channel-points-channel-v1." + BID, {"type": "reward-redeemed", "data": {"timestamp": ts, "redemption": redemption}})

@command("state                      channel, stream and connections")
def c_state(name, rest, a):
    out("[state] #%s (id %s)  title=%r  game=%r (id %s)" % (CHAN, BID, S["title"], S["game"], game_id(S["game"]) if S["game"] else "-"))
    out("[state] stream %s  chatters=%d %s" % ("LIVE since " + S["started"] if S["live"] else "offline", len(S["chatters"]),
                                              " ".join(sorted(S["chatters"]))))
    out("[state] bots: %s" % (", ".join("%s in %s" % (b["nick"], " ".join(sorted(b["chans"])) or "-") for b in BOTS) or "none"))
    out("[state] pubsub: %s" % (", ".join(" ".join(sorted(c["topics"])) or "(no topics)" for c in WS) or "none"))

@command("help                       this list")
def c_help(name, rest, a):
    for f, usage in CMDS.values():
        out("  " + usage)

@command("quit                       stop the stand-in")
def c_quit(name, rest, a):
    out("[standin] bye")
    os._exit(0)

def run(line):
    line = line.strip()
    if not line or line.startswith("#"):
        return
    cmd, _, rest = line.partition(" ")
    f, usage = CMDS.get(cmd.lower(), (None, ""))
    if not f:
        return out("unknown command %r (type help)" % cmd)
    try:
        f(cmd.lower(), rest.strip(), rest.split())
    except (IndexError, ValueError, KeyError):
        out("usage: " + usage)

class Control(socketserver.StreamRequestHandler):
    def handle(self):
        SINK.conn = self.request
        with contextlib.suppress(OSError):
            for raw in self.rfile:
                run(raw.decode("utf-8", "replace"))

def serve(server):
    server.daemon_threads = True
    threading.Thread(target=server.serve_forever, daemon=True).start()

def main():
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    for port, handler in ((ARGS.irc_port, Irc), (ARGS.pubsub_port, PubSub), (ARGS.control_port, Control)):
        serve(socketserver.ThreadingTCPServer(("127.0.0.1", port), handler))
    serve(ThreadingHTTPServer(("127.0.0.1", ARGS.helix_port), Helix))
    threading.Thread(target=pinger, daemon=True).start()
    out("[standin] Twitch stand-in for #%s (id %s): chat 127.0.0.1:%d, Helix http://127.0.0.1:%d/helix, PubSub ws://127.0.0.1:%d, "
        "control 127.0.0.1:%d; type help" % (CHAN, BID, ARGS.irc_port, ARGS.helix_port, ARGS.pubsub_port, ARGS.control_port))
    try:
        for line in sys.stdin:
            run(line)
        threading.Event().wait()   # stdin closed (run in the background): keep serving
    except KeyboardInterrupt:
        out("[standin] bye")

if __name__ == "__main__":
    main()
