#!/bin/bash
# Stand-in installation: install.sh ROOT GROUP REGKEY SERIAL VERSION
# Writes ROOTDIR, SERIAL and VERSION under REGKEY into Mono's registry at $MONO_REGISTRY_PATH
# (an empty value is left out), and for GROUP A or B (../shared/PROJECT.md) ROOTDIR under the
# INFO key that setLicenseProgramPath reads for it. Lays the stand-ins that env.sh built under
# ROOT at the file names that setLicenseProgramPath builds for GROUP (A, B or C).
set -e
root=$1 group=$2 regkey=$3 serial=$4 version=$5
stubs=$(cd "$(dirname "$0")" && pwd)
out=$stubs/out

setvalues() { # KEY NAME VALUE [NAME VALUE ...]
    local key=${1//\\//}
    local dir=$MONO_REGISTRY_PATH/LocalMachine/${key,,}
    shift
    mkdir -p "$dir"
    {
        echo "<values>"
        while [ $# -gt 0 ]; do
            [ -n "$2" ] && echo "<value name=\"$1\" type=\"string\">$2</value>"
            shift 2
        done
        echo "</values>"
    } > "$dir/values.xml"
}

# The INFO keys, in the order setLicenseProgramPath reads them: group A's, then group B's.
infokey() {
    grep -o 'getRegValue(@"[^"]*\\INFO"' "$stubs/../src/VAPSeirialChanger/InstallInfo.cs" |
        sed -n "$1{s/^getRegValue(@\"//;s/\"\$//;p}"
}

setvalues "$regkey" ROOTDIR "$root" SERIAL "$serial" VERSION "$version"
[ -n "$root" ] || exit 0

lay() { # DIR DLL... TOOL
    local dir=$root/$1
    mkdir -p "$dir"
    shift
    while [ $# -gt 1 ]; do cp "$out/vmsTools.so" "$dir/$1"; shift; done
    cp "$stubs/request-tool.sh" "$dir/$1"
}

case $group in
    A) setvalues "$(infokey 1)" ROOTDIR "$root"
       lay Cmd vmsTools.dll vmsTools64.dll RegLicense.exe ;;
    B) setvalues "$(infokey 2)" ROOTDIR "$root"
       lay tool vmsTools.dll RegLicense.exe ;;
    C) lay aps/bin vmsTools.dll VAPAPTools.exe ;;
esac
