#!/bin/bash
# Starts (start) or stops (stop) the services the tests and examples need:
# rabbitmq-server for Tracing's message queue.
# Source it to get the Mono environment the kit runs with.
export MONO_MESSAGING_PROVIDER=Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ
export MONO_EVENTLOG_TYPE=local:${OBMETRO_EVENTLOG:-/tmp/obmetro-eventlog}
export MONO_IOMAP=all
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${OBMETRO_RUN:-/tmp/obmetro-run}
mkdir -p "$RUN"

start_services() {
    if ! rabbitmqctl -q status >/dev/null 2>&1; then
        rabbitmq-server >"$RUN/rabbitmq.log" 2>&1 &
        for i in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 1; done
    fi
}

stop_services() {
    rabbitmqctl -q stop >/dev/null 2>&1 || true
}

case "$1" in
    start) start_services ;;
    stop) stop_services ;;
esac
