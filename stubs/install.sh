#!/bin/sh
# Stands in for the product's installer: lays out the installation directory and writes
# the registry values the installer writes (Mono keeps the registry in /etc/mono/registry
# for HKLM and in ~/.mono/registry for HKCU). Every other setting takes the default of
# Rendavan.Environment.EnvironmentManager.
#
# usage: stubs/install.sh <installdir> [<builddir>]
#   <installdir>  where the program is installed (normally the build output folder)
#   <builddir>    folder of the built program to copy into <installdir> when they differ
set -e

if [ $# -lt 1 ]; then
	echo "usage: $0 <installdir> [<builddir>]" >&2
	exit 2
fi

mkdir -p "$1"
INSTALLDIR=$(cd "$1" && pwd)

if [ $# -ge 2 ]; then
	BUILDDIR=$(cd "$2" && pwd)
	if [ "$BUILDDIR" != "$INSTALLDIR" ]; then
		cp -R "$BUILDDIR"/. "$INSTALLDIR"/
	fi
fi

# folders of the installation
for dir in resources resources/translated session session/temp session/tvsutemp session/billboard \
	session/system/SSClientCommon egather logs; do
	mkdir -p "$INSTALLDIR/$dir"
done

# registry: the product key, its preference keys, the Run key; the user's language and
# Internet settings are those of a new Windows user when they are not there yet
RENDAVAN_INSTALLDIR="$INSTALLDIR/" csharp -e '
var product = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\System Update");
product.SetValue("InstallationDir", System.Environment.GetEnvironmentVariable("RENDAVAN_INSTALLDIR"));
foreach (string key in new string[] { @"UCSettings\General", @"UCSettings\HTTPSHelloSettings",
	@"UCSettings\HTTPSPackageSettings", @"UCSettings\RunTime", @"UCSettings\Connection",
	@"UserSettings\General", @"UserSettings\Connection", @"UserSettings\Scheduler" })
	product.CreateSubKey(@"Preferences\" + key).Close();
product.Close();
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
var international = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Control Panel\International");
if (international.GetValue("sLanguage") == null)
	international.SetValue("sLanguage", "ENU");
international.Close();
var internet = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
if (internet.GetValue("ProxyEnable") == null)
	internet.SetValue("ProxyEnable", 0, Microsoft.Win32.RegistryValueKind.DWord);
internet.Close();
print("registry written");
' | grep -q "registry written" || { echo "the registry could not be written" >&2; exit 1; }

# the command launcher, the egather inventory agent, the scheduler's setter and the device tools of the
# _Ioctl and _OpticalDriveDetection rules (stand-ins, managed programs run by Mono)
STUBS=$(cd "$(dirname "$0")" && pwd)
dotnet build "$STUBS/RendavanCommandLauncher/RendavanCommandLauncher.csproj" -nologo -v q -o "$INSTALLDIR" >/dev/null \
	|| { echo "RendavanCommandLauncher could not be built" >&2; exit 1; }
dotnet build "$STUBS/ia/ia.csproj" -nologo -v q -o "$INSTALLDIR/egather" >/dev/null \
	|| { echo "egather (ia.exe) could not be built" >&2; exit 1; }
dotnet build "$STUBS/susetsched/susetsched.csproj" -nologo -v q -o "$INSTALLDIR" >/dev/null \
	|| { echo "susetsched could not be built" >&2; exit 1; }
dotnet build "$STUBS/tpisysidsu/tpisysidsu.csproj" -nologo -v q -o "$INSTALLDIR" >/dev/null \
	|| { echo "tpisysidsu could not be built" >&2; exit 1; }
dotnet build "$STUBS/EnumCD/EnumCD.csproj" -nologo -v q -o "$INSTALLDIR" >/dev/null \
	|| { echo "EnumCD could not be built" >&2; exit 1; }
echo "Installed in $INSTALLDIR/"
