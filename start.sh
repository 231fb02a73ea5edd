#!/usr/bin/env bash
# Starts the marketplace server stand-in and the device with the app, for a person at the console.
# Type commands at the device's prompt (screen, tap, type, ... quit). Data folder: ./.device (or $1).
set -euo pipefail
cd "$(dirname "$0")"
data="${1:-.device}"

dotnet build quavelix.sln -v quiet -nologo > /dev/null
dotnet run --project stubs/Server --no-build -- --quiet &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:5180/Api/GetAppMinVersionQuery; do sleep 0.5; done

dotnet run --project stubs/Android/DeviceConsole --no-build -- 002_quavelixDroid/bin/Debug/net10.0/quavelix.Droid.dll --data "$data"
