#!/usr/bin/env bash
# Builds the user32 stand-in libwin32stub.so beside this script; the programs that import user32
# copy it next to them in out/ and map it in by a <dllmap> in their .exe.config.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libwin32stub.so win32stub.c
