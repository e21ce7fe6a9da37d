#!/usr/bin/env bash
# Starts STQ the way a user runs it: the finance stand-in running and http_proxy pointing at it,
# MONO_IOMAP=all for the device's backslash paths, the install folder /Program Files/STQ, the
# device stand-ins beside the exe and the home-screen setting pointing at a plain layout.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo STQ.csproj >/dev/null
dotnet build -v q -nologo stubs/finance/FinanceStandIn.csproj >/dev/null
mkdir -p "/Program Files/STQ"
[ -f "/Program Files/STQ/home.xml" ] || cp stubs/home/home.xml "/Program Files/STQ/home.xml"
csharp -e 'var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("ControlPanel\\Home");
	if (k.GetValue("Scheme") == null) k.SetValue("Scheme", "\\Program Files\\STQ\\home.xml");'
port=${STQ_PROXY_PORT:-8642}
mono stubs/finance/bin/Debug/net48/FinanceStandIn.exe "$port" > /tmp/finance-stand-in.log 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
export http_proxy="http://127.0.0.1:$port" MONO_IOMAP=all
export COREDLL_QUEUES=${COREDLL_QUEUES:-/tmp/coredll-queues} SMS_OUTBOX=${SMS_OUTBOX:-/Program Files/STQ/sms-outbox.txt}
mono bin/Debug/net48/STQ.exe
