#!/bin/sh
# Installer of the SRV03 test package: records that SRV03 2.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "SRV03 2.00" > /tmp/rendavan-pkgs/srv03.installed || exit 1
exit 0
