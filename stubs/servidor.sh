# Arranca el servidor simulado (stubs/ServidorSimulado) en 127.0.0.1:$PUERTO con su carpeta de datos
# $DATOS, espera a que escuche y confía en su CA (cert-sync --user ca.pem); lo detiene al salir.
# Se incluye con "source" desde .ci/test e inicia.sh, con $RAIZ en la raíz del proyecto.
PUERTO=${PUERTO:-18080}
mkdir -p "$DATOS"
mono "$RAIZ/stubs/ServidorSimulado/bin/Debug/net48/ServidorSimulado.exe" "$PUERTO" "$DATOS" > "$DATOS/servidor.log" 2>&1 &
SERVIDOR=$!
trap 'kill $SERVIDOR' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$PUERTO") 2> /dev/null; do sleep 1; done
cert-sync --user "$DATOS/ca.pem" > /dev/null
