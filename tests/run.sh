#!/usr/bin/env bash
# Builds the program and its tests, installs the build output as the program's installation
# (stubs/install.sh: registry and folders), then runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Rendavan.Tests.csproj -nologo -v q
bash stubs/install.sh tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a dotnet test tests/Rendavan.Tests.csproj --no-build -nologo
