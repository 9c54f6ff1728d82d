/*
 * Signs a single document and packs the signing temp folder into the .jalmetro file named by
 * FileOutPut, passing the "Llave" certificate resource to the zip step. It reuses the base signing
 * flow and changes only input validation and packaging.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Firmas;
using System.Linq;
using ServiceAppInterfases;
using System.Diagnostics;
using ToolsInterfases;

namespace ServiceApp.Windows
{
    /// <summary>
    /// Single-document client that produces a .jalmetro package, zipped with the "Llave" resource.
    /// </summary>
    public class ClienteJalmetro : ServiceCriptoWindows, IClienteJalmetro
    {
        public ClienteJalmetro(
            ToolStripSplitButton toolLblBitacoraName,
            ToolStripStatusLabel toolPgbMensaje,
            ToolStripProgressBar pgbProgreso,
            Dictionary<string, object> controlesUI)
            : base(toolLblBitacoraName, toolPgbMensaje, pgbProgreso, controlesUI)
        {
            InicializaWorker();
        }

        /// <summary>
        /// Metodo para generar un JALMETRO
        /// </summary>
        protected override void GeneraZip()
        {
            if (!string.IsNullOrEmpty(FileOutPut))
            {
                // The whole temp folder is zipped, so everything left there by the signing steps,
                // such as the signed copy, the .tsa file and response files, ends up in the
                // package.
                mFirmaDocumento.GeneraZip(mFirmaDocumento.RutaTemporal, FileOutPut, mFirmaDocumento.GetCertificadoResource("Llave"), true);
            }
            else
            {
                OnError("No se ha definido un nombre jalmetro valido");
            }
        }

        /// <summary>
        /// Validación de zip es de solo un archivo
        /// </summary>
        /// <returns></returns>
        protected override bool ValidarArchivosEntrada()
        {
            var mResult = base.ValidarArchivosEntrada();
            // Returns the base result before the document is indexed, so an empty or null list
            // does not raise at Documentos[0]; the base has already shown the error.
            if (Documentos == null || Documentos.Count == 0) return mResult;
            if (Documentos.Count() > 1)
            {
                ShowError("Solo es posible firmar un solo documento");
                mResult = false;
            }

            // The first document is still checked when there are several, so its own file error is
            // logged as well as the count error.
            mFirmaDocumento.ValidaArchivo(Documentos[0].Ruta, Documentos[0].Contenido);
            if (mFirmaDocumento.Error) mResult = false;
            return mResult;
        }

        /// <summary>
        /// Mostrar el enlace del dov viewer
        /// </summary>
        public void ShowEnlaceJalmetroViewer()
        {
           try
            {
                // A failure to launch is only logged to the bitacora; nothing is shown to the
                // user.
                Process.Start("explorer.exe", FirmaDocumento.UrlJalmetroViewer);
            }
           catch (Exception error)
           {
               OnError(string.Format("Error al mostrar el enlace {0}", error.Message));
           }
        }
    }
}
