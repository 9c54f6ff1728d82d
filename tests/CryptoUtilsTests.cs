/*
 * Tests the CryptoUtils helpers directly against the simulated PKI's files. CifradoDes is checked
 * by round-tripping through Comun.Descifra. Pkcs12Pfx is checked by loading its output with
 * BouncyCastle and counting the chain. DocConvertidor is fed a .doc that LibreOffice produces on
 * the spot. Ocsp is queried for good, revoked and wrongly issued certificates, and its path check
 * is run against the right and the wrong issuer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CryptoUtils;
using Org.BouncyCastle.Pkcs;
using ServidorSimulado;
using Xunit;

namespace Security.Tests
{
    public class CryptoUtilsTests
    {
        [Fact]
        public void CifradoDesSeDescifraConLaLlave()
        {
            // The data is 300 bytes, with values wrapping from 255 back to 0, so the round trip
            // covers several blocks and a final partial one.
            byte[] datos = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            // Descifra hex-encodes this 10-byte key to "0102030405060708090a" and keeps its first
            // 16 ASCII characters, "0102030405060708", as both key and IV.
            byte[] llave = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            string cifrado = new CifradoDes().Encrypt(datos, llave);
            Assert.Equal(datos, Comun.Descifra(cifrado, llave));
        }

        [Fact]
        public void Pkcs12PfxAbreConLaContraseniaYFallaConOtra()
        {
            // Without a root certificate, the stored chain for the key entry holds two
            // certificates.
            byte[] pfx = new Pkcs12Pfx().Generar(Comun.Lee("vigente.key"), Comun.Lee("vigente.cer"), Pki.ClaveMuestra, Comun.Lee("ac.cer"), null, 2);
            Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
            almacen.Load(new MemoryStream(pfx), Pki.ClaveMuestra.ToCharArray());
            string alias = almacen.Aliases.Single(a => almacen.IsKeyEntry(a));
            Assert.Equal(2, almacen.GetCertificateChain(alias).Length);
            // A wrong password makes Generar return null instead of throwing.
            Assert.Null(new Pkcs12Pfx().Generar(Comun.Lee("vigente.key"), Comun.Lee("vigente.cer"), "otra", Comun.Lee("ac.cer"), null, 2));

            pfx = new Pkcs12Pfx().Generar(Comun.Lee("vigente.key"), Comun.Lee("vigente.cer"), Pki.ClaveMuestra, Comun.Lee("ac.cer"), Comun.Lee("raiz.cer"), 3);
            // The same store is reloaded with the three-certificate PFX, and the alias found in
            // the first load is reused, so the alias has to match across both PFX files.
            almacen.Load(new MemoryStream(pfx), Pki.ClaveMuestra.ToCharArray());
            Assert.Equal(3, almacen.GetCertificateChain(alias).Length);
        }

        [Fact]
        public void DocConvertidorConvierteDocADocx()
        {
            string carpeta = Comun.CarpetaNueva();
            File.WriteAllText(Path.Combine(carpeta, "carta.txt"), "Documento de prueba");
            // LibreOffice writes carta.doc from the text file; the profile folder keeps its
            // settings inside the test folder.
            using (var soffice = Process.Start("soffice", $"-env:UserInstallation=file://{carpeta}/perfil --headless --convert-to doc --outdir {carpeta} {carpeta}/carta.txt"))
            {
                soffice.WaitForExit();
            }
            string docx = Path.Combine(carpeta, "carta.docx");
            // ConvertirDocx reports success with "convertido". Its output must then open as a zip
            // that contains word/document.xml.
            Assert.Equal("convertido", new DocConvertidor().ConvertirDocx(Path.Combine(carpeta, "carta.doc"), docx));
            using (ZipArchive paquete = ZipFile.OpenRead(docx))
            {
                Assert.NotNull(paquete.GetEntry("word/document.xml"));
            }
        }
    
        [Fact]
        public void OcspValidaContraElServidorYLaRutaConSuAutoridad()
        {
            // The trailing separator is needed because the response file name is appended
            // directly: with number 2, the file is carpeta + "Ocsp2.res".
            string carpeta = Comun.CarpetaNueva() + Path.DirectorySeparatorChar;
            string algoritmo = null;
            DateTime horaOcsp = DateTime.MinValue, horaSistema = DateTime.MinValue;
            // The good certificate gets "Successful" and fills in the algorithm and the OCSP time
            // through the ref parameters.
            Assert.Equal("Successful", new Ocsp().Validar("http://www.sat.gob.mx/ocsp", Comun.Lee("vigente.cer"), carpeta, ref algoritmo, 2, Comun.Lee("ac.cer"), ref horaOcsp, ref horaSistema));
            Assert.True(File.Exists(carpeta + "Ocsp2.res"));
            Assert.Equal("SHA-256WITHRSA", algoritmo.ToUpper());
            Assert.NotEqual(DateTime.MinValue, horaOcsp);
            Assert.Equal("Revoked", new Ocsp().Validar("http://www.sat.gob.mx/ocsp", Comun.Lee("revocado.cer"), carpeta, ref algoritmo, 3, Comun.Lee("ac.cer"), ref horaOcsp, ref horaSistema));
            // Checking the good certificate with the root as its issuer makes the response
            // signature check fail.
            Assert.Equal("SignatureInvalid", new Ocsp().Validar("http://www.sat.gob.mx/ocsp", Comun.Lee("vigente.cer"), carpeta, ref algoritmo, 4, Comun.Lee("raiz.cer"), ref horaOcsp, ref horaSistema));

            // The path is valid only when the issuing AC certificate is passed, and not when the
            // root is passed.
            Assert.True(new Ocsp().ValidacionRuta(Comun.Lee("vigente.cer"), Comun.Lee("ac.cer")));
            Assert.False(new Ocsp().ValidacionRuta(Comun.Lee("vigente.cer"), Comun.Lee("raiz.cer")));
        }
    }
}
