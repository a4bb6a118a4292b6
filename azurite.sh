#!/usr/bin/env bash
# Runs the command given with the Azurite storage emulator's queue service on 127.0.0.1:10001
# (npm package azurite, installed by `npm ci`), starting it when it is not running and stopping it after.
cd "$(dirname "$0")"
if ! (exec 3<>/dev/tcp/127.0.0.1/10001) 2>/dev/null; then
  node_modules/.bin/azurite-queue --queueHost 127.0.0.1 --queuePort 10001 --skipApiVersionCheck \
    --inMemoryPersistence --disableTelemetry --silent & azurite=$!
  trap 'kill $azurite' EXIT
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/10001) 2>/dev/null && break; sleep 0.2; done
fi
"$@"
