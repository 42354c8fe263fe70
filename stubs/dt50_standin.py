#!/usr/bin/env python3
"""Stand-in for a DT50 module, the device the program talks to: not the module's firmware, just a
plain device that lets the project's code run on a machine with no serial hardware.

It is the device end of a pseudo-terminal, reached through a link under /dev (default
/dev/ttyUSB50) that Mono's SerialPort lists and opens. The program's process needs ptyshim.so,
beside this file, as LD_PRELOAD (see its top). It plays one module of one family:
  M family (AT+ and ATO commands): NINA-B3, NINA-W1 or ODIN-W2
  B family (AT* commands): OBS421
It starts in data mode, where what it receives goes to its remote peer, which sends it straight
back. The escape sequence, with a guard time of silence before and after it, puts it into AT mode.
In AT mode it echoes each command line, then answers with data lines and OK, or with ERROR. It
keeps its GPIO pin modes and levels, its UART settings and its mode while it runs.

Usage: dt50_standin.py [--model NINA-B3|NINA-W1|ODIN-W2|OBS421] [--link /dev/ttyUSB50]
                       [--input PIN=LEVEL ...] [--escape ///] [--guard 0.5] [--no-ok COMMAND ...]
It prints "ready LINK" once the link is there, and removes the link when it is stopped.
"""
import argparse
import os
import pty
import select
import signal
import sys
import time
import tty

FAMILY = {"NINA-B3": "M", "NINA-W1": "M", "ODIN-W2": "M", "OBS421": "B"}
WIFI_MODELS = ("NINA-W1", "ODIN-W2")
# Pin modes, as each family's configuration command names them.
OUTPUT_MODE = {"M": 0, "B": 0}
INPUT_MODE = {"M": 1, "B": 2}


class Module:
    def __init__(self, options, port):
        self.model = options.model
        self.family = FAMILY[options.model]
        self.version = options.version
        self.bt_address = options.bt
        self.wifi_address = options.wifi
        self.no_ok = options.no_ok
        self.escape = options.escape.encode()
        self.guard = options.guard
        self.port = port
        self.at_mode = False
        self.line = b""
        self.pending = b""
        self.pending_since = 0.0
        self.last_received = 0.0
        self.pin_modes = {}
        self.levels = dict(options.input)
        if self.family == "M":
            self.uart = ["115200", "1", "8", "1", "1", "1"]
        else:
            self.uart = ["9", "1", "1", "1", "1", "1", "0"]

    def run(self):
        while True:
            timeout = None
            if self.pending:
                timeout = max(0.0, self.pending_since + self.guard - time.monotonic())
            ready, _, _ = select.select([self.port], [], [], timeout)
            now = time.monotonic()
            if ready:
                self.receive(os.read(self.port, 4096), now)
            elif self.pending and now - self.pending_since >= self.guard:
                pending, self.pending = self.pending, b""
                if pending == self.escape:
                    self.escaped()
                else:
                    self.handle(pending)

    def receive(self, data, now):
        """Holds back what may be the escape sequence until the guard time after it has passed."""
        quiet = now - self.last_received >= self.guard
        self.last_received = now
        if self.pending:
            data, self.pending = self.pending + data, b""
            if self.escape.startswith(data):
                self.pending, self.pending_since = data, now
                return
        elif quiet and self.escape.startswith(data):
            self.pending, self.pending_since = data, now
            return
        self.handle(data)

    def escaped(self):
        self.at_mode = True
        self.line = b""
        if self.family == "M":
            self.send("", "OK")

    def handle(self, data):
        if not self.at_mode:
            # The remote peer sends back what it gets.
            os.write(self.port, data)
            return
        self.line += data
        while b"\r" in self.line:
            command, self.line = self.line.split(b"\r", 1)
            command = command.replace(b"\n", b"").decode("latin-1")
            answer = self.command(command)
            if answer is None:
                self.send(command, "ERROR")
            else:
                self.send(command, *answer, *([] if command in self.no_ok else ["OK"]))
                if command in ("ATO", "AT*ADDM"):
                    self.at_mode = False

    def send(self, *lines):
        os.write(self.port, "".join(line + "\r\n" for line in lines).encode("latin-1"))

    def command(self, command):
        """Returns the data lines of an accepted command, or None for ERROR."""
        if command in ("AT", "AT&W") or command == ("ATO" if self.family == "M" else "AT*ADDM"):
            return []
        if self.family == "M":
            named = {"AT+GMR": self.version, "AT+GMM": self.model, "AT+UMLA=1": "+UMLA:" + self.bt_address}
            if self.model in WIFI_MODELS:
                named["AT+UMLA=2"] = "+UMLA:" + self.wifi_address
            config, read, write, uart = "AT+UGPIOC=", "AT+UGPIOR=", "AT+UGPIOW=", "AT+UMRS"
        else:
            named = {"AT*AILVI?": '*AILVI:"%s","%s %s"' % (self.model, self.version, self.model),
                     "AT*AILBA?": "*AILBA:" + self.bt_address}
            config, read, write, uart = "AT*AMCIO=", "AT*AMRIO=", "AT*AMWIO=", "AT*AMRS"
        if command in named:
            return [named[command]]
        if command == uart + "?":
            return [uart[2:] + ":" + ",".join(self.uart)]
        try:
            if command.startswith(uart + "="):
                fields = command[len(uart) + 1:].split(",")
                if fields[-1] == "" and self.family == "B":
                    fields.pop()
                if len(fields) != len(self.uart):
                    return None
                [int(field) for field in fields]
                self.uart = fields
                return []
            if command.startswith(config):
                pin, mode = [int(field) for field in command[len(config):].split(",")]
                self.pin_modes[pin] = mode
                return []
            if command.startswith(read):
                pin = int(command[len(read):])
                if self.pin_modes.get(pin) not in (OUTPUT_MODE[self.family], INPUT_MODE[self.family]):
                    return None
                level = self.levels.get(pin, 0)
                if self.family == "M":
                    return ["+UGPIOR:%d,%d" % (pin, level)]
                return ["*AMRIO:%d" % level]
            if command.startswith(write):
                pin, level = [int(field) for field in command[len(write):].split(",")]
                if self.pin_modes.get(pin) != OUTPUT_MODE[self.family] or level not in (0, 1):
                    return None
                self.levels[pin] = level
                return []
        except ValueError:
            return None
        return None


def pin_level(text):
    pin, level = text.split("=")
    return int(pin), int(level)


def main():
    parser = argparse.ArgumentParser(description="DT50 module stand-in on a pseudo-terminal")
    parser.add_argument("--model", choices=sorted(FAMILY), default="NINA-B3")
    parser.add_argument("--link", default="/dev/ttyUSB50")
    parser.add_argument("--version", default="2.1.0")
    parser.add_argument("--bt", default="D4CA6E000001")
    parser.add_argument("--wifi", default="D4CA6E000002")
    parser.add_argument("--input", type=pin_level, action="append", default=[],
                        help="level of an input pin, as PIN=LEVEL")
    parser.add_argument("--escape", default="///")
    parser.add_argument("--guard", type=float, default=0.5, help="seconds of silence around the escape")
    parser.add_argument("--no-ok", action="append", default=[], help="a command answered without its OK line")
    options = parser.parse_args()

    master, slave = pty.openpty()
    # The stand-in keeps the slave end open too, so the program closing the port is no hang-up.
    tty.setraw(slave)
    if os.path.lexists(options.link):
        os.remove(options.link)
    os.symlink(os.ttyname(slave), options.link)

    def stop(*_):
        if os.path.islink(options.link):
            os.remove(options.link)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready " + options.link, flush=True)
    try:
        Module(options, master).run()
    finally:
        stop()


if __name__ == "__main__":
    main()
