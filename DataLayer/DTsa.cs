/*
 * Keeps the TSA server list as a local XML file: LoadTsaLocal reads it into one string,
 * DownLoadTsaOnline fetches text through DCertificados.GetRequest, and SaveLista writes text back
 * to the same relative path. BuildPath, also used by DCertificados, creates each missing folder of
 * a backslash path and an empty final file.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace DataLayer
{
    public class DTsa
    {
        public DTsa()
        {

        }

        public const string PathFileServersTsa = "TsaServers\\TSAServers.xml";



        public string LoadTsaLocal()
        {//lee el archivo de manera local y devuelve su contenido
            StringBuilder xcontenido = new StringBuilder("");

            BuildPath(PathFileServersTsa);

            if (File.Exists(PathFileServersTsa))
            {
                foreach (string line in File.ReadAllLines(PathFileServersTsa))
                {//completa la cadena 
                    xcontenido.Append(line);
                }
                
                return xcontenido.ToString();
            }
            return string.Empty;

        }

        public string DownLoadTsaOnline(string url)
        {
            DCertificados dcer = new DCertificados();
            return dcer.GetRequest(url);
        }

        public void SaveLista(string xLista)
        {
            // The StreamWriter overwrites any existing file and needs the TsaServers folder to
            // exist already, as BuildPath creates it.
            using (StreamWriter outputFile = new StreamWriter(PathFileServersTsa))
            {
                outputFile.WriteLine(xLista);
            }
        }

        public static void BuildPath(string path)
        {
            string[] splitted = path.Split(new char[] { '\\' });

            string pathStructured = string.Empty;

            for (int i = 0; i < splitted.Length; i++)
            {
                pathStructured += string.IsNullOrEmpty(pathStructured) ? splitted[i] : "\\" + splitted[i];

                // A segment with no dot, or a dot only at its start, counts as a folder: for
                // Certificados\xCertificados.xml the first part becomes a directory and the second
                // an empty file.
                if (splitted[i].IndexOf(".") <= 0)
                {
                    if (!Directory.Exists(pathStructured))
                    {
                        Directory.CreateDirectory(pathStructured);
                    }
                }
                else
                {
                    if (!File.Exists(pathStructured))
                    {
                        File.Create(pathStructured).Dispose();
                    }
                }
            }
        }
    }
}
