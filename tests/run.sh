#!/usr/bin/env bash
# Builds everything and runs the xunit tests under mono inside a virtual X server.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Dortatro.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The tests keep the user settings in a folder of their own and run from the build folder,
# where the scope's data files lie beside the assemblies.
export XDG_CONFIG_HOME="$(mktemp -d)"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/Dortatro.Scope.Tests.dll -parallel none -noshadow
