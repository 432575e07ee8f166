#!/usr/bin/env bash
# Starts the plugin in the Winamp stand-in, with the forum stand-in as its network.
# usage: stubs/start.sh PLAYLIST PSEUDO PASSWORD [CATALOGUE]   (FORUM_PORT sets the forum's port, 8642 by default)
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${FORUM_PORT:-8642}
out=bin/Debug/net48
# Builds what is not built; building the plugin installs its strings and default settings.
dotnet build "$here/Winamp" -v q -nologo >/dev/null
dotnet build "$here/Forum" -v q -nologo >/dev/null
catalogue=${4:+$(realpath "$4")}
mono "$here/Forum/$out/Forum.exe" "$port" "$2" "$3" $catalogue &
forum=$!
trap 'kill $forum 2>/dev/null' EXIT
# Utils logs to c:\pluginlog.log: the folder c: here stands for drive C.
mkdir -p c:
http_proxy=http://127.0.0.1:$port/ MONO_IOMAP=all mono "$here/Winamp/$out/Winamp.exe" "$1"
