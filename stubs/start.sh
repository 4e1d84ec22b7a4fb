#!/usr/bin/env bash
# Starts the portal stand-in on 127.0.0.1 and the app on the stand-in Android host, pointed at it.
# Commands are read from standard input (see README.md).
cd "$(dirname "$0")/.."
url=http://127.0.0.1:${RALMEMEX_PORT:-5080}
dotnet build stubs/PortalServer -v q -nologo -clp:ErrorsOnly >&2 && dotnet build stubs/AndroidHost -v q -nologo -clp:ErrorsOnly >&2 || exit 1
dotnet run --no-build --project stubs/PortalServer --urls "$url" </dev/null &
portal=$!
trap 'kill $portal' EXIT
for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/${url##*:}") 2>/dev/null && break; sleep 0.2; done
RALMEMEX_PORTAL_URL=$url RALMEMEX_ALERTS_URL=$url dotnet run --no-build --project stubs/AndroidHost
