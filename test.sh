#!/usr/bin/env bash
# Builds the game, the engine stand-in and the tests, then runs every test under mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Together.Tests.csproj
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x720x24" mono "$runner" tests/bin/Debug/net48/Together.Tests.dll -parallel none -noshadow
