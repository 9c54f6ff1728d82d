// Parte del programa sustituto (ver Servidor.cs): el servicio de publicaciones
// (https://publicaciones-qa.example/jalmetro/sidof/), con sus usuarios y pagos en datos/*.json.
// Inicia sesión, procesa la solicitud de una publicación contra un pago aún no usado y, al aceptarse
// los términos, escribe con iTextSharp el pdf de la solicitud; una segunda aceptación responde 500.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServidorSimulado
{
    public class Publicaciones
    {
        #region Declaracion de campos
        protected const string Raiz = "/jalmetro/sidof/";
        protected static readonly string[] Tipos = { "LICITACIONES", "AVISOS", "VACANTES" };
        protected readonly JArray mUsuarios;
        protected readonly JArray mPagos;
        protected readonly HashSet<string> mPagosUsados = new HashSet<string>();
        protected readonly Dictionary<string, JObject> mSolicitudes = new Dictionary<string, JObject>();
        protected readonly HashSet<string> mAceptadas = new HashSet<string>();
        #endregion

        #region Constructor
        public Publicaciones(string carpeta)
        {
            mUsuarios = JArray.Parse(File.ReadAllText(Path.Combine(carpeta, "usuarios.json")));
            mPagos = JArray.Parse(File.ReadAllText(Path.Combine(carpeta, "pagos.json")));
        }
        #endregion

        #region Metodos
        public Respuesta Responde(Solicitud solicitud, string ruta)
        {
            JObject cuerpo = solicitud.Cuerpo.Length > 0 ? JObject.Parse(solicitud.Texto()) : new JObject();
            lock (this)
            {
                if (solicitud.Metodo == "POST" && ruta == Raiz + "login/usuario")
                    return Login(cuerpo);
                if (solicitud.Metodo == "POST" && ruta == Raiz + "publicaciones/procesaPublicacion")
                    return ProcesaPublicacion(cuerpo);
                if (solicitud.Metodo == "PUT" && ruta == Raiz + "publicaciones/procesaPublicacion/acepta")
                    return Acepta(cuerpo);
            }
            return Json(404, new JObject { ["response"] = "Servicio no encontrado" });
        }

        protected Respuesta Login(JObject cuerpo)
        {
            JObject usuario = mUsuarios.Cast<JObject>().FirstOrDefault(u => (string)u["user"] == (string)cuerpo["user"]
                && string.Equals((string)u["password"], (string)cuerpo["password"], StringComparison.OrdinalIgnoreCase));
            if (usuario == null)
            {
                return Json(401, new JObject { ["response"] = "Credenciales incorrectas" });
            }
            JObject datos = (JObject)usuario.DeepClone();
            datos.Remove("user");
            datos.Remove("password");
            return Json(200, new JObject { ["response"] = "Acceso correcto", ["usuario"] = datos, ["token"] = Guid.NewGuid().ToString("N") });
        }

        protected Respuesta ProcesaPublicacion(JObject cuerpo)
        {
            string llave = (string)cuerpo["llavePago"];
            string tipo = (string)cuerpo["tipoPublicacion"];
            DateTime fecha;
            JObject pago = mPagos.Cast<JObject>().FirstOrDefault(p => (string)p["llavePago"] == llave);
            if (pago == null)
                return Json(404, new JObject { ["response"] = "La llave de pago no existe" });
            if (mPagosUsados.Contains(llave))
                return Json(409, new JObject { ["response"] = "La llave de pago ya fue utilizada" });
            if (!Tipos.Contains(tipo) || !DateTime.TryParse((string)cuerpo["fechaPublicacion"], out fecha))
                return Json(400, new JObject { ["response"] = "El tipo o la fecha de publicación no son válidos" });

            mPagosUsados.Add(llave);
            string folio = string.Format("SOL-{0:yyyy}-{1:D5}", DateTime.Now, mSolicitudes.Count + 1);
            JObject publicacion = (JObject)pago.DeepClone();
            publicacion["folio"] = folio;
            publicacion["tipoPublicacion"] = tipo;
            publicacion["fechaPublicacion"] = fecha.ToString("yyyy-MM-dd");
            publicacion["fechaPresentacion"] = DateTime.Parse((string)pago["fechaPresentacion"]).ToString("yyyy-MM-dd");
            publicacion["stamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            publicacion["valido"] = "true";
            publicacion["nombrePDF"] = folio + ".pdf";
            using (MD5 md5 = MD5.Create())
            {
                publicacion["md5"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(folio + llave)).Select(b => b.ToString("x2")));
            }
            mSolicitudes[folio] = publicacion;
            return Json(200, new JObject { ["response"] = "Solicitud registrada", ["publicacion"] = publicacion });
        }

        protected Respuesta Acepta(JObject cuerpo)
        {
            JObject publicacion;
            string folio = (string)cuerpo["folioPublicacion"];
            if (!mSolicitudes.TryGetValue(folio ?? string.Empty, out publicacion))
                return Json(404, new JObject { ["response"] = "No existe la solicitud " + folio });
            if (!mAceptadas.Add(folio))
                return Json(500, new JObject { ["response"] = "La solicitud " + folio + " ya fue procesada" });
            return Json(200, new JObject { ["response"] = "Términos aceptados", ["pdf"] = Convert.ToBase64String(PdfSolicitud(publicacion)) });
        }

        /// <summary>
        /// Pdf de la solicitud con los datos de la publicación
        /// </summary>
        protected static byte[] PdfSolicitud(JObject publicacion)
        {
            var pdf = new MemoryStream();
            using (var documento = new Document())
            {
                PdfWriter.GetInstance(documento, pdf);
                documento.AddTitle("Solicitud de publicación " + publicacion["folio"]);
                documento.Open();
                documento.Add(new Paragraph("Solicitud de publicación " + publicacion["folio"]));
                foreach (var campo in new[] { "tipoPublicacion", "fechaPublicacion", "nombreLicitacion", "referencia", "razonSocial", "tipoPersona",
                    "llavePago", "noOperacion", "montoEfectivamentePagado", "fechaPresentacion", "nombrePublicador", "cargoPublicador", "areaPublicador", "md5" })
                {
                    documento.Add(new Paragraph(campo + ": " + publicacion[campo]));
                }
            }
            return pdf.ToArray();
        }

        protected static Respuesta Json(int codigo, JObject cuerpo)
        {
            cuerpo["messageCode"] = codigo;
            return new Respuesta(codigo, "application/json", cuerpo.ToString(Formatting.None));
        }
        #endregion
    }
}
