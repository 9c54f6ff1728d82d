/*
 * Signs PDF documents with a key and certificate chain loaded from PKCS#12 bytes, appending the
 * signature as an incremental update so earlier revisions stay in the file. The timestamped
 * methods hash the byte range iText leaves around a reserved Contents placeholder. They build a
 * detached PKCS#7 with BouncyCastle that carries an OCSP response and a timestamp token from the
 * TSA URL, and write it into that placeholder. If anything in that path throws, each of them falls
 * back to its invisible counterpart, which signs the same byte range through the platform
 * SignedCms with no timestamp. The ref parameter MethodUsed reports which path produced the
 * returned stream.
 */
using System;
using System.Linq;
using iTextSharp.text.pdf;
using System.IO;
using iTextSharp.text;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using System.Collections;
using Org.BouncyCastle.Crypto;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Firmas
{
    /// <summary>
    /// Has no fields, so every call rebuilds its store, reader and stamper from the byte arrays it
    /// is given and calls do not affect one another.
    /// </summary>
    public class PdfSign
    {
        /// <summary>
        /// Returns the encoded OCSP response for the first certificate of the key's chain, using
        /// the second certificate as its issuer. It returns null when the store has no private-key
        /// entry, the chain has fewer than two certificates, or urlOcsp is null or empty. Callers
        /// can pass the result to the signing methods as respOcspSign.
        /// </summary>
        public byte[] ValidaCertificadoOcsp(string urlOcsp, byte[] pkcs12, byte[] certificado, string password)
        {
            //leer archivo .P12
            Stream stp12 = new MemoryStream(pkcs12);
            Pkcs12Store pk12 = null;
            string alias = null;

            pk12 = new Pkcs12StoreBuilder().Build();
            pk12.Load(stp12, password.ToCharArray());
            // Takes the first alias that holds a private key; any later key entries are ignored.
            foreach (string al in pk12.Aliases)
                if (pk12.IsKeyEntry(al) && pk12.GetKey(al).Key.IsPrivate)
                {
                    alias = al;
                    break;
                }
            // The store is already parsed in memory, so closing the source stream here does not
            // affect the key and chain lookups that follow.
            stp12.Flush();
            stp12.Close();

            if (pk12 != null && alias != null)
            {
                X509CertificateEntry[] chain = pk12.GetCertificateChain(alias);
                X509Certificate[] z509 = new X509Certificate[chain.Length];
                for (int i = 0; i < chain.Length; i++)
                    z509[i] = chain[i].Certificate;

                // Index 0 is the signer and index 1 must be its issuer, because the OCSP request
                // is built from that pair.
                if (z509.Length >= 2 && !string.IsNullOrEmpty(urlOcsp))
                {
                    OcspClientBouncyCastle obc = new OcspClientBouncyCastle(z509[0], z509[1], urlOcsp);
                    return obc.GetEncoded();
                }
            }
            return null;
        }

        /// <summary>
        /// Signs with a TSA timestamp and, when possible, an OCSP response, and returns the signed
        /// PDF in a MemoryStream. respOcspSign is reused when the caller supplies it; otherwise it
        /// is fetched and written back through the ref parameter. On any exception it returns the
        /// result of FirmarPdfInvisible instead.
        /// </summary>
        public virtual MemoryStream FirmarPdfByTsa(string urlOcsp, string urlTsa, byte[] archivo,
            byte[] pkcs12, byte[] certificado, string password, string horaFirmas, DateTime horaFirma,
            ref byte[] respOcspSign, ref string MethodUsed, bool esMultiple)
        {
            MemoryStream mss = new MemoryStream();
            try
            {
                //leer archivo PDF
                Stream str = new MemoryStream(archivo);

                //leer archivo .P12
                Stream stp12 = new MemoryStream(pkcs12);
                Pkcs12Store pk12 = null;
                string alias = null;

                pk12 = new Pkcs12StoreBuilder().Build();
                pk12.Load(stp12, password.ToCharArray());
                foreach (string al in pk12.Aliases)
                    if (pk12.IsKeyEntry(al) && pk12.GetKey(al).Key.IsPrivate)
                    {
                        alias = al;
                        break;
                    }
                stp12.Flush();
                stp12.Close();

                // With no private-key alias this block is skipped, and the still empty mss is
                // returned with the timestamp message in MethodUsed.
                if (pk12 != null && alias != null)
                {
                    ICipherParameters priKey = pk12.GetKey(alias).Key;
                    X509CertificateEntry[] chain = pk12.GetCertificateChain(alias);
                    X509Certificate[] z509 = new X509Certificate[chain.Length];
                    for (int i = 0; i < chain.Length; i++)
                        z509[i] = chain[i].Certificate;

                    //iniciar proceso de firmar
                    PdfReader pr = new PdfReader(str);
                    // The final true opens the stamper in append mode, and the null character
                    // keeps the document's PDF version.
                    PdfStamper stp = PdfStamper.CreateSignature(pr, mss, '\0', null, true);
                    // Keeps mss open after Close so the caller can still read it.
                    stp.Writer.CloseStream = false;
                    PdfSignatureAppearance sap = stp.SignatureAppearance;

                    // No private key is given to iText here; it only records the chain and filter,
                    // and the signature bytes are produced below and inserted at Close.
                    sap.SetCrypto(null, z509, null, PdfSignatureAppearance.WincerSigned);
                    sap.SignDate = horaFirma;

                    PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                    // When esMultiple is false, Reason and Location keep whatever the appearance
                    // already held and are copied as such into the dictionary.
                    if (esMultiple)
                    {
                        sap.Reason = "E - register";
                        sap.Location = "http://registro-portal.example/registro/";
                    }

                    dic.Reason = sap.Reason;
                    dic.Location = sap.Location;
                    dic.Contact = sap.Contact;
                    dic.Date = new PdfDate(sap.SignDate);

                    sap.CryptoDictionary = dic;

                    // Reserves room for 15000 signature bytes; written as hex, each byte takes two
                    // characters plus the two delimiters, so 15000 * 2 + 2 = 30002 characters are
                    // held for Contents.
                    int csize = 15000;
                    System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
                    exc.Add(PdfName.Contents, csize * 2 + 2);
                    // After PreClose the document is laid out with the placeholder, and
                    // RangeStream yields every byte except that placeholder, which is what the
                    // signature must cover.
                    sap.PreClose(exc);

                    IDigest md = Org.BouncyCastle.Security.DigestUtilities.GetDigest("SHA256");
                    Stream rangeStream = sap.RangeStream;
                    byte[] b = new byte[8192];
                    int n;
                    // Streams the range through SHA-256 in 8192-byte chunks, so the whole document
                    // never has to be copied into one array.
                    while ((n = rangeStream.Read(b, 0, b.Length)) > 0)
                    {
                        md.BlockUpdate(b, 0, n);
                    }
                    byte[] hash = new byte[md.GetDigestSize()];
                    md.DoFinal(hash, 0);
                    // Obtenemos la hora de creacion de la firma
                    DateTime now = DateTime.Now;

                    //Se crea un nuevo cliente tsa
                    ITsaClient t = new TsaClientBouncyCastle(urlTsa);
                    //Validacion OCSP

                    if (z509.Length >= 2 && respOcspSign == null && !string.IsNullOrEmpty(urlOcsp))
                    {
                        // Only runs when no response was passed in, so repeated calls with the
                        // same ref variable fetch OCSP once.
                        OcspClientBouncyCastle ocs = new OcspClientBouncyCastle(z509[0], z509[1], urlOcsp);
                        respOcspSign = ocs.GetEncoded();
                    }

                    // Here the private key is used: the authenticated attributes (hash, signing
                    // time, OCSP response) are what gets signed, not the raw hash.
                    PdfPkcs7 signPk = new PdfPkcs7(priKey, z509, null, "SHA256", false);
                    // The same now and respOcspSign must go to both this call and GetEncodedPkcs7,
                    // because the encoded attributes have to match the bytes that were signed.
                    byte[] authAtr = PdfPkcs7.GetAuthenticatedAttributeBytes(hash, now, respOcspSign);
                    signPk.Update(authAtr, 0, authAtr.Length);

                    // Passing the TSA client makes this call request a timestamp over the
                    // signature, so a TSA failure surfaces here and triggers the fallback.
                    byte[] pkcs7 = signPk.GetEncodedPkcs7(hash, now, t, respOcspSign);
                    // Throwing here sends control to the catch, so an oversized signature ends up
                    // signed by the invisible path instead.
                    if (csize + 2 < pkcs7.Length)
                        throw new Exception("Not enough space");

                    // The unused tail of outc stays zero, which fills the rest of the reserved hex
                    // placeholder.
                    byte[] outc = new byte[csize];
                    Array.Copy(pkcs7, 0, outc, 0, pkcs7.Length);

                    PdfDictionary dics = new PdfDictionary();
                    dics.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));

                    // Writes the Contents entry into the reserved space and finishes the output;
                    // mss stays open for the caller because CloseStream was cleared.
                    sap.Close(dics);
                }

                // Reached only if no exception occurred, so this message never describes a
                // fallback result.
                MethodUsed = string.Format("El documento se firmó con servidor TimeStamp {0}", urlTsa);
            }
            catch
            {
                // The partly written mss is discarded; the fallback re-reads archivo and pkcs12
                // from scratch and uses horaFirma as its signing date.
                return FirmarPdfInvisible(archivo, pkcs12, certificado, password, horaFirmas, horaFirma, ref MethodUsed, esMultiple);
            }

            return mss;
        }

        /// <summary>
        /// Signs without a timestamp: iText records only the certificate parsed from certificado,
        /// and the signature itself comes from SignMsg using the key loaded from pkcs12. Exceptions
        /// are not caught here, so they reach the caller.
        /// </summary>
        public MemoryStream FirmarPdfInvisible(byte[] archivo, byte[] pkcs12, byte[] certificado, string password, string horaFirmas, DateTime horaOcsp, ref string MethodUsed, bool esMultiple)
        {
            X509CertificateParser x509cp = new Org.BouncyCastle.X509.X509CertificateParser();
            // The chain given to iText has just this one certificate, unlike the timestamped path,
            // which uses the full chain from the store.
            X509Certificate[] cadena = { x509cp.ReadCertificate(certificado) };

            MemoryStream sFinal = new MemoryStream();
            PdfStamper stp = PdfStamper.CreateSignature(new PdfReader(archivo), sFinal, '\0', null, true);
            stp.Writer.CloseStream = false;
            PdfSignatureAppearance pa = stp.SignatureAppearance;
            pa.SetCrypto(null, cadena, null, PdfSignatureAppearance.WincerSigned); //Tipo firma Invisible
            pa.Acro6Layers = true;
            pa.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;

            // With esMultiple, a fixed label is prefixed to the reason text and a fixed location
            // is set or prefixed to any existing one.
            if(esMultiple)
            {
                horaFirmas = "E - register, " + horaFirmas;
                if (string.IsNullOrEmpty(pa.Location))
                {
                    pa.Location = "http://registro-portal.example/registro/";
                }
                else
                {
                    pa.Location = "http://registro-portal.example/registro/ , " + pa.Location;
                }
            }
            // The reason shown in the signature is the horaFirmas text, not a separate reason
            // argument.
            pa.Reason = horaFirmas;
            
            pa.SignDate = horaOcsp;
            PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
            dic.Date = new PdfDate(pa.SignDate);
            if (pa.Reason != null)
                dic.Reason = pa.Reason;
            if (pa.Location != null)
                dic.Location = pa.Location;

            pa.CryptoDictionary = dic;

            // Reserves 4000 signature bytes, which become 4000 * 2 + 2 = 8002 hex characters for
            // Contents.
            int tamañoRes = 4000;
            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            exc[PdfName.Contents] = tamañoRes * 2 + 2;
            pa.PreClose(exc);

            Stream s = pa.RangeStream;
            // The range is copied into memory because SignMsg signs a byte array rather than a
            // digest.
            MemoryStream mss = new MemoryStream();
            byte[] buf = new byte[8192];
            int n;
            while ((n = s.Read(buf, 0, 8192)) > 0)
            {
                mss.Write(buf, 0, n);
            }

            // Loads the same PKCS#12 bytes through the platform certificate API; the password must
            // open it here too, or this line throws.
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificado2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(pkcs12, password);
            byte[] pk = SignMsg(mss.ToArray(), certificado2, true);

            // A CMS blob longer than 4000 bytes makes the Array.Copy below throw; a shorter one
            // leaves zero bytes after it in the placeholder.
            byte[] outc = new byte[tamañoRes];

            PdfDictionary dics = new PdfDictionary();
            Array.Copy(pk, 0, outc, 0, pk.Length);

            dics.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
            pa.Close(dics);

            MethodUsed = "El documento se firmó sin TimeStamp";
            return sFinal;
        }

        /// <summary>
        /// Produces a CMS SignedData over msg with the certificate's private key; with detached
        /// true the content is left out and only the signature structure is returned. The encoded
        /// bytes are what the invisible methods place in Contents.
        /// </summary>
        private static byte[] SignMsg(byte[] msg, System.Security.Cryptography.X509Certificates.X509Certificate2 signerCert, bool detached)
        {
            System.Security.Cryptography.Pkcs.ContentInfo contentInfo = new System.Security.Cryptography.Pkcs.ContentInfo(msg);
            var signedCms = new System.Security.Cryptography.Pkcs.SignedCms(contentInfo, detached);
            System.Security.Cryptography.Pkcs.CmsSigner cmsSigner = new System.Security.Cryptography.Pkcs.CmsSigner(signerCert);
            // Only the signer certificate goes into the CMS, so verifiers must find any
            // intermediate certificates elsewhere.
            cmsSigner.IncludeOption = System.Security.Cryptography.X509Certificates.X509IncludeOption.EndCertOnly;
            // Passing false to ComputeSignature lets the platform show a prompt if the key
            // requires user interaction.
            cmsSigner.DigestAlgorithm = new System.Security.Cryptography.Oid("2.16.840.1.101.3.4.2.1");

            // Do the signing...
            signedCms.ComputeSignature(cmsSigner, false);
            return signedCms.Encode();
        }

        /// <summary>
        /// Follows the same steps as FirmarPdfByTsa, except that with esMultiple the reason and
        /// location come from razon and ubicacion. Any exception falls back to
        /// FirmarMultiplePdfInvisible with those same values.
        /// </summary>
        public virtual MemoryStream FirmarMultiplePdfByTsa(string urlOcsp, string urlTsa, byte[] archivo,
            byte[] pkcs12, byte[] certificado, string password, string horaFirmas, DateTime horaFirma, ref byte[] respOcspSign, ref string MethodUsed, bool esMultiple, DateTime tsaTime, string razon, string ubicacion)
        {
            MemoryStream mss = new MemoryStream();
            try
            {
                //leer archivo PDF
                Stream str = new MemoryStream(archivo);

                //leer archivo .P12
                Stream stp12 = new MemoryStream(pkcs12);
                Pkcs12Store pk12 = null;
                string alias = null;

                pk12 = new Pkcs12StoreBuilder().Build();
                pk12.Load(stp12, password.ToCharArray());
                foreach (string al in pk12.Aliases)
                    if (pk12.IsKeyEntry(al) && pk12.GetKey(al).Key.IsPrivate)
                    {
                        alias = al;
                        break;
                    }
                stp12.Flush();
                stp12.Close();

                if (pk12 != null && alias != null)
                {
                    ICipherParameters priKey = pk12.GetKey(alias).Key;
                    X509CertificateEntry[] chain = pk12.GetCertificateChain(alias);
                    X509Certificate[] z509 = new X509Certificate[chain.Length];
                    for (int i = 0; i < chain.Length; i++)
                        z509[i] = chain[i].Certificate;

                    //iniciar proceso de firmar
                    PdfReader pr = new PdfReader(str);
                    PdfStamper stp = PdfStamper.CreateSignature(pr, mss, '\0', null, true);
                    // Keeps mss open after Close so the caller can still read it.
                    stp.Writer.CloseStream = false;
                    PdfSignatureAppearance sap = stp.SignatureAppearance;

                    sap.SetCrypto(null, z509, null, PdfSignatureAppearance.WincerSigned);
                    sap.SignDate = horaFirma;

                    PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                    // When esMultiple is false, razon and ubicacion are ignored on this path,
                    // though the fallback still applies razon as the reason.
                    if (esMultiple)
                    {
                        sap.Reason = razon;
                        sap.Location = ubicacion;
                    }

                    dic.Reason = sap.Reason;
                    dic.Location = sap.Location;
                    dic.Contact = sap.Contact;
                    dic.Date = new PdfDate(sap.SignDate);

                    sap.CryptoDictionary = dic;

                    int csize = 15000;
                    System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
                    exc.Add(PdfName.Contents, csize * 2 + 2);
                    sap.PreClose(exc);

                    IDigest md = Org.BouncyCastle.Security.DigestUtilities.GetDigest("SHA256");
                    Stream rangeStream = sap.RangeStream;
                    byte[] b = new byte[8192];
                    int n;
                    while ((n = rangeStream.Read(b, 0, b.Length)) > 0)
                    {
                        md.BlockUpdate(b, 0, n);
                    }
                    byte[] hash = new byte[md.GetDigestSize()];
                    md.DoFinal(hash, 0);
                    // Obtenemos la hora de creacion de la firma
                    DateTime now = DateTime.Now;

                    //Se crea un nuevo cliente tsa
                    ITsaClient t = new TsaClientBouncyCastle(urlTsa);
                    //Validacion OCSP

                    if (z509.Length >= 2 && respOcspSign == null && !string.IsNullOrEmpty(urlOcsp))
                    {
                        OcspClientBouncyCastle ocs = new OcspClientBouncyCastle(z509[0], z509[1], urlOcsp);
                        respOcspSign = ocs.GetEncoded();
                    }

                    PdfPkcs7 signPk = new PdfPkcs7(priKey, z509, null, "SHA256", false);
                    byte[] authAtr = PdfPkcs7.GetAuthenticatedAttributeBytes(hash, now, respOcspSign);
                    signPk.Update(authAtr, 0, authAtr.Length);

                    byte[] pkcs7 = signPk.GetEncodedPkcs7(hash, now, t, respOcspSign);
                    // A throw here, like any failure above, lands in the catch and hands the work
                    // to the invisible variant.
                    if (csize + 2 < pkcs7.Length)
                        throw new Exception("Not enough space");

                    byte[] outc = new byte[csize];
                    Array.Copy(pkcs7, 0, outc, 0, pkcs7.Length);

                    PdfDictionary dics = new PdfDictionary();
                    dics.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));

                    sap.Close(dics);
                }

                MethodUsed = string.Format("El documento se firmó con servidor TimeStamp {0}", urlTsa);
            }
            catch
            {
                // The fallback receives the caller's razon and ubicacion, and horaFirma is passed
                // as its horaOcsp argument.
                return FirmarMultiplePdfInvisible(archivo, pkcs12, certificado, password, horaFirmas, horaFirma, ref MethodUsed, esMultiple, razon, ubicacion);
            }

            return mss;
        }

        /// <summary>
        /// Invisible, untimestamped variant for multiple signing: the reason is always razon, and
        /// the location takes ubicacion when esMultiple is set. Like FirmarPdfInvisible, it lets
        /// exceptions reach the caller.
        /// </summary>
        public MemoryStream FirmarMultiplePdfInvisible(byte[] archivo, byte[] pkcs12, byte[] certificado, 
            string password, string horaFirmas, DateTime horaOcsp, ref string MethodUsed, bool esMultiple, string razon, string ubicacion)
        {
            X509CertificateParser x509cp = new Org.BouncyCastle.X509.X509CertificateParser();
            X509Certificate[] cadena = { x509cp.ReadCertificate(certificado) };

            MemoryStream sFinal = new MemoryStream();
            PdfStamper stp = PdfStamper.CreateSignature(new PdfReader(archivo), sFinal, '\0', null, true);
            stp.Writer.CloseStream = false;
            PdfSignatureAppearance pa = stp.SignatureAppearance;
            pa.SetCrypto(null, cadena, null, PdfSignatureAppearance.WincerSigned); //Tipo firma Invisible
            pa.Acro6Layers = true;
            pa.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;

            if (esMultiple)
            {
                if (string.IsNullOrEmpty(pa.Location))
                {
                    pa.Location = ubicacion;
                }
                else
                {
                    // ubicacion is joined to the existing location with no separator between them.
                    pa.Location = ubicacion + pa.Location;
                }
            }
            // Set regardless of esMultiple, so a null razon leaves the dictionary without a Reason
            // entry.
            pa.Reason = razon;

            // Uses the current clock rather than the horaOcsp argument, unlike FirmarPdfInvisible.
            pa.SignDate = DateTime.Now;
            PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
            dic.Date = new PdfDate(pa.SignDate);
            if (pa.Reason != null)
                dic.Reason = pa.Reason;
            if (pa.Location != null)
                dic.Location = pa.Location;

            pa.CryptoDictionary = dic;

            // Same 4000-byte reservation as FirmarPdfInvisible, giving 8002 hex characters for
            // Contents.
            int tamañoRes = 4000;
            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            exc[PdfName.Contents] = tamañoRes * 2 + 2;
            pa.PreClose(exc);

            Stream s = pa.RangeStream;
            MemoryStream mss = new MemoryStream();
            byte[] buf = new byte[8192];
            int n;
            while ((n = s.Read(buf, 0, 8192)) > 0)
            {
                mss.Write(buf, 0, n);
            }

            System.Security.Cryptography.X509Certificates.X509Certificate2 certificado2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(pkcs12, password);
            // Signs the in-memory copy of the byte range, detached, with the key from the PKCS#12
            // bytes.
            byte[] pk = SignMsg(mss.ToArray(), certificado2, true);

            byte[] outc = new byte[tamañoRes];

            PdfDictionary dics = new PdfDictionary();
            Array.Copy(pk, 0, outc, 0, pk.Length);

            dics.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
            pa.Close(dics);

            // Set only after Close succeeds; if any step throws, MethodUsed keeps the value the
            // caller passed in.
            MethodUsed = "El documento se firmó sin TimeStamp";
            return sFinal;
        }
    }
}
