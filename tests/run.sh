#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono (Xvfb gives WinForms a display).
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/dalsavan.Tests/dalsavan.Tests.csproj -nologo -v q || exit 1
xml=$(mktemp)
MONO_IOMAP=all timeout 1800 xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/dalsavan.Tests/bin/Debug/net48/dalsavan.Tests.dll -noshadow -xml "$xml" "$@"
rc=$?
python3 -c "import sys,xml.etree.ElementTree as E; a=E.parse(sys.argv[1]).getroot().find('assembly'); print(f\"{int(a.get('passed'))} passed, {int(a.get('failed'))+int(a.get('errors'))} failed, {a.get('skipped')} skipped\")" "$xml"
exit $rc
