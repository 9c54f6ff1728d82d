/*
 * Runs ClienteJalmetro, ClienteZip and ClienteMultiple end to end against the simulated PKI that
 * Comun exposes. Each client gets a test subclass whose overrides turn modal dialogs into entries
 * in a Registro, and whose ConfirmaSigFirma override sets Registro.Terminado. Every test follows
 * the same order. It builds input files, calls Prepara with an e.firma name, and starts
 * IniciaWorkAsync. It then blocks in Registro.Espera and only afterwards asserts on the output
 * files, the recorded messages and the Bitacora events. The failure cases share FirmaJalmetro,
 * which also checks that no package was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataLayer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using ServiceApp;
using ServiceApp.Windows;
using ServidorSimulado;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Lo que los diálogos modales habrían mostrado
    /// </summary>
    public class Registro
    {
        /// <summary>
        /// Errores collects the ShowError and ErrorFatal messages (for ErrorFatal, only the
        /// exception's Message), and Informacion collects the ShowInformacion messages without
        /// their titles.
        /// </summary>
        public readonly List<string> Errores = new List<string>();
        public readonly List<string> Informacion = new List<string>();
        /// <summary>
        /// The ConfirmaSigFirma override in each test subclass is the only code that sets this
        /// flag, so Espera returns on that call and not on the mere end of the worker.
        /// </summary>
        public readonly ManualResetEventSlim Terminado = new ManualResetEventSlim();

        public void Espera()
        {
            VentanasTests.Espera(() => Terminado.IsSet);
        }
    }

    public class JalmetroPrueba : ClienteJalmetro
    {
        public readonly Registro Registro = new Registro();
        /// <summary>
        /// The base constructor gets fresh ToolStrip controls that belong to no form, plus null as
        /// its last argument.
        /// </summary>
        public JalmetroPrueba() : base(new ToolStripSplitButton(), new ToolStripStatusLabel(), new ToolStripProgressBar(), null) { }
        /// <summary>
        /// Exposes the protected mBitacora so that tests can inspect its Eventos after a run.
        /// </summary>
        public Tools.Bitacora Bitacora { get { return mBitacora; } }
        protected override void ShowError(string mensaje) { Registro.Errores.Add(mensaje); }
        protected override void ShowInformacion(string mensaje, string title) { Registro.Informacion.Add(mensaje); }
        protected override void ErrorFatal(Exception errorFatal) { Registro.Errores.Add(errorFatal.Message); }
        /// <summary>
        /// Answers 1 without asking, and sets Terminado so that the waiting test can go on to its
        /// assertions.
        /// </summary>
        protected override int ConfirmaSigFirma() { Registro.Terminado.Set(); return 1; }
    }

    public class ZipPrueba : ClienteZip
    {
        public readonly Registro Registro = new Registro();
        public ZipPrueba() : base(new ToolStripSplitButton(), new ToolStripStatusLabel(), new ToolStripProgressBar(), null) { }
        protected override void ShowError(string mensaje) { Registro.Errores.Add(mensaje); }
        protected override void ShowInformacion(string mensaje, string title) { Registro.Informacion.Add(mensaje); }
        protected override void ErrorFatal(Exception errorFatal) { Registro.Errores.Add(errorFatal.Message); }
        protected override int ConfirmaSigFirma() { Registro.Terminado.Set(); return 1; }
    }

    public class MultiplePrueba : ClienteMultiple
    {
        public readonly Registro Registro = new Registro();
        public readonly ToolStripMenuItem NoFirmados;
        /// <summary>
        /// Keeps the same menu item that was passed to the base constructor, so a test can later
        /// read the text the client writes into it.
        /// </summary>
        public MultiplePrueba(ToolStripMenuItem noFirmados) : base(new ToolStripSplitButton(), new ToolStripStatusLabel(), new ToolStripProgressBar(), noFirmados, null) { NoFirmados = noFirmados; }
        protected override void ShowError(string mensaje) { Registro.Errores.Add(mensaje); }
        protected override void ShowInformacion(string mensaje, string title) { Registro.Informacion.Add(mensaje); }
        protected override void ErrorFatal(Exception errorFatal) { Registro.Errores.Add(errorFatal.Message); }
        protected override int ConfirmaSigFirma() { Registro.Terminado.Set(); return 1; }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one at a time. This matters here because Explorador
    /// changes the process-wide PATH.
    /// </summary>
    [Collection("Firma")]
    public class ClientesTests
    {
        /// <summary>
        /// Disposing the iTextSharp Document closes it, which finishes the one-paragraph PDF at
        /// ruta before the path is returned.
        /// </summary>
        public static string CreaPdf(string carpeta, string nombre)
        {
            string ruta = Path.Combine(carpeta, nombre);
            using (var documento = new Document())
            {
                PdfWriter.GetInstance(documento, new FileStream(ruta, FileMode.Create));
                documento.Open();
                documento.Add(new Paragraph("Documento de prueba"));
            }
            return ruta;
        }

        /// <summary>
        /// Loads name.cer and name.key from the Pki folder; for example, "vigente" reads
        /// vigente.cer and vigente.key. It sets the password to Pki.ClaveMuestra, names the
        /// certificate after the file, and turns on TimeStamp. The same instance is returned as T
        /// so that subclass members stay reachable.
        /// </summary>
        public static T Prepara<T>(T cliente, string efirma, string salida) where T : ServiceCripto
        {
            cliente.Certificado = Comun.Lee(efirma + ".cer");
            cliente.LlavePrivadaFile = Comun.Lee(efirma + ".key");
            cliente.LlavePrivada = Pki.ClaveMuestra;
            cliente.NombreCertificado = efirma + ".cer";
            cliente.FileOutPut = salida;
            cliente.TimeStamp = true;
            return cliente;
        }

        /// <summary>
        /// Single throws unless the PDF has exactly one signature field. That signature must verify
        /// and must carry a timestamp token.
        /// </summary>
        private static void VerificaPdf(byte[] pdf)
        {
            var lector = new PdfReader(pdf);
            PdfPkcs7 firma = lector.AcroFields.VerifySignature(lector.AcroFields.GetSignatureNames().Single());
            Assert.True(firma.Verify());
            Assert.NotNull(firma.TimeStampToken);
        }

        [Fact]
        public void ClienteJalmetroFirmaUnPdfEnUnJalmetroCifrado()
        {
            string carpeta = Comun.CarpetaNueva();
            string pdf = CreaPdf(carpeta, "contrato.pdf");
            var cliente = Prepara(new JalmetroPrueba(), "vigente", Path.Combine(carpeta, "contrato.jalmetro"));
            cliente.AddFileToSign(pdf, File.ReadAllBytes(pdf));
            cliente.IniciaWorkAsync();
            cliente.Registro.Espera();

            Assert.Empty(cliente.Registro.Errores);
            Assert.Contains("Operación terminada satisfactoriamente", cliente.Registro.Informacion);
            // The .jalmetro output is text; Descifra uses the "Llave" certificate resource as its
            // key and returns the bytes of a zip package.
            byte[] zip = Comun.Descifra(File.ReadAllText(cliente.FileOutPut), DCertificados.GetCertificadoResource("Llave"));
            using (var paquete = new ZipArchive(new MemoryStream(zip)))
            {
                // Names are sorted ordinally, so the uppercase "Ocsp.res" comes first. The package
                // must hold exactly the OCSP response, the signed PDF, its .tsa, and the signer
                // certificate under NombreCertificado.
                Assert.Equal(new[] { "Ocsp.res", "contrato.pdf", "contrato.tsa", "vigente.cer" }, paquete.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                var firmado = new MemoryStream();
                paquete.GetEntry("contrato.pdf").Open().CopyTo(firmado);
                VerificaPdf(firmado.ToArray());
            }

            // After this call, an explorer.exe that records its arguments in abiertos comes first
            // in PATH. ShowBitacora therefore leaves a trace instead of opening a window.
            string abiertos = Comun.Explorador();
            cliente.ShowBitacora();
            VentanasTests.Espera(() => File.Exists(abiertos));
            string bitacora = File.ReadAllText(abiertos).Trim();
            Assert.EndsWith(".xml", bitacora);
            string informe = Path.Combine(carpeta, "informe.xml");
            cliente.SaveBitacora(informe);
            // The .xml that ShowBitacora opened must be gone once SaveBitacora has exported the
            // log to informe.
            Assert.False(File.Exists(bitacora));
            Assert.Contains("El documento se firmó con servidor TimeStamp", File.ReadAllText(informe));
            Assert.Contains("Informe informe exportado correctamente", cliente.Registro.Informacion);
        }

        [Fact]
        public void ClienteZipFirmaUnDocxEnUnZip()
        {
            string carpeta = Comun.CarpetaNueva();
            // Uses the minimal package from FirmasTests.CreaDocx, so VerificaDocx can later check
            // the signature on a known part.
            string docx = FirmasTests.CreaDocx(carpeta, "acta.docx");
            var cliente = Prepara(new ZipPrueba(), "vigente", Path.Combine(carpeta, "acta.zip"));
            cliente.AddFileToSign(docx, File.ReadAllBytes(docx));
            cliente.IniciaWorkAsync();
            cliente.Registro.Espera();

            Assert.Empty(cliente.Registro.Errores);
            string extraido = Comun.CarpetaNueva();
            // The zip must contain the timestamp file acta.tsa next to a signed acta.docx whose
            // package signature and part digests check out.
            ZipFile.ExtractToDirectory(cliente.FileOutPut, extraido);
            Assert.True(File.Exists(Path.Combine(extraido, "acta.tsa")));
            Assert.True(FirmasTests.VerificaDocx(Path.Combine(extraido, "acta.docx")));
        }

        [Fact]
        public void ClienteMultipleFirmaLaCarpetaYReportaElArchivoMalo()
        {
            string origen = Comun.CarpetaNueva();
            string salida = Comun.CarpetaNueva();
            // The source folder ends up with three candidates: a real PDF, a .doc made by
            // LibreOffice, and c.pdf, which is plain text.
            CreaPdf(origen, "a.pdf");
            File.WriteAllText(Path.Combine(origen, "b.txt"), "Documento word");
            // LibreOffice turns b.txt into b.doc. Its profile goes into a perfil folder inside
            // origen, and b.txt is then deleted so that only the intended inputs carry document
            // extensions.
            using (var soffice = System.Diagnostics.Process.Start("soffice", $"-env:UserInstallation=file://{origen}/perfil --headless --convert-to doc --outdir {origen} {origen}/b.txt"))
            {
                soffice.WaitForExit();
            }
            File.Delete(Path.Combine(origen, "b.txt"));
            File.WriteAllText(Path.Combine(origen, "c.pdf"), "no soy un pdf");
            var cliente = Prepara(new MultiplePrueba(new ToolStripMenuItem()), "vigente", salida);
            cliente.Razon = "Revisión";
            cliente.Ubicacion = "Ciudad de México";
            // FindAllFiles picks the files in origen whose extensions appear in the
            // comma-separated Extenciones list.
            cliente.SetFilesSign(salida, ServiceCripto.FindAllFiles(origen, ServiceCripto.Extenciones.Split(',')));
            cliente.IniciaWorkAsync();
            cliente.Registro.Espera();
            // NoFirmados may be updated after Terminado is set, so the test polls its text for up
            // to five seconds.
            SpinWait.SpinUntil(() => cliente.NoFirmados.Text != "", 5000);

            // Three files were found and only c.pdf failed, which gives the count "1 ... de 3".
            Assert.Equal("1 Documentos con error de 3", cliente.NoFirmados.Text);
            // The output holds the signed a.pdf, b.doc converted to b.docx and then signed, and
            // ArchivosRespuesta.zip. The failed c.pdf has no copy there.
            Assert.Equal(new[] { "ArchivosRespuesta.zip", "a.pdf", "b.docx" }, Directory.GetFiles(salida).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            VerificaPdf(File.ReadAllBytes(Path.Combine(salida, "a.pdf")));
            Assert.True(FirmasTests.VerificaDocx(Path.Combine(salida, "b.docx")));
            Assert.Contains("c.pdf", File.ReadAllText(cliente.NameFilesNoSign));
            Assert.DoesNotContain("a.pdf", File.ReadAllText(cliente.NameFilesNoSign));
        }
    
        /// <summary>
        /// Helper for runs that must fail. It asserts that no output package exists and that no
        /// success message appeared, then returns the client for further checks. When cancela is
        /// true, CancelaAccion is called right after IniciaWorkAsync, before the test waits.
        /// </summary>
        private static JalmetroPrueba FirmaJalmetro(string efirma, string clave, bool cancela = false)
        {
            string carpeta = Comun.CarpetaNueva();
            string pdf = CreaPdf(carpeta, "oficio.pdf");
            var cliente = Prepara(new JalmetroPrueba(), efirma, Path.Combine(carpeta, "oficio.jalmetro"));
            cliente.LlavePrivada = clave;
            cliente.AddFileToSign(pdf, File.ReadAllBytes(pdf));
            cliente.IniciaWorkAsync();
            if (cancela) cliente.CancelaAccion();
            cliente.Registro.Espera();
            Assert.False(File.Exists(cliente.FileOutPut));
            Assert.DoesNotContain("Operación terminada satisfactoriamente", cliente.Registro.Informacion);
            return cliente;
        }

        [Fact]
        public void ErroresDeLaEfirmaTerminanConSuMensajeYSinPaquete()
        {
            // A wrong password and an expired certificate each yield a dialog message. The revoked
            // certificate is asserted only through the OCSP event in the Bitacora.
            Assert.Contains(FirmaJalmetro("vigente", "otra").Registro.Errores, m => m.Contains("Los elementos de la e.firma no son validos"));
            Assert.Contains(FirmaJalmetro("caducado", Pki.ClaveMuestra).Registro.Errores, m => m.Contains("El certificado utilizado ha caducado"));
            Assert.Contains(FirmaJalmetro("revocado", Pki.ClaveMuestra).Bitacora.Eventos, e => e.Mensaje.Contains("OCSP Status is revoked!"));

            // Builds a self-issued certificate signed with its own new private key, outside the
            // simulated PKI, and writes a "desconocida" e.firma issued by it. That e.firma is
            // valid for two years from a day ago, so only its issuer can make it fail.
            var llaves = Pki.GeneraLlaves();
            var desde = DateTime.UtcNow.AddDays(-1);
            var acDesconocida = Pki.Emite(Pki.Nombre("AC Desconocida", "Autoridad Desconocida"), llaves.Public, null, llaves.Private, desde, desde.AddYears(5), true, null);
            Comun.Pki.EscribeEfirma("desconocida", acDesconocida, llaves.Private, desde, desde.AddYears(2));
            var desconocida = FirmaJalmetro("desconocida", Pki.ClaveMuestra);
            Assert.Contains(desconocida.Registro.Errores, m => m.Contains("Los elementos de la e.firma no son validos"));
            Assert.Contains(desconocida.Bitacora.Eventos, e => e.Mensaje.Contains("Error:["));
        }

        [Fact]
        public void CancelaAccionDetieneLaFirma()
        {
            // Cancelling must produce the cancellation notice and must leave no "El documento se
            // firmó" event in the Bitacora.
            var cliente = FirmaJalmetro("vigente", Pki.ClaveMuestra, true);
            Assert.Contains("Proceso de firma cancelado.", cliente.Registro.Informacion);
            Assert.DoesNotContain(cliente.Bitacora.Eventos, e => e.Mensaje.StartsWith("El documento se firmó"));
        }
    }
}
