/*
 * Keeps an in-memory list of Certificado records and turns it into XML and back through
 * XmlSerializer, with Save writing that XML to a file. RevisaCertificadosFaltantes walks a list of
 * file names. Each name not already in the list is downloaded through DCertificados, its
 * responsable is read from the subject DN with the BouncyCastle parser, and the record is added if
 * it passes the checks. Lookups by responsable compare normalized, lowercased text, and GetRoot
 * filters on the stored IsRoot flag.
 */
namespace ServiceApp
{
    using DataLayer;
    using Org.BouncyCastle.X509;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    public class Certificados
    {
        #region Propiedades
        public List<Certificado> ListCertificadosLocal { get; set; }
        #endregion
        #region Constructor
        public Certificados()
        {
            ListCertificadosLocal = new List<Certificado>();
        }
        #endregion
        #region Metodos
        public string ToXml()
        {
            string _str = null;
            // The whole object is serialized, so ListCertificadosLocal becomes the list of
            // elements in the output.
            XmlSerializer _ser = new XmlSerializer(typeof(Certificados), " ");
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            System.IO.StreamWriter _sw = new System.IO.StreamWriter(_mem, Encoding.UTF8);

            _ser.Serialize(_sw, this);
            _mem.Position = 0;
            _str = new System.IO.StreamReader(_mem).ReadToEnd();

            return _str;
        }
        public static Certificados Parse(string xCertificados)
        {
            // Null or empty text returns null instead of an empty collection.
            if (string.IsNullOrEmpty(xCertificados))
            {
                return null;
            }
            XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Certificados), " ");
            System.IO.MemoryStream memory = new System.IO.MemoryStream();
            System.IO.StreamWriter _sw = new System.IO.StreamWriter(memory);

            _sw.Write(xCertificados);
            _sw.Flush();
            memory.Position = 0;

            return (Certificados)_xmlSerializer.Deserialize(memory);
        }
        public static string GetCertificados()
        {
            DCertificados certificadoData = new DCertificados();
            return certificadoData.GetAllCertificados();
        }
        protected string LimpiaResponsable(string responsable)
        {
            // Trims, turns spaces into underscores, replaces only lowercase ó, í, á and é, then
            // lowercases. Uppercase accents survive the replacements, so "Área Técnica" becomes
            // "área_tecnica". A null argument throws NullReferenceException.
            return responsable.Trim().Replace(" ", "_").Replace("ó", "o").Replace("í", "i").Replace("á", "a").Replace("é", "e").ToLower();
        }
        public byte[] ByResponsable(string responsable)
        {
            string auxResponsable = LimpiaResponsable(responsable);
            // The stored Responsable is lowercased before comparing, and a null Responsable in any
            // record throws here.
            var certificado = ListCertificadosLocal.Where(tbl => tbl.Responsable.ToLower().Equals(auxResponsable));
            // Where never returns null, so only the count matters, and the first match in list
            // order wins.
            if (certificado != null && certificado.Count() > 0)
            {
                return certificado.First().ToByte();
            }
            return null;
        }
        /// <summary>
        /// Reads element 1 of the array, as in the name/value pair from GetResponsableRoot. The
        /// empty array that method returns when nothing matches throws IndexOutOfRangeException
        /// here.
        /// </summary>
        public byte[] GetCertificadoRoot(string[] strElementosRoot)
        {
            string auxResponsable = LimpiaResponsable(strElementosRoot[1]);
            var certificado = ListCertificadosLocal.Where(tbl => tbl.Responsable.ToLower() == auxResponsable.ToLower());
            if (certificado != null && certificado.Count() > 0)
            {
                return certificado.First().ToByte();
            }
            return null;
        }
        public string[] GetResponsableRoot(byte[] certificado, string propiedadEvaluar)
        {
            string[] retorno = new string[]{};
            // The issuer DN is split on every comma, so a value that itself contains a comma is
            // cut apart, and each piece keeps its leading space.
            string nombre = new X509CertificateParser().ReadCertificate(certificado).IssuerDN.ToString();
            string[] nodos = nombre.Split(',');
            foreach (string nodo in nodos)
            {
                // The first part containing the property text, ignoring case, is split on '='. For
                // example, "CN=Root A" with "cn" gives ["CN","Root A"], and "C" would also match a
                // "CN=" part.
                if (nodo.Trim().ToUpper().Contains(propiedadEvaluar.Trim().ToUpper()))
                {
                    retorno = nodo.Split('=');
                    break;
                }
            }
            return retorno;
        }
        protected string GetSubjectDNFromCertificate(bool isRoot,byte[] certificado)
        {
            try
            {
                // Selects subject DN values containing "responsable" in any case.
                var nodoCN = from Object v in new X509CertificateParser().ReadCertificate(certificado).SubjectDN.GetValueList().ToArray() where v.ToString().ToLower().Contains("responsable") select v;
                if (nodoCN != null && nodoCN.Count() > 0)
                {
                    // Removes "Responsable" only in that exact casing and all colons, so
                    // "Responsable: X" yields "X".
                    return nodoCN.ToArray()[0].ToString().Replace("Responsable", "").Replace(":", "").Trim();
                }
                return string.Empty;
            }
            catch(Exception e)
            {
                // A parse failure for a root download yields an empty responsable; for any other
                // download the exception goes up to AddCertificadoOnline.
                if (isRoot)
                {
                    return string.Empty;
                }
                throw e;
            }
        }
        protected string ValidaVigenciaCertificado(byte[] certificado)
        {
            return string.Empty;
        }
        protected Certificado DescargaCertificado(bool isRoot, string url, string file, FirmaDocumento.InformaDescargaCertificado infoDescargaCertificado)
        {
            // The progress delegate is called before the download, so a null delegate throws at
            // this point.
            infoDescargaCertificado(string.Format("Descargando [{0}]", url));
            DCertificados certificadosData = new DCertificados();
            byte[] bytRetorno = certificadosData.DownloadFile(url);
            return new Certificado()
            {
                IsRoot = !isRoot,
                Archivo = file,
                Valor = Convert.ToBase64String(bytRetorno),
                Responsable = LimpiaResponsable(GetSubjectDNFromCertificate(isRoot, bytRetorno))
            };
        }
        protected string AddCertificadoOnline(bool isRoot, string url, string certificadoName, FirmaDocumento.InformaDescargaCertificado infoDescargaCertificado)
        {
            // Plain concatenation, so url must already end with its separator, as in "base/" +
            // "a.cer".
            string urlCertificado = url + certificadoName;
            string msgError = string.Format("Ocurrio un error en el archivo {0}", urlCertificado);
            try
            {
                Certificado certificado = null;
                string msgValidaVigencia = string.Empty;
                // Presence is decided by file name, ignoring case; an existing name leaves
                // certificado null and returns an empty message, counted as success.
                var existe = ListCertificadosLocal.Where(tbl => tbl.Archivo.ToLower() == certificadoName.ToLower());
                if (existe == null)
                {
                    certificado = DescargaCertificado(isRoot, urlCertificado, certificadoName, infoDescargaCertificado);
                }
                else if (existe.Count() <= 0)
                {
                    certificado = DescargaCertificado(isRoot, urlCertificado, certificadoName, infoDescargaCertificado);
                }
                if (certificado != null)
                {
                    msgValidaVigencia = ValidaVigenciaCertificado(certificado.ToByte());
                    // A non-root download is accepted even with an empty responsable; a root
                    // download needs one.
                    if (!string.IsNullOrEmpty(certificado.Archivo)
                        && certificado.Valor != null
                        && (!string.IsNullOrEmpty(certificado.Responsable)||!isRoot)
                        && string.IsNullOrEmpty(msgValidaVigencia))
                    {
                        ListCertificadosLocal.Add(certificado);
                        return string.Empty;
                    }
                    // The reasons are joined with no separator between them.
                    return string.Format("{0} [{1}]",
                        msgError,
                        (string.IsNullOrEmpty(certificado.Archivo) ? "El nombre del archivo esta vacio" : "") +
                        (certificado.Valor == null ? "El certificado esta vacio" : "") +
                        (string.IsNullOrEmpty(certificado.Responsable) ? "No fue posible obtener al responsable" : "") + 
                        (!string.IsNullOrEmpty(msgValidaVigencia)? msgValidaVigencia:""));
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception, from the download or the DN parse, becomes a message, so the
                // calling loop moves on to the next name.
                return string.Format("{0} [{1}]", msgError, ex.Message);
            }
        }
        /// <summary>
        /// Returns one message per failed name, and adds accepted records to ListCertificadosLocal
        /// as it goes. An empty result means every name was already present or was added.
        /// </summary>
        public List<string> RevisaCertificadosFaltantes(bool isRoot, List<string> lstCertificados, string url, FirmaDocumento.InformaDescargaCertificado infoDescargaCertificado)
        {
            List<string> lstFaltantes = new List<string>();
            string msg = string.Empty;
            foreach (string certificado in lstCertificados)
            {
                msg = AddCertificadoOnline(isRoot, url, certificado, infoDescargaCertificado);
                if (!string.IsNullOrEmpty(msg))
                {
                    lstFaltantes.Add(msg);
                }
            }
            return lstFaltantes;
        }

        public void Save(string ruta)
        {
            // The file is overwritten, and WriteLine adds a trailing newline after the XML.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ruta))
            {
                sw.WriteLine(ToXml());
            }
        }
        
        public List<Certificado> GetRoot()
        {
            // Filters on the IsRoot value as stored in each record.
            return ListCertificadosLocal.Where(tbl => tbl.IsRoot).ToList();
        }
        #endregion
    }
}
