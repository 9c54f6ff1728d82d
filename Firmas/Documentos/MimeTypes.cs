using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Firmas.Documentos
{
    /// <summary>
    /// Decide el tipo de un documento por su propio contenido y no por su extensión.
    /// </summary>
    public class MimeTypes
    {
        #region Declaracion de campos
        /// <summary>
        /// Encabezado de un documento compuesto OLE (.doc)
        /// </summary>
        protected static readonly byte[] EncabezadoOle = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        /// <summary>
        /// Encabezado de un documento pdf
        /// </summary>
        protected static readonly byte[] EncabezadoPdf = Encoding.ASCII.GetBytes("%PDF");
        #endregion

        #region Metodos
        /// <summary>
        /// Indica si el archivo es un pdf
        /// </summary>
        public static bool IsPdf(string ruta)
        {
            return IniciaCon(ruta, EncabezadoPdf);
        }

        /// <summary>
        /// Indica si el archivo es un documento word (.docx o .doc)
        /// </summary>
        public static bool IsWord(string ruta)
        {
            if (IniciaCon(ruta, EncabezadoOle))
            {
                return true;
            }
            try
            {
                using (ZipArchive paquete = ZipFile.OpenRead(ruta))
                {
                    return paquete.GetEntry("word/document.xml") != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compara los primeros bytes del archivo con el encabezado dado
        /// </summary>
        protected static bool IniciaCon(string ruta, byte[] encabezado)
        {
            if (!File.Exists(ruta))
            {
                return false;
            }
            byte[] inicio = new byte[encabezado.Length];
            using (FileStream fs = new FileStream(ruta, FileMode.Open, FileAccess.Read))
            {
                if (fs.Read(inicio, 0, inicio.Length) < inicio.Length)
                {
                    return false;
                }
            }
            return inicio.SequenceEqual(encabezado);
        }
        #endregion
    }
}
