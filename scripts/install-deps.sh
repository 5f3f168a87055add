#!/usr/bin/env bash
# Installs the Debian packages that the build, the tests and the examples need, and any named
# as arguments: Mono, Xvfb, Mesa's GL and GLU, the headers and compiler for the GLX stand-in, zip.
set -euo pipefail
missing=""
for package in mono-devel xvfb xauth libgl1-mesa-dri libglu1-mesa libgl-dev libx11-dev gcc zip "$@"; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
