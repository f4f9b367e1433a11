# Builds the WinSparkle.dll stand-in for Windows x64 with Debian's mingw-w64 (apt-get install gcc-mingw-w64-x86-64).
set -e
cd "$(dirname "$0")"
x86_64-w64-mingw32-gcc -shared -O2 -s -Wall -o WinSparkle.dll winsparkle.c -static-libgcc
