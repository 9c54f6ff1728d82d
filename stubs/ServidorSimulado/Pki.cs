// Parte del programa sustituto de los servidores externos (ver Servidor.cs): la infraestructura de
// certificados de prueba que ocupa el lugar de la del SAT. En su primer arranque escribe en la carpeta
// de datos una raíz, una autoridad emisora, la autoridad de sellos de tiempo, la CA del proxy (ca.pem)
// y las e.firmas de muestra (.cer DER, .key PKCS#8 cifrada y su contraseña); después las reutiliza.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ServidorSimulado
{
    public class Pki
    {
        #region Declaracion de campos
        /// <summary>
        /// Every sample e.firma's key is encrypted with this one fixed password, and EscribeEfirma
        /// also writes it in plain text beside the key as nombre.txt. A real e.firma's password is
        /// chosen by its holder and is not delivered with it.
        /// </summary>
        public const string ClaveMuestra = "12345678a";
        protected static readonly SecureRandom Aleatorio = new SecureRandom();
        protected readonly string mCarpeta;
        #endregion

        #region Propiedades
        public X509Certificate Raiz { get; private set; }
        public X509Certificate Ac { get; private set; }
        public X509Certificate Tsa { get; private set; }
        public X509Certificate CaProxy { get; private set; }
        public AsymmetricKeyParameter LlaveAc { get; private set; }
        public AsymmetricKeyParameter LlaveTsa { get; private set; }
        public AsymmetricKeyParameter LlaveCaProxy { get; private set; }
        /// <summary>
        /// Números de serie revocados por la autoridad emisora
        /// </summary>
        public List<BigInteger> Revocados { get; private set; }
        #endregion

        #region Constructor
        public Pki(string carpeta)
        {
            mCarpeta = carpeta;
            Directory.CreateDirectory(carpeta);
            DateTime hoy = DateTime.UtcNow.Date;
            AsymmetricKeyParameter llaveRaiz = null;
            Raiz = Carga("raiz", () => Nombre("Raiz Simulada del SAT", "Raiz Simulada del SAT"), null, null, hoy.AddYears(-5), hoy.AddYears(20), true, null, out llaveRaiz);
            AsymmetricKeyParameter llave;
            Ac = Carga("ac", () => Nombre("AC Simulada del SAT", "Autoridad Simulada"), Raiz, llaveRaiz, hoy.AddYears(-4), hoy.AddYears(10), true, null, out llave);
            LlaveAc = llave;
            Tsa = Carga("tsa", () => Nombre("TSA Simulada", null), Raiz, llaveRaiz, hoy.AddYears(-4), hoy.AddYears(10), false, KeyPurposeID.id_kp_timeStamping, out llave);
            LlaveTsa = llave;
            CaProxy = Carga("caproxy", () => Nombre("CA del Proxy Simulado " + Guid.NewGuid().ToString("N").Substring(0, 8), null), null, null, hoy.AddYears(-1), hoy.AddYears(10), true, null, out llave);
            LlaveCaProxy = llave;
            if (!File.Exists(Ruta("ca.pem")))
            {
                EscribePem(Ruta("ca.pem"), CaProxy);
            }

            if (!File.Exists(Ruta("vigente.cer")))
            {
                EscribeEfirma("vigente", Ac, LlaveAc, hoy.AddDays(-30), hoy.AddYears(4));
                EscribeEfirma("caducado", Ac, LlaveAc, hoy.AddYears(-5), hoy.AddYears(-1));
                X509Certificate revocado = EscribeEfirma("revocado", Ac, LlaveAc, hoy.AddDays(-30), hoy.AddYears(4));
                File.WriteAllText(Ruta("revocados.txt"), revocado.SerialNumber.ToString(16) + Environment.NewLine);
            }
            Revocados = File.ReadAllLines(Ruta("revocados.txt")).Where(l => l.Trim().Length > 0).Select(l => new BigInteger(l.Trim(), 16)).ToList();
        }
        #endregion

        #region Metodos
        public string Ruta(string archivo)
        {
            return Path.Combine(mCarpeta, archivo);
        }

        /// <summary>
        /// Nombre con el responsable al final, como lo leen Ocsp.GetResponsable y Certificados
        /// </summary>
        public static X509Name Nombre(string comun, string responsable)
        {
            var oids = new List<DerObjectIdentifier> { X509Name.CN, X509Name.O, X509Name.C };
            var valores = new List<string> { comun, "Servicio de Administracion Tributaria Simulado", "MX" };
            if (responsable != null)
            {
                oids.Add(X509Name.UnstructuredName);
                valores.Add("Responsable: " + responsable);
            }
            return new X509Name(oids, valores);
        }

        public static AsymmetricCipherKeyPair GeneraLlaves()
        {
            var generador = new RsaKeyPairGenerator();
            generador.Init(new KeyGenerationParameters(Aleatorio, 2048));
            return generador.GenerateKeyPair();
        }

        /// <summary>
        /// Emite un certificado; sin emisor es autofirmado
        /// </summary>
        public static X509Certificate Emite(X509Name sujeto, AsymmetricKeyParameter publica, X509Certificate emisor, AsymmetricKeyParameter llaveEmisor,
            DateTime desde, DateTime hasta, bool esCa, KeyPurposeID uso, string dns = null)
        {
            var generador = new X509V3CertificateGenerator();
            generador.SetSerialNumber(new BigInteger(64, Aleatorio).Add(BigInteger.One));
            generador.SetIssuerDN(emisor == null ? sujeto : emisor.SubjectDN);
            generador.SetSubjectDN(sujeto);
            generador.SetNotBefore(desde);
            generador.SetNotAfter(hasta);
            generador.SetPublicKey(publica);
            generador.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(esCa));
            if (esCa)
            {
                generador.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            }
            if (uso != null)
            {
                generador.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(uso));
            }
            if (dns != null)
            {
                generador.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, dns)));
            }
            return generador.Generate(new Asn1SignatureFactory("SHA256WithRSA", llaveEmisor));
        }

        /// <summary>
        /// Escribe una e.firma como la entrega el SAT: .cer en DER, .key PKCS#8 cifrada en DER y su contraseña
        /// </summary>
        public X509Certificate EscribeEfirma(string nombre, X509Certificate emisor, AsymmetricKeyParameter llaveEmisor, DateTime desde, DateTime hasta)
        {
            AsymmetricCipherKeyPair llaves = GeneraLlaves();
            X509Name sujeto = new X509Name(new List<DerObjectIdentifier> { X509Name.CN, X509Name.SerialNumber, X509Name.C },
                new List<string> { "Contribuyente de Prueba " + nombre, "XAXX010101000", "MX" });
            X509Certificate certificado = Emite(sujeto, llaves.Public, emisor, llaveEmisor, desde, hasta, false, null);
            byte[] sal = new byte[8];
            Aleatorio.NextBytes(sal);
            EncryptedPrivateKeyInfo cifrada = EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(
                PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc, ClaveMuestra.ToCharArray(), sal, 2048, llaves.Private);
            File.WriteAllBytes(Ruta(nombre + ".cer"), certificado.GetEncoded());
            File.WriteAllBytes(Ruta(nombre + ".key"), cifrada.GetEncoded());
            File.WriteAllText(Ruta(nombre + ".txt"), ClaveMuestra);
            return certificado;
        }

        /// <summary>
        /// Carga un certificado y su llave de la carpeta, o los crea la primera vez
        /// </summary>
        protected X509Certificate Carga(string nombre, Func<X509Name> sujeto, X509Certificate emisor, AsymmetricKeyParameter llaveEmisor,
            DateTime desde, DateTime hasta, bool esCa, KeyPurposeID uso, out AsymmetricKeyParameter llave)
        {
            if (File.Exists(Ruta(nombre + ".cer")) && File.Exists(Ruta(nombre + ".pem")))
            {
                using (var lector = new StreamReader(Ruta(nombre + ".pem")))
                {
                    llave = ((AsymmetricCipherKeyPair)new PemReader(lector).ReadObject()).Private;
                }
                return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Ruta(nombre + ".cer")));
            }
            AsymmetricCipherKeyPair llaves = GeneraLlaves();
            X509Certificate certificado = Emite(sujeto(), llaves.Public, emisor, llaveEmisor ?? llaves.Private, desde, hasta, esCa, uso);
            File.WriteAllBytes(Ruta(nombre + ".cer"), certificado.GetEncoded());
            EscribePem(Ruta(nombre + ".pem"), llaves.Private);
            llave = llaves.Private;
            return certificado;
        }

        protected static void EscribePem(string ruta, object objeto)
        {
            using (var escritor = new StreamWriter(ruta))
            {
                new PemWriter(escritor).WriteObject(objeto);
            }
        }
        #endregion
    }
}
