#!/usr/bin/env bash
# Starts the tests' real servers on loopback (dnsmasq, postfix, dovecot) with the test mailboxes
# smtp, other, pop and imap @example.test, password "secret". Run as root; restarts them if running.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=/tmp/security-tests
pkill -x dnsmasq || true
postfix -c "$state/postfix" stop >/dev/null 2>&1 || true
doveadm -c "$state/dovecot.conf" stop >/dev/null 2>&1 || true
sleep 1
rm -rf "$state"
mkdir -p "$state/postfix" "$state/mail" "$state/dovecot-run"
for user in smtp other pop imap; do
  echo "$user@example.test:{PLAIN}secret" >> "$state/users"
  echo "$user@example.test example.test/$user/" >> "$state/vmailbox"
  mkdir -p "$state/mail/example.test/$user/"{new,cur,tmp}
done
chown -R mail:mail "$state/mail"
ip addr add 127.0.0.2/8 dev lo 2>/dev/null || true
for port in 53 5353; do
  dnsmasq --conf-file="$here/dnsmasq.conf" --pid-file="$state/dnsmasq-$port.pid" --port=$port --log-facility="$state/dnsmasq.log" </dev/null >/dev/null 2>&1
done
cp "$here/dovecot.conf" "$state/dovecot.conf"
dovecot -c "$state/dovecot.conf" </dev/null >>"$state/dovecot.log" 2>&1
cp "$here/main.cf" "$state/postfix/main.cf"
cp /etc/postfix/master.cf "$state/postfix/master.cf"
postconf -c "$state/postfix" -F '*/*/chroot = n'
postfix -c "$state/postfix" start </dev/null >>"$state/postfix.log" 2>&1
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/1110) 2>/dev/null && exit 0
  sleep 0.2
done
echo "servers did not start" >&2
exit 1
