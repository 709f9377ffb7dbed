#!/bin/sh
# Stand-in for the ICM installer, which is not part of this project: it creates the key
# HKLM\SOFTWARE\ICM in Mono's registry store, as the installer would on Windows.
# Usage: install.sh FOLDER   (the folder that holds ICM.exe and the two icons)
# A key that exists already is left as it is. logfiledir stays unset, so the first start asks for it.
set -e
installdir=$(cd "$1" && pwd)
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/icm"
if [ -e "$key/values.xml" ]; then
    echo "HKLM\\SOFTWARE\\ICM exists in $key: left as it is"
    exit 0
fi
mkdir -p "$key"
value() { printf '<value name="%s" type="string">%s</value>\n' "$1" "$2"; }
{
    echo "<values>"
    value installdir "$(printf '%s' "$installdir" | sed 's/&/\&amp;/g; s/</\&lt;/g')"
    value server www.example.com
    value port 80
    value sleep 30
    value last down
    value showtooltips 1
    value entryhidetime 15
    echo "</values>"
} > "$key/values.xml"
echo "HKLM\\SOFTWARE\\ICM created in $key"
