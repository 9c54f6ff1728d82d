using System;
using System.Windows.Forms;

namespace WaClienteJALMETRO
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada: abre la ventana de acceso
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ValidacionPagos.frmLogin());
        }
    }
}
