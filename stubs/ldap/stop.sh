#!/bin/sh
# Stops the directory server stand-in that start.sh started (same folder argument).
dir=${1:-${TMPDIR:-/tmp}/ldap-standin}
[ -f "$dir/slapd.pid" ] || exit 0
pid=$(cat "$dir/slapd.pid")
grep -qx slapd "/proc/$pid/comm" 2>/dev/null || { rm -f "$dir/slapd.pid"; exit 0; }
kill "$pid" 2>/dev/null || true
for i in $(seq 50); do
  kill -0 "$pid" 2>/dev/null || break
  sleep 0.2
done
rm -f "$dir/slapd.pid"
