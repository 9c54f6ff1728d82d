/*
 * Signs a .docx package in place with an XML digital signature, the way OPC package signing works.
 * Firmar loads the first key entry from the PKCS#12 bytes and turns it into a .NET RSA key. It
 * then makes sure the signature origin part and its package relationship exist, and digests every
 * part outside the signatures folder into a Manifest. The Manifest and a SignatureTime property go
 * into one Object, and only a reference to that Object is signed. The result is saved as a new
 * sigN.xml part linked from the origin. ResumenParte computes each part digest with the same SHA-1
 * or SHA-256 choice as the signature method.
 */
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Firmas
{
    /// <summary>
    /// Firma documentos word (.docx) con la firma digital de paquetes OPC, como lo hace Word.
    /// </summary>
    public class WordSign
    {
        #region Declaracion de campos
        /// <summary>
        /// Parts whose URI starts with this prefix are left out of the manifest, so earlier
        /// signature parts and the origin part are not digested.
        /// </summary>
        protected const string CarpetaFirmas = "/_xmlsignatures/";
        protected const string TipoOrigen = "application/vnd.openxmlformats-package.digital-signature-origin";
        protected const string TipoFirma = "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml";
        protected const string RelacionOrigen = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";
        protected const string RelacionFirma = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature";
        protected const string EspacioFirmaDigital = "http://schemas.openxmlformats.org/package/2006/digital-signature";
        #endregion

        #region Metodos
        /// <summary>
        /// Firma en su lugar el documento .docx de la ruta dada
        /// </summary>
        /// <param name="pkcs12">Llave y certificado en PKCS#12</param>
        /// <param name="ruta">Documento a firmar</param>
        /// <param name="clave">Contraseña del PKCS#12</param>
        /// <param name="algoritmo">Algoritmo de firma del certificado, p. ej. SHA-256withRSA</param>
        public void Firmar(byte[] pkcs12, string ruta, string clave, string algoritmo, string horaOcsp, DateTime horaSistema, DateTime horaFirma)
        {
            Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
            almacen.Load(new MemoryStream(pkcs12), clave.ToCharArray());
            // First throws InvalidOperationException when the store has no key entry.
            string alias = almacen.Aliases.First(al => almacen.IsKeyEntry(al));
            AsymmetricKeyParameter llave = almacen.GetKey(alias).Key;
            RSA rsa = RSA.Create();
            // The cast only accepts an RSA private key in CRT form; any other key type throws
            // InvalidCastException.
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)llave));
            // Only the alias's own certificate is used, and it later goes into KeyInfo without its
            // chain.
            X509Certificate2 certificado = new X509Certificate2(almacen.GetCertificate(alias).Certificate.GetEncoded());

            // Any text containing "256" selects SHA-256 for the part digests and the signature
            // method. For example, "SHA-256withRSA" gives true, while null, empty or "SHA1withRSA"
            // fall back to SHA-1.
            bool sha256 = !string.IsNullOrEmpty(algoritmo) && algoritmo.Contains("256");
            string metodoResumen = sha256 ? SignedXml.XmlDsigSHA256Url : SignedXml.XmlDsigSHA1Url;

            using (Package paquete = Package.Open(ruta, FileMode.Open, FileAccess.ReadWrite))
            {
                Uri uriOrigen = PackUriHelper.CreatePartUri(new Uri(CarpetaFirmas + "origin.sigs", UriKind.Relative));
                // An existing origin part is reused, and the relationship below is added only if
                // none exists, so signing twice keeps a single origin.
                PackagePart origen = paquete.PartExists(uriOrigen) ? paquete.GetPart(uriOrigen) : paquete.CreatePart(uriOrigen, TipoOrigen);
                if (!paquete.GetRelationshipsByType(RelacionOrigen).Any())
                {
                    paquete.CreateRelationship(uriOrigen, TargetMode.Internal, RelacionOrigen);
                }
                // Writes the origin part and relationship to the package before the parts are
                // enumerated and the signature is built.
                paquete.Flush();

                XmlDocument documento = new XmlDocument();
                documento.PreserveWhitespace = true;
                SignedXml firma = new SignedXml(documento);
                firma.SigningKey = rsa;
                // This Id must match the Target "#idPackageSignature" set on the SignatureProperty
                // below.
                firma.Signature.Id = "idPackageSignature";
                firma.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                firma.SignedInfo.SignatureMethod = sha256 ? SignedXml.XmlDsigRSASHA256Url : SignedXml.XmlDsigRSASHA1Url;

                XmlElement manifiesto = documento.CreateElement("Manifest", SignedXml.XmlDsigNamespaceUrl);
                // ToList takes a snapshot, so the signature part created later in this method is
                // not digested into its own manifest.
                foreach (PackagePart parte in paquete.GetParts().Where(p => !p.Uri.OriginalString.StartsWith(CarpetaFirmas)).ToList())
                {
                    byte[] contenido;
                    using (Stream flujo = parte.GetStream(FileMode.Open, FileAccess.Read))
                    {
                        contenido = ResumenParte(flujo, sha256);
                    }
                    XmlElement referencia = documento.CreateElement("Reference", SignedXml.XmlDsigNamespaceUrl);
                    // The ?ContentType= query binds the part's content type into the reference.
                    // The digest covers the raw part bytes, with no transforms.
                    referencia.SetAttribute("URI", parte.Uri.OriginalString + "?ContentType=" + parte.ContentType);
                    XmlElement metodo = documento.CreateElement("DigestMethod", SignedXml.XmlDsigNamespaceUrl);
                    metodo.SetAttribute("Algorithm", metodoResumen);
                    XmlElement valor = documento.CreateElement("DigestValue", SignedXml.XmlDsigNamespaceUrl);
                    valor.InnerText = Convert.ToBase64String(contenido);
                    referencia.AppendChild(metodo);
                    referencia.AppendChild(valor);
                    manifiesto.AppendChild(referencia);
                }

                XmlElement propiedades = documento.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
                XmlElement propiedad = documento.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
                propiedad.SetAttribute("Id", "idSignatureTime");
                propiedad.SetAttribute("Target", "#idPackageSignature");
                XmlElement hora = documento.CreateElement("mdssi", "SignatureTime", EspacioFirmaDigital);
                XmlElement formato = documento.CreateElement("mdssi", "Format", EspacioFirmaDigital);
                formato.InnerText = "YYYY-MM-DDThh:mm:ssTZD";
                XmlElement valorHora = documento.CreateElement("mdssi", "Value", EspacioFirmaDigital);
                // The value is converted to UTC and written with a literal Z. For example,
                // 10:30:00 local time at UTC-5 is written as 15:30:00 followed by Z.
                valorHora.InnerText = horaFirma.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                hora.AppendChild(formato);
                hora.AppendChild(valorHora);
                propiedad.AppendChild(hora);
                propiedades.AppendChild(propiedad);

                XmlElement objetoPaquete = documento.CreateElement("Object", SignedXml.XmlDsigNamespaceUrl);
                objetoPaquete.SetAttribute("Id", "idPackageObject");
                objetoPaquete.AppendChild(manifiesto);
                objetoPaquete.AppendChild(propiedades);
                DataObject objeto = new DataObject();
                // Loading the element keeps its Id idPackageObject, which the reference below must
                // resolve.
                objeto.LoadXml(objetoPaquete);
                firma.AddObject(objeto);

                Reference referenciaObjeto = new Reference("#idPackageObject");
                // Only this Object is signed directly; each part is covered indirectly through its
                // digest in the manifest.
                referenciaObjeto.Type = "http://www.w3.org/2000/09/xmldsig#Object";
                referenciaObjeto.DigestMethod = metodoResumen;
                firma.AddReference(referenciaObjeto);

                KeyInfo datosLlave = new KeyInfo();
                datosLlave.AddClause(new KeyInfoX509Data(certificado));
                firma.KeyInfo = datosLlave;
                firma.ComputeSignature();

                // The part number is one more than the count of signature relationships already on
                // the origin. For example, two existing signatures give sig3.xml.
                Uri uriFirma = PackUriHelper.CreatePartUri(new Uri(CarpetaFirmas + "sig" + (origen.GetRelationshipsByType(RelacionFirma).Count() + 1) + ".xml", UriKind.Relative));
                PackagePart parteFirma = paquete.CreatePart(uriFirma, TipoFirma);
                using (Stream flujo = parteFirma.GetStream(FileMode.Create, FileAccess.Write))
                {
                    // documento is still empty here, so the imported signature element becomes its
                    // root.
                    documento.AppendChild(documento.ImportNode(firma.GetXml(), true));
                    documento.Save(flujo);
                }
                // This relationship from the origin part is what links the new part as a
                // signature; the package is saved when the using block disposes it.
                origen.CreateRelationship(uriFirma, TargetMode.Internal, RelacionFirma);
            }
        }

        /// <summary>
        /// Obtiene el resumen del contenido de una parte
        /// </summary>
        protected static byte[] ResumenParte(Stream flujo, bool sha256)
        {
            // The cast gives both branches of the conditional a common type, and the using block
            // disposes the hash object afterwards.
            using (HashAlgorithm resumen = sha256 ? (HashAlgorithm)SHA256.Create() : SHA1.Create())
            {
                // ComputeHash reads the stream from its current position to the end.
                return resumen.ComputeHash(flujo);
            }
        }
        #endregion
    }
}
