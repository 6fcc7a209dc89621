#!/bin/bash
# Starts the device stand-in (model 1001, hw 2, fw 1.5 at address 1; options given here go to it and
# override those), then the program with the pty shim, and stops the stand-in when the program ends.
cd "$(dirname "$0")"
dotnet build src -nologo -v q || exit 1
BIN=$PWD/src/bin/Debug/net48
python3 stubs/modbus_device.py --ir 0=1001,2,1,5 "$@" &
DEVICE=$!
trap 'kill $DEVICE' EXIT
sleep 1
LD_PRELOAD=$BIN/libptyserial.so mono $BIN/ModbusSpecialUtility.exe
