#!/bin/bash
# Builds the solution and runs every test under Mono and Xvfb, with the services started and
# stopped around the run.
source "$(dirname "${BASH_SOURCE[0]}")/services.sh"
trap stop_services EXIT
start_services
cd "$ROOT" && xvfb-run -a dotnet test OBMETRO.sln
