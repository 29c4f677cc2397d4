#!/usr/bin/env python3
"""Stands in for the headset and its USB dongle: speaks the dongle's side of ThinkGear packets on a pty.

headset.py [PORT] [--id HHHH] [--paired] [key=value ...]
PORT: path of the link to the pty (default: the first free /dev/ttyUSBn), printed once ready.
Keys (only those given are sent): poor, attention, meditation, blink, battery, raw,
eeg=delta,theta,lowAlpha,highAlpha,lowBeta,highBeta,lowGamma,highGamma.
Stdin: "stop" stops the headset packets (a lost headset; the dongle goes back to its status rows).
"""
import os, select, signal, sys, time, tty

CODES = {"battery": 0x01, "poor": 0x02, "attention": 0x04, "meditation": 0x05, "blink": 0x16}


def packet(rows):
    payload = bytes(rows)
    return bytes([0xAA, 0xAA, len(payload)]) + payload + bytes([~sum(payload) & 0xFF])


opts = sys.argv[1:]
headset_id = None
if "--id" in opts:
    i = opts.index("--id")
    headset_id = bytes.fromhex(opts[i + 1])
    del opts[i:i + 2]
values = dict(a.split("=", 1) for a in opts if "=" in a)
args = [a for a in opts if not a.startswith("--") and "=" not in a]
sending = "--paired" in opts

rows = []
for key, code in CODES.items():
    if key in values:
        rows += [code, int(values[key])]
if "eeg" in values:
    rows += [0x83, 24] + [b for v in values["eeg"].split(",") for b in int(v).to_bytes(3, "big")]
raw = [0x80, 2] + list(int(values["raw"]).to_bytes(2, "big", signed=True)) if "raw" in values else None

signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
master, slave = os.openpty()
tty.setraw(slave)
os.set_blocking(master, False)
port = args[0] if args else next("/dev/ttyUSB%d" % n for n in range(100) if not os.path.lexists("/dev/ttyUSB%d" % n))
os.symlink(os.ttyname(slave), port)
print(port, flush=True)


def send(data):
    try:
        os.write(master, data)
    except BlockingIOError:
        pass  # nobody reads the port: the bytes are lost, as on a serial line


try:
    inputs, commands, next_tick = [master, sys.stdin], b"", 0
    while True:
        ready, _, _ = select.select(inputs, [], [], max(0, next_tick - time.time()))
        if sys.stdin in ready:
            line = sys.stdin.readline()
            if not line:
                inputs.remove(sys.stdin)
            elif line.strip() == "stop":
                sending = False
        if master in ready:
            commands += os.read(master, 64)
            while commands:
                if commands[0] == 0xC2:  # auto-scan
                    found, commands = headset_id, commands[1:]
                elif commands[0] == 0xC0 and len(commands) >= 3:  # connect to an ID
                    found = headset_id if commands[1:3] == headset_id else None
                    commands = commands[3:]
                elif commands[0] == 0xC1:  # confirm
                    sending, commands = True, commands[1:]
                    continue
                elif commands[0] == 0xC0:
                    break
                else:
                    commands = commands[1:]
                    continue
                send(packet([0xD0, 2] + list(found)) if found else packet([0xD1, 0]))
        if time.time() >= next_tick:
            next_tick = time.time() + 0.25
            if not sending:
                send(packet([0xD4, 1, 0x00]))  # dongle ready
            else:
                send(packet(rows))
                if raw:
                    send(packet(raw))
finally:
    os.remove(port)
