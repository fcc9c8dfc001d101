#!/usr/bin/env bash
# Plain stand-in for the controller, a device that is not rebuilt here. Debian's socat answers
# each UDP datagram on 127.0.0.1:30313 and each write on the serial line /tmp/ttyController with
# the same bytes. Usage: stubs/controller.sh <command> [arguments...]; runs the command while the
# stand-in listens, then stops it and exits with the command's exit code.
if ! command -v socat >/dev/null 2>&1; then
    apt-get update && apt-get install -y socat || exit 1
fi
socat UDP4-RECVFROM:30313,bind=127.0.0.1,fork EXEC:cat &
udp=$!
socat PTY,link=/tmp/ttyController,raw,echo=0 EXEC:cat &
serial=$!
while [ ! -e /tmp/ttyController ]; do
    sleep 0.1
done
"$@"
code=$?
kill "$udp" "$serial"
exit $code
