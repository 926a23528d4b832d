#!/usr/bin/env bash
# Builds the program and runs the tests, starting the MariaDB archive they need (tests/db-setup.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
bash tests/db-setup.sh
dotnet build src/KIWIMonitor.csproj
dotnet test tests/KIWIMonitor.Tests
