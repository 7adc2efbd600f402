#!/bin/sh
# Stand-in for the cluster's monitor-status writer that SCRIPT_EXEC names: appends its arguments
# as one line to $HA_INSTALL_PATH/work/shm.txt and exits 0.
mkdir -p "$HA_INSTALL_PATH/work"
echo "$*" >> "$HA_INSTALL_PATH/work/shm.txt"
exit 0
