#!/usr/bin/env bash
# Builds update packages for the server stand-in from the programs' own publish output:
# Edefter-VERSION.zip and EdefterUpdater-VERSION.zip in the stand-in's package folder, which
# GetAppInfo offers under /packages/. EDefterApp, the Windows desktop app, is not here to package.
# Usage: stubs/EdefterApiSwitch/make-packages.sh VERSION
set -euo pipefail
version=${1:?usage: make-packages.sh VERSION}
here=$(cd "$(dirname "$0")" && pwd)
packages="$here/bin/Debug/net10.0/packages"
work=$(mktemp -d)
mkdir -p "$packages"

dotnet publish "$here/../../EDefter" -o "$work/Edefter" --nologo -v q
rm -f "$work/Edefter/EDefter.db"
dotnet publish "$here/../../EDefterUpdater" -o "$work/EdefterUpdater" --nologo -v q
for app in Edefter EdefterUpdater; do
  (cd "$work/$app" && python3 -m zipfile -c "$packages/$app-$version.zip" *)
done
rm -rf "$work"
echo "packages in $packages"
