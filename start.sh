#!/bin/sh
# Starts the program (optionally with a .trfgame file); builds it first when needed.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/002_WinFormsGameUi/bin/Release/net48/WinFormsGameUi.exe"
[ -f "$exe" ] || dotnet build "$here/002_WinFormsGameUi/WinFormsGameUi.csproj" -c Release
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono "$exe" "$@"
fi
exec mono "$exe" "$@"
