#!/bin/sh
# Installer of the SRV02 test package: records that SRV02 1.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "SRV02 1.00" > /tmp/rendavan-pkgs/srv02.installed || exit 1
exit 0
