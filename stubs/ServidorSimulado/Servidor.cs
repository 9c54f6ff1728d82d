// Programa sustituto (stand-in) de los servidores externos que el cliente llama por nombre y que aquí
// no se alcanzan: el sitio de certificados del Diario Oficial (lista.txt, los .cer de las autoridades,
// TSAServers.xml, la página del visor), el OCSP del SAT (https://cfdi.sat.gob.mx/edofiel y
// http://www.sat.gob.mx/ocsp), la autoridad de sellos de tiempo de la lista y el servicio de
// publicaciones (Publicaciones.cs). Escucha en 127.0.0.1
// como proxy HTTP (el cliente llega con http_proxy=http://127.0.0.1:PUERTO); a un CONNECT responde con
// TLS con un certificado del host emitido por su propia CA (ca.pem en la carpeta de datos).
// Uso: mono ServidorSimulado.exe PUERTO CARPETA_DE_DATOS
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace ServidorSimulado
{
    public class Servidor
    {
        #region Declaracion de campos
        protected readonly Pki mPki;
        protected readonly Publicaciones mPublicaciones = new Publicaciones(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos"));
        protected readonly Dictionary<string, X509Certificate2> mCertificadosTls = new Dictionary<string, X509Certificate2>();
        protected AsymmetricCipherKeyPair mLlavesTls;
        #endregion

        #region Constructor
        public Servidor(Pki pki)
        {
            mPki = pki;
        }
        #endregion

        #region Metodos
        public static void Main(string[] args)
        {
            var servidor = new Servidor(new Pki(args[1]));
            var escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            escucha.Start();
            Console.WriteLine("Servidor simulado en 127.0.0.1:{0}, datos en {1}", args[0], args[1]);
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => servidor.Atiende(cliente));
            }
        }

        /// <summary>
        /// Atiende una conexión: una solicitud por conexión, directa o dentro de un túnel CONNECT con TLS
        /// </summary>
        protected void Atiende(TcpClient cliente)
        {
            try
            {
                using (cliente)
                {
                    Stream flujo = cliente.GetStream();
                    Solicitud solicitud = Solicitud.Lee(flujo);
                    if (solicitud == null) return;
                    Uri url;
                    if (solicitud.Metodo == "CONNECT")
                    {
                        string host = solicitud.Destino.Split(':')[0];
                        // Unlike a real proxy, this one opens no connection to the named host. It
                        // ends TLS here with a certificate for that host issued by its own CA, so
                        // a client only accepts it if it trusts ca.pem.
                        Escribe(flujo, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var tls = new SslStream(flujo);
                        tls.AuthenticateAsServer(CertificadoTls(host), false, SslProtocols.Tls12, false);
                        flujo = tls;
                        solicitud = Solicitud.Lee(flujo);
                        if (solicitud == null) return;
                        url = new Uri("https://" + host + solicitud.Destino);
                    }
                    else
                    {
                        url = new Uri(solicitud.Destino);
                    }
                    Respuesta respuesta;
                    try
                    {
                        respuesta = Responde(solicitud, url);
                    }
                    catch (Exception error)
                    {
                        respuesta = new Respuesta(500, "text/plain", error.Message);
                    }
                    Console.WriteLine("{0} {1} -> {2}", solicitud.Metodo, url, respuesta.Codigo);
                    respuesta.Escribe(flujo);
                }
            }
            catch (Exception error)
            {
                Console.WriteLine("Error en la conexión: {0}", error.Message);
            }
        }

        protected virtual Respuesta Responde(Solicitud solicitud, Uri url)
        {
            string ruta = url.AbsolutePath;
            switch (url.Host)
            {
                case "diariooficial.gob.mx":
                    if (ruta == "/certificadosSAT/lista.txt")
                        return new Respuesta(200, "text/plain", "ac.cer" + Environment.NewLine + "Root\\raiz.cer" + Environment.NewLine);
                    if (ruta == "/certificadosSAT/ac.cer")
                        return new Respuesta(200, "application/pkix-cert", mPki.Ac.GetEncoded());
                    if (ruta == "/certificadosSAT/Root/raiz.cer")
                        return new Respuesta(200, "application/pkix-cert", mPki.Raiz.GetEncoded());
                    if (ruta == "/certificadosSAT/TSAServers.xml")
                        return new Respuesta(200, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<ArrayOfCTsa xmlns=\" \">\r\n  <CTsa>\r\n    <mUrl>http://tsa.sinpe.fi.cr/tsahttp/</mUrl>\r\n    <mId>1</mId>\r\n    <mNombre>TSA Simulada</mNombre>\r\n  </CTsa>\r\n</ArrayOfCTsa>\r\n");
                    if (ruta == "/entrega_publicacion_verifJALMETRO.php")
                        return new Respuesta(200, "text/html", "<html><body><h1>Visor JALMETRO (simulado)</h1><p>Verificación de documentos firmados.</p></body></html>");
                    break;
                case "cfdi.sat.gob.mx":
                case "www.sat.gob.mx":
                    if (ruta == "/edofiel" || ruta == "/ocsp")
                        return solicitud.Metodo == "POST" ? RespuestaOcsp(solicitud.Cuerpo) : new Respuesta(200, "text/plain", "OCSP");
                    break;
                case "publicaciones-qa.example":
                    return mPublicaciones.Responde(solicitud, ruta);
                case "tsa.sinpe.fi.cr":
                    if (ruta == "/tsahttp/" && solicitud.Metodo == "POST")
                        return RespuestaTsa(solicitud.Cuerpo);
                    break;
            }
            return new Respuesta(404, "text/plain", "No encontrado: " + url);
        }

        /// <summary>
        /// Respuesta OCSP firmada por la autoridad emisora para cada certificado pedido
        /// </summary>
        protected Respuesta RespuestaOcsp(byte[] cuerpo)
        {
            var peticion = new OcspReq(cuerpo);
            var generador = new BasicOcspRespGenerator(mPki.Ac.GetPublicKey());
            foreach (Req pedido in peticion.GetRequestList())
            {
                CertificateID id = pedido.GetCertID();
                // A revoked serial always gets a revocation time of one day before the response,
                // not a stored date as a real OCSP responder gives. Any certificate not issued by
                // Ac is answered as unknown.
                CertificateStatus estado = !id.MatchesIssuer(mPki.Ac) ? new UnknownStatus()
                    : mPki.Revocados.Contains(id.SerialNumber) ? new RevokedStatus(DateTime.UtcNow.AddDays(-1), CrlReason.KeyCompromise)
                    : CertificateStatus.Good;
                generador.AddResponse(id, estado);
            }
            X509Extension nonce = peticion.RequestExtensions == null ? null : peticion.RequestExtensions.GetExtension(OcspObjectIdentifiers.PkixOcspNonce);
            if (nonce != null)
            {
                generador.SetResponseExtensions(new X509Extensions(new Dictionary<DerObjectIdentifier, X509Extension> { { OcspObjectIdentifiers.PkixOcspNonce, nonce } }));
            }
            BasicOcspResp basica = generador.Generate(new Asn1SignatureFactory("SHA256WithRSA", mPki.LlaveAc), new[] { mPki.Ac }, DateTime.UtcNow);
            return new Respuesta(200, "application/ocsp-response", new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basica).GetEncoded());
        }

        /// <summary>
        /// Sello de tiempo RFC 3161 sobre la huella pedida
        /// </summary>
        protected Respuesta RespuestaTsa(byte[] cuerpo)
        {
            var peticion = new TimeStampRequest(cuerpo);
            var generadorSello = new TimeStampTokenGenerator(mPki.LlaveTsa, mPki.Tsa, TspAlgorithms.Sha256, "1.2.3.4.1");
            generadorSello.SetCertificates(CollectionUtilities.CreateStore(new[] { mPki.Tsa }));
            var generador = new TimeStampResponseGenerator(generadorSello, new List<string> { TspAlgorithms.Sha1, TspAlgorithms.Sha256, TspAlgorithms.Sha384, TspAlgorithms.Sha512 });
            TimeStampResponse respuesta = generador.Generate(peticion, BigInteger.ValueOf(DateTime.UtcNow.Ticks), DateTime.UtcNow);
            return new Respuesta(200, "application/timestamp-reply", respuesta.GetEncoded());
        }

        /// <summary>
        /// Certificado TLS para el host, emitido por la CA del proxy
        /// </summary>
        protected X509Certificate2 CertificadoTls(string host)
        {
            lock (mCertificadosTls)
            {
                if (!mCertificadosTls.ContainsKey(host))
                {
                    mLlavesTls = mLlavesTls ?? Pki.GeneraLlaves();
                    var certificado = Pki.Emite(Pki.Nombre(host, null), mLlavesTls.Public, mPki.CaProxy, mPki.LlaveCaProxy,
                        DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1), false, KeyPurposeID.id_kp_serverAuth, host);
                    Pkcs12Store almacen = new Pkcs12StoreBuilder().Build();
                    almacen.SetKeyEntry(host, new AsymmetricKeyEntry(mLlavesTls.Private), new[] { new X509CertificateEntry(certificado) });
                    var pfx = new MemoryStream();
                    almacen.Save(pfx, "tls".ToCharArray(), new SecureRandom());
                    mCertificadosTls[host] = new X509Certificate2(pfx.ToArray(), "tls");
                }
                return mCertificadosTls[host];
            }
        }

        protected static void Escribe(Stream flujo, string texto)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(texto);
            flujo.Write(bytes, 0, bytes.Length);
        }
        #endregion
    }

    /// <summary>
    /// Una solicitud HTTP: línea inicial, encabezados y cuerpo
    /// </summary>
    public class Solicitud
    {
        public string Metodo { get; set; }
        public string Destino { get; set; }
        public Dictionary<string, string> Encabezados { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Cuerpo { get; set; }

        public static Solicitud Lee(Stream flujo)
        {
            string linea = LeeLinea(flujo);
            if (string.IsNullOrEmpty(linea)) return null;
            string[] partes = linea.Split(' ');
            var solicitud = new Solicitud { Metodo = partes[0], Destino = partes[1] };
            while (!string.IsNullOrEmpty(linea = LeeLinea(flujo)))
            {
                int i = linea.IndexOf(':');
                solicitud.Encabezados[linea.Substring(0, i).Trim()] = linea.Substring(i + 1).Trim();
            }
            string valor;
            if (solicitud.Encabezados.TryGetValue("Expect", out valor) && valor.ToLower() == "100-continue")
            {
                byte[] continua = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                flujo.Write(continua, 0, continua.Length);
            }
            // The body length comes only from Content-Length. Unlike an HTTP/1.1 server, this does
            // not decode a chunked Transfer-Encoding body, so such a request gets an empty Cuerpo.
            int largo = solicitud.Encabezados.TryGetValue("Content-Length", out valor) ? int.Parse(valor) : 0;
            solicitud.Cuerpo = new byte[largo];
            for (int leidos = 0, n; leidos < largo; leidos += n)
            {
                if ((n = flujo.Read(solicitud.Cuerpo, leidos, largo - leidos)) <= 0) throw new EndOfStreamException();
            }
            return solicitud;
        }

        protected static string LeeLinea(Stream flujo)
        {
            var linea = new StringBuilder();
            int c;
            while ((c = flujo.ReadByte()) >= 0 && c != '\n')
            {
                if (c != '\r') linea.Append((char)c);
            }
            return c < 0 && linea.Length == 0 ? null : linea.ToString();
        }

        public string Texto()
        {
            return Encoding.UTF8.GetString(Cuerpo);
        }
    }

    /// <summary>
    /// Una respuesta HTTP con su fecha, que el cliente lee como hora del servidor
    /// </summary>
    public class Respuesta
    {
        public int Codigo { get; set; }
        public string Tipo { get; set; }
        public byte[] Cuerpo { get; set; }

        public Respuesta(int codigo, string tipo, byte[] cuerpo)
        {
            Codigo = codigo;
            Tipo = tipo;
            Cuerpo = cuerpo;
        }

        public Respuesta(int codigo, string tipo, string cuerpo) : this(codigo, tipo, Encoding.UTF8.GetBytes(cuerpo))
        {
        }

        public void Escribe(Stream flujo)
        {
            // Every response ends its connection with Connection: close, and Atiende reads just
            // one request per connection. An HTTP/1.1 server would keep the connection open for
            // more requests by default.
            string encabezado = string.Format("HTTP/1.1 {0} {1}\r\nDate: {2}\r\nContent-Type: {3}\r\nContent-Length: {4}\r\nConnection: close\r\n\r\n",
                Codigo, ((HttpStatusCode)Codigo).ToString(), DateTime.UtcNow.ToString("r"), Tipo, Cuerpo.Length);
            byte[] bytes = Encoding.ASCII.GetBytes(encabezado);
            flujo.Write(bytes, 0, bytes.Length);
            flujo.Write(Cuerpo, 0, Cuerpo.Length);
            flujo.Flush();
        }
    }
}
