#!/bin/bash
# Starts pcscd, the card and server stand-ins, runs the example host (WindowsClient35) under
# Xvfb with the given user and password, and stops them all after.
# scripts/run-host.sh [USER [PASSWORD]]
source "$(dirname "${BASH_SOURCE[0]}")/services.sh"
trap stop_services EXIT
(cd "$ROOT" && dotnet build -v q -nologo examples/Host/Host.csproj) >/dev/null || exit 1
start_services
cd "$ROOT/examples/Host/bin/Debug/net48" && xvfb-run -a mono WindowsClient35.exe "${1:-operator}" "${2:-card-secret}"
