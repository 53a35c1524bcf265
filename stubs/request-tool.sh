#!/bin/sh
# Stand-in for the product's request-file tools (RegLicense.exe, VAPAPTools.exe), laid at those
# names by install.sh: writes the request file named by its last argument from the words it is
# handed (command word, then product word and registry key where given) and this host's name.
[ $# -ge 2 ] || exit 1
for file; do :; done
{
    echo "command: $1"
    if [ $# -eq 4 ]; then
        echo "product: $2"
        echo "regkey: $3"
    fi
    echo "host: $(uname -n)"
} > "$file"
