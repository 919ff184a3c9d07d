#!/bin/sh
# Stand-in for the Windows machine db2nmpreg runs on, laid out in the folder given as $1:
#   registry/  Mono's registry files for MONO_REGISTRY_PATH: the install path, the .NET
#              framework and SDK roots with their POLICY v1.0 and v1.1 keys, Visual Studio 7.1
#   sqllib/    the install, with placeholder provider files in Bin/netf10 and Bin/netf11
#   Framework/, SDK/bin/   the framework v1.0.3705 and v1.1.4322 folders and the SDK root
#   Windows/   an empty folder for SYSTEMROOT
# No gacutil and no tool scripts are laid out, so the tool copies into the GAC folder layout.
set -e
root=$(mkdir -p "$1" && cd "$1" && pwd)
hklm="$root/registry/LocalMachine/software"

key() { # key FOLDER NAME VALUE...: writes string values into one registry key
   dir="$hklm/$1"; shift
   mkdir -p "$dir"
   { echo "<values>"
     while [ $# -gt 0 ]; do echo "<value name=\"$1\" type=\"string\">$2</value>"; shift 2; done
     echo "</values>"; } > "$dir/values.xml"
}

key ibm/db2/global_profile DB2PATH "$root/sqllib"
key microsoft/.netframework InstallRoot "$root/Framework" sdkInstallRoot "$root/SDK"
key microsoft/.netframework/policy/v1.0
key microsoft/.netframework/policy/v1.1
key microsoft/visualstudio/7.1 InstallDir "$root/VS71"

mkdir -p "$root/Framework/v1.0.3705" "$root/Framework/v1.1.4322" "$root/SDK/bin" "$root/VS71" \
   "$root/sqllib/Bin/netf10" "$root/sqllib/Bin/netf11" "$root/Windows"
echo "v1.0 provider" > "$root/sqllib/Bin/netf10/IBM.Data.DB2.dll"
echo "v1.1 provider" > "$root/sqllib/Bin/netf11/IBM.Data.DB2.dll"
echo "policy" > "$root/sqllib/Bin/netf11/policy.8.1.IBM.data.DB2.dll"
echo "<configuration/>" > "$root/sqllib/Bin/netf11/nmpPolicy81.xml"
