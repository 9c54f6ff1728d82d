/*
 * Signs a single document and zips the whole signing temp folder into the file named by
 * FileOutPut, passing no certificate resource. Validation limits the run to one document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using ServiceAppInterfases;
using ToolsInterfases;

namespace ServiceApp.Windows
{
    public class ClienteZip : ServiceCriptoWindows, IClienteZip
    {
        public ClienteZip(
            ToolStripSplitButton toolLblBitacoraName,
            ToolStripStatusLabel toolPgbMensaje,
            ToolStripProgressBar pgbProgreso,
            Dictionary<string, object> controlesUI)
            : base(toolLblBitacoraName, toolPgbMensaje, pgbProgreso, controlesUI)
        {
         
            InicializaWorker();
        }

        protected override void GeneraZip()
        {
            if (!string.IsNullOrEmpty(FileOutPut))
            {   
                // The null resource and false flag are the only difference from the .jalmetro
                // packaging.
                mFirmaDocumento.GeneraZip(mFirmaDocumento.RutaTemporal, FileOutPut, null, false);
            }
            else
            {
                // An empty output name is only logged; the run still finishes without a zip.
                OnError("No se ha definido un nombre zip valido");
            }
        }

        /// <summary>
        /// Validación de zip es de solo un archivo
        /// </summary>
        /// <returns></returns>
        protected override bool ValidarArchivosEntrada()
        {
            var mResult = base.ValidarArchivosEntrada();
            // Returns early so an empty list is never indexed below.
            if (Documentos == null || Documentos.Count == 0) return mResult;
            if (Documentos.Count() > 1)
            {
                ShowError("Solo es posible firmar un solo documento");
                mResult = false;
            }

            // Validates the first document even when more were given.
            mFirmaDocumento.ValidaArchivo(Documentos[0].Ruta, Documentos[0].Contenido);
            if (mFirmaDocumento.Error) mResult = false;
            return mResult;
        }
    }
}
