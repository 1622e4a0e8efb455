#!/bin/sh
# Installer of the LOC02 test package: records that LOC02 1.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "LOC02 1.00" > /tmp/rendavan-pkgs/loc02.installed || exit 1
exit 0
