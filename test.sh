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
# The runner sits beside the tests, so that the program finds its files relative to its own folder.
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/* tests/bin/
rm -f tests/bin/results.xml
display=:$((90 + RANDOM % 100))
Xvfb $display -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
DISPLAY=$display MONO_IOMAP=all mono tests/bin/xunit.console.exe tests/bin/AllaVia.Tests.dll -appdomains denied -noshadow -xml tests/bin/results.xml "$@" &
runner=$!
# The program's own threads outlive the tests: the run is over once the runner has written its results.
while kill -0 $runner 2>/dev/null && [ ! -s tests/bin/results.xml ]; do sleep 1; done
sleep 1
kill $runner $xvfb 2>/dev/null || true
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
failed = int(a.get('failed')) + int(a.get('errors', 0))
print(f"{a.get('passed')} passed, {failed} failed, {a.get('skipped')} skipped")
sys.exit(1 if failed else 0)
PY
