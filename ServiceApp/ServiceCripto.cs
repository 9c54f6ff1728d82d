using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Firmas;
using System.Xml.XPath;
using ServiceAppInterfases;
using ToolsInterfases;

namespace ServiceApp
{
    /// <summary>
    /// Base for the signing clients: holds the inputs, runs the fixed validation-then-sign pipeline
    /// in MainFirmaDocumentos, and leaves UI output, progress and packaging to subclasses through
    /// the abstract members.
    /// </summary>
    public abstract class ServiceCripto : IServiceCripto
    {
        public const string VERSION = "Versión 0.1";
        public const string GuardarArchivo = "Guardar Archivo";
        public const string JalmetroExtencion = "Jalmetro Files (*.jalmetro)|*.jalmetro";
        public const string ZipExtencion = "Zip Files (*.zip)|*.zip";
        public const string DocumentosExtenciones = "Word files|*.doc;*.docx;|Pdf files|*.pdf";
        public const string SimpleDocumento = "Solo es posible firmar un documento";
        public const string Buscar = "Seleccione el archivo que desea firmar.";
        public const string DirDestino = "Seleccione la carpeta donde se va a guardar el archivo .jalmetro que se genere al firmar el documento.";
        public const string CerDigital = "Seleccione el Certificado Digital de la e.firma (archivo .cer).";
        public const string Llave = "Seleccione la Llave Privada de la e.firma (archivo .key).";
        public const string ClaveLlave = "Ingrese la contraseña de la e.firma.";
        public const string Firma = "Firmar documento.";
        public const string DetenerFirma = "Detiene el proceso de firma electrónica.";
        public const string EmptyDir = "El directorio {0} no contiene archivos";
        public const string NoEmptyDir = "El directorio {0} no puede contener archivos por favor seleccione un directorio vacío";
        public const string DirOrigenIncorrecto = "Favor de indicar un directorio origen valido";
        public const string DirDestinoIncorrecto = "Favor de indicar un directorio destino valido";

        public const string Extenciones = "doc,docx,pdf";
        public const string Espere = "Por favor espere...";

        public const string ElegirArchivo = "Elegir Archivo";
        public const string ExtencionCertificado = "Cert files (*.cer)|*.cer";
        public const string ExtencionKeyFile = "Key files (*.key)|*.key";

        public const string ErrorCliente = "Ocurrió un error en el cliente \n {0}";
        public const string Error = "Error";
        public const string Informe = "Informe";
        public const string InformeExtenciones = "Informe (*.xml)|*.xml";

        /// <summary>
        /// Manejo de firma electrónica;
        /// </summary>
        protected FirmaDocumento mFirmaDocumento;

        /// <summary>
        /// Bitacora de eventos
        /// </summary>
        protected Tools.Bitacora mBitacora;

        /// <summary>
        /// Nombre de bitacora
        /// </summary>
        protected string mNameBitacora;

        /// <summary>
        /// Enum para mensages
        /// </summary>
        protected enum mTipoMensajes
        {
            Error,
            Informacion
        }

        /// <summary>
        /// Mensages a mostrar
        /// </summary>
        protected List<CMensajes> mMensajesToShow;

        /// <summary>
        /// Certificados actualmente valido
        /// </summary>
        protected Certificados mCertificados;

        /// <summary>
        /// Worker para procesos largos
        /// </summary>
        protected BackgroundWorker mWorker;

        #region Propiedades
        /// <summary>
        /// Propiedad para el nombre del certificado
        /// </summary>
        public string NombreCertificado { get; set; }

        /// <summary>
        /// Propiedad para razon de rechazo 
        /// </summary>
        public string Razon { get; set; }

        /// <summary>
        /// Propiedad para aplicar estampillado de tiempo 
        /// </summary>
        public bool TimeStamp { get; set; }

        /// <summary>
        /// Propiedad para ubicación de el firmado del documento 
        /// </summary>
        public string Ubicacion { get; set; }

        /// <summary>
        /// Propiedad para lista de documentos para firmar
        /// </summary>
        public List<CDocsSign> Documentos { get; set; }

        /// <summary>
        /// Properitedad para el fileOuput
        /// </summary>
        public string FileOutPut { get; set; }

        /// <summary>
        /// Propiedad para el certificado digital
        /// </summary>
        public byte[] Certificado { get; set; }

        /// <summary>
        /// Propiedad para la llave privada en el formato del SAT, cargado en memoria
        /// </summary>
        public byte[] LlavePrivadaFile { get; set; }

        /// <summary>
        /// Propiedad para la contraseña de la llave privada
        /// </summary>
        public string LlavePrivada { get; set; }

        /// <summary>
        /// Cancelado
        /// </summary>
        protected bool Cancelado { get; set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceCripto()
        {
            Documentos = new List<CDocsSign>();
            mBitacora = new Tools.Bitacora();
            mFirmaDocumento = new FirmaDocumento(mBitacora);
            // GetDirectoryName on a path ending in a backslash drops only the trailing separator,
            // so RutaTemporal is the Jalmetro\Temp folder itself with no trailing slash; every later
            // path adds its own backslash.
            mFirmaDocumento.RutaTemporal = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jalmetro\Temp\");
            Tools.Tools.CreaDirectorio(mBitacora, mFirmaDocumento.RutaTemporal);
            // Runs in the constructor, so every new client empties the shared temp folder; two
            // clients alive at once would delete each other's intermediate files.
            ClearTempFiles();
        }

        /// <summary>
        /// Deletes only top-level files; subfolders such as ArchivosRespuesta are left in place.
        /// Any failure stops the loop and is only logged, so some files may remain.
        /// </summary>
        protected virtual void ClearTempFiles()
        {
            try
            {
                foreach (var file in Directory.GetFiles(mFirmaDocumento.RutaTemporal + @"\"))
                {
                    File.Delete(file);
                }
            }
            catch (Exception error)
            {
                // This runs from the base constructor, so an override of OnError sees subclass
                // fields that are not yet initialised.
                OnError(error);
            }
        }

        /// <summary>
        /// Evento para guardar el error interno
        /// </summary>
        /// <param name="errorInterno"></param>
        protected virtual void OnError(string errorInterno)
        {
            try
            {
                if (mBitacora != null)
                    mBitacora.AddEvento(errorInterno);
            }
            catch (Exception error)
            {
                // Last resort when the log itself fails; subclasses decide what a fatal error
                // means.
                ErrorFatal(error);
            }


        }

        protected abstract void ErrorFatal(Exception errorFatal);

        /// <summary>
        /// Evento para guardar el error interno
        /// </summary>
        /// <param name="errorInterno"></param>
        protected virtual void OnError(Exception errorInterno)
        {
            try
            {
                if (mBitacora != null)
                    mBitacora.AddEvento(errorInterno);
            }
            catch (Exception error)
            {
                ErrorFatal(error);
            }
        }


        /// <summary>
        /// Valida los archivos que va a firmar
        /// </summary>
        /// <returns></returns>
        protected virtual bool ValidarArchivosEntrada()
        {
            if (Documentos == null)
            {
                ShowError("No se seleccionaron documentos para firmar");
                return false;
            }

            if (Documentos.Count <= 0)
            {
                ShowError("No se seleccionaron documentos para firmar");
                return false;
            }

            // Only the password is checked for emptiness here; the certificate and key bytes are
            // checked through ValidaArchivo, whose outcome is read from the shared Error flag.
            if (string.IsNullOrEmpty(LlavePrivada))
            {
                ShowError("La contraseña no puede estar vacía");
                return false;
            }

            //Valida el certificado;
            mFirmaDocumento.ValidaArchivo(Certificado);
            mFirmaDocumento.ValidaArchivo(LlavePrivadaFile);
            // Both ValidaArchivo calls run before the flag is read, so a failure in either one
            // rejects the input.
            if (mFirmaDocumento.Error) return false;
            return true;

        }

        /// <summary>
        /// Metodo para agregar mas documentos a la lista  a
        /// </summary>
        /// <param name="file"></param>
        public void AddFileToSign(string file, byte[] contenido)
        {
            Documentos.Add(new CDocsSign
            {
                Ruta = file,
                Nombre = Path.GetFileName(file),
                Contenido = contenido
            });

        }


        /// <summary>
        /// Revisa los certificados disponibles en la URL;
        /// </summary>
        protected virtual void GetCertificadosOnLine()
        {
            // Same list is checked twice with the first flag true and then false; both passes
            // report through ShowInfoActual.
            mFirmaDocumento.RevisaCertificadosOnLine(true, "https://diariooficial.gob.mx/certificadosSAT/lista.txt", ShowInfoActual);
            mFirmaDocumento.RevisaCertificadosOnLine(false, "https://diariooficial.gob.mx/certificadosSAT/lista.txt", ShowInfoActual);
        }

        protected virtual void GetListaTsa()
        {
            mFirmaDocumento.LoadListaTsa();
        }

        /// <summary>
        /// Metodo principal de firma
        /// </summary>
        protected virtual void MainFirmaDocumentos()
        {
            try
            {
                // Cancellation is polled between steps only; a step already running is never
                // interrupted. An early return still runs the finally block, so messages and the
                // log are always produced.
                mMensajesToShow = new List<CMensajes>();
                if (mWorker.CancellationPending) return;
                //Valida los archivos de entrada;
                // Error is shared across runs of the same instance and must be reset here, or a
                // failure from the previous run would abort this one.
                mFirmaDocumento.Error = false;
                // Clears events left from a previous run so NumErrores reflects only this run.
                mBitacora.QuitaEventos();
                mBitacora.Proceso = string.Format("Validando entradas ...");
                if (!ValidarArchivosEntrada())
                {
                    // The argument is an increment, not a percentage; 10 is the larger jump used
                    // wherever the run ends.
                    ReportaAvance(10);
                    return;
                }
                ReportaAvance(1);

                //Lee los certificados locales
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Cargando certificados Local ...");
                mFirmaDocumento.GetListCertificados();
                ReportaAvance(1);

                //Se conecta para verificar que no se expiraron los certificados
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Verificando certificados en [{0}]...", "https://diariooficial.gob.mx/certificadosSAT/");
                GetCertificadosOnLine();
                ReportaAvance(1);

                //Lee la lista de TSA
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Cargando lista servidores TSA [{0}]...", "https://diariooficial.gob.mx/certificadosSAT/TSAServers.xml");
                GetListaTsa();
                ReportaAvance(1);

                //Valida los permisos del directorio de salida;
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Verificando permisos en [{0}] ...", FileOutPut);
                mFirmaDocumento.VerificaPermisosCarpeta(FileOutPut);
                ReportaAvance(1);

                //Copia el certificado a un directorio temporal
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Copia certificado a directorio temporal [{0}] ...", mFirmaDocumento.RutaTemporal);
                mFirmaDocumento.CertificadoToTmp(Certificado, mFirmaDocumento.RutaTemporal, NombreCertificado);
                ReportaAvance(1);

                //Revisa la vigencia del certificado
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Validación vigencia del certificado {0} ...", NombreCertificado);
                // An expired certificate only queues a message and the run continues; any stop
                // depends on whether the check also sets Error.
                if (!mFirmaDocumento.ValidaVigenciaCertificado(Certificado))
                    mMensajesToShow.Add(new CMensajes { mTipo = (int)mTipoMensajes.Error, mMensaje = string.Format("El certificado utilizado ha caducado", Path.GetFileName(NombreCertificado), mFirmaDocumento.MensajePrincipal) });
                ReportaAvance(1);

                //Revisa claves ;
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = "Validación claves ...";
                var nuevoCertificado = mFirmaDocumento.ValidaClavesRsa(Certificado, LlavePrivadaFile, LlavePrivada);
                // A null result is the only check here that returns at once, skipping
                // registration, signing and packaging.
                if (nuevoCertificado == null)
                {
                    mMensajesToShow.Add(new CMensajes { mTipo = (int)mTipoMensajes.Error, mMensaje = FirmaDocumento.CLAVES_INCORRECTAS });
                    return;
                }
                ReportaAvance(1);

                //Revisa la ruta del certificado
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = "Validación de Ruta ...";
                if (!mFirmaDocumento.ValidacionRutaCertificado(Certificado))
                    mMensajesToShow.Add(new CMensajes { mTipo = (int)mTipoMensajes.Error, mMensaje = FirmaDocumento.RUTA_NO_ADECUADA });
                ReportaAvance(1);


                //Revisa la conectividad a internet;
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = string.Format("Intentando Conectar a [{0}] ...", FirmaDocumento.UrlOCSP);
                if (!mFirmaDocumento.VerificaInternet())
                    mMensajesToShow.Add(new CMensajes { mTipo = (int)mTipoMensajes.Error, mMensaje = FirmaDocumento.NO_INTERNET });
                ReportaAvance(1);



                if (mWorker.CancellationPending) return;
                // The OCSP request is made only when no earlier step set Error, for example when
                // the connectivity check succeeded; 0 is the call number given for this first
                // check.
                if (!mFirmaDocumento.Error)
                {
                    var mMensajeVerificacion = RevisaCertificadoViaOcsp(nuevoCertificado, 0);
                    if (!string.IsNullOrEmpty(mMensajeVerificacion))
                        mMensajesToShow.Add(new CMensajes { mTipo = (int)mTipoMensajes.Error, mMensaje = string.Format("Error OCSP : [{0}]", mMensajeVerificacion) });
                    ReportaAvance(1);
                }




                //Registra el certificado de autentificación
                if (mWorker.CancellationPending) return;
                mBitacora.Proceso = "Registrando certificado Root ";
                mFirmaDocumento.RegistraCertificadoAutorizador(Certificado);
                ReportaAvance(1);

                // This is the single gate for the accumulated Error flag: nothing is signed or
                // packaged after any failure that set it.
                if (mFirmaDocumento.Error)
                {
                    ReportaAvance(10);
                    return;
                }


                //Firma documentos,
                ReportaAvance(1);
                if (mWorker.CancellationPending) return;

                FirmaDocumentos(nuevoCertificado);
                ReportaAvance(1);

                //Crea el zip;
                if (mWorker.CancellationPending) return;
                GeneraZip();
                ReportaAvance(10);

                return;
            }
            catch (Exception error)
            {
                OnError(error);
            }
            finally
            {
                // Cleared so the next run does not show a stale main message.
                mFirmaDocumento.MensajePrincipal = string.Empty;
                //Termino el proceso; 
                ShowListaMsg();
                //Graba bitacora
                GeneraBitacoraFin();
                // Cancelado is set only after the final messages and the log have been produced.
                if (mWorker.CancellationPending) Cancelado = true;
            }

        }
        /// <summary>
        /// Metodo para mostrar la lista de mensages;
        /// </summary>
        public virtual void ShowListaMsg()
        {
            try
            {
                // Either the cancel notice or the success notice is shown, never both; when the
                // log has errors neither is shown, and the queued messages follow in either case.
                if (mWorker.CancellationPending)
                {
                    ShowInformacion("Proceso de firma cancelado.", "Resultado");
                }
                else if (mBitacora.NumErrores <= 0)
                    ShowInformacion("Operación terminada satisfactoriamente", "Resultado");

                var mMsgShow = new StringBuilder();
                var mMsgErr = from tbl
                              in mMensajesToShow
                              where tbl.mTipo == (int)mTipoMensajes.Error
                              select tbl;

                var mMsgInf = from tbl
                              in mMensajesToShow
                              where tbl.mTipo == (int)mTipoMensajes.Informacion
                              select tbl;

                // Errors and information are shown as separate dialogs, errors first.
                if (mMsgErr != null && mMsgErr.Count() > 0)
                {
                    mMsgShow = new StringBuilder();
                    foreach (var msg in mMsgErr)
                        mMsgShow.AppendLine(msg.mMensaje);
                    ShowError(FirmaDocumento.ERR_FIRMAR_RESUMEN + Environment.NewLine + mMsgShow.ToString());
                }

                if (mMsgInf != null && mMsgInf.Count() > 0)
                {
                    mMsgShow = new StringBuilder();
                    foreach (var msg in mMsgInf)
                        mMsgShow.AppendLine(msg.mMensaje);
                    ShowInformacion(Environment.NewLine + mMsgShow.ToString(), "Firma");
                }
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }


        /// <summary>
        /// Metodo para validar via OCSP
        /// </summary>
        /// <param name="nuevoCertificado"></param>
        /// <returns></returns>
        protected virtual string RevisaCertificadoViaOcsp(byte[] nuevoCertificado, int iConsecutivoRes)
        {
            mBitacora.Proceso = "Validación del certificado OCSP [Servicio Web]";
            return mFirmaDocumento.ValidaCertificadoOcsp(nuevoCertificado, Certificado, LlavePrivada, mFirmaDocumento.RutaTemporal, iConsecutivoRes);
        }


        /// <summary>
        /// Metodo para generar bitacora
        /// </summary>
        protected virtual void GeneraBitacoraFin()
        {
            try
            {
                ReportaAvance(1);
                // The log file name is built from the output name without its extension, e.g.
                // "C:\out\doc.jalmetro" gives "doc" as the base for GetBitacoraName, and is saved as
                // .xml inside the temp folder.
                mNameBitacora = mFirmaDocumento.RutaTemporal + @"\" + mFirmaDocumento.GetBitacoraName(Path.GetFileNameWithoutExtension(FileOutPut)) + ".xml";
                // The name is shown before the file is written, so the label may point to a file
                // that ToFile then fails to create.
                ShowNameBitacora();
                mFirmaDocumento.ToFile(mNameBitacora);
            }
            catch (Exception error)
            {
                ShowError(string.Format("No fue posible generar el reporte de errores[{0}]", error.Message));
            }
        }


        /// <summary>
        /// Mostrar la informacion actual de la bitacora;
        /// </summary>
        /// <param name="mensaje"></param>
        protected abstract void ShowInfoActual(string mensaje);

        /// <summary>
        /// Reportar avance
        /// </summary>
        /// <param name="iAvance"></param>
        protected abstract void ReportaAvance(int iAvance);

        /// <summary>
        /// Firmar simple documento.
        /// </summary>
        /// <param name="nuevoCertificado"></param>
        /// <param name="documento"></param>
        protected virtual void FirmarSimpleDocumento(byte[] nuevoCertificado, CDocsSign documento)
        {
            mBitacora.Documento = documento.Ruta;
            mFirmaDocumento.ValidaArchivo(documento.Nombre, documento.Contenido);
            mBitacora.Proceso = "Firmando documento " + documento.Ruta;
            // Converts the document in the temp folder before signing; the signed file is expected
            // there under documento.Nombre.
            mFirmaDocumento.ToDocx(documento.Ruta, mFirmaDocumento.RutaTemporal, documento.Contenido);
            if (documento.Contenido != null)
            {
                //Firme el documento;
                var mExtencion = Path.GetExtension(documento.Nombre).ToLower();
                // A .doc input is signed as .docx: the name gains an "x" (e.g. "a.doc" becomes
                // "a.docx") so the later move and TSA step find the converted file. The change to
                // Nombre persists on the document object.
                if (mExtencion.Equals(".doc"))
                {
                    documento.Nombre += "x";
                    mExtencion += "x";
                }

                mFirmaDocumento.FirmaDocumentoCertificado(mFirmaDocumento.RutaTemporal, documento.Contenido,
                    nuevoCertificado, Certificado, LlavePrivada, documento.Nombre, documento.EsMultiple, Razon, Ubicacion, TimeStamp);

                //TSA solo se aplica en documentos office2007
                if (mExtencion.Equals(".docx"))
                {
                    // Reads the signed .docx from temp and writes "<name>.tsa" beside it; PDFs get
                    // no such file here.
                    mFirmaDocumento.BuildTsaFile(Tools.Tools.LeerArchivos(mFirmaDocumento.RutaTemporal + @"\" + documento.Nombre),
                        mFirmaDocumento.RutaTemporal + @"\" + Path.GetFileNameWithoutExtension(documento.Nombre) + ".tsa");
                }
            }
        }

        /// <summary>
        /// Mover los archivos
        /// </summary>
        /// <param name="files"></param>
        /// <param name="ruta"></param>
        protected void MoveFiles(string[] files, string ruta)
        {
            // Null and empty arrays are ignored. A file that already exists at the target makes
            // File.Move throw, stopping the remaining moves.
            if (files == null) return;
            if (files.Length == 0) return;
            foreach (var file in files)
            {
                File.Move(file, ruta + "\\" + Path.GetFileName(file));
            }

        }

        /// <summary>
        /// Metodo para construir archivo TSA';
        /// </summary>
        protected virtual void BuildTsaFileFirstDoc()
        {
            // Only the first document gets a TSA file from its unsigned content; the
            // multiple-document client overrides FirmaDocumentos and builds one per document.
            if (Documentos != null && Documentos.Count() > 0)
            {
                BuildTsaFile(Documentos.First());
            }
        }

        /// <summary>
        /// Metodo para constuir archivo TSA de Documentos simples
        /// </summary>
        /// <param name="documento"></param>
        protected virtual void BuildTsaFile(CDocsSign documento)
        {
            if (documento != null)
            {
                mFirmaDocumento.BuildTsaFile(
                        documento.Contenido,
                        mFirmaDocumento.RutaTemporal + @"\" + Path.GetFileNameWithoutExtension(documento.Nombre) + ".tsa");
            }
        }

        /// <summary>
        /// Firmar documentos
        /// </summary>
        /// <param name="nuevoCertificado"></param>
        protected virtual void FirmaDocumentos(byte[] nuevoCertificado)
        {
            BuildTsaFileFirstDoc();
            foreach (var documento in Documentos)
            {
                try
                {
                    // Each document takes its own signing time, unlike the batch client, which
                    // reuses one time per OCSP window.
                    mFirmaDocumento.mHoraFirma = DateTime.Now;
                    ShowInfoFirmaActual(documento);
                    FirmarSimpleDocumento(nuevoCertificado, documento);
                }
                catch (Exception error)
                {
                    // One failed document is logged and the loop continues with the rest.
                    OnError(error);
                }

            }
        }

        /// <summary>
        /// Metodo para mostrar la informacion de la firma del documento actual;
        /// </summary>
        /// <param name="documento"></param>
        protected abstract void ShowInfoFirmaActual(CDocsSign documento);

        /// <summary>
        /// Metodo que muestra error, solo se sobre escribe en clase.
        /// </summary>
        /// <param name="mensaje"></param>
        protected abstract void ShowError(string mensaje);

        /// <summary>
        /// Metodo para mostrar el nombre de la beitacora;
        /// </summary>
        protected abstract void ShowNameBitacora();

        /// <summary>
        /// Generar zip final;
        /// </summary>
        protected abstract void GeneraZip();

        /// <summary>
        /// Metodo para confirma la firma;
        /// </summary>
        /// <returns></returns>
        protected abstract int ConfirmaSigFirma();

        /// <summary>
        /// Mostrar mensajes
        /// </summary>
        /// <param name="mensaje"></param>
        /// <param name="title"></param>
        protected abstract void ShowInformacion(string mensaje, string title);


        /// <summary>
        /// Buscar archivos dentro del directorio
        /// </summary>
        /// <param name="directorio"></param>
        /// <param name="extenciones"></param>
        public static List<CDocsSign> FindAllFiles(string directorio, string[] extenciones)
        {
            var mDocsFind = new List<CDocsSign>();
            var mDirectorio = new DirectoryInfo(directorio);
            var mFiles = from tbl in
                             mDirectorio.GetFiles()
                         where extenciones.Contains(tbl.Extension.Replace(".", "").ToLower())
                         select tbl
                             ;

            if (mFiles != null && mFiles.Count() > 0)
            {
                foreach (var file in mFiles)
                {
                    mDocsFind.Add(new CDocsSign
                    {
                        Nombre = file.Name,
                        Ruta = file.FullName,
                        Contenido = Tools.Tools.LeerArchivos(file.FullName)
                    });
                }
            }

            return mDocsFind;
        }

        /// <summary>
        /// Buscar elementos excluidos
        /// </summary>
        /// <param name="directorio"></param>
        /// <param name="extenciones"></param>
        /// <returns></returns>
        public static string FindExclude(string directorio, string[] extenciones)
        {
            var mDirectorio = new DirectoryInfo(directorio);
            var mFiles = (from tbl in
                              mDirectorio.GetFiles()
                          where !extenciones.Contains(tbl.Extension.Replace(".", "").ToLower())
                          select tbl.Name).ToArray();

            // Returns the number of non-matching files as text, not their names.
            return mFiles.Count().ToString();
        }

        /// <summary>
        /// Buscar subdirectorios
        /// </summary>
        /// <param name="directorio"></param>
        /// <param name="extenciones"></param>
        /// <returns></returns>
        public static string FindDirectory(string directorio, string[] extenciones)
        {
            var mDirectorio = new DirectoryInfo(directorio);
            var mFiles = (from tbl in
                              mDirectorio.GetDirectories()
                          select tbl.Name).ToArray();
            // Immediate subdirectory names only, comma-joined; an empty folder gives an empty
            // string.
            return string.Join(",", mFiles);
        }

        /// <summary>
        /// Metodo para limpar los controles
        /// </summary>
        protected virtual void LimpiaControles()
        {

        }

        /// <summary>
        /// Metodo para actualizar el nombre de la bitacora
        /// </summary>
        /// <param name="nameBitacora"></param>
        public abstract void ShowBitacora(string nameBitacora);

        /// <summary>
        /// Metodo para guardar bitacora;
        /// </summary>
        /// <param name="destino"></param>
        public virtual void SaveBitacora(string destino)
        {
            SaveBitacora(mNameBitacora, destino);
        }

        /// <summary>
        /// Metodo para guardar bitacora;
        /// </summary>
        /// <param name="destino"></param>
        public virtual void SaveBitacora(string origen, string destino)
        {
            // Reports success only; the file is neither copied nor checked here.
            var mNameDestino = Path.GetFileNameWithoutExtension(destino);
            //Informa que el archivo guardo correctamente.
            ShowInformacion(string.Format("Informe {0} exportado correctamente", mNameDestino), Informe);
        }

        /// <summary>
        /// Metodo para mostrar la versión
        /// </summary>
        public static void Version()
        {
            // Builds a client with null controls just to use its message display; this depends on
            // the constructor and ShowInformacion accepting nulls.
            var mVersion = new ServiceApp.Windows.ClienteJalmetro(null, null, null, null);
            mVersion.ShowInformacion(VERSION, "");
        }
    }
}
