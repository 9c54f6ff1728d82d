/*
 * Main signing window with two tabs. The first tab collects a source, a destination, the
 * certificate, the private key and its password. It picks one of three signing clients by radio
 * button, loads these settings into it and starts its asynchronous work; the stop, log and
 * save-log items then act on the client last assigned. The second tab posts a payment key,
 * publication type and date to a REST service, copies the returned publication into static global
 * fields and shows the terms-and-conditions form in place of this one. Closing this window ends
 * the whole application.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Entidades;
using Newtonsoft.Json;
using RestSharp;
using ServiceApp;
using ServiceApp.Windows;
using ServiceAppInterfases;
using ValidacionPagos;

namespace WaClienteJALMETRO
{
    /// <summary>
    /// The fields down to ttpAyuda are the designer controls built in InitializeComponent. Several
    /// of them are handed to the signing clients, either directly or through mControlesUI.
    /// </summary>
    public class frmFirmaEle : Form
    {
        /// <summary>
        /// Container that owns ttpAyuda; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MenuStrip mnuPrincipal;
        private ToolStripMenuItem mnuAyuda;
        private ToolStripMenuItem mnuVisor;
        private ToolStripMenuItem mnuVersion;
        private TabControl tabPrincipal;
        private TabPage tabFirma;
        private RadioButton rdbJalmetro;
        private RadioButton rdbZip;
        private RadioButton rdbCarpeta;
        private Label lblDocs;
        private Label lblOut;
        private Label lblCer;
        private Label lblKey;
        private Label lblClave;
        private Label lblRazon;
        private Label lblUbicacion;
        private TextBox txtDocs;
        private TextBox txtOut;
        private TextBox txtCer;
        private TextBox txtKey;
        private TextBox txtClave;
        private TextBox txtRazon;
        private TextBox txtUbicacion;
        private Button btnBuscarDocs;
        private Button btnBuscarOut;
        private Button btnBuscarCer;
        private Button btnBuscarKey;
        private CheckBox chkTimeStamp;
        private TabPage tabSolicitud;
        private Label lblTipo;
        private Label lblFecha;
        private Label lblLlavePago;
        private ComboBox cmbTipo;
        private ComboBox cmbFecha;
        private TextBox txtLlavePago;
        private Button btnSolicitar;
        private Button btnFirmar;
        private Button btnDetener;
        private Button btnSalir;
        private StatusStrip stsPrincipal;
        /// <summary>
        /// Status-bar split button. Its button part shows the current client's log, and its
        /// drop-down holds the save item. Every client receives it in its constructor.
        /// </summary>
        private ToolStripSplitButton tsbBitacora;
        private ToolStripMenuItem tsmGuardar;
        private ToolStripStatusLabel tslMensaje;
        private ToolStripProgressBar tspProgreso;
        /// <summary>
        /// Shows the folder client's list of unsigned files; only ClienteMultiple receives this
        /// item.
        /// </summary>
        private ToolStripMenuItem tsmNoFirmados;
        private ToolTip ttpAyuda;

        #region Declaracion de campos
        /// <summary>
        /// Named map of the form and its input controls. It is built once in the constructor, and
        /// the same instance is passed to every client that CreaClientes creates. The keys are
        /// plain strings, so the compiler does not check a renamed key.
        /// </summary>
        private readonly Dictionary<string, object> mControlesUI;
        /// <summary>
        /// These three are replaced by CreaClientes on every Firmar click.
        /// </summary>
        private IClienteJalmetro mClienteJalmetro;
        private IClienteZip mClienteZip;
        private IClienteMultiple mClienteMultiple;
        /// <summary>
        /// Client of the last run. It stays null until a Firmar click assigns it; stop, show-log
        /// and save-log all call through it.
        /// </summary>
        private IServiceCriptoWindows mClienteActual;
        #endregion

        public frmFirmaEle()
        {
            // This must run first: the map below captures control references, and they are null
            // until the designer code creates them.
            InitializeComponent();
            mControlesUI = new Dictionary<string, object>
            {
                { "frmMain", this },
                { "ctrlFirma", btnFirmar },
                { "ctrlSalir", btnSalir },
                { "txtDocs", txtDocs },
                { "txtOut", txtOut },
                { "txtCer", txtCer },
                { "txtKey", txtKey },
                { "txtClave", txtClave },
                { "txtRazon", txtRazon },
                { "txtUbicacion", txtUbicacion }
            };
            // Creates clients at startup so that mnuVisor and tsmNoFirmados have objects to call
            // before any signing run.
            CreaClientes();
        }

        #region Metodos
        /// <summary>
        /// Crea los clientes de firma, uno nuevo por cada firma
        /// </summary>
        private void CreaClientes()
        {
            // All three clients share the same status-bar items and the same control map. Each
            // call replaces the previous instances held in these fields.
            mClienteJalmetro = new ClienteJalmetro(tsbBitacora, tslMensaje, tspProgreso, mControlesUI);
            mClienteZip = new ClienteZip(tsbBitacora, tslMensaje, tspProgreso, mControlesUI);
            // Only the folder client also gets tsmNoFirmados.
            mClienteMultiple = new ClienteMultiple(tsbBitacora, tslMensaje, tspProgreso, tsmNoFirmados, mControlesUI);
        }

        private static byte[] LeeArchivo(string ruta)
        {
            // Returns null instead of throwing when the path is missing; File.Exists is false for
            // null or empty paths, so an empty text box also yields null.
            return File.Exists(ruta) ? File.ReadAllBytes(ruta) : null;
        }

        private static void MuestraError(Exception error)
        {
            // ErrorCliente is a format string whose first argument is the exception message;
            // ServiceCripto.Error is the caption.
            MessageBox.Show(string.Format(ServiceCripto.ErrorCliente, error.Message), ServiceCripto.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void MuestraAviso(string mensaje)
        {
            // Uses the same caption as errors but the warning icon; it reports validation failures
            // that stop a run.
            MessageBox.Show(mensaje, ServiceCripto.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private static void ElegirArchivo(TextBox destino, string filtro)
        {
            using (OpenFileDialog dialogo = new OpenFileDialog { Title = ServiceCripto.ElegirArchivo, Filter = filtro })
            {
                // The chosen path replaces the text only on OK; cancelling keeps whatever was
                // typed.
                if (dialogo.ShowDialog() == DialogResult.OK)
                {
                    destino.Text = dialogo.FileName;
                }
            }
        }

        /// <summary>
        /// Same as ElegirArchivo but for a folder; cancel leaves the box unchanged.
        /// </summary>
        private static void ElegirCarpeta(TextBox destino)
        {
            using (FolderBrowserDialog dialogo = new FolderBrowserDialog())
            {
                if (dialogo.ShowDialog() == DialogResult.OK)
                {
                    destino.Text = dialogo.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Valida las carpetas de la firma multiple y obtiene sus documentos
        /// </summary>
        private List<CDocsSign> DocumentosCarpeta()
        {
            // Split does not trim spaces, so a list such as "pdf, doc" would give the entry " doc"
            // with a leading space.
            string[] extenciones = ServiceCripto.Extenciones.Split(',');
            // The checks run in this order: source folder, destination folder, documents found,
            // destination contents. The first failure shows its warning and returns null, which
            // btnFirmar treats as a cancelled run.
            if (!Directory.Exists(txtDocs.Text))
            {
                MuestraAviso(ServiceCripto.DirOrigenIncorrecto);
                return null;
            }
            if (!Directory.Exists(txtOut.Text))
            {
                MuestraAviso(ServiceCripto.DirDestinoIncorrecto);
                return null;
            }
            List<CDocsSign> documentos = ServiceCripto.FindAllFiles(txtDocs.Text, extenciones);
            // An empty result stops the run here, so the folder client is never started with zero
            // documents.
            if (documentos.Count == 0)
            {
                MuestraAviso(string.Format(ServiceCripto.EmptyDir, txtDocs.Text));
                return null;
            }
            // The destination passes only when FindExclude, given no exclusions, returns the
            // string "0" and FindDirectory returns an empty string. Any other result is reported
            // with the NoEmptyDir message.
            if (ServiceCripto.FindExclude(txtOut.Text, new string[] { }) != "0" || ServiceCripto.FindDirectory(txtOut.Text, extenciones) != string.Empty)
            {
                MuestraAviso(string.Format(ServiceCripto.NoEmptyDir, txtOut.Text));
                return null;
            }
            return documentos;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// The order matters. Fresh clients come first, then the mode-specific source and
        /// destination, then the shared certificate and signing options. IniciaWorkAsync comes
        /// last, so the client starts with every property set. Any exception, including one from
        /// reading files, ends in a message box.
        /// </summary>
        private void btnFirmar_Click(object sender, EventArgs e)
        {
            try
            {
                // A run that later fails folder validation leaves mClienteActual still pointing at
                // the previous run's client, because the assignment below is skipped.
                CreaClientes();
                if (rdbCarpeta.Checked)
                {
                    List<CDocsSign> documentos = DocumentosCarpeta();
                    // A null result means a warning was already shown.
                    if (documentos == null) return;
                    mClienteMultiple.SetFilesSign(txtOut.Text, documentos);
                    mClienteActual = mClienteMultiple;
                }
                else
                {
                    // The cast gives the conditional operator a common type, since neither client
                    // interface converts to the other. With neither ZIP nor Carpeta selected, the
                    // Jalmetro client is used.
                    mClienteActual = rdbZip.Checked ? (IServiceCriptoWindows)mClienteZip : mClienteJalmetro;
                    mClienteActual.FileOutPut = txtOut.Text;
                    // An empty source path adds nothing. A path to a missing file is still added,
                    // with null content from LeeArchivo.
                    if (!string.IsNullOrEmpty(txtDocs.Text))
                    {
                        mClienteActual.AddFileToSign(txtDocs.Text, LeeArchivo(txtDocs.Text));
                    }
                }
                // Missing certificate or key files arrive here as null; the password goes in
                // exactly as typed.
                mClienteActual.Certificado = LeeArchivo(txtCer.Text);
                mClienteActual.LlavePrivadaFile = LeeArchivo(txtKey.Text);
                mClienteActual.LlavePrivada = txtClave.Text;
                // The name is the certificate's path text, not its contents.
                mClienteActual.NombreCertificado = txtCer.Text;
                mClienteActual.Razon = txtRazon.Text;
                mClienteActual.Ubicacion = txtUbicacion.Text;
                // The designer sets this checkbox as checked, so timestamping is on unless the
                // user clears it.
                mClienteActual.TimeStamp = chkTimeStamp.Checked;
                // The wait message is set before IniciaWorkAsync, so it is already showing when
                // the work begins.
                tslMensaje.Text = ServiceCripto.Espere;
                mClienteActual.IniciaWorkAsync();
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void btnDetener_Click(object sender, EventArgs e)
        {
            // There is nothing to cancel before the first run.
            if (mClienteActual != null)
            {
                mClienteActual.CancelaAccion();
            }
        }

        private void btnSalir_Click(object sender, EventArgs e)
        {
            // An explicit exit is needed because the message loop belongs to frmLogin in
            // Program.Main; closing only this window would not end it.
            Application.Exit();
        }

        private void btnBuscarDocs_Click(object sender, EventArgs e)
        {
            try
            {
                // The source picker follows the mode: a folder in Carpeta mode, otherwise a single
                // file filtered by DocumentosExtenciones.
                if (rdbCarpeta.Checked)
                {
                    ElegirCarpeta(txtDocs);
                }
                else
                {
                    ElegirArchivo(txtDocs, ServiceCripto.DocumentosExtenciones);
                }
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void btnBuscarOut_Click(object sender, EventArgs e)
        {
            try
            {
                if (rdbCarpeta.Checked)
                {
                    // Folder mode picks an existing folder; DocumentosCarpeta later checks that it
                    // exists and what it contains.
                    ElegirCarpeta(txtOut);
                    return;
                }
                // The file modes pick an output file with a filter matching the format: ZIP when
                // rdbZip is checked, Jalmetro otherwise.
                using (SaveFileDialog dialogo = new SaveFileDialog { Title = ServiceCripto.GuardarArchivo, Filter = rdbZip.Checked ? ServiceCripto.ZipExtencion : ServiceCripto.JalmetroExtencion })
                {
                    if (dialogo.ShowDialog() == DialogResult.OK)
                    {
                        txtOut.Text = dialogo.FileName;
                    }
                }
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void btnBuscarCer_Click(object sender, EventArgs e)
        {
            try
            {
                ElegirArchivo(txtCer, ServiceCripto.ExtencionCertificado);
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void btnBuscarKey_Click(object sender, EventArgs e)
        {
            try
            {
                ElegirArchivo(txtKey, ServiceCripto.ExtencionKeyFile);
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void tsbBitacora_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Before the first run mClienteActual is null, so this call throws and the catch
                // reports it as an error.
                mClienteActual.ShowBitacora();
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void tsmGuardar_Click(object sender, EventArgs e)
        {
            try
            {
                using (SaveFileDialog dialogo = new SaveFileDialog { Title = ServiceCripto.Informe, Filter = ServiceCripto.InformeExtenciones })
                {
                    if (dialogo.ShowDialog() == DialogResult.OK)
                    {
                        // The client receives the chosen path as the destination for its log.
                        mClienteActual.SaveBitacora(dialogo.FileName);
                    }
                }
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void tsmNoFirmados_Click(object sender, EventArgs e)
        {
            try
            {
                // This uses mClienteMultiple, which CreaClientes replaces on every Firmar click.
                // It therefore reads the folder client created by the latest click, even when that
                // run used another mode.
                mClienteMultiple.ShowBitacora(mClienteMultiple.NameFilesNoSign);
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void cmbTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any text other than LICITACIONES or AVISOS, including VACANTES, falls through to the
            // vacancy dates.
            List<DateTime> fechas = cmbTipo.Text == "LICITACIONES" ? SolicitudPublicacion.diasParaLicitacion()
                : cmbTipo.Text == "AVISOS" ? SolicitudPublicacion.diasParaAvisos() : SolicitudPublicacion.diasParaVacantes();
            cmbFecha.Items.Clear();
            // Dates are sorted ascending and shown as yyyy-MM-dd. That text is exactly what
            // btnSolicitar sends, since it reads cmbFecha.Text.
            cmbFecha.Items.AddRange(fechas.OrderBy(fecha => fecha).Select(fecha => fecha.ToString("yyyy-MM-dd")).ToArray());
            // Selects the earliest date; with an empty list, setting index 0 throws
            // ArgumentOutOfRangeException.
            cmbFecha.SelectedIndex = 0;
        }

        /// <summary>
        /// The request runs synchronously on the UI thread, so the window stays unresponsive until
        /// the HTTP call returns.
        /// </summary>
        private void btnSolicitar_Click(object sender, EventArgs e)
        {
            try
            {
                var cliente = new RestClient(clsGlobalUrls.serviceProcesaPublicacion);
                var request = new RestRequest(Method.POST);
                request.RequestFormat = DataFormat.Json;
                // The anonymous object's property names become the JSON keys. The values are the
                // raw control texts, so an unselected type or date is sent as an empty string.
                request.AddBody(new { llavePago = txtLlavePago.Text, tipoPublicacion = cmbTipo.Text, fechaPublicacion = cmbFecha.Text });
                clsProcesaPublicacionResponse respuesta = null;
                IRestResponse responseP = cliente.Execute(request);
                try
                {
                    // Content that is not valid JSON for the response type throws and is reported
                    // as services unavailable. An empty body deserializes to null and takes the
                    // next branch instead.
                    respuesta = JsonConvert.DeserializeObject<clsProcesaPublicacionResponse>(responseP.Content);
                }
                catch
                {
                    MessageBox.Show("Servicios no disponibles", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (respuesta == null)
                {
                    MessageBox.Show("No se puede conectar con el servidor", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // A parsed reply whose messageCode is not 200 shows the server's response text as
                // a warning and keeps this form open.
                if (respuesta.messageCode != 200)
                {
                    MessageBox.Show(respuesta.response, "Mensaje", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // This is called before the copies below, so whatever it sets is then overwritten
                // field by field with this reply.
                SolicitudPublicacion.inicializaVariablesGlobales();
                clsPublicacion publicacion = respuesta.publicacion;
                // These are static fields, so their values outlive this form and stay readable
                // after it is hidden.
                clsGlobalPublicacion.folio = publicacion.folio;
                clsGlobalPublicacion.nombreLicitacion = publicacion.nombreLicitacion;
                clsGlobalPublicacion.referencia = publicacion.referencia;
                clsGlobalPublicacion.fechaPublicacion = publicacion.fechaPublicacion;
                clsGlobalPublicacion.tipoPublicacion = publicacion.tipoPublicacion;
                clsGlobalPublicacion.stamp = publicacion.stamp;
                clsGlobalPublicacion.valido = publicacion.valido;
                clsGlobalPublicacion.razonSocial = publicacion.razonSocial;
                clsGlobalPublicacion.fechaPresentacion = publicacion.fechaPresentacion;
                clsGlobalPublicacion.montoEfectivamentePagado = publicacion.montoEfectivamentePagado;
                clsGlobalPublicacion.llavePago = publicacion.llavePago;
                clsGlobalPublicacion.noOperacion = publicacion.noOperacion;
                clsGlobalPublicacion.md5 = publicacion.md5;
                clsGlobalPublicacion.tipoPersona = publicacion.tipoPersona;
                clsGlobalPublicacion.nombrePDF = publicacion.nombrePDF;
                clsGlobalPublicacion.nombrePublicador = publicacion.nombrePublicador;
                clsGlobalPublicacion.cargoPublicador = publicacion.cargoPublicador;
                clsGlobalPublicacion.areaPublicador = publicacion.areaPublicador;
                frmTerminosYCondiciones frmTerminos = new frmTerminosYCondiciones();
                frmTerminos.Show();
                // The form is hidden, not closed; closing would raise FormClosed, which exits the
                // application.
                this.Hide();
            }
            catch (Exception error)
            {
                MuestraError(error);
            }
        }

        private void mnuVisor_Click(object sender, EventArgs e)
        {
            // mClienteJalmetro is created in the constructor, so it is never null here.
            mClienteJalmetro.ShowEnlaceJalmetroViewer();
        }

        private void mnuVersion_Click(object sender, EventArgs e)
        {
            ServiceCripto.Version();
        }

        private void frmFirmaEle_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the window by any means ends the application, for the same reason given in
            // btnSalir_Click.
            Application.Exit();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // components owns ttpAyuda; the base Form disposes the child controls through its
            // Controls collection.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires each event handler, with layout suspended
        /// until all properties are set. rdbJalmetro and chkTimeStamp start checked. cmbTipo starts
        /// with no selection, so cmbFecha stays empty until a type is picked. The three radio
        /// buttons share tabFirma, so only one can be checked at a time.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            mnuPrincipal = new MenuStrip();
            mnuAyuda = new ToolStripMenuItem();
            mnuVisor = new ToolStripMenuItem();
            mnuVersion = new ToolStripMenuItem();
            tabPrincipal = new TabControl();
            tabFirma = new TabPage();
            rdbJalmetro = new RadioButton();
            rdbZip = new RadioButton();
            rdbCarpeta = new RadioButton();
            lblDocs = new Label();
            lblOut = new Label();
            lblCer = new Label();
            lblKey = new Label();
            lblClave = new Label();
            lblRazon = new Label();
            lblUbicacion = new Label();
            txtDocs = new TextBox();
            txtOut = new TextBox();
            txtCer = new TextBox();
            txtKey = new TextBox();
            txtClave = new TextBox();
            txtRazon = new TextBox();
            txtUbicacion = new TextBox();
            btnBuscarDocs = new Button();
            btnBuscarOut = new Button();
            btnBuscarCer = new Button();
            btnBuscarKey = new Button();
            chkTimeStamp = new CheckBox();
            tabSolicitud = new TabPage();
            lblTipo = new Label();
            lblFecha = new Label();
            lblLlavePago = new Label();
            cmbTipo = new ComboBox();
            cmbFecha = new ComboBox();
            txtLlavePago = new TextBox();
            btnSolicitar = new Button();
            btnFirmar = new Button();
            btnDetener = new Button();
            btnSalir = new Button();
            stsPrincipal = new StatusStrip();
            tsbBitacora = new ToolStripSplitButton();
            tsmGuardar = new ToolStripMenuItem();
            tslMensaje = new ToolStripStatusLabel();
            tspProgreso = new ToolStripProgressBar();
            tsmNoFirmados = new ToolStripMenuItem();
            ttpAyuda = new ToolTip(components);
            mnuPrincipal.SuspendLayout();
            tabPrincipal.SuspendLayout();
            tabFirma.SuspendLayout();
            tabSolicitud.SuspendLayout();
            stsPrincipal.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuPrincipal
            // 
            mnuPrincipal.Items.AddRange(new ToolStripItem[] { mnuAyuda });
            mnuPrincipal.Location = new Point(0, 0);
            mnuPrincipal.Name = "mnuPrincipal";
            mnuPrincipal.Size = new Size(624, 24);
            mnuPrincipal.TabIndex = 0;
            // 
            // mnuAyuda
            // 
            mnuAyuda.DropDownItems.AddRange(new ToolStripItem[] { mnuVisor, mnuVersion });
            mnuAyuda.Name = "mnuAyuda";
            mnuAyuda.Text = "Ayuda";
            // 
            // mnuVisor
            // 
            mnuVisor.Name = "mnuVisor";
            mnuVisor.Text = "Visor JALMETRO";
            mnuVisor.Click += new EventHandler(mnuVisor_Click);
            // 
            // mnuVersion
            // 
            mnuVersion.Name = "mnuVersion";
            mnuVersion.Text = "Versión";
            mnuVersion.Click += new EventHandler(mnuVersion_Click);
            // 
            // tabPrincipal
            // 
            tabPrincipal.Controls.Add(tabFirma);
            tabPrincipal.Controls.Add(tabSolicitud);
            tabPrincipal.Location = new Point(12, 32);
            tabPrincipal.Name = "tabPrincipal";
            tabPrincipal.SelectedIndex = 0;
            tabPrincipal.Size = new Size(600, 330);
            tabPrincipal.TabIndex = 1;
            // 
            // tabFirma
            // 
            tabFirma.Controls.Add(rdbJalmetro);
            tabFirma.Controls.Add(rdbZip);
            tabFirma.Controls.Add(rdbCarpeta);
            tabFirma.Controls.Add(lblDocs);
            tabFirma.Controls.Add(txtDocs);
            tabFirma.Controls.Add(btnBuscarDocs);
            tabFirma.Controls.Add(lblOut);
            tabFirma.Controls.Add(txtOut);
            tabFirma.Controls.Add(btnBuscarOut);
            tabFirma.Controls.Add(lblCer);
            tabFirma.Controls.Add(txtCer);
            tabFirma.Controls.Add(btnBuscarCer);
            tabFirma.Controls.Add(lblKey);
            tabFirma.Controls.Add(txtKey);
            tabFirma.Controls.Add(btnBuscarKey);
            tabFirma.Controls.Add(lblClave);
            tabFirma.Controls.Add(txtClave);
            tabFirma.Controls.Add(lblRazon);
            tabFirma.Controls.Add(txtRazon);
            tabFirma.Controls.Add(lblUbicacion);
            tabFirma.Controls.Add(txtUbicacion);
            tabFirma.Controls.Add(chkTimeStamp);
            tabFirma.Location = new Point(4, 25);
            tabFirma.Name = "tabFirma";
            tabFirma.Padding = new Padding(3);
            tabFirma.Size = new Size(592, 301);
            tabFirma.TabIndex = 0;
            tabFirma.Text = "Firma JALMETRO y SOL";
            tabFirma.UseVisualStyleBackColor = true;
            // 
            // rdbJalmetro
            // 
            rdbJalmetro.AutoSize = true;
            rdbJalmetro.Checked = true;
            rdbJalmetro.Location = new Point(16, 12);
            rdbJalmetro.Name = "rdbJalmetro";
            rdbJalmetro.TabIndex = 0;
            rdbJalmetro.TabStop = true;
            rdbJalmetro.Text = "JALMETRO";
            // 
            // rdbZip
            // 
            rdbZip.AutoSize = true;
            rdbZip.Location = new Point(150, 12);
            rdbZip.Name = "rdbZip";
            rdbZip.TabIndex = 1;
            rdbZip.Text = "ZIP";
            // 
            // rdbCarpeta
            // 
            rdbCarpeta.AutoSize = true;
            rdbCarpeta.Location = new Point(280, 12);
            rdbCarpeta.Name = "rdbCarpeta";
            rdbCarpeta.TabIndex = 2;
            rdbCarpeta.Text = "Carpeta completa";
            // 
            // lblDocs
            // 
            lblDocs.AutoSize = true;
            lblDocs.Location = new Point(16, 48);
            lblDocs.Name = "lblDocs";
            lblDocs.Text = "Documento o carpeta";
            // 
            // txtDocs
            // 
            txtDocs.Location = new Point(200, 45);
            txtDocs.Name = "txtDocs";
            txtDocs.Size = new Size(300, 22);
            txtDocs.TabIndex = 3;
            // 
            // btnBuscarDocs
            // 
            btnBuscarDocs.Location = new Point(510, 44);
            btnBuscarDocs.Name = "btnBuscarDocs";
            btnBuscarDocs.Size = new Size(60, 24);
            btnBuscarDocs.TabIndex = 4;
            btnBuscarDocs.Text = "...";
            btnBuscarDocs.UseVisualStyleBackColor = true;
            btnBuscarDocs.Click += new EventHandler(btnBuscarDocs_Click);
            // 
            // lblOut
            // 
            lblOut.AutoSize = true;
            lblOut.Location = new Point(16, 80);
            lblOut.Name = "lblOut";
            lblOut.Text = "Archivo o carpeta destino";
            // 
            // txtOut
            // 
            txtOut.Location = new Point(200, 77);
            txtOut.Name = "txtOut";
            txtOut.Size = new Size(300, 22);
            txtOut.TabIndex = 5;
            // 
            // btnBuscarOut
            // 
            btnBuscarOut.Location = new Point(510, 76);
            btnBuscarOut.Name = "btnBuscarOut";
            btnBuscarOut.Size = new Size(60, 24);
            btnBuscarOut.TabIndex = 6;
            btnBuscarOut.Text = "...";
            btnBuscarOut.UseVisualStyleBackColor = true;
            btnBuscarOut.Click += new EventHandler(btnBuscarOut_Click);
            // 
            // lblCer
            // 
            lblCer.AutoSize = true;
            lblCer.Location = new Point(16, 112);
            lblCer.Name = "lblCer";
            lblCer.Text = "Certificado (.cer)";
            // 
            // txtCer
            // 
            txtCer.Location = new Point(200, 109);
            txtCer.Name = "txtCer";
            txtCer.Size = new Size(300, 22);
            txtCer.TabIndex = 7;
            // 
            // btnBuscarCer
            // 
            btnBuscarCer.Location = new Point(510, 108);
            btnBuscarCer.Name = "btnBuscarCer";
            btnBuscarCer.Size = new Size(60, 24);
            btnBuscarCer.TabIndex = 8;
            btnBuscarCer.Text = "...";
            btnBuscarCer.UseVisualStyleBackColor = true;
            btnBuscarCer.Click += new EventHandler(btnBuscarCer_Click);
            // 
            // lblKey
            // 
            lblKey.AutoSize = true;
            lblKey.Location = new Point(16, 144);
            lblKey.Name = "lblKey";
            lblKey.Text = "Llave privada (.key)";
            // 
            // txtKey
            // 
            txtKey.Location = new Point(200, 141);
            txtKey.Name = "txtKey";
            txtKey.Size = new Size(300, 22);
            txtKey.TabIndex = 9;
            // 
            // btnBuscarKey
            // 
            btnBuscarKey.Location = new Point(510, 140);
            btnBuscarKey.Name = "btnBuscarKey";
            btnBuscarKey.Size = new Size(60, 24);
            btnBuscarKey.TabIndex = 10;
            btnBuscarKey.Text = "...";
            btnBuscarKey.UseVisualStyleBackColor = true;
            btnBuscarKey.Click += new EventHandler(btnBuscarKey_Click);
            // 
            // lblClave
            // 
            lblClave.AutoSize = true;
            lblClave.Location = new Point(16, 176);
            lblClave.Name = "lblClave";
            lblClave.Text = "Contraseña";
            // 
            // txtClave
            // 
            txtClave.Location = new Point(200, 173);
            txtClave.Name = "txtClave";
            txtClave.PasswordChar = '*';
            txtClave.Size = new Size(300, 22);
            txtClave.TabIndex = 11;
            // 
            // lblRazon
            // 
            lblRazon.AutoSize = true;
            lblRazon.Location = new Point(16, 208);
            lblRazon.Name = "lblRazon";
            lblRazon.Text = "Razón";
            // 
            // txtRazon
            // 
            txtRazon.Location = new Point(200, 205);
            txtRazon.Name = "txtRazon";
            txtRazon.Size = new Size(300, 22);
            txtRazon.TabIndex = 12;
            // 
            // lblUbicacion
            // 
            lblUbicacion.AutoSize = true;
            lblUbicacion.Location = new Point(16, 240);
            lblUbicacion.Name = "lblUbicacion";
            lblUbicacion.Text = "Ubicación";
            // 
            // txtUbicacion
            // 
            txtUbicacion.Location = new Point(200, 237);
            txtUbicacion.Name = "txtUbicacion";
            txtUbicacion.Size = new Size(300, 22);
            txtUbicacion.TabIndex = 13;
            // 
            // chkTimeStamp
            // 
            chkTimeStamp.AutoSize = true;
            chkTimeStamp.Checked = true;
            chkTimeStamp.Location = new Point(200, 269);
            chkTimeStamp.Name = "chkTimeStamp";
            chkTimeStamp.TabIndex = 14;
            chkTimeStamp.Text = "Estampado de tiempo";
            // 
            // tabSolicitud
            // 
            tabSolicitud.Controls.Add(lblTipo);
            tabSolicitud.Controls.Add(cmbTipo);
            tabSolicitud.Controls.Add(lblFecha);
            tabSolicitud.Controls.Add(cmbFecha);
            tabSolicitud.Controls.Add(lblLlavePago);
            tabSolicitud.Controls.Add(txtLlavePago);
            tabSolicitud.Controls.Add(btnSolicitar);
            tabSolicitud.Location = new Point(4, 25);
            tabSolicitud.Name = "tabSolicitud";
            tabSolicitud.Padding = new Padding(3);
            tabSolicitud.Size = new Size(592, 301);
            tabSolicitud.TabIndex = 1;
            tabSolicitud.Text = "Solicitud de publicación";
            tabSolicitud.UseVisualStyleBackColor = true;
            // 
            // lblTipo
            // 
            lblTipo.AutoSize = true;
            lblTipo.Location = new Point(16, 24);
            lblTipo.Name = "lblTipo";
            lblTipo.Text = "Tipo de publicación";
            // 
            // cmbTipo
            // 
            cmbTipo.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbTipo.Items.AddRange(new object[] { "LICITACIONES", "AVISOS", "VACANTES" });
            cmbTipo.Location = new Point(200, 21);
            cmbTipo.Name = "cmbTipo";
            cmbTipo.Size = new Size(300, 24);
            cmbTipo.TabIndex = 0;
            cmbTipo.SelectedIndexChanged += new EventHandler(cmbTipo_SelectedIndexChanged);
            // 
            // lblFecha
            // 
            lblFecha.AutoSize = true;
            lblFecha.Location = new Point(16, 64);
            lblFecha.Name = "lblFecha";
            lblFecha.Text = "Fecha de publicación";
            // 
            // cmbFecha
            // 
            cmbFecha.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFecha.Location = new Point(200, 61);
            cmbFecha.Name = "cmbFecha";
            cmbFecha.Size = new Size(300, 24);
            cmbFecha.TabIndex = 1;
            // 
            // lblLlavePago
            // 
            lblLlavePago.AutoSize = true;
            lblLlavePago.Location = new Point(16, 104);
            lblLlavePago.Name = "lblLlavePago";
            lblLlavePago.Text = "Llave de pago";
            // 
            // txtLlavePago
            // 
            txtLlavePago.Location = new Point(200, 101);
            txtLlavePago.Name = "txtLlavePago";
            txtLlavePago.Size = new Size(300, 22);
            txtLlavePago.TabIndex = 2;
            // 
            // btnSolicitar
            // 
            btnSolicitar.Location = new Point(200, 144);
            btnSolicitar.Name = "btnSolicitar";
            btnSolicitar.Size = new Size(110, 36);
            btnSolicitar.TabIndex = 3;
            btnSolicitar.Text = "Solicitar";
            btnSolicitar.UseVisualStyleBackColor = true;
            btnSolicitar.Click += new EventHandler(btnSolicitar_Click);
            // 
            // btnFirmar
            // 
            btnFirmar.Location = new Point(12, 372);
            btnFirmar.Name = "btnFirmar";
            btnFirmar.Size = new Size(110, 36);
            btnFirmar.TabIndex = 2;
            btnFirmar.Text = "Firmar";
            btnFirmar.UseVisualStyleBackColor = true;
            btnFirmar.Click += new EventHandler(btnFirmar_Click);
            // 
            // btnDetener
            // 
            btnDetener.Location = new Point(132, 372);
            btnDetener.Name = "btnDetener";
            btnDetener.Size = new Size(110, 36);
            btnDetener.TabIndex = 3;
            btnDetener.Text = "Detener";
            btnDetener.UseVisualStyleBackColor = true;
            btnDetener.Click += new EventHandler(btnDetener_Click);
            // 
            // btnSalir
            // 
            btnSalir.Location = new Point(502, 372);
            btnSalir.Name = "btnSalir";
            btnSalir.Size = new Size(110, 36);
            btnSalir.TabIndex = 4;
            btnSalir.Text = "Salir";
            btnSalir.UseVisualStyleBackColor = true;
            btnSalir.Click += new EventHandler(btnSalir_Click);
            // 
            // stsPrincipal
            // 
            stsPrincipal.Items.AddRange(new ToolStripItem[] { tsbBitacora, tslMensaje, tspProgreso, tsmNoFirmados });
            stsPrincipal.Location = new Point(0, 418);
            stsPrincipal.Name = "stsPrincipal";
            stsPrincipal.Size = new Size(624, 22);
            stsPrincipal.TabIndex = 5;
            // 
            // tsbBitacora
            // 
            tsbBitacora.DropDownItems.AddRange(new ToolStripItem[] { tsmGuardar });
            tsbBitacora.Name = "tsbBitacora";
            tsbBitacora.ButtonClick += new EventHandler(tsbBitacora_ButtonClick);
            // 
            // tsmGuardar
            // 
            tsmGuardar.Name = "tsmGuardar";
            tsmGuardar.Text = "Guardar";
            tsmGuardar.Click += new EventHandler(tsmGuardar_Click);
            // 
            // tslMensaje
            // 
            tslMensaje.Name = "tslMensaje";
            // 
            // tspProgreso
            // 
            tspProgreso.Name = "tspProgreso";
            tspProgreso.Size = new Size(100, 16);
            // 
            // tsmNoFirmados
            // 
            tsmNoFirmados.Name = "tsmNoFirmados";
            tsmNoFirmados.Click += new EventHandler(tsmNoFirmados_Click);
            // 
            // ttpAyuda
            // 
            ttpAyuda.SetToolTip(btnBuscarDocs, ServiceCripto.Buscar);
            ttpAyuda.SetToolTip(btnBuscarOut, ServiceCripto.DirDestino);
            ttpAyuda.SetToolTip(btnBuscarCer, ServiceCripto.CerDigital);
            ttpAyuda.SetToolTip(btnBuscarKey, ServiceCripto.Llave);
            ttpAyuda.SetToolTip(txtClave, ServiceCripto.ClaveLlave);
            ttpAyuda.SetToolTip(btnFirmar, ServiceCripto.Firma);
            ttpAyuda.SetToolTip(btnDetener, ServiceCripto.DetenerFirma);
            // 
            // frmFirmaEle
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(624, 440);
            this.Controls.Add(tabPrincipal);
            this.Controls.Add(btnFirmar);
            this.Controls.Add(btnDetener);
            this.Controls.Add(btnSalir);
            this.Controls.Add(stsPrincipal);
            this.Controls.Add(mnuPrincipal);
            this.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.MainMenuStrip = mnuPrincipal;
            this.Name = "frmFirmaEle";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Firma Electrónica JALMETRO";
            this.FormClosed += new FormClosedEventHandler(frmFirmaEle_FormClosed);
            mnuPrincipal.ResumeLayout(false);
            mnuPrincipal.PerformLayout();
            tabFirma.ResumeLayout(false);
            tabFirma.PerformLayout();
            tabSolicitud.ResumeLayout(false);
            tabSolicitud.PerformLayout();
            tabPrincipal.ResumeLayout(false);
            stsPrincipal.ResumeLayout(false);
            stsPrincipal.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
