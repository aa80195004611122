#!/bin/sh
# Stand-in for the maker's update server: serves this folder (catalog.xml, product pages, CABs)
# at http://127.0.0.1:PORT/ (default 8089) after pointing the updater at it: CatalogUrl =
# http://127.0.0.1:PORT/catalog.xml under HKLM\SOFTWARE\Dordenex Software\Updater in Mono's file
# registry ($MONO_REGISTRY_PATH, else /etc/mono/registry; one lower-case folder per key, values
# in values.xml).
#   serve.sh [--seed] [PORT]
# --seed first marks products installed, as their CABs would (see stubs/bin/wceload): DayNotez
# 1.0.0.0 (current) and DemoTool 1.1.0.0 (the catalog offers 1.2.0.0); Version and InstallPath
# under HKLM\SOFTWARE\Dordenex Software\<RegistryName>. DemoViewer (needs DemoRuntime) is not.

reg_set() { "$(dirname "$0")/../bin/mono-reg-set" "$@"; }

seed=
[ "$1" = --seed ] && { seed=1; shift; }
port=${1:-8089}
sw="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/dordenex software"
if [ -n "$seed" ]; then
	reg_set "$sw/daynotez" Version 1.0.0.0
	reg_set "$sw/daynotez" InstallPath '\Program Files\DayNotez'
	reg_set "$sw/demotool" Version 1.1.0.0
	reg_set "$sw/demotool" InstallPath '\Program Files\DemoTool'
fi
reg_set "$sw/updater" CatalogUrl "http://127.0.0.1:$port/catalog.xml"
cd "$(dirname "$0")" && exec python3 -m http.server --bind 127.0.0.1 "$port"
