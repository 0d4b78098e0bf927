#!/bin/bash
# Starts the stand-ins, runs the given command, then stops them:
# stubs/licensing.py on 127.0.0.1:8099 for the licensing servers (latest version 2.1.0),
# Debian's aiosmtpd on 127.0.0.1:2525 for the SMTP server, its mails in .run/mail/new.
cd "$(dirname "$0")/.."
export STANDINS=$PWD/.run
mkdir -p .run/mail/tmp .run/mail/new .run/mail/cur
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox .run/mail &
smtp=$!
python3 stubs/licensing.py 8099 2.1.0 > .run/licensing.log &
licensing=$!
trap 'kill $smtp $licensing' EXIT
sleep 1
"$@"
