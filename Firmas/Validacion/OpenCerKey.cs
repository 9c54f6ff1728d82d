using System;
using Org.BouncyCastle.X509;

namespace Firmas.Validacion
{
    /// <summary>
    /// Lee los datos del certificado de la e.firma
    /// </summary>
    public class OpenCerKey
    {
        #region Metodos
        /// <summary>
        /// Revisa la vigencia del certificado
        /// </summary>
        /// <returns>cadena vacia si el certificado esta vigente, el mensaje en otro caso</returns>
        public string CertificateData(byte[] certificado)
        {
            X509Certificate cert = new X509CertificateParser().ReadCertificate(certificado);
            DateTime ahora = DateTime.UtcNow;
            if (ahora < cert.NotBefore)
            {
                return string.Format("El certificado aún no es vigente, su vigencia inicia el {0}", cert.NotBefore.ToLocalTime().ToString("G"));
            }
            if (ahora > cert.NotAfter)
            {
                return string.Format("El certificado caducó el {0}", cert.NotAfter.ToLocalTime().ToString("G"));
            }
            return string.Empty;
        }
        #endregion
    }
}
