#!/usr/bin/env bash
# Sets this machine up for Welveno and builds it: installs the Debian packages that are missing,
# starts the stand-ins (the fax service stand-in on http://localhost:80/, sshd on port 22 as the
# upload host), then
#   bash welveno.sh test            runs the tests, under Xvfb when there is no display;
#   bash welveno.sh start [ARGS]    starts Welveno against the stand-ins with ARGS.
# What it started is stopped when it ends. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
mode="${1:-}"
shift || true
case "$mode" in test|start) ;; *) echo "usage: bash welveno.sh test | start [ARGS]" >&2; exit 2 ;; esac

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
started=()
cleanup() { for pid in "${started[@]}"; do kill "$pid" 2>/dev/null || true; done; }
trap cleanup EXIT

missing=()
for package in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth openssh-server; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

if ! listening 22; then
    bash stubs/upload-host.sh
    started+=("$(cat /run/sshd.pid)")
fi
if ! listening 80; then
    python3 stubs/faxserver/faxserver.py 2>faxserver.log &
    started+=("$!")
    for _ in $(seq 50); do listening 80 && break; sleep 0.2; done
fi

export MONO_IOMAP=all
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1280x1024x24")

if [ "$mode" = test ]; then
    "${display[@]}" dotnet test tests/Welveno.Tests/Welveno.Tests.csproj --logger "console;verbosity=normal"
else
    dotnet build src/Welveno.csproj
    [ -f src/bin/Debug/net48/welveno.ini ] || cp stubs/welveno.ini src/bin/Debug/net48/
    "${display[@]}" mono src/bin/Debug/net48/Welveno.exe "$@"
fi
