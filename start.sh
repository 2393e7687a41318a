#!/usr/bin/env bash
# Starts the program with the stand-ins of stubs/: the SimServ chamber simulation (port 7010, data file
# stubs/SimServ/simserv-data.json) and the cloud web API (http://127.0.0.1:7020), then the web console with
# the agent on the URL given as first argument (default http://localhost:5000). Ctrl+C stops all of them.
set -e
cd "$(dirname "$0")"
dotnet build ObriRa.DALNOLOR.sln -nologo -v q
dotnet stubs/SimServ/bin/Debug/net10.0/SimServ.dll 7010 stubs/SimServ/simserv-data.json &
SIMSERV=$!
dotnet stubs/WebApi/bin/Debug/net10.0/WebApi.dll http://127.0.0.1:7020 &
WEBAPI=$!
trap 'kill $SIMSERV $WEBAPI 2>/dev/null || true' EXIT
dotnet src/ObriRa.DALNOLOR.WelranoPlatformAgent.Web/bin/Debug/net10.0/ObriRa.DALNOLOR.WelranoPlatformAgent.Web.dll "$@"
