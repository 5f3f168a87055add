#!/usr/bin/env bash
# Zips the sample model (001_ElraNo/example/sample) into a .3dxml in the export folder (first
# argument, default /tmp/elrano-example), converts it there and prints the tree.
set -euo pipefail
cd "$(dirname "$0")/.."
out="${1:-/tmp/elrano-example}"
bash scripts/install-deps.sh
dotnet build -v q 001_ElraNo/example/ElraNoExample.csproj
mkdir -p "$out"
out="$(cd "$out" && pwd)"
rm -f "$out/sample.3dxml"
(cd 001_ElraNo/example/sample && zip -q -r "$out/sample.3dxml" .)
MONO_IOMAP=all mono 001_ElraNo/example/bin/Debug/net48/ElraNoExample.exe "$out/sample.3dxml" "$out"
echo "written: $out/sample.welvevik"
