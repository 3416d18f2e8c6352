#!/bin/sh
# Directory server stand-in for Active Directory: OpenLDAP slapd (Debian package
# "slapd", with "ldap-utils") with the schema in directory.schema and a base that
# holds a computer entry for this machine (cn = `hostname`, as Environment.MachineName
# gives it). It listens on ldap://localhost:389/, where Mono's System.DirectoryServices
# looks by default (it finds the base through the rootDSE namingContexts).
# The code binds anonymously, so this private database allows anonymous writes:
# a stand-in for tests on one machine, never a directory for real use.
# slapd keeps no update sequence number: uSNChanged is a plain attribute here, absent
# (read as 0) unless set by hand, e.g. with ldapmodify to make one agent the newest.
# Installs slapd and ldap-utils when missing.
# Usage (as root): start.sh [folder]   -- folder for the config, database and pid
# (default: $TMPDIR or /tmp, then ldap-standin); LDAP_SUFFIX sets the base
# (default dc=example,dc=com). A second run restarts it on a fresh database.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${1:-${TMPDIR:-/tmp}/ldap-standin}
suffix=${LDAP_SUFFIX:-dc=example,dc=com}
url=ldap://localhost:389/
if ! command -v slapd >/dev/null || ! command -v ldapsearch >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y slapd ldap-utils >/dev/null || { apt-get update >/dev/null && apt-get install -y slapd ldap-utils >/dev/null; }
fi
"$here/stop.sh" "$dir"
# The Debian package may have started its own slapd on port 389: stop that one.
if ldapsearch -x -H "$url" -s base -b "" >/dev/null 2>&1 && [ -x /etc/init.d/slapd ]; then
  /etc/init.d/slapd stop >/dev/null 2>&1 || true
fi
rm -rf "$dir" && mkdir -p "$dir/db" && dir=$(cd "$dir" && pwd)
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include $here/directory.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
allow update_anon
database mdb
suffix "$suffix"
directory $dir/db
maxsize 16777216
access to * by * write
CONF
top=$(echo "$suffix" | sed 's/^dc=\([^,]*\).*/\1/')
host=$(hostname)
slapadd -q -f "$dir/slapd.conf" <<LDIF
dn: $suffix
objectClass: dcObject
objectClass: organization
dc: $top
o: $top

dn: ou=Computers,$suffix
objectClass: organizationalUnit
ou: Computers

dn: cn=$host,ou=Computers,$suffix
objectClass: computer
cn: $host
LDIF
slapd -f "$dir/slapd.conf" -h "$url"
for i in $(seq 50); do
  ldapsearch -x -H "$url" -s base -b "$suffix" >/dev/null 2>&1 && exit 0
  sleep 0.2
done
echo "slapd did not answer on $url" >&2
exit 1
