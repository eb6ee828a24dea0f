#!/bin/sh
# Harmless stand-in "agent setup" served by the stand-in server (stubs/Server) as an update:
# it only notes that it ran.
echo "agent setup ran $*" >> /tmp/standin-agent-setup.log
