#!/bin/bash
# Builds DropPrintCS and the print-service stand-in, starts the stand-in in the background
# (printed documents go to ./printed) and then the program from its output folder, on the display
# in $DISPLAY. The stand-in ends with the program.
set -e
cd "$(dirname "$0")"
dotnet build src/DropPrintCS.csproj
dotnet build stubs/PrintService/PrintService.csproj
# Mono has no HKCU Run key, which every Windows has and Settings opens.
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
mono stubs/PrintService/bin/Debug/net48/PrintService.exe --output "$PWD/printed" &
service=$!
trap 'kill $service 2>/dev/null' EXIT
cd src/bin/Debug/net48
mono DropPrintCS.exe
