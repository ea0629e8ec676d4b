#!/usr/bin/env bash
# Builds everything and runs all tests under Mono: the Windows stand-in (stubs/win32) on
# LD_LIBRARY_PATH, a fresh device-events file for it, and an X display for Windows Forms. The tests
# get a registry (HKLM: MONO_REGISTRY_PATH, HKCU: HOME) and a temp folder (the logs) of their own.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
make -s -C "$root/stubs/win32"
export LD_LIBRARY_PATH="$root/stubs/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export GALROTRO_DEVICE_EVENTS=$(mktemp)
cd "$root"
dotnet build
export MONO_REGISTRY_PATH=$(mktemp -d) TMPDIR=$(mktemp -d) DOTNET_CLI_HOME=$HOME
export HOME=$(mktemp -d)
if [ -n "${DISPLAY:-}" ]; then
    dotnet test --no-build tests/Galrotro.Tests "$@"
else
    xvfb-run -a dotnet test --no-build tests/Galrotro.Tests "$@"
fi
