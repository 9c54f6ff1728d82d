/*
 * Builds the list of CTsa entries from two XML sources, one loaded locally and one downloaded,
 * both read through a DTsa object. The two lists are merged by name, written back through DTsa as
 * XML, and the merged list is returned. Each CTsa also carries its own DTsa, created in the
 * constructor, so every deserialized entry gets one too.
 */
namespace ServiceApp
{
    using DataLayer;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    public class CTsa
    {
        #region Declaracion de campos
        protected DataLayer.DTsa tsaData;
        #endregion

        #region Propiedades
        public string mUrl { get; set; }
        public int mId { get; set; }
        public string mNombre { get; set; }
        #endregion

        #region Constructor
        public CTsa()
        {
            tsaData = new DataLayer.DTsa();
        }
        #endregion

        #region Metodos
        public List<CTsa> GetListaTsa(string xServerTsa)
        {
            if (string.IsNullOrEmpty(xServerTsa))
            {
                // Null or empty XML yields null rather than an empty list; UnificaLista treats
                // that null as an empty list.
                return null;
            }
            // The default namespace here matches the one ToXml uses, so text written by ToXml
            // reads back with this serializer.
            XmlSerializer _xmlSerializer = new XmlSerializer(typeof(List<CTsa>), " ");
            System.IO.MemoryStream memory = new System.IO.MemoryStream();
            System.IO.StreamWriter _sw = new System.IO.StreamWriter(memory);

            _sw.Write(xServerTsa);
            _sw.Flush();
            // The stream is rewound after writing so the deserializer reads from the first byte.
            memory.Position = 0;

            return (List<CTsa>)_xmlSerializer.Deserialize(memory);
        }

        public string ToXml(List<CTsa> lst)
        {
            string _str = null;
            XmlSerializer _ser = new XmlSerializer(typeof(List<CTsa>), " ");
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            System.IO.StreamWriter _sw = new System.IO.StreamWriter(_mem, Encoding.UTF8);

            _ser.Serialize(_sw, lst);
            _mem.Position = 0;
            _str = new System.IO.StreamReader(_mem).ReadToEnd();

            return _str;
        }

        /// <summary>
        /// A linear search that matches on mNombre only, with no check of mId or mUrl, and stops at
        /// the first equal name.
        /// </summary>
        protected bool Existe(CTsa tsa, List<CTsa> lst)
        {
            bool existe = false;
            foreach (CTsa t in lst)
            {
                if (t.mNombre == tsa.mNombre)
                {
                    return true;
                }
            }
            return existe;
        }

        /// <summary>
        /// Returns a one-entry list with id 1; UnificaLista uses it only when both source lists are
        /// empty.
        /// </summary>
        public List<CTsa> Default()
        {
            List<CTsa> lstTemp = new List<CTsa>();
            CTsa tsa = new CTsa();
            tsa.mId = 1;
            tsa.mNombre = "Default";
            tsa.mUrl = "http://tsa.sinpe.fi.cr/tsahttp/";
            lstTemp.Add(tsa);
            return lstTemp;
        }

        public List<CTsa> UnificaLista(List<CTsa> lstLocal, List<CTsa> lstWeb)
        {
            // The default list survives only if both inputs are null or empty; otherwise it is
            // replaced by a fresh list just below.
            List<CTsa> lstTsa = Default();
            if (lstLocal == null)
            {
                lstLocal = new List<CTsa>();
            }
            if (lstWeb == null)
            {
                lstWeb = new List<CTsa>();
            }
            if (lstLocal.Count > 0 || lstWeb.Count > 0)
            {
                lstTsa = new List<CTsa>();
            }

            // Every local entry is kept, even if two of them share a name.
            foreach (CTsa t in lstLocal)
            {
                lstTsa.Add(t);
            }
            
            // A web entry is skipped when its name already appears, whether from a local entry or
            // an earlier web entry. For example, local [1 A] with web [2 A, 3 B] gives [1 A, 3 B].
            foreach (CTsa t in lstWeb)
            {
                if (!Existe(t, lstTsa))
                {
                    lstTsa.Add(t);
                }
            }

            // OrderBy is stable, so entries with equal mId keep their insertion order, local
            // before web.
            return lstTsa.OrderBy(tbl => tbl.mId).ToList();
        }

        public void SaveLista(List<CTsa> lista)
        {
            tsaData.SaveLista(ToXml(lista));
        }

        /// <summary>
        /// The merged list is saved back, so the next local load already holds the downloaded
        /// entries. Malformed XML from either source makes the deserializer throw, and the
        /// exception leaves this method before anything is saved.
        /// </summary>
        public List<CTsa> BuildListTsa()
        {
            List<CTsa> lstLocal = GetListaTsa(tsaData.LoadTsaLocal());
            List<CTsa> lstWeb = GetListaTsa(tsaData.DownLoadTsaOnline("https://diariooficial.gob.mx/certificadosSAT/TSAServers.xml"));
            List<CTsa> lstTemporal = UnificaLista(lstLocal, lstWeb);
            SaveLista(lstTemporal);
            return lstTemporal;
        }

        #endregion
    }
}
