#!/usr/bin/env bash
# Starts the client service as a user runs it, with its stand-ins: builds, creates the ERP's
# database from the schema when it is missing, starts the integration server stand-in, then runs
# the service under mono-service until SIGTERM or Ctrl+C, which stop it through OnStop.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q Soltalin.Integration.Agent.slnx
bin=Soltalin.Integration.Agent.Client/bin/Debug/net48
[ -f "$bin/BELVEVIKINT.db" ] || sqlite3 "$bin/BELVEVIKINT.db" < Soltalin.Integration.Agent.Infra.DataClient/schema.sql
mono stubs/Server/bin/Debug/net48/IntegrationServer.exe & server=$!
cd "$bin"
rm -f agent.lock
mono-service --no-daemon -l:agent.lock Soltalin.Integration.Agent.Client.exe & service=$!
trap 'kill -TERM $service' TERM INT
wait $service || wait $service
kill $server
