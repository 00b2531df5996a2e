#!/usr/bin/env bash
# Starts the app on the headless phone: the database with the sample data, a local page that
# answers the connection check, then the app, which prints the sets page.
set -e
cd "$(dirname "$0")/../.."
bash stubs/db/start.sh
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/Phone.Start >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
export TCG_CONNECTION_CHECK_URL=http://127.0.0.1:8765/
until python3 -c "import urllib.request; urllib.request.urlopen('$TCG_CONNECTION_CHECK_URL')" 2>/dev/null; do sleep 0.2; done
dotnet run --project stubs/Phone.Start
