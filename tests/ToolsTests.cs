/*
 * Exercises the Tools helpers on disk. GeneraZip packages a folder either as a plain zip or as
 * encrypted text, which Comun.Descifra turns back into zip bytes. Bitacora collects events, counts
 * errors and writes them out as XML and HTML. Each check uses its own folder from
 * Comun.CarpetaNueva.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Tools;
using Xunit;

namespace Security.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void GeneraZipEmpaquetaEnZipYEnJalmetroCifrado()
        {
            byte[] llave = { 9, 8, 7, 6, 5, 4, 3, 2 };
            // Runs the same folder setup twice. Only the .jalmetro name turns encryption on, so
            // that file is read back as text and decrypted with the same key.
            foreach (string nombre in new[] { "paquete.zip", "paquete.jalmetro" })
            {
                string carpeta = Comun.CarpetaNueva();
                File.WriteAllText(Path.Combine(carpeta, "a.pdf"), "pdf");
                File.WriteAllText(Path.Combine(carpeta, "Ocsp.res"), "res");
                File.WriteAllText(Path.Combine(carpeta, "otro.txt"), "no va");
                bool cifra = nombre.EndsWith(".jalmetro");
                Assert.Equal("", new GeneraZip().GeneraZipJalmetro(carpeta, nombre, llave, cifra));
                string ruta = Path.Combine(carpeta, nombre);
                byte[] zip = cifra ? Comun.Descifra(File.ReadAllText(ruta), llave) : File.ReadAllBytes(ruta);
                using (var paquete = new ZipArchive(new MemoryStream(zip)))
                {
                    // Ordinal order puts "Ocsp.res" before "a.pdf" because 'O' is 0x4F and 'a' is
                    // 0x61. The file otro.txt must be left out of the package.
                    Assert.Equal(new[] { "Ocsp.res", "a.pdf" }, paquete.Entries.Select(e => e.Name).OrderBy(n => n, System.StringComparer.Ordinal).ToArray());
                }
            }

            string sinLlave = Comun.CarpetaNueva();
            File.WriteAllText(Path.Combine(sinLlave, "a.pdf"), "pdf");
            Assert.ThrowsAny<System.Exception>(() => new GeneraZip().GeneraZipJalmetro(sinLlave, "paquete.jalmetro", null, true));
            // With a null key the call must throw, yet the plain paquete.zip must already be in
            // the folder.
            Assert.True(File.Exists(Path.Combine(sinLlave, "paquete.zip")));
        }

        [Fact]
        public void BitacoraCuentaFatalesYEscribeXmlYHtml()
        {
            var bitacora = new Bitacora { Documento = "doc.pdf", Proceso = "Firmando" };
            bitacora.AddEvento("fatal");
            bitacora.AddEvento("aviso", false);
            bitacora.AddEvento(new System.Exception("externo", new System.Exception("interno")));
            // The three calls are expected to give three errors but four events with ids 1 to 4,
            // so one call must record two events.
            Assert.Equal(3, bitacora.NumErrores);
            Assert.Equal(new[] { 1, 2, 3, 4 }, bitacora.Eventos.Select(e => e.Id).ToArray());

            string carpeta = Comun.CarpetaNueva();
            bitacora.ToFile(Path.Combine(carpeta, "b.xml"));
            bitacora.ToInfoHtml(Path.Combine(carpeta, "b.html"));
            Assert.Contains("<Mensaje>aviso</Mensaje>", File.ReadAllText(Path.Combine(carpeta, "b.xml")));
            // Both checks match literal text, so any change to how the writers format a message or
            // the document cell breaks them.
            Assert.Contains("<td  style=\"border:1px solid black;\">doc.pdf</th>", File.ReadAllText(Path.Combine(carpeta, "b.html")));
        }
    }
}
