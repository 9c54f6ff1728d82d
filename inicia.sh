#!/usr/bin/env bash
# Arranca WaClienteJALMETRO con lo que necesita de stubs/: el servidor simulado con su CA de
# confianza, http_proxy hacia él, MONO_IOMAP=all, explorer.exe primero en PATH, desde la carpeta del
# programa y bajo Xvfb cuando no hay pantalla. Las e.firmas de muestra quedan en $DATOS.
set -euo pipefail
RAIZ=$(cd "$(dirname "$0")" && pwd)
dotnet build "$RAIZ/WaClienteJALMETRO.slnx" > /dev/null
DATOS=${DATOS:-$HOME/servidor-simulado}
source "$RAIZ/stubs/servidor.sh"
echo "Servidor simulado en 127.0.0.1:$PUERTO; e.firmas de muestra en $DATOS (vigente.cer, vigente.key, contraseña en vigente.txt)"
cd "$RAIZ/WaClienteJALMETRO/bin/Debug/net48"
export http_proxy=http://127.0.0.1:$PUERTO MONO_IOMAP=all PATH="$RAIZ/stubs/explorer:$PATH"
if [ -n "${DISPLAY:-}" ]; then mono WaClienteJALMETRO.exe; else xvfb-run -a mono WaClienteJALMETRO.exe; fi
