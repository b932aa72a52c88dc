#!/usr/bin/env bash
# Starts AllaVia here: builds it, starts the Twitch and Discord stand-ins of stubs/ on loopback,
# points the program at them and at this machine, and opens the main window (under Xvfb when no
# display is set). Logs go to logs/. Stop with Ctrl+C.
set -eu
cd "$(dirname "$0")"
dotnet build AllaVia.csproj -nologo -v q
gcc -shared -fPIC -o bin/libwinmm.so stubs/winmm/winmm.c
mkdir -p logs bin/Sound bin/Music
# The local-address lookup points at this machine instead of a public address.
grep -qs '^LocalIPProbeAddress' bin/Config.ini || printf '[WebServer]\nLocalIPProbeAddress=127.0.0.1\n' >> bin/Config.ini
python3 -u stubs/twitch_standin.py --channel "${TWITCH_CHANNEL:-testchannel}" < /dev/null > logs/twitch_standin.log 2>&1 &
python3 -u stubs/discord_standin.py < /dev/null > logs/discord_standin.log 2>&1 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
sleep 1
export TWITCH_IRC=127.0.0.1:16667 TWITCH_HELIX=http://127.0.0.1:18080/helix TWITCH_PUBSUB=ws://127.0.0.1:18081
export DISCORD_GATEWAY=127.0.0.1:16900 DISCORD_VOICE_OUT="$PWD/logs/voice_out.pcm" ALLAVIA_WAVEOUT="$PWD/logs/sound_out.wav"
cd bin
if [ -n "${DISPLAY:-}" ]; then mono AllaVia.exe "$@"; else xvfb-run -a -s "-screen 0 1280x1024x24" mono AllaVia.exe "$@"; fi
