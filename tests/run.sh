#!/usr/bin/env bash
# Builds everything and runs all tests under Mono: the Windows stand-in (stubs/win32) on
# LD_LIBRARY_PATH, a fresh device-events file for it, and an X display for Windows Forms.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
make -s -C "$root/stubs/win32"
export LD_LIBRARY_PATH="$root/stubs/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export GALROTRO_DEVICE_EVENTS=$(mktemp)
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
    xvfb_pid=$!
    trap 'kill $xvfb_pid' EXIT
    export DISPLAY=:97
fi
cd "$root"
dotnet build
dotnet test --no-build tests/Galrotro.Tests "$@"
