#!/usr/bin/env bash
# Starts the OpenGL example window. With no DISPLAY it runs for a few seconds under Xvfb and
# saves a screenshot of the screen to the file named by the first argument
# (default /tmp/opengl-example.png).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install-deps.sh imagemagick
dotnet build -v q OpenGLInterface/example/OpenGLExample.csproj
exe=OpenGLInterface/example/bin/Debug/net48/OpenGLExample.exe
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe"
fi
shot="${1:-/tmp/opengl-example.png}"
xvfb-run -a -s "-screen 0 640x480x24" bash -c "mono '$exe' & sleep 6; import -window root -crop 440x340+0+0 '$shot'; kill %1"
echo "screenshot: $shot"
