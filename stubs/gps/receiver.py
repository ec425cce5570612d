#!/usr/bin/env python3
"""Stand-in for a GPS receiver, part 1 of 2 (part 2 is modemctl.c).

Makes a pseudo-terminal pair with socat, links the program's end at PORT (the path that FindMe's
Port setting names), and writes a $GPRMC sentence with a correct checksum to the other end about
once a second. Status is A (a fix) at LATITUDE LONGITUDE, or V (no fix) with --no-fix.
While it runs, a line typed on its standard input changes what it sends:
    A                  a fix from now on
    V                  no fix from now on
    LATITUDE LONGITUDE a new position
Ctrl-C or SIGTERM stops it, and socat removes PORT.

    python3 stubs/gps/receiver.py /tmp/gps0 44.8170 20.4610 --no-fix
"""
import argparse
import os
import select
import signal
import subprocess
import sys
import time


def coordinate(value, degree_digits, positive, negative):
    """ddmm.mmmm (or dddmm.mmmm) and its hemisphere letter."""
    hemisphere = positive if value >= 0 else negative
    value = abs(value)
    degrees = int(value)
    minutes = (value - degrees) * 60
    return "%0*d%07.4f" % (degree_digits, degrees, minutes), hemisphere


def sentence(latitude, longitude, fix):
    now = time.gmtime()
    lat, ns = coordinate(latitude, 2, "N", "S")
    lon, ew = coordinate(longitude, 3, "E", "W")
    body = "GPRMC,%s,%s,%s,%s,%s,%s,000.0,000.0,%s,,," % (
        time.strftime("%H%M%S", now), "A" if fix else "V", lat, ns, lon, ew, time.strftime("%d%m%y", now))
    checksum = 0
    for character in body:
        checksum ^= ord(character)
    return "$%s*%02X\r\n" % (body, checksum)


def main():
    parser = argparse.ArgumentParser(description="GPS receiver stand-in on a pseudo-terminal.")
    parser.add_argument("port")
    parser.add_argument("latitude", type=float)
    parser.add_argument("longitude", type=float)
    parser.add_argument("--no-fix", action="store_true", help="send status V until told A")
    args = parser.parse_args()

    feed = args.port + ".feed"
    for link in (args.port, feed):
        if os.path.islink(link):
            os.remove(link)
    signal.signal(signal.SIGTERM, signal.default_int_handler)
    socat = subprocess.Popen(["socat", "pty,raw,echo=0,link=" + args.port, "pty,raw,echo=0,link=" + feed])
    try:
        while not os.path.exists(feed) or not os.path.exists(args.port):
            time.sleep(0.1)
        out = os.open(feed, os.O_WRONLY | os.O_NOCTTY)
        latitude, longitude, fix = args.latitude, args.longitude, not args.no_fix
        inputs = [sys.stdin]
        print("Sending on %s; type A, V or LATITUDE LONGITUDE." % args.port, flush=True)
        while True:
            line = sentence(latitude, longitude, fix)
            os.write(out, line.encode("ascii"))
            print(line, end="", flush=True)
            if not select.select(inputs, [], [], 1.0)[0]:
                continue
            typed = os.read(sys.stdin.fileno(), 4096).decode()
            if not typed:
                # End of input: keep sending as it is, once a second.
                inputs = []
            for words in (command.split() for command in typed.splitlines()):
                if words in (["A"], ["V"]):
                    fix = words == ["A"]
                elif len(words) == 2:
                    latitude, longitude = float(words[0]), float(words[1])
    except KeyboardInterrupt:
        pass
    finally:
        socat.terminate()
        socat.wait()


if __name__ == "__main__":
    main()
