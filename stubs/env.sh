# Sourced by the README's commands and .ci/run: the environment the program and the tests run in
# here, with the stand-ins of this folder (see README.md).
STUBS_DIR=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export STUBS_DIR
# Mono's registry: LocalMachine is kept as folders of values.xml here.
export MONO_REGISTRY_PATH="$STUBS_DIR/out/registry"
# Lets the code's backslash paths work.
export MONO_IOMAP=all
# libkernel32.so, built by install.sh.
export LD_LIBRARY_PATH="$STUBS_DIR/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# EXPLORER.EXE.
export PATH="$STUBS_DIR:$PATH"
