// Stand-in for Microsoft.Office.Interop.Word (Microsoft Word through COM), which is neither served
// nor runs here. It holds only the types and members that CryptoUtils.DocConvertidor calls, and
// hands the .doc to .docx conversion on to LibreOffice (soffice --headless --convert-to docx).
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat { wdFormatXMLDocument = 12 }
    public enum WdSaveOptions { wdSaveChanges = -1 }
    public enum WdOriginalFormat { wdWordDocument = 0 }

    public interface _Application
    {
        Documents Documents { get; }
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface _Document
    {
        void Convert();
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class Application : _Application
    {
        public bool Visible { get; set; }
        /// <summary>
        /// Version is fixed at "16.0" in this stub, whereas Word reports the version that is
        /// installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public Documents Documents { get; } = new Documents();
        /// <summary>
        /// Quit does nothing in this stub, while Word ends the application and can save its open
        /// documents.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Documents
    {
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string ruta = RutaLocal(FileName);
            if (!File.Exists(ruta))
            {
                throw new FileNotFoundException("No se encontró el documento", ruta);
            }
            return new Document(ruta);
        }

        internal static string RutaLocal(object ruta)
        {
            return Path.GetFullPath(ruta.ToString().Replace('\\', '/'));
        }
    }

    public class Document : _Document
    {
        private readonly string mRuta;

        public Document(string ruta)
        {
            mRuta = ruta;
        }

        /// <summary>
        /// Convert does nothing in this stub; Word converts the open document to the current file
        /// format.
        /// </summary>
        public void Convert() { }

        /// <summary>
        /// This stub ignores every argument except FileName and always writes .docx through
        /// LibreOffice, while Word honours FileFormat and the other save options.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            string destino = Documents.RutaLocal(FileName);
            string carpeta = Path.Combine(Path.GetTempPath(), "word-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            try
            {
                var inicio = new ProcessStartInfo("soffice",
                    string.Format("-env:UserInstallation=file://{0}/perfil --headless --convert-to docx --outdir \"{0}\" \"{1}\"", carpeta, mRuta))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var proceso = Process.Start(inicio))
                {
                    proceso.StandardOutput.ReadToEnd();
                    proceso.StandardError.ReadToEnd();
                    proceso.WaitForExit();
                }
                string convertido = Path.Combine(carpeta, Path.GetFileNameWithoutExtension(mRuta) + ".docx");
                if (!File.Exists(convertido))
                {
                    throw new IOException("LibreOffice no pudo convertir " + mRuta);
                }
                File.Copy(convertido, destino, true);
            }
            finally
            {
                Directory.Delete(carpeta, true);
            }
        }

        /// <summary>
        /// Close does nothing in this stub, while Word closes the document and can save its
        /// changes.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }
}
