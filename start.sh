#!/usr/bin/env bash
# Builds, then starts the CRM server stand-in in the background and the Outlook stand-in with the add-in loaded.
# Usage: ./start.sh [CRM_DATA_FILE STORE_FILE [PORT]]
# Without files it copies examples/ to run/ (once) and uses those. Needs a display (else: xvfb-run -a ./start.sh).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if [ $# -eq 0 ]; then
  mkdir -p "$here/run"
  [ -f "$here/run/crm.xml" ] || cp "$here/examples/crm.xml" "$here/run/crm.xml"
  [ -f "$here/run/store.xml" ] || cp "$here/examples/store.xml" "$here/run/store.xml"
fi
data=$(realpath -m "${1:-$here/run/crm.xml}")
store=$(realpath -m "${2:-$here/run/store.xml}")
port=${3:-8080}
dotnet build -nologo -v quiet "$here/CrmOutlook2003Addin.slnx"
mono "$here/stubs/CrmServer/bin/Debug/net48/CrmServer.exe" --port "$port" --data "$data" &
server=$!
trap 'kill $server' EXIT
mono "$here/stubs/Outlook/bin/Debug/net48/Outlook.exe" "$here/src/CRM_Outlook_2003_ADDIN_R2/bin/Debug/net48/CrmOutlook2003Addin.dll" "$store"
