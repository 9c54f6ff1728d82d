/*
 * Builds a password-protected PKCS#12 (PFX) blob that holds a private key and a chain of one to
 * three certificates. The encrypted key is decrypted with the given password and stored under the
 * alias "Pkcs12Cache" with the chain. The store is then saved under the same password, and any
 * failure returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace CryptoUtils
{
    public class Pkcs12Pfx
    {
        public byte[] Generar(byte[] llave, byte[] cer, String password, byte[] certificadoEmisor, byte[] certificadoRoot, int CertificatesIntro)
        {
            //Gernerar PK12 que representan los certificados y la cadena de confianza
            try { 
                AsymmetricKeyParameter llavePrivada = PrivateKeyFactory.DecryptKey(password.ToCharArray(), llave);
                X509Certificate cerPublica = new X509CertificateParser().ReadCertificate(cer);
                X509Certificate cerEmisor = new X509CertificateParser().ReadCertificate(certificadoEmisor);
                Pkcs12Store TiendaCertificados = new Pkcs12StoreBuilder().Build();
                // CertificatesIntro sets the chain length: 1 keeps the end-entity certificate
                // alone, 2 adds the issuer, 3 adds the root. A value of 0 or below throws and
                // yields null, and entries past the third stay null. The issuer bytes are parsed
                // above even when only one certificate is used.
                X509CertificateEntry[] chainCert = new X509CertificateEntry[CertificatesIntro];
                chainCert[0] = new X509CertificateEntry(cerPublica);
                if (CertificatesIntro > 1)
                {
                    chainCert[1] = new X509CertificateEntry(cerEmisor);
                }
                if (CertificatesIntro > 2)
                {
                    chainCert[2] = new X509CertificateEntry(new X509CertificateParser().ReadCertificate(certificadoRoot));
                }
                TiendaCertificados.SetKeyEntry("Pkcs12Cache", new AsymmetricKeyEntry(llavePrivada), chainCert);
                MemoryStream stream = new MemoryStream();
                TiendaCertificados.Save(stream, password.ToCharArray(), new SecureRandom());
                byte[] retorno = stream.ToArray();
                stream.Flush();
                stream.Close();

                return retorno;
            }
            catch (Exception)
            {
                return null;
            }
           
        } 
    }
}
