/*
 * Converts a Word document to the Office Open XML format by driving Word through COM interop.
 * ConvertirDocx first starts a hidden Word instance in GetOfficeVersion only to read its version,
 * then starts another one to do the work. For Word 2007 it opens the file read-only, converts,
 * saves and quits, reporting failures as status strings; any other version result, including null,
 * goes through ConvertirDocumento, whose exceptions propagate. The nested BuscarOfficeConverter
 * separately looks for Wordconv.exe in the Office12 folder of the native and then the 32-bit
 * Program Files directory.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.Word;
using System.Reflection;
using System.IO;

namespace CryptoUtils
{
    public class DocConvertidor
    {
        /// <summary>
        /// Returns "convertido" on success; in the 2007 path a failure gives "Error Word 2007" when
        /// Word could still be quit and "Error Fatal de Word 2007" when quitting failed too.
        /// </summary>
        public string ConvertirDocx(string pathIn, string pathOut)
        {
            string validacion;
            // A null result (Word could not be started or queried) or any version other than 12.0
            // falls through to ConvertirDocumento.
            if (GetOfficeVersion() == "2007")
            {
                Microsoft.Office.Interop.Word.Application Word = new Microsoft.Office.Interop.Word.Application();
                try
                {
                    object oTrue = true;
                    object objformat = WdSaveFormat.wdFormatXMLDocument;
                    object ofileIN = pathIn;
                    object ofileOUT = pathOut;
                    object oMissing = System.Reflection.Missing.Value;
                    object oSaveChanges = WdSaveOptions.wdSaveChanges;
                    object orOriginalFormat = WdOriginalFormat.wdWordDocument;
                    Word.Visible = false;

                    // The third argument is ReadOnly, so the source file is opened read-only; the
                    // remaining arguments take Word defaults through Missing.Value.
                    var auxFile = Word.Documents.Open(ref ofileIN, ref oMissing, ref oTrue, ref oMissing,
                                                   ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                                                   ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                                                   ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                    // Convert upgrades the opened document to the current file format, and SaveAs
                    // then writes it as wdFormatXMLDocument to pathOut.
                    auxFile.Convert();
                    auxFile.SaveAs(ref ofileOUT, ref objformat, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    // The converted content has already been written to pathOut by SaveAs before
                    // the document is closed.
                    auxFile.Close(ref oSaveChanges, ref orOriginalFormat, ref oMissing);
                    object saveChanges = System.Reflection.Missing.Value;
                    object originalFormat = System.Reflection.Missing.Value;
                    object routingRecipients = System.Reflection.Missing.Value;
                    Word.Quit(ref saveChanges, ref originalFormat, ref routingRecipients);
                    validacion = "convertido";
                }
                catch
                {
                    // Quits Word so the hidden process started above is not left running after a
                    // failure at any step.
                    try
                    {
                        object saveChanges = System.Reflection.Missing.Value;
                        object originalFormat = System.Reflection.Missing.Value;
                        object routingRecipients = System.Reflection.Missing.Value;
                        Word.Quit(ref saveChanges, ref originalFormat, ref routingRecipients);
                        validacion = "Error Word 2007";
                    }
                    catch
                    {
                        validacion = "Error Fatal de Word 2007";
                    }
                }
            }
            else
            {
                validacion = this.ConvertirDocumento(pathIn, pathOut);
            }
            return validacion;
        }

        /// <summary>
        /// Check the installed Office Version
        /// </summary>
        /// <returns>95,97,2000,2002,2003,2007</returns>
        private string GetOfficeVersion()
        {
            Microsoft.Office.Interop.Word.Application Word;
            string version;
            object missing;
            object saveChanges;
            object originalFormat;
            string strVersion;

            try
            {
                Word = new Microsoft.Office.Interop.Word.Application();
                Word.Visible = false;
                // Version is a string such as "12.0"; the switch maps 7.0 through 12.0 to release
                // years, so "12.0" becomes "2007" and any other string becomes "Too Old!".
                strVersion = Word.Version;
                switch (strVersion)
                {
                    case "7.0":
                        version = "95";
                        break;
                    case "8.0":
                        version = "97";
                        break;
                    case "9.0":
                        version = "2000";
                        break;
                    case "10.0":
                        version = "2002";
                        break;
                    case "11.0":
                        version = "2003";
                        break;
                    case "12.0":
                        version = "2007";
                        break;
                    default:
                        version = "Too Old!";
                        break;
                }

                missing = System.Reflection.Missing.Value;
                saveChanges = System.Reflection.Missing.Value;
                originalFormat = System.Reflection.Missing.Value;
                // This instance exists only to read the version, so it is quit here; ConvertirDocx
                // starts its own instance afterwards.
                Word.Quit(ref saveChanges, ref originalFormat, ref missing);

                strVersion = version;
            }
            catch
            {
                // Any failure while starting or querying Word yields null, which ConvertirDocx
                // handles like a non-2007 version.
                strVersion = null;
            }

            return strVersion;
        }

        /// <summary>
        /// Convierte un documento word 
        /// </summary>
        /// <param name="fileIn">ruta documento</param>
        /// <param name="fileOut">ruta donde guardar documento</param>
        /// <returns>convertido</returns>
        private string ConvertirDocumento(string fileIn, string fileOut)
        {
            Microsoft.Office.Interop.Word._Application oWord;
            Microsoft.Office.Interop.Word._Document oDoc;
            oWord = new Microsoft.Office.Interop.Word.Application();

            object format = WdSaveFormat.wdFormatXMLDocument;
            // The source path is made absolute with FileInfo.FullName before Word receives it; the
            // target path is passed as given.
            object sourcePath = new System.IO.FileInfo(fileIn).FullName;
            object targetPath = fileOut;
            object missing = System.Type.Missing;

            try
            {
                oDoc = oWord.Documents.Open(ref sourcePath,
                                ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing, ref missing,
                              ref missing, ref missing, ref missing, ref missing,
                              ref missing, ref missing, ref missing);
                // Failures of Convert are ignored, so the document is still saved in whatever
                // format it was opened in.
                try
                {
                    oDoc.Convert();
                }
                catch
                {

                }
                oDoc.SaveAs(ref targetPath, ref format, ref missing, ref missing,
                  ref missing, ref missing, ref missing, ref missing,
                  ref missing, ref missing, ref missing, ref missing,
                  ref missing, ref missing, ref missing, ref missing);


                oDoc.Close(ref missing, ref missing, ref missing);
                oDoc = null;
            }
            finally
            {
                // Word se cierra aunque Open o SaveAs fallen
                oWord.Quit(ref missing, ref missing, ref missing);
                oWord = null;
            }

            // Reached only when Open, SaveAs and Close succeed; their exceptions reach the caller
            // after the finally block has quit Word.
            return "convertido";
        }

        /// <summary>
        /// Clase Busca el Converter de office
        /// </summary>
        public class BuscarOfficeConverter
        {
            /// <summary>
            /// este metodo encuentra el parche en x64 ,x 32
            /// </summary>
            /// <returns>ruta donde esta el parche, mensaje de error , nulo</returns>
            public string EncontrarParche()
            {
                // The 64-bit lookup wins whenever it returns non-null, including the "Falta
                // instalar el parche" message when its folder exists without Wordconv.exe; the
                // 32-bit folder is searched only when the first lookup threw.
                string encontrado = this.Encontrar64();
                string validacion;
                if (encontrado == null)
                {
                    string encontrado2 = this.Encontrar32();
                    if (encontrado2 == null)
                    {
                        // null means both folder searches threw, for example because neither
                        // Office12 folder exists.
                        return null;
                    }
                    validacion = (encontrado2 == "Falta instalar el parche") ? "Falta instalar el parche" : encontrado2;
                }
                else
                {
                    validacion = (encontrado == "Falta instalar el parche") ? "Falta instalar el parche" : encontrado;
                }
                return validacion;
            }

            /// <summary>
            /// Metodo encuentra el parcher en x64
            /// </summary>
            /// <returns>ruta donde esta el parche, mensaje de error , nulo</returns>
            private string Encontrar64()
            {
                // SpecialFolder.ProgramFiles is the Program Files folder matching the process
                // bitness, so in a 32-bit process on 64-bit Windows it resolves to the x86 folder.
                string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string path = null;
                try
                {
                    // Only the Office12 folder itself is searched; if it is missing the call
                    // throws, path stays null, and the caller gets null rather than the
                    // missing-patch message.
                    string[] encontrados = Directory.GetFiles(programFilesFolder + "\\Microsoft Office\\Office12\\", "Wordconv.exe", SearchOption.TopDirectoryOnly);
                    if (encontrados.Length == 0)
                    {
                        path = "Falta instalar el parche";
                    }
                    else if (encontrados.Length >= 1)
                    {
                        // The search uses a fixed file name in a single folder, so at most one
                        // match exists and the first entry is its full path.
                        path = encontrados[0];
                    }
                    return path;
                }
                catch
                {
                    return path;
                }
            }

            /// <summary>
            /// Metodo encuentra el parcher en x 32
            /// </summary>
            /// <returns>ruta donde esta el parche, mensaje de error , nulo</returns>
            private string Encontrar32()
            {
                // Same search against the 32-bit Program Files folder, with the same null, message
                // or path results.
                string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                string path = null;
                try
                {
                    string[] encontrados = Directory.GetFiles(programFilesFolder + "\\Microsoft Office\\Office12\\", "Wordconv.exe", SearchOption.TopDirectoryOnly);
                    if (encontrados.Length == 0)
                    {
                        path = "Falta instalar el parche";
                    }
                    else if (encontrados.Length >= 1)
                    {
                        path = encontrados[0];
                    }
                    return path;
                }
                catch
                {
                    return path;
                }
            }
        }

    }

}
