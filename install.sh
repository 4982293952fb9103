#!/usr/bin/env bash
# Lays the programs out under one root as the updaters expect:
#   <root>/EDefter (with its database), <root>/EDefterUpdater, <root>/EDefterUpdaterUpdater
#   (EDefterUpdaterUpdater.exe is what EDefterUpdater starts), <root>/EDefterApp, <root>/Validation.
# Usage: ./install.sh ROOT
set -euo pipefail
root=$(realpath -m "${1:?usage: install.sh ROOT}")
here=$(cd "$(dirname "$0")" && pwd)

dotnet publish "$here/EDefter" -o "$root/EDefter" --nologo -v q
dotnet publish "$here/EDefterUpdater" -o "$root/EDefterUpdater" --nologo -v q
dotnet publish "$here/EDefterUpdaterUpdater" -o "$root/EDefterUpdaterUpdater" --nologo -v q
cp "$root/EDefterUpdaterUpdater/EDefterUpdaterUpdater" "$root/EDefterUpdaterUpdater/EDefterUpdaterUpdater.exe"
[ -f "$root/EDefter/EDefter.db" ] || sqlite3 "$root/EDefter/EDefter.db" < "$here/EDefter/EDefter.sql"
mkdir -p "$root/EDefterApp" "$root/Validation"
cp "$here"/EDefter/Validation/* "$root/Validation/"
echo "installed under $root"
