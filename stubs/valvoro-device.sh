#!/usr/bin/env bash
# Stand-in for the VALVORO device, which is not rebuilt here: it only sends event codes to the
# logger, through bash's own /dev/udp and /dev/tcp.
#   valvoro-device.sh udp HOST PORT CODE...     for each CODE, one datagram "GC", then one datagram CODE
#   valvoro-device.sh tcp HOST PORT MESSAGE...  for each MESSAGE, one connection that writes it and closes
set -e
if [ $# -lt 4 ] || { [ "$1" != udp ] && [ "$1" != tcp ]; }; then
    echo "usage: $0 udp|tcp HOST PORT CODE..." >&2
    exit 2
fi
proto=$1 host=$2 port=$3
shift 3
for code in "$@"; do
    if [ "$proto" = udp ]; then
        printf 'GC' > "/dev/udp/$host/$port"
    fi
    printf '%s' "$code" > "/dev/$proto/$host/$port"
done
