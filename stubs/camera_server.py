#!/usr/bin/env python3
"""Stand-in for the Python video server, a server with a camera (a device) that can't be had here.

On 127.0.0.1:12345 it sends the image files named on its command line, in turn and over again, about
30 a second, each as a 4-byte little-endian length and the file's bytes, until the client goes; then
it waits for the next client.
"""
import socket
import struct
import sys
import time

if len(sys.argv) < 2:
    sys.exit("usage: camera_server.py IMAGE [IMAGE ...]")
frames = [open(path, "rb").read() for path in sys.argv[1:]]
with socket.create_server(("127.0.0.1", 12345)) as server:
    while True:
        client, _ = server.accept()
        with client:
            try:
                for i in range(sys.maxsize):
                    frame = frames[i % len(frames)]
                    client.sendall(struct.pack("<i", len(frame)) + frame)
                    time.sleep(1 / 30)
            except OSError:
                pass
