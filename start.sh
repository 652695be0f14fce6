#!/bin/sh
# Builds the plugin and its stand-ins, starts the killboard stand-in on 127.0.0.1 and the plugin in the Decal runner.
# ./start.sh [STORE_FILE [LATEST_VERSION [PORT]]]
set -e
cd "$(dirname "$0")"
dotnet build tests -v q -nologo >/dev/null
mono stubs/Killboard/bin/Debug/net48/Killboard.exe "http://127.0.0.1:${3:-8089}/" "${2:-1.0.0.0}" "${1:-kills.txt}" &
trap 'kill $!' EXIT
export KILLBOARD_URL="http://127.0.0.1:${3:-8089}/"
xvfb-run -a mono stubs/Decal/bin/Debug/net48/Decal.exe src/bin/Debug/net48/PKHunter.dll
