#!/usr/bin/env bash
# Starts the HR portal stand-in on http://127.0.0.1:5080, then the app pointed at it on the text screen;
# the server stops when the app ends. Commands come from the keyboard or a pipe.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SELDERIA.slnx -v q -nologo >&2
dotnet stubs/HrPortal/bin/Debug/net10.0/HrPortal.dll --urls http://127.0.0.1:5080 >/dev/null 2>&1 &
portal=$!
trap 'kill $portal 2>/dev/null' EXIT
for _ in $(seq 50); do curl -s -o /dev/null http://127.0.0.1:5080/api/Sys && break; sleep 0.2; done
SELDERIA_URLBASE=http://127.0.0.1:5080 dotnet 002_AndroidDroid/src/SELDERIA.Droid/bin/Debug/net10.0/SELDERIA.Droid.dll
