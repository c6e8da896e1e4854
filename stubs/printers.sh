#!/bin/sh
# Stand-in printers: starts cupsd and adds Office and Labels, whose jobs stubs/cups-backend writes to /tmp/printers/<name>.
set -e
install -m 700 "$(dirname "$0")/cups-backend" /usr/lib/cups/backend/raltabex
lpstat -r | grep -q "is running" || cupsd
until lpstat -r | grep -q "is running"; do sleep 0.2; done
mkdir -p /tmp/printers
for printer in Office Labels; do
    lpadmin -p $printer -E -v raltabex:/tmp/printers/$printer
done
