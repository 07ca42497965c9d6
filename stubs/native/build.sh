#!/usr/bin/env bash
# Stand-in build for the small native libraries behind the game's DllImports (TinyInflater, Imaging,
# jpeg-turbo, pvrtc_codec, etc1_codec): compiles the C shims into stubs/native/bin/lib<name>.so, which
# stubs/Stubs.csproj copies next to the test and player assemblies. Installs a C compiler and the
# zlib/libjpeg-turbo headers with apt-get only when missing; does nothing when the .so files are
# newer than their sources.
set -euo pipefail
cd "$(dirname "$0")"
out=bin
libs=("TinyInflater:tinyinflater.c:-lz" "jpeg-turbo:jpegturbo.c:-ljpeg" "pvrtc_codec:pvrtc.c:" "etc1_codec:etc1.c:" "Imaging:imaging.c:")

stale=()
for l in "${libs[@]}"; do
  IFS=: read -r name src ldflags <<<"$l"
  [[ -f "$out/lib$name.so" && "$out/lib$name.so" -nt "$src" && "$out/lib$name.so" -nt build.sh ]] || stale+=("$l")
done
[[ ${#stale[@]} -eq 0 ]] && exit 0

compiler() { command -v cc || command -v gcc; }
have_header() { echo "#include <$1>" | "$(compiler)" -E -x c - >/dev/null 2>&1; }
if ! compiler >/dev/null || ! have_header zlib.h || ! have_header jpeglib.h; then
  sudo=""; [[ $(id -u) -ne 0 ]] && sudo="sudo"
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get update -qq
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq gcc libc6-dev zlib1g-dev libjpeg62-turbo-dev >/dev/null
fi
cc=$(compiler)

mkdir -p "$out"
for l in "${stale[@]}"; do
  IFS=: read -r name src ldflags <<<"$l"
  # shellcheck disable=SC2086
  "$cc" -O2 -shared -fPIC -Wall -o "$out/lib$name.so" "$src" $ldflags
  echo "built $out/lib$name.so"
done
