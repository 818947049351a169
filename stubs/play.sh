#!/usr/bin/env bash
# Start command: builds, starts the stand-in game server for two teams, then team A (ports 1100
# 1102 1101, TEAM_A, draw mode from the first argument, on or off) and team B (ports 1200 1202
# 1201, TEAM_B, off). Per team the leader starts first, Guard1 once the leader's port listens,
# Guard2 once Guard1's does. Ctrl-C stops all it started.
# Settings: PORT (1234), ROUND_SECONDS (120), TURN_MS (200).
set -e
cd "$(dirname "$0")/.."
draw=${1:-off}
port=${PORT:-1234}
dotnet build RobotsInSpace.slnx -v q -nologo
server=stubs/RidRServer/bin/Debug/net10.0/RidRServer.dll
client=src/RobotsInSpace/bin/Debug/net10.0/RobotsInSpace.dll

trap 'trap - EXIT; kill $(jobs -p) 2>/dev/null; exit' EXIT INT TERM

# Waits until something listens on the port, without connecting to it.
listening() {
    local hex
    hex=$(printf '%04X' "$1")
    until awk -v p=":$hex" '$4 == "0A" && substr($2, length($2) - 4) == p { found = 1 } END { exit !found }' /proc/net/tcp /proc/net/tcp6; do
        sleep 0.2
    done
}

# team LEADER_PORT GUARD1_PORT GUARD2_PORT NAME DRAW
team() {
    dotnet "$client" "$1" "$3" "$2" "localhost:$port" "$5" "$4" 0 &
    listening "$1"
    dotnet "$client" "$2" "$1" "$3" "localhost:$port" "$5" "$4" 0 &
    listening "$2"
    dotnet "$client" "$3" "$1" "$2" "localhost:$port" "$5" "$4" 0 &
}

dotnet "$server" "$port" 2 "${ROUND_SECONDS:-120}" "${TURN_MS:-200}" &
listening "$port"
team 1100 1101 1102 TEAM_A "$draw"
team 1200 1201 1202 TEAM_B off
wait
