#!/bin/sh
# Installer of the LOC01 test package: records that LOC01 1.00 is installed.
mkdir -p /tmp/rendavan-pkgs || exit 1
echo "LOC01 1.00" > /tmp/rendavan-pkgs/loc01.installed || exit 1
exit 0
