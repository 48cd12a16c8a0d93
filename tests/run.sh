#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono (Xvfb gives WinForms a display).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/dalsavan.Tests/dalsavan.Tests.csproj -nologo -v q
MONO_IOMAP=all xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/dalsavan.Tests/bin/Debug/net48/dalsavan.Tests.dll -noshadow "$@"
