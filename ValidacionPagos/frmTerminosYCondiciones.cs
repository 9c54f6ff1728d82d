/*
 * Shows the terms for the current publication request and, once they are accepted, reports the
 * acceptance to the service and saves the returned PDF. Folio and type are read from the static
 * clsGlobalPublicacion: Load picks the HTML from the type. The accept button asks for a folder,
 * sends a PUT, writes the decoded PDF as the folio name with .pdf, clears the shared state and
 * opens frmFirmaEle. Cancel closes the form and opens frmFirmaEle at once, while accept does so
 * only after the file is written.
 */
using Entidades;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WaClienteJALMETRO;

namespace ValidacionPagos
{
    public class frmTerminosYCondiciones : Form
    {
        private System.ComponentModel.IContainer components;
        private Panel pnlTerminos;
        private WebBrowser webBrowserTerminos;
        private Button btnTerminosAcept;
        private Button btnTerminosCancel;
        private FolderBrowserDialog folderBrowserDialog1;

        public frmTerminosYCondiciones()
        {
            InitializeComponent();
            
        }


        /// <summary>
        /// Nothing is loaded when folio is empty. LICITACIONES and AVISOS share one text and
        /// VACANTES has its own; any other type leaves the browser blank.
        /// </summary>
        private void frmTerminosYCondiciones_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(clsGlobalPublicacion.folio))
            {
                TerminosHTML terminosHTML = new TerminosHTML();
                
                if (clsGlobalPublicacion.tipoPublicacion == "LICITACIONES" || clsGlobalPublicacion.tipoPublicacion == "AVISOS")
                {
                    webBrowserTerminos.DocumentText = terminosHTML.obtieneHTMLlicitaciones();

                }
                if (clsGlobalPublicacion.tipoPublicacion == "VACANTES")
                {
                    webBrowserTerminos.DocumentText = terminosHTML.obtieneHTMLVacantes();

                }


            }
        }

        /// <summary>
        /// The folder is chosen before the service call, so a cancelled dialog or a refused
        /// overwrite returns with nothing sent. After the call, code 500 and a null result show
        /// messages; any other code, or 200 without a PDF, leaves the form open with no message.
        /// </summary>
        private void btnTerminosAcept_Click(object sender, EventArgs e)
        {            
            string rutaPdf = rutaPdfSol();
            if (rutaPdf != "")
            {                
                var client = new RestClient(clsGlobalUrls.serviceAceptaPublicacion);
                var request = new RestRequest();
                request.Method = Method.PUT;                
                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Accept", "*/*");
                request.AddBody(new { folioPublicacion = clsGlobalPublicacion.folio, tipoPublicacion = clsGlobalPublicacion.tipoPublicacion });
                 
                clsAceptaPublicacion response = null;
                IRestResponse responseP = client.Execute(request);
                try
                {
                     response = JsonConvert.DeserializeObject<clsAceptaPublicacion>(responseP.Content);
                    
                }
                catch
                {
                    MessageBox.Show("Servicios no dispopnibles", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (response != null)
                {
                    if (response.messageCode == 200)
                    {
                        if(!string.IsNullOrEmpty(response.pdf))
                        {
                            // The PDF arrives as Base64 text. The target folder is created if
                            // missing, and FileMode.Create overwrites an existing file, which
                            // rutaPdfSol has already confirmed with the user.
                            byte[] bytesPDF = Convert.FromBase64String(response.pdf);
                            string nombreDirpdf = Path.GetDirectoryName(rutaPdf);
                            if (!Directory.Exists(nombreDirpdf))
                            {
                                Directory.CreateDirectory(nombreDirpdf);
                            }

                            using (FileStream stream = new FileStream(rutaPdf, FileMode.Create))
                            {
                                BinaryWriter writer = new BinaryWriter(stream);
                                writer.Write(bytesPDF, 0, bytesPDF.Length);
                                writer.Close();
                            }

                            if (System.IO.File.Exists(rutaPdf))
                            {
                                MessageBox.Show("¡Su Pdf de solicitud se creó exitosamente! "+
                                    "\n Ruta de archivo: "+ nombreDirpdf+
                                    " \n Para terminar el proceso debera firmar su documento en la pestaña Firma JALMETRO y SOL de esta aplicación", "Mensaje", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                // The shared state is cleared only after the file is confirmed on
                                // disk and before the next form is opened, so frmFirmaEle is
                                // created with no folio pending.
                                SolicitudPublicacion.inicializaVariablesGlobales();
                                Close();

                                frmFirmaEle frmhome = new frmFirmaEle();
                                frmhome.Show();
                            }
                        }
                    }
                    if (response.messageCode == 500)
                    {
                        MessageBox.Show("No se pudo procesar su solicitud, esto puede deberse a que ya ha sido procesada anteriormente", "Mensaje", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("No se puede conectar con el servidor", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnTerminosCancel_Click(object sender, EventArgs e)
        {
            Close();
            frmFirmaEle frmhome = new frmFirmaEle();
            frmhome.Show();
        }
        /// <summary>
        /// Returns the full PDF path, or an empty string when no folder was chosen or the user
        /// declined to overwrite. A folder D and folio F give D\F.pdf; an existing file at that
        /// path triggers a Yes/No prompt.
        /// </summary>
        private string rutaPdfSol()
        {
            string rutaPdf = "";
            string nombreDir = InitializeFolderBrowserFileDialog();
            
            if (nombreDir != "")
            {
                rutaPdf = nombreDir + "\\" + clsGlobalPublicacion.folio + ".pdf";
                if (System.IO.File.Exists(rutaPdf))
                {
                    DialogResult result = MessageBox.Show("La carpeta de destino ya contiene un archivo pdf con el nombre "+ clsGlobalPublicacion.folio + "\n ¿Desea continuar y reemplazar el archivo?", "Mensaje", MessageBoxButtons.YesNo);

                    if (result == DialogResult.Yes)
                    {
                        return rutaPdf;
                    }

                    if (result == DialogResult.No)
                    {
                        return "";
                    }
                }
                else
                {
                    return rutaPdf;
                }
            }
            // Reached when no folder was chosen, returning the initial empty string.
            return rutaPdf;
           
        }
        /// <summary>
        /// SelectedPath is reset first so that cancelling the dialog returns an empty string
        /// instead of the previous choice; the dialog result itself is not checked.
        /// </summary>
        private string InitializeFolderBrowserFileDialog()
        {
            folderBrowserDialog1.SelectedPath = "";
            folderBrowserDialog1.Description = "Seleccione la ruta para guardar el archivo Pdf de la solicitud";
            folderBrowserDialog1.ShowDialog();

            return folderBrowserDialog1.SelectedPath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: with no control box the title bar has no close button, leaving the two
        /// buttons as the visible way to leave the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTerminosYCondiciones));
            pnlTerminos = new Panel();
            webBrowserTerminos = new WebBrowser();
            btnTerminosAcept = new Button();
            btnTerminosCancel = new Button();
            folderBrowserDialog1 = new FolderBrowserDialog();
            pnlTerminos.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTerminos
            // 
            pnlTerminos.Controls.Add(webBrowserTerminos);
            pnlTerminos.Location = new Point(31, 12);
            pnlTerminos.Name = "pnlTerminos";
            pnlTerminos.Size = new Size(749, 445);
            pnlTerminos.TabIndex = 0;
            // 
            // webBrowserTerminos
            // 
            webBrowserTerminos.Dock = DockStyle.Fill;
            webBrowserTerminos.Location = new Point(0, 0);
            webBrowserTerminos.MinimumSize = new Size(20, 20);
            webBrowserTerminos.Name = "webBrowserTerminos";
            webBrowserTerminos.Size = new Size(749, 445);
            webBrowserTerminos.TabIndex = 0;
            // 
            // btnTerminosAcept
            // 
            btnTerminosAcept.Location = new Point(522, 487);
            btnTerminosAcept.Name = "btnTerminosAcept";
            btnTerminosAcept.Size = new Size(110, 36);
            btnTerminosAcept.TabIndex = 1;
            btnTerminosAcept.Text = "Aceptar Terminos Y Condiciones";
            btnTerminosAcept.UseVisualStyleBackColor = true;
            btnTerminosAcept.Click += new EventHandler(btnTerminosAcept_Click);
            // 
            // btnTerminosCancel
            // 
            btnTerminosCancel.Location = new Point(170, 487);
            btnTerminosCancel.Name = "btnTerminosCancel";
            btnTerminosCancel.Size = new Size(110, 36);
            btnTerminosCancel.TabIndex = 2;
            btnTerminosCancel.Text = "Cancelar";
            btnTerminosCancel.UseVisualStyleBackColor = true;
            btnTerminosCancel.Click += new EventHandler(btnTerminosCancel_Click);
            // 
            // frmTerminosYCondiciones
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(792, 535);
            this.ControlBox = false;
            this.Controls.Add(btnTerminosCancel);
            this.Controls.Add(btnTerminosAcept);
            this.Controls.Add(pnlTerminos);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTerminosYCondiciones";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Terminos y Condiciones";
            this.Load += new EventHandler(frmTerminosYCondiciones_Load);
            pnlTerminos.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
