/*
 * Signs Word and PDF documents with an e.firma certificate and records each outcome in a shared
 * log (Bitacora) instead of throwing. A signing session runs through steps that depend on one
 * another's fields. VerificaInternet fixes the OCSP URL and captures server and local times.
 * GetListCertificados and LoadListaTsa load the certificate chain and the TSA servers. The
 * validation methods check dates, issuer path and OCSP status, and store the signing algorithm and
 * OCSP response. ValidaClavesRsa builds a PKCS#12 key, then FirmaDocumentoCertificado signs a file
 * already copied into the temporary folder. Most methods catch their own exceptions and set the
 * error flag, so callers must check Error and the log after each step.
 */
using DataLayer;
using Firmas;
using Firmas.Documentos;

using Firmas.Validacion;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ServiceApp
{
    /// <summary>
    /// Being [Serializable] allows binary serialization. ToXml uses XmlSerializer instead, which
    /// writes the public read/write properties except those marked XmlIgnore.
    /// </summary>
    [Serializable]
    public class FirmaDocumento : ServiceAppInterfases.IFirmaDocumento
    {
        /// <summary>
        /// Nombre del archivo donde se guarda la lista de certificados
        /// </summary>
        public const string UrlNameListaCertificados = "lista.txt";
        /// <summary>
        /// Carpeta de los certificados root
        /// </summary>
        public const string UrlNameCertificadosRoot = "Root/";
        /// <summary>
        /// Url de los certificados root
        /// </summary>
        public const string UrlCertificadosRoot = @"http://diariooficial.gob.mx/certificadosSAT/";
        /// <summary>
        /// Url del sat para la descarga de los certificados
        /// </summary>
        public const string UrlCertificados = @"http://diariooficial.gob.mx/certificadosSAT/";

        /// <summary>
        /// Lista de servidores tsa
        /// </summary>
        public const string UrlTsaList = @"http://diariooficial.gob.mx/certificadosSAT/TSAServers.xml";
        /// <summary>
        /// Url del visualizador del documento firmado
        /// </summary>
        public const string UrlJalmetroViewer = @"http://diariooficial.gob.mx/entrega_publicacion_verifJALMETRO.php";
        /// <summary>
        /// Mensaje para cuando las claves son incorrectas
        /// </summary>
        public const string CLAVES_INCORRECTAS = "Los elementos de la e.firma no son validos, verifique sus datos.";
        /// <summary>
        /// Mensaje para cuando la firma no fue emitida por el SAT
        /// </summary>
        public const string RUTA_NO_ADECUADA = "La firma electrónica ingresada no fue emitida por el SAT.";
        /// <summary>
        /// Error cuando no se tiene comunicación con el SAT.
        /// </summary>
        public const string NO_INTERNET = "La conexión con el servidor no pudo establecerse, verifique lo síguete:\n 1. Tener conexión a internet\n 2. Verificar que tenga acceso al SAT\n 3. Que su Firewall o Antivirus no este bloqueando la conexión";
        /// <summary>
        /// Mensaje de error al firmar el resumen
        /// </summary>
        public const string ERR_FIRMAR_RESUMEN = "Ocurrieron los siguientes errores al realizar la firma. \n";
        /// <summary>
        /// Mensaje informativo al firmar el resumen
        /// </summary>
        public const string INFO_FIRMAR_RESUMEN = "";
        /// <summary>
        /// Minutos permitidos para la firma
        /// </summary>
        public const int MinutosTolerancia = 15;
        /// <summary>
        /// Tiempo en el que se verifica la firma
        /// </summary>
        public const int TiempoMonitor = 5;
        /// <summary>
        /// Metodo encargado de informar el servicio de descarga de los certificados.
        /// </summary>
        public delegate void InformaDescargaCertificado(string message);
        /// <summary>
        /// Certificados de la cadena
        /// </summary>
        protected Certificados mAllCertificados;
        /// <summary>
        /// Url para la firma ocsp
        /// </summary>
        public static string UrlOCSP = @"https://cfdi.sat.gob.mx/edofiel";
        /// <summary>
        /// Lista de servidores TSA
        /// </summary>
        protected List<CTsa> mListaServerTsa;
        /// <summary>
        /// certificado responsable
        /// </summary>
        protected byte[] mCertificadoResponsable;
        /// <summary>
        /// Respuesta ocsp de los documentos Firmados
        /// </summary>
        protected byte[] mResOcspSignDocs;
        /// <summary>
        /// Algoritmo utilizado en el certificado para la firma
        /// </summary>
        protected string mAlgoritmo;
        /// <summary>
        /// Ruta del directoio donde se guardaran los archivos temporales
        /// </summary>
        protected string mRutaTemporal;
        /// <summary>
        /// Bitacora que se utiliza para capturar los eventos que se sucedieron
        /// </summary>
        protected readonly Tools.Bitacora mBitacora;
        /// <summary>
        /// Propiedad para establecer los eventos que ocurrieron
        /// </summary>
        public List<Log> Eventos
        {
            // Passes straight through to the log's own list, so reading or replacing it acts on
            // the shared Bitacora. This needs an instance built with the constructor that takes a
            // log.
            get { return mBitacora.Eventos; }
            set { mBitacora.Eventos = value; }
        }
        /// <summary>
        /// Algoritmo utilizado en el certificado para la firma
        /// </summary>
        public string Algoritmo
        {
            get { return mAlgoritmo; }
            set { mAlgoritmo = value; }
        }
        /// <summary>
        /// Ruta del directoio donde se guardaran los archivos temporales
        /// </summary>
        public string RutaTemporal
        {
            get { return mRutaTemporal; }
            set { mRutaTemporal = value; }
        }

        /// <summary>
        /// Keeps the raw text of the HTTP Date header returned by the OCSP server in
        /// VerificaInternet. It is never parsed, only passed on to the signers and to
        /// GetHoraFirmas.
        /// </summary>
        protected string _mHoraOCSP;
        /// <summary>
        /// Reads and writes the static UrlOCSP, so a change here affects every instance.
        /// VerificaInternet overwrites the value each time it runs.
        /// </summary>
        public string ServicioOscp
        {
            get { return UrlOCSP; }
            set { UrlOCSP = value; }
        }
        /// <summary>
        /// Local clock time taken right after the OCSP server answered in VerificaInternet, so it
        /// can be compared with the server's Date header.
        /// </summary>
        protected DateTime _mHoraSistema;


        /// <summary>
        /// User-facing message filled by ValidaVigenciaCertificado when the certificate data check
        /// fails.
        /// </summary>
        public string MensajePrincipal { get; set; }
        /// <summary>
        /// Indica si hay errores en la firma
        /// </summary>
        private bool mError;
        /// <summary>
        /// Propiedad publica del error
        /// </summary>
        public bool Error
        {
            get { return mError; }
            // Keeps EsError in step as "Si" or "No". Code that assigns mError directly, as most
            // methods here do, leaves EsError with its previous text.
            set
            {
                mError = value;
                if (mError) esError = "Si";
                else esError = "No";
            }
        }
        /// <summary>
        /// Text form of the error flag. It is a public read/write property, so it is part of the
        /// XML written by ToXml.
        /// </summary>
        private string esError;
        public string EsError
        {
            get { return esError; }
            set { esError = value; }
        }
        [XmlIgnore]
        public string mHoraOCSP { get { return _mHoraOCSP; } set { _mHoraOCSP = value; } }
        [XmlIgnore]
        public DateTime mHoraSistema { get { return _mHoraSistema; } set { _mHoraSistema = value; } }
        /// <summary>
        /// Signing time passed to every signer and shown by GetHoraFirmas. Nothing in this class
        /// assigns it, so the caller sets it.
        /// </summary>
        [XmlIgnore]
        public DateTime mHoraFirma { get; set; }
        /// <summary>
        /// Generation time read from the last successful time-stamp token in BuildTsaFile. It is
        /// passed to the multiple-signature TSA PDF path.
        /// </summary>
        [XmlIgnore]
        public DateTime mHoraTSA { get; set; }
        /// <summary>
        /// URL of the TSA server that answered in BuildTsaFile. It is serialized as the TsaServer
        /// element and reported in the signing messages.
        /// </summary>
        [XmlElement(ElementName = "TsaServer")]
        public string mUrlServerTsa { get; set; }

        /// <summary>
        /// Starts with an empty certificate collection so that lookups such as ByResponsable work
        /// on an object before GetListCertificados replaces it.
        /// </summary>
        public FirmaDocumento()
        {
            mAllCertificados = new Certificados();
        }
        /// <summary>
        /// Stores the log that every method below writes its events and errors to.
        /// </summary>
        public FirmaDocumento(Tools.Bitacora bitacora)
        {
            mBitacora = bitacora;
        }
        /// <summary>
        /// Central error sink. It marks the failure and records the exception, and it swallows any
        /// error from logging itself so that error handling never throws back to the caller.
        /// </summary>
        private void OnError(Exception eInterno)
        {
            try
            {
                this.mError = true;
                this.mBitacora.AddEvento(eInterno);
            }
            catch (Exception)
            {
                // No hacer nada en caso de error
            }
        }
        /// <summary>
        /// Metodo para firmar documentos
        /// </summary>
        /// <param name="rutaTmp">Carpeta que usa el sistema para almacenar archivos temporales</param>
        /// <param name="documentoFirmar">Byte del documento</param>
        /// <param name="certificadoNuevo">Certificado desencriptado</param>
        /// <param name="certificadOriginal">Certificado encriptado</param>
        /// <param name="clave">Contraseña del certificado</param>
        public void FirmaDocumentoCertificado(string rutaTmp, byte[] documentoFirmar, byte[] certificadoNuevo, byte[] certificadOriginal, string clave, string fileName, bool esMultiple, string razon = "", string ubicacion = "", bool timeStamp = true)
        {
            // Clears the flag before signing so the flag reflects only this call's format checks.
            mError = false;
            string mensaje = string.Empty;
            WordSign oWord = new WordSign();
            string ext = Path.GetExtension(fileName);
            // A missing TSA URL is only noted, and signing still goes ahead.
            if (string.IsNullOrEmpty(this.mUrlServerTsa))
            {
                mBitacora.AddEvento("No hay una url para el servidor del TimeStamp", false);
            }
            // The lower-cased extension picks the signer. Any other extension falls to default, so
            // nothing is signed, no error is set and nothing is logged because mensaje stays
            // empty.
            switch (ext.ToLower())
            {
                case ".docx":
                    if (MimeTypes.IsWord(rutaTmp + "\\" + fileName))
                    {
                        // Signs the file in place with the algorithm taken from the certificate in
                        // ValidaCertificadoOcsp and with the three captured times.
                        oWord.Firmar(certificadoNuevo, rutaTmp + "\\" + fileName, clave, Algoritmo, mHoraOCSP, mHoraSistema, mHoraFirma);
                        mensaje = $"El documento se firmó con servidor TimeStamp {mUrlServerTsa}";
                    }
                    else
                    {
                        mBitacora.AddEvento(string.Format("Su documento {0} presenta problemas de formato, por favor verifique que sea un archivo word", fileName));
                        mError = true;
                    }
                    break;
                case ".doc":
                    if (MimeTypes.IsWord(rutaTmp + "\\" + fileName))
                    {
                        oWord.Firmar(certificadoNuevo, rutaTmp + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".docx", clave, Algoritmo, mHoraOCSP, mHoraSistema, mHoraFirma);
                        mensaje = $"El documento se firmó con servidor TimeStamp {mUrlServerTsa}";
                    }
                    else
                    {
                        mBitacora.AddEvento(string.Format("Su documento {0} presenta problemas de formato, por favor verifique que sea un archivo word", fileName));
                        mError = true;
                    }
                    break;
                case ".pdf":
                    if (MimeTypes.IsPdf(rutaTmp + "\\" + fileName))
                    {
                        // Multiple-signature PDFs may go with or without a time stamp. A single
                        // signature always takes the TSA path below, whatever timeStamp says.
                        if (esMultiple)
                        {
                            if (timeStamp)
                            {
                                // Uses the OCSP URL and the TSA server chosen earlier.
                                // mResOcspSignDocs, usually filled by ValidaCertificadoOcsp, and
                                // mensaje are passed by ref, so the signer can change both.
                                MemoryStream res2 = new PdfSign().FirmarMultiplePdfByTsa(UrlOCSP, mUrlServerTsa, documentoFirmar, certificadoNuevo, certificadOriginal, clave, GetHoraFirmas(), mHoraFirma, ref mResOcspSignDocs, ref mensaje, esMultiple, mHoraTSA, razon, ubicacion);
                                using (FileStream fs = new FileStream(rutaTmp + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".pdf", FileMode.OpenOrCreate))
                                {
                                    // GetBuffer returns the whole backing array. Writing only
                                    // Length bytes keeps unused capacity out of the output file.
                                    fs.Write(res2.GetBuffer(), 0, (int)res2.Length);
                                    fs.Dispose();
                                }
                            }
                            else
                            {
                                // Invisible variant: no OCSP URL, TSA server or stored OCSP
                                // response is passed, only the certificates, password, times and
                                // optional reason and location.
                                MemoryStream res2 = new PdfSign().FirmarMultiplePdfInvisible(documentoFirmar, certificadoNuevo, certificadOriginal, clave, GetHoraFirmas(), mHoraFirma, ref mensaje, esMultiple, razon, ubicacion);
                                using (FileStream fs = new FileStream(rutaTmp + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".pdf", FileMode.OpenOrCreate))
                                {
                                    fs.Write(res2.GetBuffer(), 0, (int)res2.Length);
                                    fs.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // The signed PDF is written over the original name with a .pdf
                            // extension in the temporary folder.
                            MemoryStream res2 = new PdfSign().FirmarPdfByTsa(UrlOCSP, mUrlServerTsa, documentoFirmar, certificadoNuevo, certificadOriginal, clave, GetHoraFirmas(), mHoraFirma, ref mResOcspSignDocs, ref mensaje, esMultiple);
                            using (FileStream fs = new FileStream(rutaTmp + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".pdf", FileMode.OpenOrCreate))
                            {
                                fs.Write(res2.GetBuffer(), 0, (int)res2.Length);
                                fs.Dispose();
                            }
                        }
                    }
                    else
                    {
                        mBitacora.AddEvento(string.Format("Su documento {0}  presenta problemas de formato, por favor verifique que sea un archivo pdf", fileName));
                        mError = true;
                    }
                    break;
                default:
                    break;
            }
            // Whatever message the signers returned, including the TSA note from the Word
            // branches, is added to the log after the switch.
            if (!string.IsNullOrEmpty(mensaje))
                mBitacora.AddEvento(string.Format("{0}", mensaje), false);
        }
        /// <summary>
        /// Builds a one-line time summary for the signers. With an empty OCSP time the text starts
        /// with "Hora ocsp :,", and both DateTime values follow in the current culture's general
        /// ("G") format.
        /// </summary>
        public string GetHoraFirmas()
        {
            //Resumen de las horas del sistema
            return string.Format("Hora ocsp :{0},Hora sistema:{1},Hora firma:{2}", mHoraOCSP, mHoraSistema.ToString("G"), mHoraFirma.ToString("G"));
        }
        /// <summary>
        /// Valida certificado contra el SAT
        /// </summary>
        /// <param name="nuevoCertificado">Certificado desencriptado</param>
        /// <param name="certificado">Certificado encriptado</param>
        /// <param name="password">Contraseña del certificado</param>
        /// <param name="rutaTmp">Ruta temporal donde se guardará la respuesta del SAT</param>
        /// <returns>cadena vacia si no hay problemas</returns>
        public string ValidaCertificadoOcsp(byte[] nuevoCertificado, byte[] certificado, string password, string rutaTmp, int iConsecutivoRes)
        {
            string res = string.Empty;
            try
            {
                // Parses the raw certificate bytes with BouncyCastle. A parse failure jumps to the
                // outer catch and is returned as the message.
                Org.BouncyCastle.X509.X509Certificate cert = (new Org.BouncyCastle.X509.X509CertificateParser()).ReadCertificate(certificado);
                // The signature algorithm name stored here is what the Word branches of
                // FirmaDocumentoCertificado pass to the signer.
                mAlgoritmo = cert.SigAlgName;
                PdfSign pdf = new PdfSign();
                try
                {
                    // The OCSP response is kept in a field because the PDF TSA signers receive it
                    // by ref later.
                    mResOcspSignDocs = pdf.ValidaCertificadoOcsp(UrlOCSP, nuevoCertificado, certificado, password);
                }
                catch (Exception ex)
                {
                    // An OCSP failure is logged and flagged but not returned. The method still
                    // returns an empty string in this case.
                    mResOcspSignDocs = null;
                    OnError(new Exception(string.Format("Respuesta OCSP [{0}]", ex.Message)));
                }
                if (mResOcspSignDocs != null)
                {
                    //Archivo donde se guarda la respuesta OCSP del SAT.
                    string strNomResOcsp = rutaTmp + @"\" + "Ocsp" + (iConsecutivoRes > 0 ? iConsecutivoRes.ToString() : "") + ".res";
                    using (FileStream fs = new FileStream(strNomResOcsp, FileMode.Create))
                    {
                        fs.Write(mResOcspSignDocs, 0, mResOcspSignDocs.Length);
                        fs.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
                // Only errors outside the OCSP call, such as a certificate parse failure or a file
                // write error, come back as text.
                res = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Valida las claves con el fiel que se
        /// </summary>
        public byte[] ValidaClavesRsa(byte[] certificado, byte[] claveFile, string clave)
        {
            // The certificate count for the PKCS#12 bundle starts at 1 and becomes 2 when the
            // issuer certificate is found. certRoot does not change the count.
            int numRoot = 1;
            byte[] nuevoClave = null;
            try
            {
                // Finds the issuer certificate in the loaded chain by the name
                // CryptoUtils.Ocsp.GetResponsable reads from the signer's certificate.
                // GetListCertificados must have filled mAllCertificados for this to find anything.
                byte[] _certResponsable = this.mAllCertificados.ByResponsable(CryptoUtils.Ocsp.GetResponsable(certificado));
                // The root lookup uses the CN element of the issuer certificate.
                string[] elementosRoot = mAllCertificados.GetResponsableRoot(_certResponsable, "CN");
                byte[] certRoot = mAllCertificados.GetCertificadoRoot(elementosRoot);
                if (_certResponsable != null)
                {
                    numRoot = numRoot + 1;
                }
                // Combines the private key file, the certificate, the password and the chain into
                // a PKCS#12 container. A null result is treated as a wrong key or password.
                nuevoClave = new CryptoUtils.Pkcs12Pfx().Generar(claveFile, certificado, clave, _certResponsable, certRoot, numRoot);
                if (nuevoClave == null)
                {
                    mError = true;
                    mBitacora.AddEvento(CLAVES_INCORRECTAS);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            return nuevoClave;
        }
        /// <summary>
        /// Copia archivos a la carpeta temporal
        /// </summary>
        public void CertificadoToTmp(byte[] certificado, string rutaDestino, string archivoFirmar)
        {
            try
            {
                // Only the file name of archivoFirmar is kept, and FileMode.Create replaces any
                // existing file of that name in rutaDestino.
                using (FileStream fs = new FileStream(rutaDestino + "\\" + Path.GetFileName(archivoFirmar), FileMode.Create))
                {
                    fs.Write(certificado, 0, certificado.Length);
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        /// <summary>
        /// Crea un docx a partir de un doc
        /// </summary>
        /// <param name="rutaOrigen">Ruta del doc</param>
        /// <param name="rutaDestino">Ruta donde se guardara el docx</param>
        public void ToDocx(string rutaOrigen, string rutaDestino, byte[] contenido)
        {
            try
            {
                string NomFile = Path.GetFileName(rutaOrigen);
                string _NomFile = Path.GetFileNameWithoutExtension(rutaOrigen);
                // Only a .doc is converted. Any other extension is copied as given from contenido
                // under its original name.
                if (Path.GetExtension(rutaOrigen).ToLower() == ".doc")
                {
                    // Convertir documento a docx
                    if (new CryptoUtils.DocConvertidor().ConvertirDocx(rutaOrigen, rutaDestino + "\\" + _NomFile + ".docx") != "convertido")
                    {
                        mBitacora.AddEvento(string.Format("Su documento {0} .doc presenta problemas de formato, por favor verifiquelo", rutaOrigen));
                        mError = true;
                    }
                }
                else
                {
                    using (FileStream fs = new FileStream(rutaDestino + "\\" + NomFile, FileMode.Create))
                    {
                        fs.Write(contenido, 0, contenido.Length);
                        fs.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The document path is appended to the exception text so the log shows which file
                // failed.
                OnError(new Exception(ex.Message + string.Format("Documento [{0}]", rutaOrigen)));
            }
        }
        /// <summary>
        /// Valida un archivo
        /// </summary>
        /// <param name="fileContent"></param>
        public void ValidaArchivo(byte[] fileContent)
        {
            ValidaArchivo(string.Empty, fileContent);
        }

        public void ValidaArchivo(string file, byte[] fileContent)
        {
            try
            {
                // Only null counts as missing. A zero-length array passes this check.
                if (fileContent == null)
                {
                    mError = true;
                    mBitacora.AddEvento(string.Format("El archivo {0} esta vacio favor de verificar.", file));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        public void ValidaArchivo(string ruta)
        {
            try
            {
                // Delegates reading to Tools.LeerArchivos and treats only a null result as an
                // empty file.
                if (Tools.Tools.LeerArchivos(ruta) == null)
                {
                    mError = true;
                    mBitacora.AddEvento(string.Format("El archivo {0} esta vacio favor de verificar.", ruta));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        /// <summary>
        /// Verifica que tenga comunicacion con el servidor del SAT
        /// </summary>
        public bool VerificaInternet()
        {
            WebResponse response = null;
            // Starts from the primary OCSP address on every call. This writes the static field
            // shared by all instances and by ServicioOscp.
            UrlOCSP = "https://cfdi.sat.gob.mx/edofiel";
            string ocsp = UrlOCSP;
            try
            {
                #region "Existencia de la url de SAT o alternativa"
                try
                {
                    //Primero hace un intento con la página del SAT para verificar que se puede establecer la comunicación con ella
                    response = System.Net.WebRequest.Create(ocsp).GetResponse();
                }
                catch (Exception ex)
                {
                    //verifica que el mensaje sea diferente de que lo esta bloqueando el proxy "NoAuth"
                    if (ex.Message.IndexOf("401") > 0)
                    {
                        // Rethrows when "401" appears after the first character of the message. A
                        // WebException is then handled by the proxy message below, and any other
                        // failure retries against the alternate address.
                        throw ex;
                    }
                    else
                    {
                        // The fallback address replaces UrlOCSP for all later signing calls. If it
                        // also fails, the outer handlers report it.
                        UrlOCSP = "http://www.sat.gob.mx/ocsp";
                        ocsp = UrlOCSP;
                        response = System.Net.WebRequest.Create(ocsp).GetResponse();
                    }
                }
                #endregion
                // The local time is taken just after the response, so it pairs with the server's
                // Date header for comparing the two clocks.
                mHoraSistema = DateTime.Now;
                // Without a Date header, mHoraOCSP keeps its earlier value.
                if (response.Headers["Date"] != null)
                {
                    mHoraOCSP = response.Headers["Date"];
                }
                response.Close();
                return true;
            }
            catch (WebException ex)
            {
                this.mError = true;
                // Failures are split into DNS failure, proxy refusal (401) and anything else, and
                // each gets its own log text naming the URL that was tried.
                if (ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    // The URL shown here is whichever address was tried last, so it can be the
                    // fallback.
                    mBitacora.AddEvento(string.Format("Url[{0}] {1}", ocsp, WebExceptionStatus.NameResolutionFailure.ToString()));
                }
                else
                    if (ex.Status == WebExceptionStatus.ProtocolError && ex.Message.IndexOf("401") > 0)
                {
                    //Se debe a un mensaje del proxy de que no lo esta permitiendo la salida a intenet del sat, es posible que se deba a la configuración del appconfig del proyecto.
                    mBitacora.AddEvento(string.Format("El proxy o firewall  de la red en la que se encuentra  no le permite el acceso a la url {0}, asegúrese de haber ingresado sus credenciales para acceder a internet y en su caso consulte a su administrador de red para verificar que tenga acceso a la url mencionada", ocsp));
                }
                else
                {
                    mBitacora.AddEvento(string.Format("Url[{0}] {1}", ocsp, ex.Message));
                }
                // A false result always comes with the error flag set and a log entry.
                return false;
            }
            catch (Exception ex)
            {
                // Non-web errors, such as a missing response, end up here.
                mError = true;
                OnError(ex);
                return false;
            }
        }
        /// <summary>
        /// Valida la fecha de vigencia del certificado
        /// </summary>
        public bool ValidaVigenciaCertificado(byte[] certificadoRuta)
        {
            string res = string.Empty;
            try
            {
                OpenCerKey openCerKey = new OpenCerKey();
                // The helper returns an empty string when the certificate data is acceptable. Any
                // other text is the reason it is not.
                res = openCerKey.CertificateData(certificadoRuta);
                if (!string.IsNullOrEmpty(res))
                {
                    this.mError = true;
                    // Keeps the reason for the user interface as well as in the log.
                    this.MensajePrincipal = res;
                    mBitacora.AddEvento(res);
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.mError = true;
                OnError(ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Obtiene la lista de los certificados de la cadena.
        /// </summary>
        public void GetListCertificados()
        {
            try
            {
                // Replaces the whole collection with the parsed certificate list.
                mAllCertificados = Certificados.Parse(Certificados.GetCertificados());
            }
            catch (Exception ex)
            {
                mBitacora.AddEvento(ex.Message, false);
            }
            finally
            {
                // This runs even after a failure, so mAllCertificados is never left null for later
                // lookups.
                if (mAllCertificados == null)
                    mAllCertificados = new Certificados();
                // An empty local list is only warned about. Later issuer lookups in
                // ValidaClavesRsa, ValidacionRutaCertificado and RegistraCertificadoAutorizador
                // will then find nothing.
                if (mAllCertificados.ListCertificadosLocal.Count <= 0)
                {
                    mBitacora.AddEvento(string.Format("La lista de certificados [Local] esta vacia favor de revisar el contenido del archivo {0}", DCertificados.PathCertificadosLocal), false);
                }
            }
        }
        /// <summary>
        /// Valida la ruta de certificación del certificado
        /// </summary>
        /// <param name="cert"></param>
        public bool ValidacionRutaCertificado(byte[] cert)
        {
            try
            {
                CryptoUtils.Ocsp ocsp = new CryptoUtils.Ocsp();
                string _nomResponsable = CryptoUtils.Ocsp.GetResponsable(cert);
                // The issuer certificate found here is kept in mCertificadoResponsable for the
                // path check.
                mCertificadoResponsable = mAllCertificados.ByResponsable(_nomResponsable);
                if (mCertificadoResponsable == null)
                {
                    mError = true;
                    this.MensajePrincipal = string.Format("No se encontro el certificado del responsable [{0}]", _nomResponsable);
                    mBitacora.AddEvento(this.MensajePrincipal);
                    // The text is cleared after logging, so this failure leaves no user-facing
                    // message and is reported only through the log.
                    this.MensajePrincipal = string.Empty;
                    return false;
                }
                // Any exception from the path check is caught below and turns into a false result.
                ocsp.ValidacionRuta(cert, mCertificadoResponsable);
            }
            catch (Exception ex)
            {
                mError = true;
                OnError(ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Genera zip de los archivos firmados
        /// </summary>
        public void GeneraZip(string strPath, string strNomDes, byte[] llaveEncriptaZip, bool bEncripta)
        {
            string res = string.Empty;
            try
            {
                // The zip helper returns an empty string on success and an error text otherwise.
                res = new GeneraZip().GeneraZipJalmetro(strPath, strNomDes, llaveEncriptaZip, bEncripta);
                if (!string.IsNullOrEmpty(res))
                {
                    mBitacora.AddEvento(res);
                    mError = true;
                }
                // Makes room at the destination, because File.Move throws if the target already
                // exists.
                if (File.Exists(strNomDes))
                {
                    File.Delete(strNomDes);
                }
                // Moves the zip created in strPath, under the destination's file name, to
                // strNomDes. This also runs when the helper reported an error, and a missing file
                // lands in the catch.
                File.Move(strPath + "\\" + Path.GetFileName(strNomDes), strNomDes);
            }
            catch (Exception ex)
            {
                mError = true;
                OnError(ex);
            }
        }
        /// <summary>
        /// Obtiene los certificados desde el resourse
        /// </summary>
        public byte[] GetCertificadoResource(string name)
        {
            return DCertificados.GetCertificadoResource(name);
        }
        /// <summary>
        /// Verifica que se tengan permisos para escribir en la carpeta.
        /// </summary>
        public void VerificaPermisosCarpeta(string ruta)
        {
            string carpeta = string.Empty;
            string file = string.Empty;
            try
            {
                file = Path.GetFileName(ruta);
                // Removes the file name from the full path only to build the error message. Every
                // occurrence of the name is removed, not just the last.
                carpeta = ruta.Replace(file, "");
                FileIOPermission fp = new FileIOPermission(FileIOPermissionAccess.Write, ruta);
                // Demand throws SecurityException when write permission on the path is not
                // granted. That case is reported separately from other errors.
                fp.Demand();
            }
            catch (System.Security.SecurityException ex)
            {
                mError = true;
                OnError(new Exception(
                    string.Format("Es posible que no tenga permisos en la carpeta {0} para el archivo {1} Detalles{2} ",
                        carpeta, file, ex.Message)));
            }
            catch (Exception ex)
            {
                mError = true;
                OnError(ex);
            }
        }
        /// <summary>
        /// Metodo que revisa los certificados que hay en el SAT
        /// </summary>
        public void RevisaCertificadosOnLine(bool isRoot, string url, InformaDescargaCertificado infoDescargaCertificado)
        {
            try
            {
                // The second argument is true for the non-root list, so the same helper serves
                // both kinds of listing.
                List<string> lista = (new DCertificados()).GetListFiles(url, !isRoot);
                // Rewrites the list URL into the folder that holds the certificate files. For a
                // non-root list, ".../lista.txt" becomes ".../Root/", and for a root list the file
                // name is simply dropped.
                if (!isRoot)
                    url = url.Replace(UrlNameListaCertificados, UrlNameCertificadosRoot);
                else
                    url = url.Replace(UrlNameListaCertificados, "");
                // A null or empty listing logs this message and returns early, leaving the local
                // certificate file untouched.
                string message = string.Format("No se encontraron certificados en {0}", url);
                if (lista == null)
                {
                    mBitacora.AddEvento(message);
                    return;
                }
                else
                    if (lista.Count() == 0)
                {
                    mBitacora.AddEvento(message);
                    return;
                }
                // Downloads only certificates the collection does not already have, reporting
                // progress through the delegate, and returns informational messages.
                List<string> info = mAllCertificados.RevisaCertificadosFaltantes(isRoot, lista, url, infoDescargaCertificado);
                // The updated collection is saved to the local certificate file even when nothing
                // was added.
                mAllCertificados.Save(DCertificados.PathCertificadosLocal);
                if (info != null)
                {
                    foreach (string mensaje in info)
                    {
                        mBitacora.AddEvento(mensaje, false);
                    }
                }

            }
            catch (Exception ex)
            {
                // Download failures are logged with the URL, but mError is not set.
                mBitacora.AddEvento(string.Format("Ocurrio un error al actualizar los certificados desde {0}[{1}]", url, ex.Message), false);
            }
        }
        /// <summary>
        /// Obtiene el cadena que se guardará la bitacora
        /// </summary>
        /// <param name="jalmetroName"></param>
        public string GetBitacoraName(string jalmetroName)
        {
            // Builds a suffix from the current time without zero padding. For example, day 5,
            // month 3, 14:07:09.045 gives "_5_3_<year>-14_7_9_45".
            string fecha = string.Format("_{0}_{1}_{2}-{3}_{4}_{5}_{6}", DateTime.Now.Day,
                    DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour,
                    DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
            return string.Format("{0}{1}", jalmetroName, fecha);
        }
        #region "Serializacion"
        public string ToXml()
        {
            // A single space is given as the default XML namespace. Every public read/write
            // property is written, including Eventos from the log and ServicioOscp from the static
            // URL.
            XmlSerializer ser = new XmlSerializer(typeof(FirmaDocumento), " ");
            MemoryStream memStream = new MemoryStream();
            StreamWriter sWriter = new StreamWriter(memStream, Encoding.UTF8);
            ser.Serialize(sWriter, this);
            // Rewinds the stream so the reader starts from the beginning of the serialized text.
            memStream.Position = 0;
            StreamReader sr = new StreamReader(memStream);
            return sr.ReadToEnd();
        }
        public void ToFile(string ruta)
        {
            // The path is overwritten, and the XML is followed by a line break.
            using (StreamWriter sw = new StreamWriter(ruta))
            {
                sw.WriteLine(ToXml());
            }
        }
        #endregion
        /// <summary>
        /// Registra el certificado en el servidor, si es que no lo tiene registrado.
        /// </summary>
        /// <param name="CertificadoFirmante"></param>
        public void RegistraCertificadoAutorizador(byte[] CertificadoFirmante)
        {
            try
            {
                // The issuer certificate is looked up in the loaded chain, so GetListCertificados
                // must have run first.
                byte[] certRes = mAllCertificados.ByResponsable(CryptoUtils.Ocsp.GetResponsable(CertificadoFirmante));
                // Writing to the machine-wide third-party root store needs write rights on it. If
                // opening fails, the catch only logs the message.
                X509Store store = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                // The root certificates are installed only when the issuer is found. Otherwise the
                // store is opened and closed with no change.
                if (certRes != null)
                {
                    X509Certificate2 certificado1 = new X509Certificate2(new X509Certificate(certRes));
                    store.Add(certificado1);
                    // Every root certificate in the collection is installed after the issuer.
                    // Entries whose bytes come back null are skipped.
                    List<Certificado> Listcertificados = mAllCertificados.GetRoot();
                    if (Listcertificados != null)
                    {
                        foreach (Certificado oc in Listcertificados)
                        {
                            byte[] by = oc.ToByte();
                            if (by != null)
                            {
                                X509Certificate2 certificado = new X509Certificate2(new X509Certificate(by));
                                store.Add(certificado);
                            }
                        }
                    }
                }
                store.Close();
            }
            catch (Exception ex)
            {
                // Errors are logged but do not set the error flag.
                mBitacora.AddEvento(ex.Message, false);
            }
        }
        /// <summary>
        /// Consulta de los certificados root agregados
        /// </summary>
        public void GetCertificadosRoot()
        {
            // Asks the collection for its root certificates. The returned list is not kept.
            mAllCertificados.GetRoot();
        }
        /// <summary>
        /// Crea el archivo que lleva el tiempo
        /// </summary>
        public void BuildTsaFile(byte[] msg, string nameFileTsa)
        {
            try
            {
                // Tries the servers in list order, so LoadListaTsa must have filled
                // mListaServerTsa first. The first server that returns a stored token wins.
                foreach (CTsa tsa in mListaServerTsa)
                {
                    if (this.BuildTsaFile(msg, tsa.mUrl, nameFileTsa))
                    {
                        // Records the server that answered, for FirmaDocumentoCertificado. If
                        // every server fails, mUrlServerTsa keeps its previous value.
                        this.mUrlServerTsa = tsa.mUrl;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = true;
                this.OnError(ex);
            }
        }
        /// <summary>
        /// Crea el archivo que lleva el tiempo
        /// </summary>
        protected bool BuildTsaFile(byte[] msg, string urlTsa, string nameFileTsa)
        {
            bool bEstado = false;
            try
            {
                // The time-stamp request carries a SHA-1 digest of the message, and the algorithm
                // is declared as Sha1 to match.
                byte[] digestValue = SHA1.Create().ComputeHash(msg);
                Org.BouncyCastle.Tsp.TimeStampRequestGenerator requestGenerator = new Org.BouncyCastle.Tsp.TimeStampRequestGenerator();
                // The nonce is the same value, 100, for every request.
                Org.BouncyCastle.Math.BigInteger nonce = Org.BouncyCastle.Math.BigInteger.ValueOf(100);
                Org.BouncyCastle.Tsp.TimeStampRequest request = requestGenerator.Generate(Org.BouncyCastle.Tsp.TspAlgorithms.Sha1, digestValue, nonce);
                byte[] requestBytes = request.GetEncoded();
                HttpWebRequest oWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(urlTsa);
                oWebRequest.Method = "POST";
                // This is the content type for a time-stamp query, so the body is the DER-encoded
                // request produced by BouncyCastle.
                oWebRequest.ContentType = "application/timestamp-query";
                oWebRequest.ContentLength = requestBytes.Length;
                Stream reqstr = oWebRequest.GetRequestStream();
                reqstr.Write(requestBytes, 0, requestBytes.Length);
                reqstr.Close();

                HttpWebResponse res = (HttpWebResponse)oWebRequest.GetResponse();
                Stream respstr = new System.IO.BufferedStream(res.GetResponseStream());
                Org.BouncyCastle.Tsp.TimeStampResponse response = new Org.BouncyCastle.Tsp.TimeStampResponse(respstr);
                respstr.Close();

                // A non-zero status is only logged. The code then reads the token, and a missing
                // token throws into the catch below.
                if (response.Status != 0)
                {
                    mBitacora.AddEvento(string.Format("Error Estatus servicio TSA {0}", response.Status), false);
                }
                // The token's generation time is kept for the multiple-signature TSA PDF path.
                mHoraTSA = response.TimeStampToken.TimeStampInfo.GenTime;
                var _respuestaTsa = response.GetEncoded();
                if (_respuestaTsa != null)
                {
                    // The full encoded response, not just the token, is written over nameFileTsa.
                    using (FileStream fs = new FileStream(nameFileTsa, FileMode.Create))
                    {
                        fs.Write(_respuestaTsa, 0, _respuestaTsa.Length);
                        fs.Dispose();
                    }
                    bEstado = true;
                }
            }
            catch (Exception ex)
            {
                bEstado = false;
                // Uses the property so EsError also becomes "Si". The failure is logged with the
                // URL so the next server can be tried by the caller loop.
                this.Error = true;
                mBitacora.AddEvento(string.Format("Es posible que la url [{0}] no este disponible [{1}]", urlTsa, ex.Message), false);
            }
            return bEstado;
        }
        public void LoadListaTsa()
        {
            // Starts from an empty list so that mListaServerTsa is not left pointing at an earlier
            // list.
            mListaServerTsa = new List<CTsa>();
            CTsa tsa = new CTsa();
            string m = "La lista de servidores de estampado de tiempo esta vacia.";
            try
            {
                mListaServerTsa = tsa.BuildListTsa();
                // A null or empty list is only logged. The default list is used only when
                // BuildListTsa throws.
                if (mListaServerTsa == null)
                {
                    mBitacora.AddEvento(m, false);
                }
                else
                    if (mListaServerTsa.Count() <= 0)
                {
                    mBitacora.AddEvento(m, false);
                }
            }
            catch (Exception ex)
            {
                mBitacora.AddEvento(ex.Message, false);
                try
                {
                    // Fallback list after an exception. If this also fails, mListaServerTsa stays
                    // the empty list created above.
                    mListaServerTsa = tsa.Default();
                }
                catch (Exception exI)
                {
                    mBitacora.AddEvento("Error al generar la lista default " + exI.Message, false);
                }
            }
        }
    }
}
