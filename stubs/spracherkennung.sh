#!/bin/sh
# Stand-in for the speech recogniser (microphone and speech recognition) behind W's voice
# input (9.10 Spracheingabe, W2510Voice). Like the recogniser it hands each recognised
# utterance on as one line of text, appended to the recogniser file that the open voice
# window reads while it listens.
#   spracherkennung.sh FILE "Vorname Anna" "Serie 3 95,4"   each argument is one utterance
#   spracherkennung.sh FILE                                 each line typed is one utterance
# FILE is the VoiceInputFile setting in dashboard-w5201.ini, by default spracheingabe.txt
# in W's data folder DATEN beside the program folder (the voice window shows the path).
if [ $# -lt 1 ]; then echo "usage: $0 FILE [UTTERANCE...]" >&2; exit 2; fi
file="$1"; shift
if [ $# -gt 0 ]; then
  for utterance in "$@"; do printf '%s\n' "$utterance" >> "$file"; done
else
  while IFS= read -r utterance; do printf '%s\n' "$utterance" >> "$file"; done
fi
