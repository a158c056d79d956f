#!/bin/sh
# Stand-in for the portal's manifest address (www.softlist.example), which can't be reached here:
# python3's http.server serves this folder, so the sample manifest is at
# http://127.0.0.1:${PORT:-8765}/manifest.json
exec python3 -m http.server "${PORT:-8765}" --bind 127.0.0.1 --directory "$(dirname "$0")"
