#!/usr/bin/env bash
# Sets up the local upload host for Welveno: Debian's openssh-server on port 22 with the
# account YOUR_CLIENT_NAME / YOUR_CLIENT_PASSWORD (the program's default settings), so that
# SCP uploads can be tested against localhost. Idempotent; run as root. Assumes
# openssh-server is already installed. There is no systemd here, so sshd is started directly.
set -euo pipefail

UPLOAD_USER="YOUR_CLIENT_NAME"
UPLOAD_PASSWORD="YOUR_CLIENT_PASSWORD"

if [ "$(id -u)" -ne 0 ]; then
    echo "upload-host.sh: must run as root" >&2
    exit 1
fi
if [ ! -x /usr/sbin/sshd ]; then
    echo "upload-host.sh: /usr/sbin/sshd not found; install openssh-server first" >&2
    exit 1
fi

# The account (its name has capitals and an underscore, hence --badname).
if ! id -u "$UPLOAD_USER" >/dev/null 2>&1; then
    useradd --badname -m -s /bin/bash "$UPLOAD_USER"
fi
echo "$UPLOAD_USER:$UPLOAD_PASSWORD" | chpasswd

# Password logins. sshd keeps the first value it reads, and drop-ins are read at the top of
# sshd_config, so this file decides.
mkdir -p /etc/ssh/sshd_config.d
cat > /etc/ssh/sshd_config.d/welveno-upload-host.conf <<CONF
# Written by Welveno's upload-host.sh: the upload account logs in with a password.
PasswordAuthentication yes
KbdInteractiveAuthentication yes
CONF

ssh-keygen -A
mkdir -p /run/sshd
chmod 0755 /run/sshd

# True when something accepts TCP connections on port 22 (bash's /dev/tcp, no extra tools).
port22_listening() {
    (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null
}

if port22_listening; then
    echo "upload-host.sh: something already listens on port 22; not starting sshd"
    # If it is an sshd started earlier, have it reread its configuration.
    if [ -s /run/sshd.pid ]; then
        kill -HUP "$(cat /run/sshd.pid)" 2>/dev/null || true
    fi
else
    /usr/sbin/sshd -t
    /usr/sbin/sshd
    for _ in $(seq 1 50); do
        port22_listening && break
        sleep 0.1
    done
    if ! port22_listening; then
        echo "upload-host.sh: sshd did not start listening on port 22" >&2
        exit 1
    fi
    echo "upload-host.sh: sshd started on port 22"
fi
