#!/bin/sh
# Stand-in for the game's executable, which these machines lack: writes the arguments it was
# given, one a line, to game.args beside itself and stays up about a second.
printf '%s\n' "$@" > "$(dirname "$0")/game.args"
sleep 1
