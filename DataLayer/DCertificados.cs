/*
 * Supplies certificate data from three sources: a local XML file read into one string, byte arrays
 * from a local .resx file, and text or bytes fetched over HTTP. Both listing methods fetch a page
 * with GetRequest and pull .cer names out of it, either from anchor tags or from
 * backslash-separated lines. Local paths are relative, so they resolve against the working
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Resources;

namespace DataLayer
{
    public class DCertificados
    {
        public const string PathResourcesLocal = "Certificados\\JALMETRO_Resources.resx";
        public const string PathCertificadosLocal = "Certificados\\xCertificados.xml";

        public string GetAllCertificados()
        {
            StringBuilder xcontenido = new StringBuilder("");

            // Creating the folder and an empty file first makes File.Exists true, so a first run
            // returns an empty string; lines are joined with no separator.
            DTsa.BuildPath(PathCertificadosLocal);

            if (File.Exists(PathCertificadosLocal))
            {
                foreach (string line in File.ReadAllLines(PathCertificadosLocal))
                {//completa la cadena 
                    xcontenido.Append(line);
                }
                return xcontenido.ToString();
            }
            return string.Empty;
        }

        public static byte[] GetCertificadoResource(string name)
        {
            byte[] resourceObject = null;
            using (ResXResourceSet resxSet = new ResXResourceSet(PathResourcesLocal))
            {
                    // The true argument makes the lookup ignore case; an unknown name gives null,
                    // and a non-byte-array resource makes the cast throw.
                    resourceObject = (byte[])resxSet.GetObject(name, true);

            }
            return resourceObject;
        }

        public string GetRequest(string url)
        {
            // The whole body is read into memory as text; a failing HTTP status surfaces as a
            // WebException from GetResponse.
            HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
            string result = string.Empty;
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                result = sr.ReadToEnd();
            }
            return result;
        }


        public byte[] DownloadFile(string url)
        {
            return new WebClient().DownloadData(url);
        }

        public List<string> GetListFiles2(string url)
        {
            string requestFile = GetRequest(url);
            string file = string.Empty;
            List<string> listFile = new List<string>();
            if (!string.IsNullOrEmpty(requestFile))
            {
                // The page is lowercased first, so names come back lowercase; for <a
                // href="x">A.CER</a> the text between the first '>' and the next '<' gives a.cer.
                foreach (Match match in Regex.Matches(requestFile.ToLower(), "<a href=\\\"\\S+\">(?<name>\\S+)</a>"))
                {
                    file = match.Value.Substring(match.Value.IndexOf('>') + 1);
                    file = file.Substring(0, file.IndexOf('<'));

                    if (!string.IsNullOrEmpty(file) && Path.GetExtension(file).ToLower().Replace(".", "") == "cer")
                    {
                        listFile.Add(file);
                    }
                }
            }
            return listFile;
        }

        /// <summary>
        /// Counts backslash-separated segments: Root\a.cer gives 2, a.cer gives 1.
        /// </summary>
        protected int IsRoot(string cer)
        {
            string[] splitted = cer.Split(new char[] { '\\' });

            if (splitted == null)
            {
                return 0;
            }
            return splitted.Length;
        }

        public List<string> GetListFiles(string url, bool isRoot)
        {
            string requestFile = GetRequest(url);

            string[] lines = requestFile.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            List<string> listFile = new List<string>();

            foreach (string line in lines)
            {
                // IndexOf must be above zero, so a line starting with .cer is ignored; root mode
                // keeps lines with a folder prefix and strips Root\, the other mode keeps lines
                // with no backslash.
                if (line.ToLower().IndexOf(".cer") > 0)
                {
                    if (isRoot)
                    {
                        if (IsRoot(line) >= 2)
                        {
                            listFile.Add(line.Replace("Root\\", ""));
                        }
                    }
                    else
                    {
                        if (IsRoot(line) <= 1)
                        {
                            listFile.Add(line);
                        }
                    }
                }
            }
            return listFile;
        }
    }
}
