#!/usr/bin/env bash
# Stand-in for the serial device (no real device is attached here); not part of the program.
# Builds modem_lines.so (see modem_lines.c), starts, unless it runs already, a socat pair of linked
# pseudo-terminals stubs/ttyV0 <-> stubs/ttyV1, then runs the command given with the library
# preloaded. The program opens one link; what is written to the other is what "the device" sends.
# Usage: stubs/device.sh COMMAND [ARGS...]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
if [ ! "$here/modem_lines.so" -nt "$here/modem_lines.c" ]; then
    gcc -shared -fPIC -O2 -o "$here/modem_lines.so" "$here/modem_lines.c" -ldl
fi
if ! pgrep -f "socat PTY,link=$here/ttyV0" >/dev/null; then
    rm -f "$here/ttyV0" "$here/ttyV1"
    setsid socat "PTY,link=$here/ttyV0,raw,echo=0" "PTY,link=$here/ttyV1,raw,echo=0" </dev/null >/dev/null 2>&1 &
    for i in $(seq 50); do [ -e "$here/ttyV0" ] && [ -e "$here/ttyV1" ] && break; sleep 0.1; done
fi
export LD_PRELOAD="$here/modem_lines.so${LD_PRELOAD:+:$LD_PRELOAD}"
exec "$@"
