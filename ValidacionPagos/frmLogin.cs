/*
 * Login window: it sends the user name and the MD5 digest of the password to the login service,
 * and on success copies the returned user data into the static clsGlobalUsuario before opening
 * frmFirmaEle. The second button opens frmFirmaEle without calling the service, so this form
 * leaves clsGlobalUsuario unfilled on that path. On both paths the form is hidden, not closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;
using Entidades;
using WaClienteJALMETRO;
namespace ValidacionPagos
{
    public class frmLogin : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox txtUsuario;
        private TextBox txtContraseña;
        private Label lblUsuario;
        private Label lblContraseña;
        private Button btnLoginAceptar;
        private Button btnCancelar;

        public frmLogin()
        {
            InitializeComponent();
        }
        private void frmLogin_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The request runs synchronously on the UI thread. A body that does not parse reports
        /// unavailable services, a null result reports no connection, code 401 reports wrong
        /// credentials, and any other code besides 200 returns with no message.
        /// </summary>
        private void btnLoginAceptar_Click(object sender, EventArgs e)
        {
            SolicitudPublicacion sp = new SolicitudPublicacion();
            string cont = sp.encriptaMD5(txtContraseña.Text);

            var clientec = new RestClient(clsGlobalUrls.serviceLogin);
            var requestL = new RestRequest(Method.POST);
            requestL.RequestFormat = DataFormat.Json;
            requestL.AddBody(new { user = txtUsuario.Text, password = cont});
            clsLoginResponse login = null;
            IRestResponse responseL = clientec.Execute(requestL);
            try
            {
                login = JsonConvert.DeserializeObject<clsLoginResponse>(responseL.Content);
            }
            catch
            {
                MessageBox.Show("Servicios no dispopnibles", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (login != null)
            {
                if (login.messageCode == 200)
                {
                    // Only code 200 fills the shared user state, and it does so before frmFirmaEle
                    // is created.
                    clsGlobalUsuario.email = login.usuario.email;
                    clsGlobalUsuario.idUsuario = login.usuario.idUsuario;
                    clsGlobalUsuario.codEstatus = login.usuario.codEstatus;
                    clsGlobalUsuario.intentos = login.usuario.intentos;
                    clsGlobalUsuario.listRolesTareas = login.usuario.listRolesTareas;
                    clsGlobalUsuario.permisoAdm = login.usuario.permisoAdm;
                    frmFirmaEle frmhome = new frmFirmaEle();
                    frmhome.Show();
                    this.Hide();
                    return;
                }
                else
                {
                    if (login.messageCode == 401)
                    {
                        MessageBox.Show("Credenciales Incorrectas", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    return;
                }
            }
            MessageBox.Show("No se puede conectar con el servidor", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        /// <summary>
        /// This handler, labelled Ingresar sin Autenticación, opens the main form without logging
        /// in.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            frmFirmaEle frmhome = new frmFirmaEle();
            frmhome.Show();
            this.Hide();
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
        /// Designer layout: the password box masks input with asterisks, and both buttons and Load
        /// are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLogin));
            txtUsuario = new TextBox();
            txtContraseña = new TextBox();
            lblUsuario = new Label();
            lblContraseña = new Label();
            btnLoginAceptar = new Button();
            btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // txtUsuario
            // 
            txtUsuario.Location = new Point(26, 35);
            txtUsuario.Margin = new Padding(4, 4, 4, 4);
            txtUsuario.Name = "txtUsuario";
            txtUsuario.Size = new Size(283, 22);
            txtUsuario.TabIndex = 0;
            // 
            // txtContraseña
            // 
            txtContraseña.Location = new Point(26, 112);
            txtContraseña.Margin = new Padding(4, 4, 4, 4);
            txtContraseña.Name = "txtContraseña";
            txtContraseña.PasswordChar = '*';
            txtContraseña.Size = new Size(283, 22);
            txtContraseña.TabIndex = 1;
            // 
            // lblUsuario
            // 
            lblUsuario.AutoSize = true;
            lblUsuario.Location = new Point(22, 15);
            lblUsuario.Margin = new Padding(4, 0, 4, 0);
            lblUsuario.Name = "lblUsuario";
            lblUsuario.Size = new Size(56, 16);
            lblUsuario.TabIndex = 2;
            lblUsuario.Text = "Usuario";
            // 
            // lblContraseña
            // 
            lblContraseña.AutoSize = true;
            lblContraseña.Location = new Point(22, 93);
            lblContraseña.Margin = new Padding(4, 0, 4, 0);
            lblContraseña.Name = "lblContraseña";
            lblContraseña.Size = new Size(80, 16);
            lblContraseña.TabIndex = 3;
            lblContraseña.Text = "Contraseña";
            // 
            // btnLoginAceptar
            // 
            btnLoginAceptar.Location = new Point(26, 165);
            btnLoginAceptar.Margin = new Padding(4, 4, 4, 4);
            btnLoginAceptar.Name = "btnLoginAceptar";
            btnLoginAceptar.Size = new Size(113, 46);
            btnLoginAceptar.TabIndex = 4;
            btnLoginAceptar.Text = "Aceptar";
            btnLoginAceptar.UseVisualStyleBackColor = true;
            btnLoginAceptar.Click += new EventHandler(btnLoginAceptar_Click);
            // 
            // btnCancelar
            // 
            btnCancelar.Location = new Point(196, 165);
            btnCancelar.Margin = new Padding(4, 4, 4, 4);
            btnCancelar.Name = "btnCancelar";
            btnCancelar.Size = new Size(113, 46);
            btnCancelar.TabIndex = 5;
            btnCancelar.Text = "Ingresar sin Autenticación";
            btnCancelar.UseVisualStyleBackColor = true;
            btnCancelar.Click += new EventHandler(btnCancelar_Click);
            // 
            // frmLogin
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(338, 227);
            this.Controls.Add(btnCancelar);
            this.Controls.Add(btnLoginAceptar);
            this.Controls.Add(lblContraseña);
            this.Controls.Add(lblUsuario);
            this.Controls.Add(txtContraseña);
            this.Controls.Add(txtUsuario);
            this.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "frmLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.Load += new EventHandler(frmLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
