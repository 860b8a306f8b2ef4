#!/usr/bin/env bash
# Starts the GIS host stand-in (stubs/MapHost) with the plug-in on a copy of the sample map, on
# this machine prepared as a user's (scripts/prepare.sh). Commands on standard input:
# press ID | select KEY... | pick KEY | right | answer BUTTON | save | quit
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/prepare.sh
dotnet build src/IxroTor.csproj -nologo -v q
dir=$(mktemp -d)
cp stubs/MapHost/sample.map stubs/MapHost/sample.rsc "$dir"/
cd src/bin/Debug/net48
MONO_IOMAP=all exec xvfb-run -a mono MapHost.exe "$dir/sample.map"
