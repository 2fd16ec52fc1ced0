#!/usr/bin/env bash
# Starts the program on this machine: the stand-in for the Raldalio service (stubs/RaldalioApi)
# and the web head (stubs/WebHead) pointed at it by ApiSettings:BaseUrl.
set -euo pipefail
cd "$(dirname "$0")/.."
API_URL="${API_URL:-http://127.0.0.1:5080}"
WEB_URL="${WEB_URL:-http://127.0.0.1:5000}"
# The service and the desktop keep New Zealand time (NzClock); both stand-ins read this machine's
# clock, so they run in that zone unless TZ says otherwise.
export TZ="${TZ:-Pacific/Auckland}"
dotnet build stubs/RaldalioApi/RaldalioApi.csproj -v:q -nologo
dotnet build stubs/WebHead/WebHead.csproj -v:q -nologo
dotnet run --no-build --project stubs/RaldalioApi -- --urls "$API_URL" &
API_PID=$!
trap 'kill $API_PID 2>/dev/null || true' EXIT
echo "Open $WEB_URL in a browser (sign-in accounts: stubs/RaldalioApi/accounts.json)"
ApiSettings__BaseUrl="$API_URL/" dotnet run --no-build --project stubs/WebHead -- --urls "$WEB_URL"
