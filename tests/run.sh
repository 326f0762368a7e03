#!/usr/bin/env bash
# Builds everything and runs all tests: starts the test servers on loopback, then the tests under
# Xvfb with MONO_IOMAP=all (the updater's paths use backslashes).
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash tests/servers/start.sh
xvfb-run -a -s "-screen 0 1024x768x24" dotnet test Security.sln "$@"
