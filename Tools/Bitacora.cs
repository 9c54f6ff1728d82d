/*
 * Keeps an in-memory list of Log events for one document and process. Every AddEvento overload
 * ends in the ILog overload, which numbers each event and stamps it with the current Documento and
 * Proceso. NumErrores counts the fatal events, and the whole object can be written to a file as
 * XML through XmlSerializer or as an HTML table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsInterfases;
using System.Xml.Serialization;
using System.Text;

namespace Tools
{
    public class Bitacora: IBitacora
    {
        /// <summary>
        /// Backing list. The Eventos setter can replace it with null, and both NumErrores and
        /// AddEvento handle that.
        /// </summary>
        private List<Log> mEventos;
        public List<Log> Eventos
        {
            get { return this.mEventos; }
            set { this.mEventos = value; }
        }

        public string Documento { get; set; }
        public string Proceso { get; set; }

        public Bitacora() {
            mEventos = new List<Log>();
        }

        public int NumErrores {
            get {
                if (mEventos == null) { return 0; }

              return  GetErrores();
            }
        }

        /// <summary>
        /// Any exception while filtering or counting is reported as one error rather than thrown.
        /// </summary>
        protected int GetErrores() {
            int c = 0;
            try
            {
                var vErrores = mEventos.Where(tbl => tbl.EsFatal);
                if (vErrores != null) {
                    c = vErrores.Count();
                }
            }
            catch
            {
                c=1;
            }
            return c;
        }

        public string ErrorActual {
            get; set;
        }

        /// <summary>
        /// Returns the new Id, which is the list count plus one in both branches: an empty list
        /// gives 1, and a list of three gives 4. Returns -1 on failure, including when evento is
        /// not a Log; in that case its Id, Documento and Proceso have already been changed.
        /// </summary>
        public int AddEvento(ILog evento)
        {
            int ret = -1;
            try
            {
                if (mEventos == null)
                {
                    mEventos = new List<Log>();
                }
                if (mEventos.Count()<=0)
                {
                    ret = 1;
                }else
                {
                    ret = mEventos.Count() + 1;
                }
                evento.Id = ret;
                // Copied when the event is added, so later changes to Documento or Proceso leave
                // stored events as they were.
                evento.Documento = Documento;
                evento.Proceso = Proceso;
                mEventos.Add((Log)evento);
            }
            catch (Exception)
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Agrega un evento nuevo en base a los parametros dados
        /// </summary>
        public void AddEvento(string mensaje, bool isFatal) {
            // The Log constructor marks every new event fatal, so isFatal alone decides whether it
            // counts in NumErrores.
            Log log = new Log(mensaje);
            log.EsFatal = isFatal;
            AddEvento(log);
        }

        public int AddEvento(string mensaje)
        {
            int ret = 0;
            try
            {
                Log log = new Log(mensaje);
                ret = AddEvento(log);
            }
            catch (Exception)
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Adds one event per exception level, outermost first, by recursing on InnerException.
        /// Returns 0 on success and -1 if adding failed; the Ids are not returned.
        /// </summary>
        public int AddEvento(Exception error)
        {
            int ret = 0;
            try
            {
                Log log = new Log(string.Format("Error:[{0}] Pila[{1}]", error.Message,error.StackTrace));
                AddEvento(log);
                if (error.InnerException != null)
                {
                    AddEvento(error.InnerException);
                }
            }
            catch (Exception )
            {
                ret = -1;
            }
            return ret;
        }

        public string ToXml()
        {
            // Serializes the whole Bitacora, including Eventos and ErrorActual. The stream is
            // rewound so the reader starts at the first written byte.
            var serializer = new XmlSerializer(typeof(Bitacora), " ");
            MemoryStream MemStr = new MemoryStream();
            StreamWriter SW = new StreamWriter(MemStr, System.Text.Encoding.UTF8);
            serializer.Serialize(SW, this);
            MemStr.Position = 0;
            StreamReader SR = new StreamReader(MemStr);
            return SR.ReadToEnd();
        }

        public void ToFile(string ruta)
        {
            using (StreamWriter outfile = new StreamWriter(ruta))
            {
                outfile.WriteLine(ToXml());
            }
        }

        protected string ToHtml() {
            StringBuilder strb = new StringBuilder("");
            strb.Append(string.Format("<table style=\"border:2px solid black\"><tr><th>Documento</th><th>Error</th></tr>"));
            foreach (var log in this.Eventos)
            {
                strb.Append(string.Format("<tr><td  style=\"border:1px solid black;\">{0}</th><td  style=\"border:1px solid black;\">{1}</td></tr>{2}", log.Documento, log.Proceso, System.Environment.NewLine));
            }
            strb.Append(string.Format("</table>"));
            return strb.ToString();
        }

        /// <summary>
        /// Escribe la bitácora con estructura Html en la ruta dada
        /// </summary>
        public void ToInfoHtml(string ruta)
                    {
            using (StreamWriter outfile = new StreamWriter(ruta))
            {
                outfile.WriteLine(ToHtml());
            }
        }
        /// <summary>
        /// Elimina los eventos de la bitácora
        /// </summary>
        public void QuitaEventos(){
            this.mEventos.Clear();
            // Clears the list and replaces it, so the next AddEvento numbers from 1 again.
            mEventos = new List<Log>();
        }
    }
}
