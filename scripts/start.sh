#!/usr/bin/env bash
# Starts the program as a user would: MariaDB (start-db.sh) if it is not running, a build, the stand-ins from
# stubs/ beside the exe (Updater/ for the updater), then FENVITO_Client_Update.exe with the given switches.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
bash "$top/scripts/start-db.sh"
dotnet build "$top/FENVITO.slnx" -nologo -v q
app=$top/src/FENVITO_Client_Update/bin/Debug/net48
stub=$top/stubs/FenvitoStub/bin/Debug/net48/FenvitoStub.exe
mkdir -p "$app/Updater"
cp "$stub" "$app/FENVITO_Main.exe"
cp "$stub" "$app/FENVITO-Avenue.exe"
cp "$stub" "$app/Updater/FENVITO_Aktualisierung.exe"
cd "$app"
MONO_IOMAP=all exec mono FENVITO_Client_Update.exe "$@"
