#!/usr/bin/env bash
# Starts the game: builds, starts the server stand-in in the background (port: GAME_SERVER_PORT,
# default 8021), waits until its port answers, then runs the player with the given arguments
# (a command file, or none to read commands from standard input). The server stops with the player.
set -e
cd "$(dirname "$0")"
port="${GAME_SERVER_PORT:-8021}"
dotnet build Game.sln -nologo -v q
mkdir -p run
GAME_SERVER_PORT="$port" dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll > run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 100); do
	if ! kill -0 $server 2>/dev/null; then cat run/server.log >&2; exit 1; fi
	if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then break; fi
	sleep 0.2
done
GAME_GATEWAY_URL="http://127.0.0.1:$port/gateway" dotnet run --no-build --project player -- "$@"
