#!/usr/bin/env bash
# Builds AllaVia and its tests and runs them under Mono and Xvfb.
# Installs what a clean Debian machine lacks (Mono, Xvfb, ffmpeg, sox, gcc).
set -eu
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v ffmpeg >/dev/null || need="$need ffmpeg"
command -v sox >/dev/null || need="$need sox"
command -v gcc >/dev/null || need="$need gcc"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
dotnet build tests/AllaVia.Tests.csproj -nologo -v q
for out in bin tests/bin; do gcc -shared -fPIC -o $out/libwinmm.so stubs/winmm/winmm.c; done
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
set +e
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/AllaVia.Tests.dll -noshadow -xml tests/bin/results.xml "$@"
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit $rc
