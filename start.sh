#!/usr/bin/env bash
# Builds SwIPe, starts the gateway stand-in on localhost, points the program at it and starts the
# program under Mono (under Xvfb when there is no display). The stand-in stops with the program.
set -euo pipefail
cd "$(dirname "$0")"
port=${SWIPE_GATEWAY_PORT:-8443}
dotnet build SwIPe.sln -v q -nologo
gateway=stubs/Gateway/bin/Debug/net10.0
dotnet "$gateway/Gateway.dll" --urls "https://localhost:$port" &
trap 'kill $! 2>/dev/null' EXIT
for _ in $(seq 50); do [ -f "$gateway/cert.pem" ] && break; sleep 0.2; done
cert-sync --quiet --user "$gateway/cert.pem"
csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(\"SOFTWARE\\\\Gateway Services\\\\Payment Gateway Swipe\").SetValue(\"gateway_url\", \"localhost:$port\");"
# A Sybeno terminal listed with its port is in the serial-port list, as its driver keeps it on Windows
sybeno_port=$(tr ',' '\n' <<< "${SWIPE_STANDIN_DEVICES:-}" | sed -n 's/^ *0[Bb]00:[0-9A-Fa-f]*=//p' | head -1)
serial_ports='Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM")'
if [ -n "$sybeno_port" ]; then
    csharp -e "$serial_ports.SetValue(@\"\\Device\\Sybeno_cdc_acm_AcmSerial0\", \"$sybeno_port\");"
else
    csharp -e "$serial_ports.DeleteValue(@\"\\Device\\Sybeno_cdc_acm_AcmSerial0\", false);"
fi
export MONO_IOMAP=all SWIPE_STANDIN_GATEWAY="localhost:$port"
cd PaymentGatewaySwipe/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
    mono PaymentGatewaySwipe.exe
else
    xvfb-run -a mono PaymentGatewaySwipe.exe
fi
