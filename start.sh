#!/usr/bin/env bash
# Builds SwIPe and starts it under Mono, under Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SwIPe.sln -v q -nologo
export MONO_IOMAP=all
cd 003_PaymentGatewaySwipe/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
    exec mono PaymentGatewaySwipe.exe
else
    exec xvfb-run -a mono PaymentGatewaySwipe.exe
fi
