/*
 * Tests MimeTypes, OpenCerKey and WordSign from Firmas, and provides CreaDocx and VerificaDocx,
 * which ClientesTests also uses. CreaDocx writes a minimal Open Packaging package whose only part
 * is the main Word document. VerificaDocx opens a signed package, checks the XML signature with
 * the certificate embedded in it, and recomputes the SHA-256 digest of every part listed in the
 * signature's Manifest. The verifier therefore catches both a broken signature and a part changed
 * after signing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using CryptoUtils;
using Firmas;
using Firmas.Documentos;
using Firmas.Validacion;
using ServidorSimulado;
using Xunit;

namespace Security.Tests
{
    public class FirmasTests
    {
        /// <summary>
        /// The package-level officeDocument relationship to /word/document.xml is what makes the
        /// package a Word document. System.IO.Packaging writes the content types entry when the
        /// package is disposed.
        /// </summary>
        public static string CreaDocx(string carpeta, string nombre)
        {
            string ruta = Path.Combine(carpeta, nombre);
            using (Package paquete = Package.Open(ruta, FileMode.Create))
            {
                PackagePart documento = paquete.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                using (var escritor = new StreamWriter(documento.GetStream()))
                {
                    escritor.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>Hola</w:t></w:r></w:p></w:body></w:document>");
                }
                paquete.CreateRelationship(documento.Uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            }
            return ruta;
        }

        [Fact]
        public void MimeTypesDistinguePdfWordYArchivosRenombrados()
        {
            string carpeta = Comun.CarpetaNueva();
            string pdf = Path.Combine(carpeta, "a.pdf");
            // a.pdf holds only a PDF header and end marker, which must be enough for IsPdf.
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF");
            string docx = CreaDocx(carpeta, "b.docx");
            string doc = Path.Combine(carpeta, "c.doc");
            // c.doc holds just these nine bytes and must still be reported as Word.
            File.WriteAllBytes(doc, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0 });
            string falso = Path.Combine(carpeta, "d.pdf");
            File.WriteAllText(falso, "texto plano");
            string zip = Path.Combine(carpeta, "e.docx");
            // e.docx is a valid zip with no Word parts, so IsWord has to look inside and not trust
            // the extension.
            using (ZipArchive archivo = ZipFile.Open(zip, ZipArchiveMode.Create)) { archivo.CreateEntry("otro.xml"); }

            Assert.True(MimeTypes.IsPdf(pdf) && !MimeTypes.IsWord(pdf));
            Assert.True(MimeTypes.IsWord(docx) && !MimeTypes.IsPdf(docx));
            Assert.True(MimeTypes.IsWord(doc) && !MimeTypes.IsPdf(doc));
            Assert.False(MimeTypes.IsPdf(falso) || MimeTypes.IsWord(falso));
            Assert.False(MimeTypes.IsWord(zip));
            // A missing file gives false rather than an exception.
            Assert.False(MimeTypes.IsPdf(Path.Combine(carpeta, "no-existe.pdf")));
        }

        [Fact]
        public void OpenCerKeyAceptaVigenteYRechazaCaducadoYFuturo()
        {
            var pki = Comun.Pki;
            // CertificateData returns an empty string for a certificate that is currently valid,
            // and a message otherwise.
            Assert.Equal("", new OpenCerKey().CertificateData(Comun.Lee("vigente.cer")));
            Assert.Contains("caducó", new OpenCerKey().CertificateData(Comun.Lee("caducado.cer")));
            var llaves = Pki.GeneraLlaves();
            // The certificate is issued by the test AC and becomes valid only ten days from now.
            var futuro = Pki.Emite(Pki.Nombre("Futuro", null), llaves.Public, pki.Ac, pki.LlaveAc, DateTime.UtcNow.AddDays(10), DateTime.UtcNow.AddYears(1), false, null);
            Assert.Contains("aún no es vigente", new OpenCerKey().CertificateData(futuro.GetEncoded()));
        }

        [Fact]
        public void WordSignFirmaElPaqueteYDetectaCambios()
        {
            byte[] pfx = new Pkcs12Pfx().Generar(Comun.Lee("vigente.key"), Comun.Lee("vigente.cer"), Pki.ClaveMuestra, Comun.Lee("ac.cer"), null, 2);
            string docx = CreaDocx(Comun.CarpetaNueva(), "firmado.docx");
            // The last argument is the signing time. VerificaDocx later expects it in mdssi:Value
            // as UTC with a trailing Z.
            new WordSign().Firmar(pfx, docx, Pki.ClaveMuestra, "SHA-256withRSA", "", DateTime.Now, new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));

            Assert.True(VerificaDocx(docx, "<mdssi:Value>2026-01-02T03:04:05Z</mdssi:Value>"));
            // Overwriting document.xml after signing leaves the signature part untouched, so only
            // its Manifest digest no longer matches.
            using (Package paquete = Package.Open(docx, FileMode.Open, FileAccess.ReadWrite))
            using (var escritor = new StreamWriter(paquete.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream(FileMode.Create)))
            {
                escritor.Write("<cambiado/>");
            }
            Assert.False(VerificaDocx(docx));
            // A wrong password for the PFX surfaces as an IOException.
            Assert.Throws<IOException>(() => new WordSign().Firmar(pfx, docx, "otra", "SHA-256withRSA", "", DateTime.Now, DateTime.Now));
        }

        /// <summary>
        /// Verifica la firma del paquete y el resumen de cada parte referida
        /// </summary>
        public static bool VerificaDocx(string docx, string hora = "")
        {
            using (Package paquete = Package.Open(docx, FileMode.Open, FileAccess.Read))
            {
                // Single throws unless the package has exactly one part under /_xmlsignatures/sig.
                PackagePart parteFirma = paquete.GetParts().Single(p => p.Uri.OriginalString.StartsWith("/_xmlsignatures/sig"));
                // Whitespace is preserved because dropping it would change the canonical form that
                // was signed.
                var xml = new XmlDocument { PreserveWhitespace = true };
                xml.Load(parteFirma.GetStream());
                var firma = new SignedXml(xml);
                firma.LoadXml(xml.DocumentElement);
                // With the default empty hora, this check always passes.
                Assert.Contains(hora, xml.OuterXml);
                Assert.Contains(SignedXml.XmlDsigRSASHA256Url, xml.OuterXml);
                // The KeyInfo must carry exactly one X509 certificate, and the signature is
                // checked with that certificate.
                var certificado = firma.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates.Cast<System.Security.Cryptography.X509Certificates.X509Certificate2>().Single();
                // Passing true verifies only the signature, without building the certificate
                // chain. SignedXml does not follow Manifest references, so the loop below checks
                // them.
                bool valida = firma.CheckSignature(certificado, true);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
                var referencias = xml.SelectNodes("//ds:Manifest/ds:Reference", ns).Cast<XmlElement>().ToList();
                Assert.Contains(referencias, r => r.GetAttribute("URI").StartsWith("/word/document.xml?"));
                foreach (XmlElement referencia in referencias)
                {
                    // Each URI carries a query after "?", so only the text before it is used as
                    // the part name.
                    var parte = paquete.GetPart(new Uri(referencia.GetAttribute("URI").Split('?')[0], UriKind.Relative));
                    using (var sha = SHA256.Create())
                    {
                        // Every reference is assumed to use SHA-256. A single mismatching digest
                        // turns valida false for the whole package.
                        valida &= Convert.ToBase64String(sha.ComputeHash(parte.GetStream())) == referencia["DigestValue", SignedXml.XmlDsigNamespaceUrl].InnerText;
                    }
                }
                return valida;
            }
        }
    }
}
