/*
 * Runs a document-signing job from a Windows Forms screen. The signing itself is base
 * MainFirmaDocumentos, run on a BackgroundWorker, while this class reports its progress, status
 * text and final result on a status strip. Call InicializaWorker before IniciaWorkAsync so the
 * worker exists and its DoWork, ProgressChanged and RunWorkerCompleted handlers are attached.
 * Work-thread code reaches the UI through ReportProgress or Form.Invoke on the form stored as
 * "frmMain". Other buttons and text boxes are found by name in the dictionary given to the
 * constructor. The worker is disposed when a run completes, so each new run needs InicializaWorker
 * again.
 */
using CryptoUtils;
using ServiceAppInterfases;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ServiceApp.Windows
{
    public abstract class ServiceCriptoWindows : ServiceCripto, IServiceCriptoWindows
    {
        /// <summary>
        /// Signatures for SetText and InhabilitaBoton, so ConfiguraUI can run them on the UI thread
        /// through Form.Invoke when it is called from the worker thread.
        /// </summary>
        protected delegate void DelSetText(TextBox txt, string texto);
        protected delegate void DelInhabilitaBoton(Button btn, Button btnSalir, Boolean Estatus);

        /// <summary>
        /// Name-to-control map used by GetControlByName; it stays null if the constructor receives
        /// a null dictionary, and then every lookup returns null.
        /// </summary>
        protected Dictionary<string, object> mControlesUI;

        public ToolStripSplitButton ToolLblBitacoraName { get; set; }
        public ToolStripStatusLabel ToolPgbMensaje { get; set; }
        public ToolStripProgressBar PgbProgreso { get; set; }

        /// <summary>
        /// LimpiaControles runs before the dictionary is stored, so it must only touch the three
        /// status strip controls; any exception here, such as a null label, is passed to OnError
        /// instead of thrown.
        /// </summary>
        public ServiceCriptoWindows(ToolStripSplitButton toolLblBitacoraName, ToolStripStatusLabel toolPgbMensaje, ToolStripProgressBar pgbProgreso, Dictionary<string, object> controlesUI)
        {
            try
            {
                ToolLblBitacoraName = toolLblBitacoraName;
                ToolPgbMensaje = toolPgbMensaje;
                PgbProgreso = pgbProgreso;
                toolLblBitacoraName.Visible = false;
                LimpiaControles();
                if (controlesUI != null)
                {
                    mControlesUI = controlesUI;
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Keys are matched ignoring case by lower-casing both sides, so "CTRLFIRMA" finds
        /// "ctrlFirma"; if several keys match, the first in dictionary order wins, and no match
        /// gives null.
        /// </summary>
        protected virtual Object GetControlByName(String name)
        {
            if (mControlesUI != null)
            {
                var listaC = mControlesUI.Where(tbl => tbl.Key.ToLower() == name.ToLower()).Select(tbl => tbl.Value);

                if (listaC != null && listaC.Count() > 0)
                {
                    return listaC.First();
                }
            }

            return null;
        }

        /// <summary>
        /// The range 0 to 10 set here is the same ceiling Progreso clamps to; the inner catch drops
        /// errors from missing or unready controls so they never reach OnError.
        /// </summary>
        protected override void LimpiaControles()
        {
            try
            {
                try
                {
                    ToolPgbMensaje.Text = String.Empty;
                    ToolLblBitacoraName.Text = String.Empty;
                    PgbProgreso.Minimum = 0;
                    PgbProgreso.Maximum = 10;
                    PgbProgreso.Value = 0;
                    ToolPgbMensaje.Font = new Font(ToolPgbMensaje.Font, FontStyle.Regular);
                    ToolPgbMensaje.ForeColor = Color.Black;
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Creates a new worker on each call, because FirmaCompleted and GeneraBitacoraFin dispose
        /// the previous one. Progress reporting and cancellation are enabled, or ReportProgress and
        /// CancelAsync would throw.
        /// </summary>
        protected void InicializaWorker()
        {
            try
            {
                mWorker = new BackgroundWorker();
                mWorker.WorkerReportsProgress = true;
                mWorker.WorkerSupportsCancellation = true;
                mWorker.DoWork += MainFirmaDocumentos;
                mWorker.RunWorkerCompleted += FirmaCompleted;
                mWorker.ProgressChanged += ProgressChanged;
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Starts MainFirmaDocumentos on a thread-pool thread; this only works after
        /// InicializaWorker.
        /// </summary>
        public void IniciaWorkAsync()
        {
            mWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The final message is chosen in this order: cancellation, then an exception from the
        /// work, then the log's error count, else success. For example, with NumErrores 2 the text
        /// reads "Operación terminada con 2 Error(es)" in red. ConfiguraUI(false) then re-enables
        /// the sign button and asks about another document.
        /// </summary>
        protected virtual void FirmaCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    ToolPgbMensaje.Font = new Font(ToolPgbMensaje.Font, FontStyle.Bold);
                    ToolPgbMensaje.ForeColor = Color.Black;
                }
                catch (Exception)
                {
                }

                // Checks the worker's own Cancelled flag and also the base Cancelado flag.
                if (e.Cancelled || Cancelado)
                {
                    ToolPgbMensaje.Text = "Operación cancelada por el usuario";
                    ToolPgbMensaje.ForeColor = Color.Blue;
                    PgbProgreso.Value = 0;
                }
                else if (e.Error != null)
                {
                    ToolPgbMensaje.Text = "Error " + e.Error.ToString();
                    ToolPgbMensaje.ForeColor = Color.Red;
                }
                else if (mBitacora.NumErrores > 0)
                {
                    ToolPgbMensaje.Text = String.Format("Operación terminada con {0} Error(es)", mBitacora.NumErrores.ToString());
                    ToolPgbMensaje.ForeColor = Color.Red;
                }
                else
                {
                    ToolPgbMensaje.Text = "Operación terminada Satisfactoriamente";
                    ToolPgbMensaje.ForeColor = Color.Green;
                }

                ConfiguraUI(false);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                mWorker.Dispose();
            }
        }

        /// <summary>
        /// Disposes the worker as FirmaCompleted does, then shows the log label in blue so the user
        /// can open it.
        /// </summary>
        protected override void GeneraBitacoraFin()
        {
            try
            {
                base.GeneraBitacoraFin();
                mWorker.Dispose();

                ToolLblBitacoraName.Visible = true;

                try
                {
                    ToolLblBitacoraName.ForeColor = Color.Blue;
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }


        /// <summary>
        /// Advances the bar by the reported amount, and replaces the status text with the log's
        /// current process name only when that name is not empty.
        /// </summary>
        protected void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progreso(e.ProgressPercentage);

            if (!String.IsNullOrEmpty(mBitacora.Proceso))
            {
                ToolPgbMensaje.Text = mBitacora.Proceso;
            }
        }

        /// <summary>
        /// A report of 0 still moves the bar one step, and the total is clamped to 10. For example,
        /// Value 8 plus 5 gives 13, so Value becomes 10.
        /// </summary>
        protected virtual void Progreso(int iAvance)
        {

            var avance = 1;

            if (iAvance != 0)
            {
                avance = iAvance;
            }

            if ((PgbProgreso.Value + avance) <= 10)
            {
                PgbProgreso.Value = (PgbProgreso.Value + avance);
            }
            else
            {
                PgbProgreso.Value = 10;
            }
        }

        /// <summary>
        /// A successful base validation counts as one step of progress, so 1 of the bar's 10 units.
        /// </summary>
        protected override Boolean ValidarArchivosEntrada()
        {
            var rVal = base.ValidarArchivosEntrada();

            if (rVal)
            {
                mWorker.ReportProgress(1);
            }

            return rVal;
        }

        /// <summary>
        /// Routes base progress through the worker, so the bar is updated by ProgressChanged on the
        /// UI side.
        /// </summary>
        protected override void ReportaAvance(int iAvance)
        {
            mWorker.ReportProgress(iAvance);
        }

        protected virtual void SetText(TextBox txt, String texto)
        {
            if (txt != null)
            {
                txt.Text = texto;
            }
        }

        /// <summary>
        /// The two buttons are always left in opposite states: Estatus true enables the sign button
        /// and disables exit.
        /// </summary>
        protected virtual void InhabilitaBoton(Button btn, Button btnSalir, Boolean Estatus)
        {
            {
                btn.Enabled = Estatus;
                btnSalir.Enabled = !Estatus;
            }
        }


        /// <summary>
        /// Called with true from the worker thread at the start of a run, which disables the sign
        /// button and enables exit. Called with false when the run completes, which reverses them
        /// and may reset the input boxes. The buttons change only when both "ctrlFirma" and
        /// "ctrlSalir" are registered.
        /// </summary>
        protected virtual void ConfiguraUI(Boolean iniciOperacion)
        {
            var ctrlFirma = GetControlByName("ctrlFirma");
            var ctrlSalir = GetControlByName("ctrlSalir");

            if (ctrlFirma != null && ctrlSalir != null)
            {
                var btnFirm = (Button)ctrlFirma;
                var btnSalir = (Button)ctrlSalir;

                // Controls belong to the UI thread, so from DoWork the change is marshalled
                // through the form registered as "frmMain".
                if (btnFirm.InvokeRequired)
                {
                    DelInhabilitaBoton dlgInhb = new DelInhabilitaBoton(InhabilitaBoton);
                    var mainfrm = ((Form)GetControlByName("frmMain"));
                    mainfrm.Invoke(dlgInhb, new object[] { btnFirm, btnSalir, !iniciOperacion });
                }
                else
                {
                    InhabilitaBoton(btnFirm, btnSalir, !iniciOperacion);
                }
            }

            if (!iniciOperacion)
            {
                // The input boxes are reset only when the user answers No to signing another
                // document.
                if (ConfirmaSigFirma() == 0)
                {
                    var valInit = String.Empty;
                    var listaTxt = new List<TextBox>();

                    // All six names must be registered as text boxes, since the loop reads each
                    // entry without a null check.
                    listaTxt.Add((TextBox)GetControlByName("txtDocs"));
                    listaTxt.Add((TextBox)GetControlByName("txtOut"));
                    listaTxt.Add((TextBox)GetControlByName("txtCer"));
                    listaTxt.Add((TextBox)GetControlByName("txtKey"));
                    listaTxt.Add((TextBox)GetControlByName("txtClave"));
                    listaTxt.Add((TextBox)GetControlByName("txtUbicacion"));

                    foreach (var txt in listaTxt)
                    {
                        // On the marshalled path every box, including txtUbicacion, is set to the
                        // empty string.
                        if (txt.InvokeRequired)
                        {
                            DelSetText del = new DelSetText(SetText);
                            var mainfrm = ((Form)GetControlByName("frmMain"));
                            mainfrm.Invoke(del, new object[] { txt, valInit });
                        }
                        else
                        {

                            if (txt.Name == "txtRazon")
                            {
                                SetText(txt, System.Configuration.ConfigurationManager.AppSettings["defaultRazon"].ToString());
                            }

                            // txtUbicacion is refilled from the "ultimaUbicacion" app setting, and
                            // every other box is cleared.
                            if (txt.Name == "txtUbicacion")
                            {
                                SetText(txt, System.Configuration.ConfigurationManager.AppSettings["ultimaUbicacion"].ToString());
                            }
                            else
                            {
                                SetText(txt, valInit);
                            }


                        }
                    }
                }

            }

        }

        /// <summary>
        /// Maps the Yes/No dialog to 1 for Yes and 0 for No, the value ConfiguraUI tests.
        /// </summary>
        protected override int ConfirmaSigFirma()
        {
            if (MessageBox.Show("¿Desea firmar otro documento?", "Firma", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// DoWork handler. It disables the sign button before the base signing loop starts, so the
        /// user cannot start a second run.
        /// </summary>
        protected virtual void MainFirmaDocumentos(object sender, DoWorkEventArgs e)
        {
            ConfiguraUI(true);
            base.MainFirmaDocumentos();
        }

        /// <summary>
        /// Shows only the file name part of FileOutPut, without its folder.
        /// </summary>
        protected override void ShowNameBitacora()
        {
            ToolLblBitacoraName.Text = "Bitácora de " + Path.GetFileName(FileOutPut);
        }

        protected override void ShowInfoFirmaActual(CDocsSign documento)
        {
            ToolPgbMensaje.Text = String.Format("Firmando {0} ...", documento.Nombre);
        }

        protected override void ShowInfoActual(String mensaje)
        {
            ToolPgbMensaje.Text = mensaje;
        }

        protected override void ShowError(String mensaje)
        {
            MessageBox.Show(mensaje, Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void ShowInformacion(String mensaje, String title)
        {
            MessageBox.Show(mensaje, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows the exception message inside the text about the log not being created.
        /// </summary>
        protected override void ErrorFatal(Exception errorFatal)
        {
            MessageBox.Show(String.Format("No fue posible generar la bitácora[{0}]", errorFatal.Message), Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Only asks the worker to stop; any exception from the request is ignored.
        /// </summary>
        public void CancelaAccion()
        {
            try
            {
                mWorker.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Existing quotes are removed and the whole path is wrapped in one pair, so explorer gets
        /// it as one argument even with spaces; null or empty names do nothing.
        /// </summary>
        public override void ShowBitacora(String nameBitacora)
        {
            if (!String.IsNullOrEmpty(nameBitacora))
            {
                Process.Start("explorer.exe", "\"" + nameBitacora.Replace("\"", String.Empty) + "\"");
            }
        }

        /// <summary>
        /// Opens the log whose name is held in mNameBitacora.
        /// </summary>
        public virtual void ShowBitacora()
        {
            ShowBitacora(mNameBitacora);
        }

        /// <summary>
        /// The file is moved before the base call, and the base gets an empty origin, so it only
        /// deals with the destination; File.Move throws if the destination already exists.
        /// </summary>
        public override void SaveBitacora(string origen, string destino)
        {
            File.Move(origen, destino);
            base.SaveBitacora(string.Empty, destino);
        }
    }
}
