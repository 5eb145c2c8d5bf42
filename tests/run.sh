#!/bin/bash
# Builds the program, the stand-ins and the tests, then runs the tests under Xvfb. Chromium refuses to
# start as root without --no-sandbox, so they run as a mapped ordinary user.
set -e
cd "$(dirname "$0")/.."
dotnet build SocialMediaPhoneExtractor.sln -c Release -nologo -v quiet -clp:ErrorsOnly
xvfb-run -a -s "-screen 0 1280x1024x24" unshare --user --map-user=1000 --map-group=1000 --pid --fork --mount-proc \
  mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/net48/Tests.dll -noshadow "$@"
