/*
 * Static helpers that create folders and read a whole file into a byte array.
 */
using System;
using System.IO;
using ToolsInterfases;

namespace Tools
{
    public class Tools
    {
        /// <summary>
        /// Records any exception from creating the folder as events in bitacora instead of throwing
        /// it.
        /// </summary>
        public static void CreaDirectorio(IBitacora bitacora, string ruta)
        {
            try
            {
                CreaDirectorio(ruta);
            }
            catch (System.Exception ex)
            {
                bitacora.AddEvento(ex);
            }
        }
        
        public static void CreaDirectorio(string ruta)
        {
            System.IO.Directory.CreateDirectory(ruta);
        }

        /// <summary>
        /// Unlike GeneraZip.LeerArchivos, exceptions such as a missing file reach the caller.
        /// </summary>
        public static byte[] LeerArchivos(string path)
        {
                byte[] bytes;

                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();
                return bytes;
        }
    }
}
