#!/bin/sh
# Starts the program with its stand-ins: builds it, starts the CDDB server stand-in on
# localhost:8880 (config.xml points the program at it), an Xvfb display :99 when no display is set,
# and puts the xdg-open stand-in on PATH. The virtual drives are the folders of stubs/cdrom
# (or $RAPTOR_CDROM); drive E is made empty if there is none.
cd "$(dirname "$0")/.." || exit 1
dotnet build Raptor.csproj -nologo -v q || exit 1
[ -d "${RAPTOR_CDROM:-stubs/cdrom}" ] || mkdir -p stubs/cdrom/E
if [ -z "$DISPLAY" ]; then
	Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
	XVFB=$!
	export DISPLAY=:99
	sleep 1
fi
python3 stubs/cddb_server.py --port 8880 &
SERVER=$!
trap 'kill $SERVER $XVFB 2>/dev/null' EXIT INT TERM
PATH="$PWD/stubs/bin:$PATH" MONO_IOMAP=all mono bin/Debug/net48/Raptor.exe
