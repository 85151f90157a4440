#!/bin/bash
# Builds DropPrintCS and starts it from its output folder, on the display in $DISPLAY.
set -e
cd "$(dirname "$0")"
dotnet build src/DropPrintCS.csproj
# Mono has no HKCU Run key, which every Windows has and Settings opens.
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
cd src/bin/Debug/net48
exec mono DropPrintCS.exe
