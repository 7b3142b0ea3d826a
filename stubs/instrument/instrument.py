#!/usr/bin/env python3
"""Stand-in for the measuring instrument, a device this machine lacks.

It plays the instrument's side of the serial protocol over a pseudo-terminal. The pty's slave
is linked to the path given on the command line; the program opens that path as its port (with
../modemlines/libmodemlines.so preloaded, since a pty has no modem lines).

Lines typed on standard input:
  DIST AZIMUTH INCLINATION [ROLL]   a shot: metres and degrees (sent as a packet of kind 1)
  GX GY GZ MX MY MZ                 in calibration mode: raw readings, sent as G (kind 2), then M (kind 3)
Each packet is sent again every RESEND seconds until the program acknowledges it; the next one
waits. Commands from the program: 0x31 and 0x30 start and stop calibration mode, 0x38 reads and
0x39 writes 4 bytes of memory. The memory starts with identity coefficients at 0x8010.

Usage: instrument.py PORT_PATH [RESEND]
"""
import os
import pty
import select
import sys
import time
import tty

COEFF_ADDR = 0x8010


def say(text):
    print(text, flush=True)


class Instrument:
    def __init__(self, master, resend):
        self.master = master
        self.resend = resend
        self.toggle = 0
        self.queue = []
        self.current = None
        self.sent_at = 0.0
        self.calib = False
        self.memory = bytearray(0x10000)
        self.incoming = bytearray()
        # Identity calibration: offsets 0, matrix diagonals 16384, for G and then M.
        for offset in (2, 12, 22, 26, 36, 46):
            self.memory[COEFF_ADDR + offset:COEFF_ADDR + offset + 2] = (16384).to_bytes(2, "little")

    def packet(self, kind, a, b, c, d=0):
        kind |= ((a >> 16) & 1) << 6 | self.toggle << 7
        self.toggle ^= 1
        return bytes([kind, a & 0xff, (a >> 8) & 0xff, b & 0xff, (b >> 8) & 0xff,
                      c & 0xff, (c >> 8) & 0xff, d & 0xff])

    def typed(self, line):
        words = line.split()
        if not words:
            return
        try:
            values = [float(w) for w in words]
        except ValueError:
            say("? " + line)
            return
        if self.calib and len(values) == 6:
            g = [int(v) & 0xffff for v in values[:3]]
            m = [int(v) & 0xffff for v in values[3:]]
            self.queue.append(("G " + " ".join(words[:3]), self.packet(2, *g)))
            self.queue.append(("M " + " ".join(words[3:]), self.packet(3, *m)))
        elif not self.calib and len(values) in (3, 4):
            dist = int(round(values[0] * 1000)) & 0x1ffff
            azimuth = int(round(values[1] * 65536 / 360)) & 0xffff
            incl = int(round(values[2] * 65536 / 360)) & 0xffff
            roll = int(round(values[3] * 256 / 360)) & 0xff if len(values) == 4 else 0
            self.queue.append(("shot %s" % " ".join(words), self.packet(1, dist, azimuth, incl, roll)))
        else:
            say("? " + line + (" (calibration mode: 6 raw values)" if self.calib else " (DIST AZIMUTH INCLINATION [ROLL])"))

    def send_next(self, now):
        if self.current is None and self.queue:
            self.current = self.queue.pop(0)
            self.sent_at = 0.0
        if self.current is not None and now - self.sent_at >= self.resend:
            os.write(self.master, self.current[1])
            say(("sent " if self.sent_at == 0.0 else "sent again ") + self.current[0])
            self.sent_at = now

    def received(self, data):
        self.incoming += data
        while self.incoming:
            code = self.incoming[0]
            if code in (0x55, 0xd5):
                del self.incoming[:1]
                if self.current is not None and code == (0xd5 if self.current[1][0] & 0x80 else 0x55):
                    say("ack " + self.current[0])
                    self.current = None
                else:
                    say("ack 0x%02x (nothing waiting for it)" % code)
            elif code in (0x30, 0x31):
                del self.incoming[:1]
                self.calib = code == 0x31
                say("calibration " + ("started" if self.calib else "stopped"))
            elif code == 0x38 or code == 0x39:
                size = 3 if code == 0x38 else 7
                if len(self.incoming) < size:
                    return
                address = self.incoming[1] | self.incoming[2] << 8
                if code == 0x39:
                    self.memory[address:address + 4] = self.incoming[3:7]
                data = bytes(self.memory[address:address + 4])
                del self.incoming[:size]
                os.write(self.master, bytes([0x38, address & 0xff, address >> 8]) + data + b"\0")
                say("%s 0x%04x %s" % ("read" if code == 0x38 else "write", address, data.hex(" ")))
            else:
                del self.incoming[:1]
                say("unknown byte 0x%02x" % code)


def main():
    if len(sys.argv) < 2:
        sys.exit(__doc__)
    path = sys.argv[1]
    resend = float(sys.argv[2]) if len(sys.argv) > 2 else 2.0
    master, slave = pty.openpty()
    # Raw at once: a pty in its default mode echoes what is written back to the writer.
    tty.setraw(slave)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    say("instrument on %s (%s)" % (path, os.ttyname(slave)))
    device = Instrument(master, resend)
    stdin = sys.stdin.fileno()
    inputs = [master, stdin]
    typed = b""
    try:
        while True:
            ready, _, _ = select.select(inputs, [], [], 0.1)
            if stdin in ready:
                data = os.read(stdin, 1024)
                if not data:
                    inputs.remove(stdin)
                typed += data
                while b"\n" in typed:
                    line, typed = typed.split(b"\n", 1)
                    device.typed(line.decode().strip())
            if master in ready:
                device.received(os.read(master, 256))
            device.send_next(time.monotonic())
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(path)


if __name__ == "__main__":
    main()
