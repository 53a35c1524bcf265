# Sourced by the README's commands and .ci/run: the environment the program and the tests run in
# here, with the stand-ins of this folder (see README.md), which it builds.
STUBS_DIR=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export STUBS_DIR
# Mono's registry: LocalMachine is kept as folders of values.xml here.
export MONO_REGISTRY_PATH="$STUBS_DIR/out/registry"
# Lets the code's backslash paths work.
export MONO_IOMAP=all
# The C stand-ins, built before any program starts: the loader skips a folder that is not there.
mkdir -p "$STUBS_DIR/out"
[ "$STUBS_DIR/out/libkernel32.so" -nt "$STUBS_DIR/kernel32.c" ] ||
    gcc -shared -fPIC -o "$STUBS_DIR/out/libkernel32.so" "$STUBS_DIR/kernel32.c" -ldl
[ "$STUBS_DIR/out/vmsTools.so" -nt "$STUBS_DIR/vmsTools.c" ] ||
    gcc -shared -fPIC -o "$STUBS_DIR/out/vmsTools.so" "$STUBS_DIR/vmsTools.c"
export LD_LIBRARY_PATH="$STUBS_DIR/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# EXPLORER.EXE.
export PATH="$STUBS_DIR:$PATH"
