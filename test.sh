#!/bin/bash
# Installs what is missing, builds, starts the site (start.sh), runs the tests against it, then stops it.
set -e
cd "$(dirname "$0")"
./start.sh
trap ./stop.sh EXIT
dotnet test tests/ExcelNote.Tests -nologo
