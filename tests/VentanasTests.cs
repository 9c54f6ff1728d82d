using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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
        /// Cierra con la respuesta dada los cuadros de mensaje abiertos y anota su título
        /// </summary>
        public static System.Windows.Forms.Timer CierraDialogos(List<string> titulos, DialogResult respuesta)
        {
            var reloj = new System.Windows.Forms.Timer { Interval = 200 };
            reloj.Tick += (s, e) =>
            {
                foreach (Form dialogo in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    lock (titulos) titulos.Add(dialogo.Text);
                    dialogo.BeginInvoke(new Action(() => dialogo.DialogResult = respuesta));
                }
            };
            reloj.Start();
            return reloj;
        }

        public static void Espera(Func<bool> condicion)
        {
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
            return (T)forma.Controls.Find(nombre, true).Single();
        }

        [Fact]
        public void IngresarSinAutenticacionAbreLaVentanaQueFirmaUnJalmetro()
        {
            var titulos = new List<string>();
            using (CierraDialogos(titulos, DialogResult.Yes))
            {
                var login = new frmLogin();
                login.Show();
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
                Espera(() => File.Exists(salida) && Control<Button>(ventana, "btnFirmar").Enabled && titulos.Contains("Firma"));

                Assert.Equal(new[] { "Resultado", "Firma" }, titulos);
                ventana.Dispose();
                login.Dispose();
            }
        }
    }
}
