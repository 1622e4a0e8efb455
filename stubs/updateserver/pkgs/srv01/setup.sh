#!/bin/sh
# Installer of the SRV01 test package: records that SRV01 1.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "SRV01 1.00" > /tmp/rendavan-pkgs/srv01.installed || exit 1
exit 0
