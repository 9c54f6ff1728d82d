// Programa sustituto (stand-in) de los servidores externos que el cliente no puede alcanzar aquí.
using System;

namespace ServidorSimulado
{
    public class Servidor
    {
        public static void Main(string[] args)
        {
            new Pki(args[1]);
        }
    }
}
