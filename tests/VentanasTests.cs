/*
 * Drives the WinForms windows directly on the test thread, filling text boxes and clicking buttons
 * found by control name. Meanwhile a timer from CierraDialogos answers message boxes and folder
 * dialogs and records their texts. Espera pumps messages until a delayed result appears. Each test
 * then checks the recorded messages, the static user and publication globals, and the files
 * written. Forms are disposed at the end so later Application.OpenForms lookups find only their
 * own windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Entidades;
using iTextSharp.text.pdf;
using ServidorSimulado;
using ValidacionPagos;
using WaClienteJALMETRO;
using Xunit;

namespace Security.Tests
{
    [Collection("Firma")]
    public class VentanasTests
    {
        /// <summary>
        /// Cierra los cuadros de mensaje abiertos respondiendo Sí (o Aceptar) y anota su texto; al
        /// diálogo de carpetas le elige la carpeta dada
        /// </summary>
        public static System.Windows.Forms.Timer CierraDialogos(List<string> mensajes, string carpeta = null)
        {
            // A WinForms timer ticks on the UI thread, including inside a modal dialog's message
            // loop. That lets it answer a message box that a synchronous PerformClick is still
            // waiting on.
            var reloj = new System.Windows.Forms.Timer { Interval = 200 };
            reloj.Tick += (s, e) =>
            {
                // Dialogs are recognised by their runtime type name. ToList takes a copy because
                // answering them changes Application.OpenForms.
                foreach (Form dialogo in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" || f.GetType().Name == "DialogForm").ToList())
                {
                    // Reads a private instance field by reflection: "owner" on a DialogForm,
                    // checked below for a FolderBrowserDialog, or the message text on a
                    // MessageBoxForm.
                    var campo = dialogo.GetType().GetField(dialogo.GetType().Name == "DialogForm" ? "owner" : "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    var carpetas = campo.GetValue(dialogo) as FolderBrowserDialog;
                    if (carpetas != null) carpetas.SelectedPath = carpeta;
                    else lock (mensajes) mensajes.Add((string)campo.GetValue(dialogo));
                    // BeginInvoke sets the result after this tick returns. A folder dialog gets OK
                    // with the path set above; a message box gets Yes.
                    dialogo.BeginInvoke(new Action(() => dialogo.DialogResult = carpetas != null ? DialogResult.OK : DialogResult.Yes));
                }
            };
            reloj.Start();
            // The timer is returned so the caller disposes it in a using block, which stops the
            // ticks.
            return reloj;
        }

        public static void Espera(Func<bool> condicion)
        {
            // Polls for up to two minutes, pumping messages with DoEvents so the timer and the
            // window's own updates keep running. The final assert fails the test if the condition
            // never held.
            DateTime limite = DateTime.Now.AddMinutes(2);
            while (!condicion() && DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condicion());
        }

        public static T Control<T>(Form forma, string nombre) where T : Control
        {
            // Find searches nested containers. Single throws unless exactly one control has that
            // name, and the cast throws if the control is of a different type.
            return (T)forma.Controls.Find(nombre, true).Single();
        }

        [Fact]
        public void IngresarSinAutenticacionAbreLaVentanaQueFirmaUnJalmetro()
        {
            var mensajes = new List<string>();
            using (CierraDialogos(mensajes))
            {
                var login = new frmLogin();
                login.Show();
                // Cancel skips authentication: the login hides, and exactly one signing window
                // must now be open.
                Control<Button>(login, "btnCancelar").PerformClick();
                frmFirmaEle ventana = Application.OpenForms.OfType<frmFirmaEle>().Single();
                Assert.False(login.Visible);

                string carpeta = Comun.CarpetaNueva();
                string salida = Path.Combine(carpeta, "aviso.jalmetro");
                Control<TextBox>(ventana, "txtDocs").Text = ClientesTests.CreaPdf(carpeta, "aviso.pdf");
                Control<TextBox>(ventana, "txtOut").Text = salida;
                Control<TextBox>(ventana, "txtCer").Text = Comun.Pki.Ruta("vigente.cer");
                Control<TextBox>(ventana, "txtKey").Text = Comun.Pki.Ruta("vigente.key");
                Control<TextBox>(ventana, "txtClave").Text = Pki.ClaveMuestra;
                Control<Button>(ventana, "btnFirmar").PerformClick();
                // Signing finishes later, so the wait needs the output file, the re-enabled button
                // and both messages. The timer answers Yes to signing another document.
                Espera(() => File.Exists(salida) && Control<Button>(ventana, "btnFirmar").Enabled && mensajes.Count == 2);

                Assert.Equal(new[] { "Operación terminada satisfactoriamente", "¿Desea firmar otro documento?" }, mensajes);
                // These forms are not in a using block, so both are disposed by hand.
                ventana.Dispose();
                login.Dispose();
            }
        }
    
        [Fact]
        public void LoginConUsuarioDelServicioLlenaElUsuarioYAbreLaVentana()
        {
            var mensajes = new List<string>();
            using (CierraDialogos(mensajes))
            {
                var login = new frmLogin();
                login.Show();
                Control<TextBox>(login, "txtUsuario").Text = "capturista";
                Control<TextBox>(login, "txtContraseña").Text = "otra";
                Control<Button>(login, "btnLoginAceptar").PerformClick();
                // A wrong password records only this message and leaves the login open for a
                // second try.
                Assert.Equal(new[] { "Credenciales Incorrectas" }, mensajes);

                Control<TextBox>(login, "txtContraseña").Text = "Jalmetro2026";
                Control<Button>(login, "btnLoginAceptar").PerformClick();
                Assert.Equal("capturista@publicaciones.example", clsGlobalUsuario.email);
                Assert.Equal(7, clsGlobalUsuario.idUsuario);
                Assert.Equal(2, clsGlobalUsuario.listRolesTareas.Count);
                Assert.False(login.Visible);
                // ToList takes a copy because disposing a form removes it from
                // Application.OpenForms.
                foreach (Form forma in Application.OpenForms.Cast<Form>().ToList()) forma.Dispose();
            }
        }

        [Fact]
        public void SolicitudDePublicacionYAceptacionEscribenElPdf()
        {
            var mensajes = new List<string>();
            string carpeta = Comun.CarpetaNueva();
            using (CierraDialogos(mensajes, carpeta))
            {
                var ventana = new frmFirmaEle();
                ventana.Show();
                Control<TabControl>(ventana, "tabPrincipal").SelectedIndex = 1;
                Control<ComboBox>(ventana, "cmbTipo").SelectedItem = "AVISOS";
                // Choosing AVISOS fills the date combo, whose text must be the earliest allowed
                // aviso date formatted as yyyy-MM-dd.
                Assert.Equal(SolicitudPublicacion.diasParaAvisos().Min().ToString("yyyy-MM-dd"), Control<ComboBox>(ventana, "cmbFecha").Text);
                Control<TextBox>(ventana, "txtLlavePago").Text = "LP-2026-0002";
                Control<Button>(ventana, "btnSolicitar").PerformClick();
                string folio = clsGlobalPublicacion.folio;
                Assert.StartsWith("SOL-", folio);
                Assert.Equal("AVISOS", clsGlobalPublicacion.tipoPublicacion);
                // Each public static property of clsGlobalPublicacion is read as a string and must
                // be non-empty. The property name is used as the failure message.
                Assert.All(typeof(clsGlobalPublicacion).GetProperties(), p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
                Assert.False(ventana.Visible);

                ventana.Show();
                // A second request with the same payment key is refused, and its notice is the
                // only message recorded so far.
                Control<Button>(ventana, "btnSolicitar").PerformClick();
                Assert.Equal(new[] { "La llave de pago ya fue utilizada" }, mensajes);

                // Accepting the terms form opened by the first request writes folio.pdf into the
                // folder the timer picks in the folder dialog, then clears the folio.
                Control<Button>(Application.OpenForms.OfType<frmTerminosYCondiciones>().Single(), "btnTerminosAcept").PerformClick();
                string pdf = Path.Combine(carpeta, folio + ".pdf");
                Assert.Contains(folio, new PdfReader(pdf).Info["Title"]);
                Assert.StartsWith("¡Su Pdf de solicitud se creó exitosamente!", mensajes.Last());
                Assert.Null(clsGlobalPublicacion.folio);

                clsGlobalPublicacion.folio = folio;
                clsGlobalPublicacion.tipoPublicacion = "AVISOS";
                var terminos = new frmTerminosYCondiciones();
                terminos.Show();
                Control<Button>(terminos, "btnTerminosAcept").PerformClick();
                // Accepting again for the same folio into the same folder gives the existing-file
                // notice, followed by the failure notice.
                Assert.StartsWith("La carpeta de destino ya contiene", mensajes[mensajes.Count - 2]);
                Assert.StartsWith("No se pudo procesar su solicitud", mensajes.Last());
                foreach (Form forma in Application.OpenForms.Cast<Form>().ToList()) forma.Dispose();
            }
        }
    
        [Fact]
        public void MenuAbreElVisorYMuestraLaVersion()
        {
            var mensajes = new List<string>();
            // Comun.Explorador gives a file path. The test waits for that file to appear after the
            // visor item is clicked, then reads the address from it.
            string abiertos = Comun.Explorador();
            using (CierraDialogos(mensajes))
            using (var ventana = new frmFirmaEle())
            {
                ventana.Show();
                var menu = (ToolStripMenuItem)ventana.MainMenuStrip.Items[0];
                // Items are looked up by name inside the first top-level menu.
                menu.DropDownItems["mnuVersion"].PerformClick();
                Assert.Equal(new[] { "Versión 0.1" }, mensajes);
                menu.DropDownItems["mnuVisor"].PerformClick();
                Espera(() => File.Exists(abiertos));
                Assert.Equal("http://diariooficial.gob.mx/entrega_publicacion_verifJALMETRO.php", File.ReadAllText(abiertos).Trim());
            }
        }
    }
}
