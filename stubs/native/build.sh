#!/bin/sh
# Builds the native stand-ins for BelbeVo under Mono/Linux:
#   libwinmm_stub.so  - logs PlaySound calls (stand-in for WinMM.dll), see winmm_stub.c
#   libilbc_stub.so   - NOT iLBC; same API/frame sizes (stand-in for codec/iLBC.dll), see ilbc_stub.c
# Usage: stubs/native/build.sh [OUTDIR]      (default: stubs/native/out)
# Environment: CC (default gcc), CFLAGS (added to the defaults).
#
# Deployment (verified with Mono 6.8): copy both .so files into the directory that holds
# BelbeVo.exe, and the dllmap lines are in src/BelbeVo/App.config (copied to
# BelbeVo.exe.config). For a bare target name Mono tries the directory of the assembly that
# declares the DllImport first (not the current directory), then the system library path,
# so BelbeVo works whatever its working directory is. libgsm.so.1 comes from Debian's libgsm1.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-"$here/out"}
cc=${CC:-gcc}
flags="-O2 -Wall -Wextra -fPIC -shared -fvisibility=hidden ${CFLAGS:-}"
mkdir -p "$out"
$cc $flags -o "$out/libwinmm_stub.so" "$here/winmm_stub.c" -lpthread
$cc $flags -o "$out/libilbc_stub.so" "$here/ilbc_stub.c"
echo "built: $out/libwinmm_stub.so $out/libilbc_stub.so"
