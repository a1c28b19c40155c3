#!/bin/bash
# Stand-in printer network, for tests and tries: runs the given command inside a network
# namespace of its own (unshare -n, as root), where the stand-in printers answer SNMP (Debian's
# snmpd with printer-a.conf at 192.0.2.10, and again at 10.10.12.10 for a printer in a 10.x range,
# and printer-b.conf at 192.0.2.11), 192.0.2.12 answers ping but not SNMP, and Xvfb gives a
# display when none is set. Nothing here reaches a real network.
set -e
if [ "$PRINTER_NETNS" != 1 ]; then
    PRINTER_NETNS=1 exec unshare -n bash "$0" "$@"
fi
stubs=$(cd "$(dirname "$0")" && pwd)
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT

ip link set lo up
for host in 10 11 12; do ip addr add 192.0.2.$host/32 dev lo; done
ip addr add 10.10.12.10/32 dev lo
export SNMP_PERSISTENT_DIR="$run" MIBS=
snmpd -f -Lf "$run/a.log" -C -c "$stubs/printer-a.conf" -p "$run/a.pid" udp:192.0.2.10:161 &
snmpd -f -Lf "$run/b.log" -C -c "$stubs/printer-b.conf" -p "$run/b.pid" udp:192.0.2.11:161 &
snmpd -f -Lf "$run/c.log" -C -c "$stubs/printer-a.conf" -p "$run/c.pid" udp:10.10.12.10:161 &
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1920x1080x24 -nolisten tcp > "$run/xvfb.log" 2>&1 &
    export DISPLAY=:99
fi
for host in 192.0.2.10 192.0.2.11 10.10.12.10; do
    for try in $(seq 50); do
        snmpget -v2c -c public -t 0.2 -r 0 $host 1.3.6.1.2.1.1.1.0 > /dev/null 2>&1 && break
        sleep 0.2
    done
done
"$@"
