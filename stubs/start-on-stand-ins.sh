#!/usr/bin/env bash
# Starts the agent on this machine's stand-ins: mosquitto (the cloud's MQTT broker), CloudStandIn
# (the cloud service) and the agent's own Program.Main on the SQL Server stand-in (AgentOnStandIns)
# under mono-service in the foreground. SIGTERM or Ctrl-C stops the agent through OnStop, then the
# two stand-ins. The agent logs to "C:/TORBETORLogs/C-Next Agent" under its folder.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build TORBETOR.CNext.Agent.slnx -nologo -v q

mosquitto -c stubs/mosquitto/mosquitto.conf &
broker=$!
sleep 1
(cd stubs/CloudStandIn/bin/Debug/net48 && exec mono CloudStandIn.exe < /dev/null) &
cloud=$!
trap 'kill $cloud $broker 2>/dev/null' EXIT
trap 'kill -TERM $agent; wait $agent' INT TERM

cd stubs/AgentOnStandIns/bin/Debug/net48
MONO_IOMAP=all mono-service --debug -l:"$PWD/agent.lock" AgentOnStandIns.exe &
agent=$!
wait $agent
