#!/usr/bin/env bash
# Zips the sample model (ElraNo/example/sample) into a .3dxml in the export folder (first
# argument, default /tmp/elrano-example), converts it there and prints the tree.
set -euo pipefail
cd "$(dirname "$0")/.."
out="${1:-/tmp/elrano-example}"
bash scripts/install-deps.sh
dotnet build -v q ElraNo/example/ElraNoExample.csproj
mkdir -p "$out"
out="$(cd "$out" && pwd)"
rm -f "$out/sample.3dxml"
(cd ElraNo/example/sample && zip -q -r "$out/sample.3dxml" .)
MONO_IOMAP=all mono ElraNo/example/bin/Debug/net48/ElraNoExample.exe "$out/sample.3dxml" "$out"
echo "written: $out/sample.welvevik"
