/*
 * Signs a batch of documents into an output folder, one document at a time, and keeps going when
 * one fails. FirmaDocumentos records each failure in a second log and marks the document Firmado
 * true or false. GeneraZip then uses that flag to move signed copies out of the temp folder and to
 * zip the response files. GeneraBitacoraFin merges the failures into the main log and writes an
 * HTML report of the unsigned files. FirmaCompleted shows the result counts on the tool button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using ServiceAppInterfases;
using System.IO;
using System.Linq;
using ToolsInterfases;

namespace ServiceApp.Windows
{
    public class ClienteMultiple : ServiceCriptoWindows, IClienteMultiple
    {
        /// <summary>
        /// Hidden until a run completes; it then shows either the error count or the success count.
        /// </summary>
        protected ToolStripMenuItem mToolBtnNoSign;
        /// <summary>
        /// Holds one event per document that failed. It is rebuilt at the start of each
        /// FirmaDocumentos run, so counts never carry over between batches.
        /// </summary>
        protected Tools.Bitacora mBitacoraFilesNoSign;
        protected int mDocsOK;
        protected int mCallOcsp;
        /// <summary>
        /// Start of the current OCSP window. IsTime compares against it and resets it, and each
        /// document's signing time is taken from it.
        /// </summary>
        protected DateTime mHoraInicioProceso;
        public string NameFilesNoSign { get; set; }

        public ClienteMultiple(
            ToolStripSplitButton toolLblBitacoraName,
            ToolStripStatusLabel toolPgbMensaje,
            ToolStripProgressBar pgbProgreso, 
            ToolStripMenuItem toolBtnNoSign,
            Dictionary<string, object> controlesUI)
            : base(toolLblBitacoraName, toolPgbMensaje, pgbProgreso, controlesUI)
        {
            mBitacoraFilesNoSign = new Tools.Bitacora();
            mToolBtnNoSign = toolBtnNoSign;
            mToolBtnNoSign.Visible = false;
            mDocsOK = 0;
            mCallOcsp = 0;
            InicializaWorker();
        }

        /// <summary>
        /// Metodo para firmar un lote de documentos; 
        /// </summary>
        /// <param name="pDirectorioDestino"></param>
        /// <param name="pDocumentos"></param>
        public void SetFilesSign(string pDirectorioDestino, List<CDocsSign> pDocumentos)
        {
            // FileOutPut is a folder here, not a file; GeneraZip and GeneraBitacoraFin build paths
            // inside it.
            Documentos = pDocumentos;
            FileOutPut = pDirectorioDestino;
        }

        /// <summary>
        /// Metodo para generar zip de firmado;
        /// </summary>
        protected override void GeneraZip()
        {
            // The response files (.res, .cer, .tsa) are moved into their own subfolder before
            // zipping, so ArchivosRespuesta.zip holds only them and not the signed documents.
            Directory.CreateDirectory(mFirmaDocumento.RutaTemporal + @"\ArchivosRespuesta");
            //mueve archivos res.
            MoveFiles(Directory.GetFiles(mFirmaDocumento.RutaTemporal, "*.res"), mFirmaDocumento.RutaTemporal + @"\ArchivosRespuesta");
            MoveFiles(Directory.GetFiles(mFirmaDocumento.RutaTemporal, "*.cer"), mFirmaDocumento.RutaTemporal + @"\ArchivosRespuesta");
            MoveFiles(Directory.GetFiles(mFirmaDocumento.RutaTemporal, "*.tsa"), mFirmaDocumento.RutaTemporal + @"\ArchivosRespuesta");
            mFirmaDocumento.GeneraZip(
                mFirmaDocumento.RutaTemporal + @"\ArchivosRespuesta",
                FileOutPut + @"\ArchivosRespuesta.zip", null, false);

            foreach (var documento in Documentos)
            {
                // Each document has its own try, so a failed move or delete is logged and the
                // remaining documents are still handled.
                try
                {
                    var sFileSource = mFirmaDocumento.RutaTemporal + @"\" + documento.Nombre;
                    var sFileDestino = FileOutPut + @"\" + documento.Nombre;
                    if (documento.Firmado)
                    {
                        File.Move(sFileSource, sFileDestino);
                        File.Delete(sFileSource);
                    }
                    else
                    {
                        File.Delete(sFileSource);
                    }
                }
                catch (Exception error)
                {
                    OnError(error);   
                }

            }
        }

        /// <summary>
        /// Metodo para agregar informacion a bitacora, Solo para los archivos que no se pudieron firmar;
        /// </summary>
        /// <param name="documento"></param>
        /// <param name="error"></param>
        protected virtual void AddFile(CDocsSign documento, Exception error)
        {
            // The stack trace becomes the event message, while the document name and the error
            // message are set as the log's current Documento and Proceso before the event is
            // added.
            ILog mError = new Tools.Log(string.Format("{0}",error.StackTrace));
            mBitacoraFilesNoSign.Documento = documento.Nombre;
            mBitacoraFilesNoSign.Proceso = error.Message;
            mBitacoraFilesNoSign.AddEvento(mError);
        }

        /// <summary>
        /// Determina cuando ya ha pasado el tiempo necesario para realizar otra validacion OCSP
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsTime()
        {
            var mHoraFinalProceso = DateTime.Now;
            // Start minus now is negative, so the sign is flipped to get elapsed minutes. For
            // example, with TiempoMonitor at 10, a document reached 12 minutes after the window
            // start triggers a check and moves the start to now.
            var mDifTiempo = mHoraInicioProceso - mHoraFinalProceso;

            var mMinutes = mDifTiempo.TotalMinutes;
            if (mMinutes < 0) mMinutes *= -1;
            // The start is set to now just before the loop, so the first document never triggers a
            // check unless TiempoMonitor is zero or less.
            if (mMinutes >= FirmaDocumento.TiempoMonitor)
            {
                mHoraInicioProceso = mHoraFinalProceso;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Realizar validaciones en el sistema
        /// </summary>
        protected virtual void RealizaValidaciones(byte[] nuevoCertificado)
        {
            // The counter gives each repeated OCSP call in a batch its own consecutive number. The
            // base run used 0 for its initial check.
            mCallOcsp++;
            //Realizar la validacion y no validar internet.
            RevisaCertificadoViaOcsp(nuevoCertificado, mCallOcsp);
            // The returned message is ignored; only the error flag turns the check into an
            // exception, which fails the current document.
            if (mFirmaDocumento.Error)
            {
                throw new Exception(mFirmaDocumento.MensajePrincipal);
            }
        }

        /// <summary>
        /// Firmar documentos dentro del directorio
        /// </summary>
        /// <param name="nuevoCertificado"></param>
        protected override void FirmaDocumentos(byte[] nuevoCertificado)
        {
            mBitacoraFilesNoSign = new Tools.Bitacora();
            mDocsOK = 0;
            mCallOcsp = 0;
            mHoraInicioProceso = DateTime.Now;
            foreach (var documento in Documentos)
            {
                if (mWorker.CancellationPending) return;
                try
                {
                    // Inside the try, so a TSA failure marks only this document.
                    BuildTsaFile(documento);
                    if (IsTime())
                    {
                        RealizaValidaciones(nuevoCertificado);
                    }
                    // Every document signed within one OCSP window gets that window's start time,
                    // not its own moment of signing.
                    mFirmaDocumento.mHoraFirma = mHoraInicioProceso;
                    ShowInfoFirmaActual(documento);
                    // Marks batch mode for the base FirmaDocumentoCertificado call, which receives
                    // EsMultiple.
                    documento.EsMultiple = true;
                    FirmarSimpleDocumento(nuevoCertificado, documento);
                    // Turns the shared error flag into an exception carrying the main log's latest
                    // event message, so the catch below records this document as unsigned.
                    if (mFirmaDocumento.Error) throw new Exception(mBitacora.Eventos.Last().Mensaje);
                    documento.Firmado = true;
                    mDocsOK++;
                }
                catch (Exception error)
                {
                    documento.Firmado = false;
                    AddFile(documento, error);
                }
            }
        }

        /// <summary>
        /// Metodo para asignar los caption al boton segun corresponda;
        /// </summary>
        protected override void FirmaCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The base completion handling runs first; the button update follows it, and any
            // exception from the button update is swallowed.
            base.FirmaCompleted(sender, e);
            try
            {
                mToolBtnNoSign.Visible = true;
                if (mBitacoraFilesNoSign.NumErrores > 0)
                {
                    mToolBtnNoSign.Text = string.Format("{0} Documentos con error de {1}", mBitacoraFilesNoSign.NumErrores, Documentos.Count);
                    mToolBtnNoSign.Enabled = true;
                }
                else
                {
                    mToolBtnNoSign.Text = string.Format("{0} Documentos firmados CORRECTAMENTE", mDocsOK);
                    mToolBtnNoSign.Enabled = false;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Metodo para generar bitacora
        /// </summary>
        protected override void GeneraBitacoraFin()
        {
            try
            {   //AddLogBitacora
                // Failures are copied into the main log before base.GeneraBitacoraFin writes it,
                // so the XML report includes them.
                foreach (Tools.Log error in mBitacoraFilesNoSign.Eventos)
                {
                    mBitacora.Documento = error.Documento;
                    mBitacora.Proceso = error.Proceso;
                    mBitacora.AddEvento(error);
                }
                //Guarda bitacora principal;
                base.GeneraBitacoraFin();
                //Genera bitacora de documentos no firmados;
                NameFilesNoSign = mFirmaDocumento.RutaTemporal + @"\" + mFirmaDocumento.GetBitacoraName(Path.GetFileNameWithoutExtension(FileOutPut) + "_NOFIRMADOS") + ".html";  
                // Because FileOutPut is a folder, e.g. "C:\salida\lote1", the report base name
                // becomes "lote1_NOFIRMADOS".
                mBitacoraFilesNoSign.Proceso = "Documentos no firmados";
                mBitacoraFilesNoSign.Documento =  string.Format("{0} documentos con error", mBitacoraFilesNoSign.NumErrores);
                mBitacoraFilesNoSign.ToInfoHtml(NameFilesNoSign);
            }
            catch (Exception error)
            {
                ShowError(string.Format("No fue posible generar el reporte de errores[{0}]", error.Message));
            }
        }
    }
}
