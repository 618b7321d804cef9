#!/bin/bash
# Installs what a new machine lacks (Debian packages, NuGet restores) and builds the site into src/bin
# and the SQL Server stand-in into .run/sqlserver.
set -e
cd "$(dirname "$0")"
packages="mono-devel mono-fastcgi-server4 nginx-light postgresql"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
dotnet build src/ExcelNote.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o .run/sqlserver
