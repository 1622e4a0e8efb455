#!/usr/bin/env bash
# Starts the program with the stand-ins of stubs/: builds it into an installation folder, installs it
# there (stubs/install.sh: registry, folders, command launcher, egather agent, scheduler setter, device
# tools), builds the UNC server beside it, serves the update server stand-in on a free loopback port for
# as long as the program runs, points the settings at that server and at the local repository stand-in
# (through the program's EnvironmentManager), then runs rendavan.exe with the arguments given (under Xvfb
# when there is no display).
#
# usage: stubs/run.sh [rendavan arguments...]
#   RENDAVAN_INSTALL  the installation folder (default: out/ at the top of the repository)
#   RENDAVAN_REPOSITORY  the local repository (default: stubs/localrepo), e.g. a share '\\host\share\repo'
#                     served by the UNC server from <installation>/shares/host/share/repo
set -euo pipefail

REPO=$(cd "$(dirname "$0")/.." && pwd)
INSTALLDIR=${RENDAVAN_INSTALL:-$REPO/out}
mkdir -p "$INSTALLDIR"
INSTALLDIR=$(cd "$INSTALLDIR" && pwd)

dotnet build "$REPO/Rendavan.csproj" -nologo -v q -o "$INSTALLDIR" >/dev/null \
	|| { echo "rendavan.exe could not be built" >&2; exit 1; }
bash "$REPO/stubs/install.sh" "$INSTALLDIR"
dotnet build "$REPO/stubs/UNCServer/UNCServer.csproj" -nologo -v q -p:RendavanDir="$INSTALLDIR/" -o "$INSTALLDIR" >/dev/null \
	|| { echo "UNCServer could not be built" >&2; exit 1; }

# the machine the content of the stand-ins is for, where this machine has no DMI table of its own
mkdir -p "$INSTALLDIR/egather/dmi"
echo "2373MS1" > "$INSTALLDIR/egather/dmi/product_name"
echo "EVRITRA" > "$INSTALLDIR/egather/dmi/sys_vendor"

# the update server
PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$PORT" --bind 127.0.0.1 --directory "$REPO/stubs/updateserver" >"$INSTALLDIR/logs/updateserver.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT

# the settings, written by the program's own EnvironmentManager
RENDAVAN_SERVER="http://127.0.0.1:$PORT" RENDAVAN_REPOSITORY="${RENDAVAN_REPOSITORY:-$REPO/stubs/localrepo}" csharp -r:"$INSTALLDIR/rendavan.exe" -e '
string server = System.Environment.GetEnvironmentVariable("RENDAVAN_SERVER");
Rendavan.Environment.EnvironmentManager em = Rendavan.Environment.EnvironmentManager.Instance;
em.SelectionServer = server;
em.LiveFeed = server + "/livefeed/livefeed.xml";
em.HTTPSPackageServerName = server;
em.HTTPSHelloServerName = server + "/";
em.AryStrLocalRepositories = new string[] { "SUPPORTCENTER", System.Environment.GetEnvironmentVariable("RENDAVAN_REPOSITORY") };
print("settings written");
' | grep -q "settings written" || { echo "the settings could not be written" >&2; exit 1; }

# in the installation folder, where the program finds its files by relative names as when Windows starts it
cd "$INSTALLDIR"
if [ -n "${DISPLAY:-}" ]; then
	MONO_IOMAP=all mono "$INSTALLDIR/rendavan.exe" "$@"
else
	MONO_IOMAP=all xvfb-run -a mono "$INSTALLDIR/rendavan.exe" "$@"
fi
