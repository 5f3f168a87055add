#!/usr/bin/env bash
# Installs what is missing, builds the solution and runs every test under Mono, with an X server
# (Xvfb) for the OpenGL tests. The code's Windows paths work under MONO_IOMAP=all.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install-deps.sh
dotnet build Geometry.sln
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 800x600x24" dotnet test Geometry.sln --no-build
