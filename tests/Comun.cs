using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ServidorSimulado;

namespace Security.Tests
{
    /// <summary>
    /// Datos compartidos: la PKI del programa sustituto (la de su carpeta de datos cuando está en marcha).
    /// </summary>
    public static class Comun
    {
        private static readonly Lazy<Pki> mPki = new Lazy<Pki>(() => new Pki(
            Environment.GetEnvironmentVariable("SIMULADOR_DATOS") ?? Path.Combine(Path.GetTempPath(), "simulador-pruebas")));

        public static Pki Pki { get { return mPki.Value; } }

        public static string CarpetaNueva()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "pruebas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        /// <summary>
        /// Pone primero en PATH un explorer.exe que anota en el archivo devuelto lo que se le pide abrir
        /// </summary>
        public static string Explorador()
        {
            string carpeta = CarpetaNueva();
            string abiertos = Path.Combine(carpeta, "abiertos.txt");
            File.WriteAllText(Path.Combine(carpeta, "explorer.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" >> " + abiertos + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(carpeta, "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", carpeta + ":" + Environment.GetEnvironmentVariable("PATH"));
            return abiertos;
        }

        public static byte[] Lee(string nombre)
        {
            return File.ReadAllBytes(Pki.Ruta(nombre));
        }

        /// <summary>
        /// Descifra un .jalmetro con la llave dada, como lo cifra CifradoDes
        /// </summary>
        public static byte[] Descifra(string texto, byte[] llave)
        {
            byte[] clave = new byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(llave)), clave, 16);
            using (var aes = Aes.Create())
            {
                aes.Key = clave;
                aes.IV = clave;
                byte[] cifrado = Convert.FromBase64String(texto);
                byte[] plano = aes.CreateDecryptor().TransformFinalBlock(cifrado, 0, cifrado.Length);
                return Convert.FromBase64String(Encoding.UTF8.GetString(plano));
            }
        }
    }
}
