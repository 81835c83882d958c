#!/usr/bin/env bash
# Stand-in for a machine with a serial adapter: runs a command in a private /dev, where the
# machine's own ttyS* are not, with the modem-line shim (modemlines.c) preloaded, so that a
# pseudo-terminal linked there as /dev/ttyUSB0 opens as a serial port.
set -e
here=$(cd "$(dirname "$0")" && pwd)
[ -f "$here/modemlines.so" ] || gcc -shared -fPIC -o "$here/modemlines.so" "$here/modemlines.c" -ldl
exec bwrap --dev-bind / / --dev /dev --setenv LD_PRELOAD "$here/modemlines.so" "$@"
