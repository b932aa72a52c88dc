#!/usr/bin/env python3
"""Stand-in for Discord's gateway and REST API, for the Discord.Net replacement in stubs/Discord.

Holds one guild from discord_guild.json (beside this script) and speaks JSON lines over TCP with
the bot on 127.0.0.1:16900 (point the bot at it with DISCORD_GATEWAY=127.0.0.1:16900). A person
types commands on stdin, or a script sends the same lines to the control port 127.0.0.1:16901
(which also receives everything printed). Everything the bot sends is printed.

Commands:
  say <member> <channel> <text...>   post a message as a member (@name becomes a mention)
  click <member> <custom_id>         click the newest button with that id
  voice <member> <channel|none>      move a member into a voice channel (or out)
  grant <member> <role>              give a member a role
  revoke <member> <role>             take a role from a member
  guild                              show roles, channels and members
  help                               this text
Members, channels and roles are named by name or id; standard library only.
"""
import argparse
import json
import os
import re
import socket
import sys
import threading
import time

lock = threading.RLock()
controls = []           # control connections, which receive all output
bot_conn = None         # the bot's gateway connection
state = {}
buttons = []            # (message id, channel id, custom ids) of bot messages with buttons
interactions = {}       # interaction id -> (member, custom id, channel id), until answered
last_id = [0]


def out(line):
    with lock:
        print(line, flush=True)
        for c in list(controls):
            try:
                c.sendall((line + "\n").encode())
            except OSError:
                controls.remove(c)


def new_id():
    with lock:
        last_id[0] = max(last_id[0] + 1, (int(time.time() * 1000) - 1420070400000) << 22)
        return str(last_id[0])


def find(items, name):
    name = name.lstrip("#@")
    for i in items:
        if i["id"] == name or i.get("name", i.get("username", "")).lower() == name.lower():
            return i
    return None


def member(name):
    return find(state["guild"]["members"], name)


def channel(name, kind):
    c = find(state["guild"]["channels"], name)
    return c if c and c["type"] == kind else None


def role(name):
    return find(state["guild"]["roles"], name)


def name_of(uid):
    if uid == state["bot"]["id"]:
        return state["bot"]["username"]
    m = find(state["guild"]["members"], uid)
    return m["username"] if m else uid


def mention(word):
    if word.lower() == state["bot"]["username"].lower():
        return "<@%s>" % state["bot"]["id"]
    m = member(word)
    return "<@%s>" % m["id"] if m else "@" + word


def render(text):
    """Shows mentions by name."""
    text = re.sub(r"<@!?(\d+)>", lambda m: "@" + name_of(m.group(1)), text)
    return re.sub(r"<@&(\d+)>", lambda m: "@" + (role(m.group(1)) or {"name": m.group(1)})["name"], text)


def send(obj):
    with lock:
        if bot_conn is None:
            out("(the bot is not connected)")
            return False
        try:
            bot_conn.sendall((json.dumps(obj) + "\n").encode())
            return True
        except OSError:
            out("(the bot's connection is closed)")
            return False


def print_message(head, msg):
    lines = (msg.get("content") or "").split("\n")
    out(head + " " + render(lines[0]) + (" [tts]" if msg.get("tts") else ""))
    for line in lines[1:]:
        out("    " + render(line))
    for e in msg.get("embeds") or []:
        out("  [embed]")
        for key in ("title", "url"):
            if e.get(key):
                out("    %s: %s" % (key, render(e[key])))
        if e.get("description"):
            for i, line in enumerate(e["description"].split("\n")):
                out(("    description: " if i == 0 else "                 ") + render(line))
        if "color" in e:
            out("    color: #%06X" % e["color"])
        for key in ("image", "thumbnail"):
            if e.get(key):
                out("    %s: %s" % (key, e[key]["url"]))
    styles = {1: "primary", 2: "secondary", 3: "success", 4: "danger", 5: "link"}
    for row in msg.get("components") or []:
        for b in row.get("components", []):
            out("  [button] \"%s\" custom_id=%s style=%s" % (b.get("label"), b.get("custom_id"), styles.get(b.get("style"), b.get("style"))))


def error(text):
    out("  ! " + text)
    send({"op": "error", "message": text})


def ready():
    guild = dict(state["guild"])
    guild["members"] = guild["members"] + [dict(state["bot"], bot=True, roles=[], voice_channel_id=state["bot_voice"])]
    send({"op": "ready", "user": state["bot"], "guilds": [guild]})


def handle_bot(o):
    op = o.get("op")
    g = state["guild"]
    if op == "login":
        out("[gateway] the bot logged in (token %s..., intents %s)" % (str(o.get("token"))[:10], o.get("intents")))
        ready()
    elif op == "message":
        c = channel(o.get("channel_id", ""), "text")
        if c is None:
            return error("Unknown Channel %s" % o.get("channel_id"))
        print_message("[#%s] %s:" % (c["name"], state["bot"]["username"]), o)
        ids = [b["custom_id"] for row in o.get("components") or [] for b in row.get("components", [])]
        if ids:
            buttons.append((o["id"], c["id"], ids))
    elif op == "dm":
        m = member(o.get("user_id", ""))
        if m is None:
            return error("Unknown User %s" % o.get("user_id"))
        print_message("[DM to %s] %s:" % (m["username"], state["bot"]["username"]), o)
    elif op == "interaction_response":
        i = interactions.pop(o.get("interaction_id"), None)
        if i is None:
            return error("Unknown interaction %s (or already answered)" % o.get("interaction_id"))
        c = channel(i[2], "text")
        print_message("[#%s] %s, replying to %s's click on %s%s:" % (c["name"], state["bot"]["username"], i[0]["username"], i[1],
                                                                      " (only they see it)" if o.get("ephemeral") else ""), o)
    elif op == "add_role":
        m, r = member(o.get("user_id", "")), role(o.get("role_id", ""))
        if m is None or r is None or o.get("guild_id") != g["id"]:
            return error("Unknown Member or Role (%s, %s)" % (o.get("user_id"), o.get("role_id")))
        if r["id"] not in m["roles"]:
            m["roles"].append(r["id"])
        out("[role] %s was given the role %s" % (m["username"], r["name"]))
        send({"op": "member_update", "guild_id": g["id"], "user_id": m["id"], "roles": m["roles"]})
    elif op == "voice_join":
        c = channel(o.get("channel_id", ""), "voice")
        if c is None:
            return error("Unknown voice channel %s" % o.get("channel_id"))
        state["bot_voice"] = c["id"]
        out("[voice] %s joined the voice channel %s" % (state["bot"]["username"], c["name"]))
    elif op == "voice_leave":
        c = channel(o.get("channel_id", ""), "voice")
        state["bot_voice"] = None
        n = int(o.get("bytes") or 0)
        out("[voice] %s left the voice channel %s (%d bytes of PCM sent, %.2f s of 48 kHz 16-bit stereo)"
            % (state["bot"]["username"], c["name"] if c else o.get("channel_id"), n, n / 192000.0))
    else:
        out("[gateway] unknown op from the bot: %s" % json.dumps(o))


def serve_bot(conn):
    global bot_conn
    with lock:
        if bot_conn is not None:
            out("[gateway] a new connection replaces the old one")
            try:
                bot_conn.close()
            except OSError:
                pass
        bot_conn = conn
    out("[gateway] the bot connected")
    try:
        for line in conn.makefile("r", encoding="utf-8"):
            if line.strip():
                with lock:
                    try:
                        handle_bot(json.loads(line))
                    except (ValueError, KeyError, TypeError) as e:
                        out("[gateway] bad line from the bot (%s): %s" % (e, line.strip()))
    except OSError:
        pass
    with lock:
        if bot_conn is conn:
            bot_conn = None
            state["bot_voice"] = None
            out("[gateway] the bot disconnected")


def command(line):
    parts = line.split()
    if not parts:
        return
    cmd, g = parts[0].lower(), state["guild"]
    if cmd == "say" and len(parts) >= 4:
        m, c = member(parts[1]), channel(parts[2], "text")
        if m is None or c is None:
            return out("no such member or text channel")
        text = line.split(None, 3)[3]
        text = re.sub(r"@(\w+)", lambda x: mention(x.group(1)), text)
        out("[#%s] %s: %s" % (c["name"], m["username"], render(text)))
        send({"op": "message_create", "id": new_id(), "guild_id": g["id"], "channel_id": c["id"], "author_id": m["id"], "content": text})
    elif cmd == "click" and len(parts) == 3:
        m = member(parts[1])
        b = next((b for b in reversed(buttons) if parts[2] in b[2]), None)
        if m is None or b is None:
            return out("no such member, or no bot message has a button with that custom_id")
        iid = new_id()
        interactions[iid] = (m, parts[2], b[1])
        out("[click] %s clicked %s on message %s" % (m["username"], parts[2], b[0]))
        send({"op": "interaction_create", "id": iid, "type": "component", "guild_id": g["id"], "channel_id": b[1],
              "message_id": b[0], "user_id": m["id"], "custom_id": parts[2]})
    elif cmd == "voice" and len(parts) == 3:
        m = member(parts[1])
        c = None if parts[2].lower() == "none" else channel(parts[2], "voice")
        if m is None or (c is None and parts[2].lower() != "none"):
            return out("no such member or voice channel")
        m["voice_channel_id"] = c["id"] if c else None
        out("[voice] %s is now in %s" % (m["username"], c["name"] if c else "no voice channel"))
        send({"op": "voice_state", "guild_id": g["id"], "user_id": m["id"], "channel_id": m["voice_channel_id"]})
    elif cmd in ("grant", "revoke") and len(parts) == 3:
        m, r = member(parts[1]), role(parts[2])
        if m is None or r is None:
            return out("no such member or role")
        if cmd == "grant" and r["id"] not in m["roles"]:
            m["roles"].append(r["id"])
        if cmd == "revoke" and r["id"] in m["roles"]:
            m["roles"].remove(r["id"])
        out("[role] %s now has: %s" % (m["username"], ", ".join(role(x)["name"] for x in m["roles"]) or "no roles"))
        send({"op": "member_update", "guild_id": g["id"], "user_id": m["id"], "roles": m["roles"]})
    elif cmd == "guild":
        out("guild %s (%s)" % (g["name"], g["id"]))
        out("  roles: " + ", ".join("%s (%s)" % (r["name"], r["id"]) for r in g["roles"]))
        for c in g["channels"]:
            out("  %s channel %s (%s)" % (c["type"], c["name"], c["id"]))
        for m in g["members"]:
            out("  member %s (%s)%s roles: %s; voice: %s; avatar: %s" % (
                m["username"], m["id"], " [bot]" if m.get("bot") else "",
                ", ".join(role(x)["name"] for x in m["roles"]) or "-",
                (channel(m["voice_channel_id"], "voice") or {"name": "-"})["name"] if m.get("voice_channel_id") else "-",
                m.get("avatar_url") or "-"))
        out("  the bot is in voice channel: %s" % ((channel(state["bot_voice"], "voice") or {"name": "-"})["name"] if state["bot_voice"] else "-"))
    elif cmd == "help":
        out(__doc__.split("Commands:\n")[1].rstrip())
    else:
        out("unknown command or wrong arguments; type help")


def serve_control(conn):
    with lock:
        controls.append(conn)
    try:
        for line in conn.makefile("r", encoding="utf-8"):
            with lock:
                command(line.strip())
    except OSError:
        pass
    with lock:
        if conn in controls:
            controls.remove(conn)


def listen(port, handler):
    s = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind(("127.0.0.1", port))
    s.listen(4)

    def accept():
        while True:
            conn, _ = s.accept()
            threading.Thread(target=handler, args=(conn,), daemon=True).start()
    threading.Thread(target=accept, daemon=True).start()


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    p = argparse.ArgumentParser(description="Discord gateway stand-in (one guild, JSON lines over TCP)")
    p.add_argument("--guild", default=os.path.join(here, "discord_guild.json"))
    p.add_argument("--port", type=int, default=16900)
    p.add_argument("--control", type=int, default=16901)
    a = p.parse_args()
    with open(a.guild, encoding="utf-8") as f:
        data = json.load(f)
    state.update(bot=data["bot"], guild=data["guild"], bot_voice=None)
    listen(a.port, serve_bot)
    listen(a.control, serve_control)
    out("Discord stand-in: guild %s, gateway 127.0.0.1:%d, control 127.0.0.1:%d; type help"
        % (state["guild"]["name"], a.port, a.control))
    for line in sys.stdin:
        with lock:
            command(line.strip())
    threading.Event().wait()


if __name__ == "__main__":
    try:
        main()
    except KeyboardInterrupt:
        pass
