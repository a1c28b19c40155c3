#!/bin/bash
# Builds the program and its tests, then runs the tests inside the stand-in printer network
# (stubs/netns.sh), with the settings that the tests store kept in a temporary folder.
set -e
cd "$(dirname "$0")/.."
dotnet build tests
settings=$(mktemp -d)
trap 'rm -rf "$settings"' EXIT
XDG_CONFIG_HOME="$settings" XDG_DATA_HOME="$settings" bash stubs/netns.sh dotnet test tests --no-build "$@"
