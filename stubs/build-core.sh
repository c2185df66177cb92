#!/usr/bin/env bash
# Puts the stand-ins for what the launcher finds beside itself into a build output folder OUT:
# the core stand-in (CoreStub.java) as OUT/app/downloadVR.jar, and the machine's java as OUT/runtime/bin/java.exe.
set -e
out=$1
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$out/app" "$out/runtime/bin"
if [ ! "$out/app/downloadVR.jar" -nt "$here/CoreStub.java" ]; then
  classes=$(mktemp -d)
  javac -encoding UTF-8 -d "$classes" "$here/CoreStub.java"
  jar --create --file "$out/app/downloadVR.jar" --main-class CoreStub -C "$classes" .
  rm -rf "$classes"
fi
ln -sf "$(readlink -f "$(command -v java)")" "$out/runtime/bin/java.exe"
