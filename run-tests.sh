#!/bin/sh
# Builds everything and runs all the tests under Mono (xunit console runner, under Xvfb).
set -e
cd "$(dirname "$0")"
if ! dpkg -s mono-complete xvfb xauth libgdiplus >/dev/null 2>&1; then
    SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
    $SUDO apt-get update && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y mono-complete xvfb xauth libgdiplus
fi
dotnet build tests/Tests.csproj -c Release
RUNNER="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$RUNNER" tests/bin/Release/net48/Tests.dll -noshadow -parallel none "$@"
