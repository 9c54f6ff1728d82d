/*
 * Packs the signature files of a folder into one archive. GeneraZipJalmetro moves the .docx, .pdf,
 * .res, .tsa and .cer files into a dated subfolder. BuildZip then zips that subfolder next to the
 * originals, deletes the subfolder, and can replace the zip with an encrypted text file. Problems
 * are collected as text in the Error field, and an empty string means none was recorded.
 */
using System;
using System.IO;
using System.IO.Compression;
using CryptoUtils;

namespace Tools
{
    public class GeneraZip
    {
        /// <summary>
        /// These are search patterns for Directory.GetFiles, while JALMETRO and ZIP are extensions
        /// swapped inside file names.
        /// </summary>
        protected const string DOCX = "*.docx";
        protected const string PDF = "*.pdf";
        protected const string JALMETRO = ".jalmetro";
        protected const string ZIP = ".zip";
        protected const string RES = "*.res";
        protected const string TSA = "*.tsa";
        protected const string CER = "*.cer";

        protected string Error;

        public GeneraZip()
        {
            Error = String.Empty;
        }

        /// <summary>
        /// Mueve los archivos dados a rutaDestino
        /// </summary>
        protected void MoveFiles(string[] files, string rutaDestino)
        {
            // A missing file is recorded in Error and skipped, so the remaining files are still
            // moved. Each moved file keeps its name under rutaDestino.
            if (files.Length != 0)
            {
                for (int counter = 0; counter < files.Length; counter++)
                {
                    if (!File.Exists(files[counter]))
                    {
                        Error = Error + "Error: generaZip : El archivo : " + files[counter] + "No existe.";
                    }
                    else
                    {
                        File.Move(files[counter], rutaDestino + "\\" + Path.GetFileName(files[counter]));
                    }
                }
            }
        }

        /// <summary>
        /// Crea el Zip y borra la carperta temporal de archivos
        /// </summary>
        public void BuildZip(string strPath, string strNomDes, string strrutaZip, bool bEncripta, byte[] llaveEncriptaZip)
        {
            // The archive is strNomDes with ".jalmetro" replaced by ".zip", so "lote.jalmetro"
            // gives "lote.zip" in strPath. Any existing archive is deleted first because
            // ZipFile.CreateFromDirectory throws when the destination exists.
            if (File.Exists(strPath + "\\" + Path.GetFileName(strNomDes.Replace(JALMETRO, ZIP))))
            {
                File.Delete(strPath + "\\" + Path.GetFileName(strNomDes.Replace(JALMETRO, ZIP)));
            }

            ZipFile.CreateFromDirectory(strrutaZip, strPath + "\\" + Path.GetFileName(strNomDes.Replace(JALMETRO, ZIP)));

            // The recursive delete removes the subfolder, so the moved files then exist only
            // inside the zip.
            Directory.Delete(strrutaZip,true);

            if (bEncripta)
            {
                byte[] bytesZip = LeerArchivos(strPath + "\\" + Path.GetFileName(strNomDes.Replace(JALMETRO, ZIP))); 

                CifradoDes obCifradoDes = new CryptoUtils.CifradoDes();
                // The zip bytes and the key go to CifradoDes.Encrypt, and the returned string is
                // what gets written.
                string textoEncriptado = obCifradoDes.Encrypt(bytesZip, llaveEncriptaZip);
                // El zip sin cifrar se borra solo cuando ya se tiene el texto cifrado
                System.IO.FileInfo borrarZipSinEncriptar = new System.IO.FileInfo(strPath + "\\" + Path.GetFileName(strNomDes.Replace(JALMETRO, ZIP)));
                borrarZipSinEncriptar.Delete();

                // ".zip" is swapped for ".jalmetro" in strNomDes, so for "lote.jalmetro" the
                // encrypted file is "lote.jalmetro" in strPath.
                using (StreamWriter strWriter = new StreamWriter(strPath + "\\" + Path.GetFileName(strNomDes.Replace(ZIP, JALMETRO)))) 
                {
                    strWriter.Write(textoEncriptado);
                    strWriter.Flush();
                    strWriter.Dispose();
                    strWriter.Close();
                }
            }
        }

        /// <summary>
        /// Mueve los archivos a la carpeta temporal
        /// </summary>
        public string GeneraZipJalmetro(string strPath, string strNomDes, byte[] llaveEncriptaZip, bool bEncripta)
        {

            // The subfolder is "Firmas" followed by the current short date with its slashes
            // removed.
            string strRuta = strPath + "\\Firmas" + System.DateTime.Now.ToShortDateString().Replace("/", ""); 
            bool bRuta = System.IO.Directory.Exists(strPath);

            string Error = "";
            if (!bRuta)
            {
                return "Error: generaZip : La ruta de los archivos no existe";
            }

            System.IO.Directory.CreateDirectory(strRuta);

            MoveFiles(System.IO.Directory.GetFiles(strPath, DOCX), strRuta);
            MoveFiles(System.IO.Directory.GetFiles(strPath, PDF), strRuta);
            MoveFiles(System.IO.Directory.GetFiles(strPath, RES), strRuta);
            MoveFiles(System.IO.Directory.GetFiles(strPath, TSA), strRuta);
            MoveFiles(System.IO.Directory.GetFiles(strPath, CER), strRuta);

            if (Error != "")
            {
                return Error;
            }
            BuildZip(strPath, strNomDes, strRuta, bEncripta, llaveEncriptaZip);
            // Returns the field, which holds the missing-file and read errors from this call and
            // from earlier calls on the same instance.
            return this.Error;
        }

        protected byte[] LeerArchivos(string path)
        {
            try
            {
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();

                return bytes;
            }
            catch (Exception)
            {
                // Records the path in Error and returns null.
                Error = "No se pudo encontrar su archivo: " + path;
                return null;
            }
        }

    }
}
