#!/bin/sh
# Installer of the SRV04 test package: records that SRV04 1.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "SRV04 1.00" > /tmp/rendavan-pkgs/srv04.installed || exit 1
exit 0
