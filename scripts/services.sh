#!/bin/bash
# Starts (start) or stops (stop) the services the tests and examples need: rabbitmq-server for
# Tracing's message queue, pcscd with vsmartcard-vpcd, two card stand-ins (a T=1 card in reader
# "Virtual PCD 00 00", a T=0 card in "Virtual PCD 00 01") and the server stand-in on
# 127.0.0.1:18080. Source it to get the Mono environment the kit runs with.
export MONO_MESSAGING_PROVIDER=Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ
export MONO_EVENTLOG_TYPE=local:${OBMETRO_EVENTLOG:-/tmp/obmetro-eventlog}
export MONO_IOMAP=all
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${OBMETRO_RUN:-/tmp/obmetro-run}
T1_ATR=3B8F8001804F0CA0000003060300030000000068
T0_ATR=3B6E000080318066B0840C016E0183009000
mkdir -p "$RUN"

start_services() {
    if ! rabbitmqctl -q status >/dev/null 2>&1; then
        rabbitmq-server >"$RUN/rabbitmq.log" 2>&1 &
        for i in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 1; done
    fi
    (cd "$ROOT" && dotnet build -v q -nologo stubs/Card/Card.csproj && dotnet build -v q -nologo stubs/OnlineServer/OnlineServer.csproj) >"$RUN/build.log" || { cat "$RUN/build.log"; return 1; }
    pgrep -x pcscd >/dev/null || { pcscd -f >"$RUN/pcscd.log" 2>&1 & echo $! >"$RUN/pcscd.pid"; sleep 1; }
    mono "$ROOT/stubs/Card/bin/Debug/net48/Card.exe" $T1_ATR 0102030405060708 35963 >"$RUN/card-t1.log" 2>&1 & echo $! >"$RUN/card-t1.pid"
    mono "$ROOT/stubs/Card/bin/Debug/net48/Card.exe" $T0_ATR 1112131415161718 35964 >"$RUN/card-t0.log" 2>&1 & echo $! >"$RUN/card-t0.pid"
    mono "$ROOT/stubs/OnlineServer/bin/Debug/net48/OnlineServer.exe" 18080 >"$RUN/server.log" 2>&1 & echo $! >"$RUN/server.pid"
    for i in $(seq 60); do
        grep -q connected "$RUN/card-t1.log" && grep -q connected "$RUN/card-t0.log" && grep -q listening "$RUN/server.log" && break
        sleep 0.5
    done
    sleep 1
}

stop_services() {
    for name in server card-t0 card-t1 pcscd; do
        [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null
        rm -f "$RUN/$name.pid"
    done
    rabbitmqctl -q stop >/dev/null 2>&1 || true
}

case "$1" in
    start) start_services ;;
    stop) stop_services ;;
esac
