/*
 * Checks X.509 certificates with BouncyCastle. ValidacionRuta checks one certificate's signature
 * against a root key, and GetResponsable pulls a name out of the issuer DN. Validar runs an OCSP
 * query: it builds a request carrying a nonce, posts it through WebResponsePostOcsp, reads the
 * body with LeerStream and saves the raw response to disk. It then checks the response signature,
 * nonce and certificate status, returns the outcome as a string, and passes the responder's and
 * local clock times back through ref parameters.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;

using Org.BouncyCastle.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Utilities;

namespace CryptoUtils
{
    public class Ocsp
    {
        public string Status;
        /// <summary>
        /// True only if both arrays parse and the certificate's signature verifies with the root's
        /// public key; any exception, including parse errors, gives false. Validity dates are not
        /// checked here.
        /// </summary>
        public bool ValidacionRuta(byte[] cert, byte[] rootCert)
        {
            bool valido = true;
            try
            {
                X509Certificate certificado = new X509CertificateParser().ReadCertificate(cert);
                X509Certificate certificadoRoot = new X509CertificateParser().ReadCertificate(rootCert);
                certificado.Verify(certificadoRoot.GetPublicKey());

            }
            catch (Exception)
            {
                valido = false;
            }
            return valido;
        }

        private static OcspReq GenerateOCSPRequest(X509Certificate issuerCert, BigInteger serialNumber)
        {
            CertificateID id = new CertificateID("1.3.14.3.2.26", issuerCert, serialNumber);
            OcspReqGenerator ocspRequestor = new OcspReqGenerator();

            ocspRequestor.AddRequest(id);
            BigInteger nonce = BigInteger.ValueOf(System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

            ArrayList oids = new ArrayList();
            ArrayList values = new ArrayList();

            oids.Add(OcspObjectIdentifiers.PkixOcspNonce);
            values.Add(new X509Extension(false, new DerOctetString(nonce.ToByteArray())));

            ocspRequestor.SetRequestExtensions(new X509Extensions(oids.Cast<DerObjectIdentifier>().ToList(), values.Cast<X509Extension>().ToList()));
            return ocspRequestor.Generate();
        }

        public static string GetResponsable(byte[] certificado)
        {
            string responsable = string.Empty;
            X509CertificateParser certResValidar = new X509CertificateParser();
            X509Certificate certificadoValidar = certResValidar.ReadCertificate(certificado);
            // Splitting on '=' leaves each value joined to the next attribute's name; for
            // "O=Org,OU=Responsable: ABC" the pieces are "O", "Org,OU" and "Responsable: ABC",
            // which gives "ABC". If several pieces match, the last one wins.
            string[] datosCertEmisor = certificadoValidar.IssuerDN.ToString().Split('=');
            foreach (string dat in datosCertEmisor)
            {
                if (dat.Trim().StartsWith("Responsable:"))
                {
                    responsable = dat;
                }
            }
            return !String.IsNullOrEmpty(responsable) ? responsable.Replace("Responsable: ", "") : string.Empty;
        }

        public string Validar(string url, byte[] certificadoValidar, String pathOut, ref string algoritmo, int consecutivoRes, byte[] certificadoResponsable, ref DateTime horaOcsp, ref DateTime horaSistema)
        {
            try
            {
                X509Certificate CertValidar;
                X509CertificateParser certValidar = new X509CertificateParser();
                CertValidar = certValidar.ReadCertificate(certificadoValidar);
                //Generacion de solicitud ocsp
                X509CertificateParser certEmisorValidar = new X509CertificateParser();
                // The ref algoritmo gets the checked certificate's signature algorithm name before
                // any network work, so it is set even if the query later throws.
                algoritmo = CertValidar.SigAlgName;

                X509Certificate CertEmisorValidar = certEmisorValidar.ReadCertificate(certificadoResponsable);

                // The CertID hashes the issuer's name and key with SHA-1 (OID 1.3.14.3.2.26), so
                // certificadoResponsable must be the issuer of the checked certificate; the same
                // id later selects the matching SingleResp.
                CertificateID id = new CertificateID("1.3.14.3.2.26", CertEmisorValidar, CertValidar.SerialNumber);
                OcspReqGenerator ocspReqGen = new OcspReqGenerator();
                ocspReqGen.AddRequest(id);
                // The nonce is the current local time in milliseconds; its bytes go out as a
                // non-critical extension and are compared with the nonce in the response below.
                BigInteger nonce = BigInteger.ValueOf(System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                ocspReqGen.SetRequestExtensions(new X509Extensions(new List<DerObjectIdentifier>() { OcspObjectIdentifiers.PkixOcspNonce }, new List<X509Extension>() { new X509Extension(false, new DerOctetString(nonce.ToByteArray())) }));

                var ocspSolicitud = ocspReqGen.Generate().GetEncoded();

                //Respuesta de OCSP
                byte[] ocspResponse = LeerStream(WebResponsePostOcsp(url, ocspSolicitud, ref horaOcsp, ref horaSistema));

                //Se escribe la respuesta en disco para probar casos mas rapido
                using (FileStream binaryResult = new System.IO.FileStream(string.Format("{0}Ocsp{1}.res", pathOut, consecutivoRes > 0 ? consecutivoRes.ToString() : ""), System.IO.FileMode.Create))
                {
                    // pathOut is concatenated without a separator and FileMode.Create overwrites;
                    // with pathOut "res/" and consecutivoRes 3 the file is res/Ocsp3.res, and with
                    // 0 it is res/Ocsp.res.
                    binaryResult.Write(ocspResponse, 0, ocspResponse.Length);
                    binaryResult.Dispose();
                }
                //Se convierte la respuesta
                OcspResp OcspRespuesta = new OcspResp(ocspResponse);
                //Se valida el Estado despues de hacer la validacion del ocsp
                string estado = null;
                if (OcspRespuesta.Status == OcspRespStatus.Successful)
                {
                    //Se valida la firma (del emisor o de un responsable OCSP emitido por el), el nonce y el estado del certificado
                    BasicOcspResp basica = (BasicOcspResp)OcspRespuesta.GetResponseObject();
                    Asn1OctetString nonceRespuesta = basica.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce);
                    SingleResp respuesta = basica.Responses.FirstOrDefault(r => r.GetCertID().Equals(id));
                    // The response passes if the issuer's key verifies it directly, or if an
                    // embedded certificate signed by the issuer, carrying the OCSP-signing
                    // extended key usage, verifies it.
                    if (!basica.Verify(CertEmisorValidar.GetPublicKey()) && !basica.GetCerts().Any(c => c.IsSignatureValid(CertEmisorValidar.GetPublicKey())
                        && c.GetExtendedKeyUsage() != null && c.GetExtendedKeyUsage().Contains(KeyPurposeID.id_kp_OCSPSigning) && basica.Verify(c.GetPublicKey())))
                    {
                        estado = "SignatureInvalid";
                    }
                    else if (nonceRespuesta != null && !Arrays.AreEqual(nonceRespuesta.GetOctets(), nonce.ToByteArray()))
                    {
                        // The nonce is compared only when the response echoes one, so a response
                        // without a nonce passes this check.
                        estado = "NonceInvalid";
                    }
                    else if (respuesta == null || respuesta.GetCertStatus() is UnknownStatus)
                    {
                        // If no SingleResp matches the request id, the result is the same as an
                        // explicit unknown status.
                        estado = "Unknown";
                    }
                    else if (respuesta.GetCertStatus() is RevokedStatus)
                    {
                        estado = "Revoked";
                    }
                    else
                    {
                        estado = "Successful";
                    }
                }
                else if (OcspRespuesta.Status == OcspRespStatus.InternalError)
                {
                    estado = "InternalError";
                }
                else if (OcspRespuesta.Status == OcspRespStatus.MalformedRequest)
                {
                    estado = "MalformedRequest";
                }
                else if (OcspRespuesta.Status == OcspRespStatus.SigRequired)
                {
                    estado = "SignatureRequired";
                }
                else if (OcspRespuesta.Status == OcspRespStatus.TryLater)
                {
                    estado = "TryLater";
                }
                else if (OcspRespuesta.Status == OcspRespStatus.Unauthorized)
                {
                    estado = "Unauthorized";
                }
                // A status value not matched above leaves estado null.
                return estado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static byte[] LeerStream(Stream input)
        {
            // Copies the stream in 16 KB chunks until Read returns 0, then closes the input, so a
            // response of any length ends up in one array.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                input.Close();
                return ms.ToArray();
            }
        }

        private Stream WebResponsePostOcsp(string urlOcsp, byte[] ocsp, ref DateTime horaOCsp, ref DateTime horaSistema)
        {
            WebRequest request = WebRequest.Create(urlOcsp);
            WebResponse response = null;

            request.Method = "POST";
            request.ContentType = "application/ocsp-request";
            request.ContentLength = ocsp.Length;

            // The body is written and its stream closed before GetResponse sends the request; the
            // returned response stream is read and closed by LeerStream.
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(ocsp, 0, ocsp.Length);
            dataStream.Close();

            response = request.GetResponse();
            // Local time taken right after the response arrives.
            horaSistema = DateTime.Now;
            // horaOCsp comes from the HTTP Date header; a response without that header throws
            // here, because ToString is called on null.
            horaOCsp = DateTime.Parse(response.Headers["Date"].ToString());
            return response.GetResponseStream();

        }
    }
}
