#!/usr/bin/env bash
# Starts the bridge stand-in in the background, runs the example host in this terminal and
# stops the bridge when the host exits. Arguments go to the example host (its data folder).
set -eu
cd "$(dirname "$0")"
mono stubs/Bridge/bin/Debug/net48/Bridge.exe &
bridge=$!
trap 'kill $bridge' EXIT
sleep 1
mono example/bin/Debug/net48/Example.exe "$@"
