#!/usr/bin/env python3
"""Stands in for the "M" phone app (Schiesssport-Manager Mobile) sending an .smx package to W's LAN
receiver (W2520LanServer, menu 5.6). Usage:

    python3 stubs/m-app-sender.py http://127.0.0.1:PORT/ CODE package.smx [--wait SECONDS]

It posts the package with the access code shown in W's dialog, waits until W has imported
(committed), rejected or failed it, saves a return package W staged as package.smx.rueck.smx,
and confirms the outcome as the app does. Exit code: 0 committed, 2 rejected/failed, 1 error
(wrong code, no receiver, timeout)."""
import json, sys, time, urllib.error, urllib.parse, urllib.request

def call(base, code, method, path, data=None, raw=False, **query):
    url = base.rstrip("/") + path + "?" + urllib.parse.urlencode(dict(code=code, **query))
    req = urllib.request.Request(url, data=data, method=method, headers={"Content-Type": "application/json"})
    with urllib.request.urlopen(req, timeout=30) as answer:
        text = answer.read().decode("utf-8")
        return text if raw else json.loads(text or "{}")

def main(argv):
    if len(argv) < 4:
        print(__doc__); return 1
    base, code, path = argv[1], argv[2], argv[3]
    wait = float(argv[argv.index("--wait") + 1]) if "--wait" in argv else 120.0
    try:
        with open(path, "rb") as f:
            sent = call(base, code, "POST", "/paket", f.read())
        print("gesendet:", sent["id"])
        end = time.time() + wait
        while True:
            status = call(base, code, "GET", "/status", id=sent["id"])
            if status["state"] != "pending": break
            if time.time() > end:
                print("keine Antwort von W"); return 1
            time.sleep(0.5)
        if status.get("return"):
            with open(path + ".rueck.smx", "w", encoding="utf-8") as f:
                f.write(call(base, code, "GET", "/rueckpaket", raw=True, id=sent["id"]))
            print("Rückpaket:", path + ".rueck.smx")
        call(base, code, "POST", "/quittung", b"", id=sent["id"])
        print("Ergebnis:", status["state"])
        return 0 if status["state"] == "committed" else 2
    except urllib.error.HTTPError as e:
        print("abgewiesen:", e.code, e.read().decode("utf-8", "replace")); return 1
    except OSError as e:
        print("Fehler:", e); return 1

if __name__ == "__main__":
    sys.exit(main(sys.argv))
