/*
 * Carries one delivery record as plain settable properties, nested inside
 * clsConsultaPublicacionPorCodEntregaResponse. Dates and times are kept as strings, so this class
 * does no parsing or format checking.
 */
namespace Entidades
{
    public class clsEntregaPublicaciones
    {
        public string tipoEntregaPublicacion { get; set; }
        public string codEntrega { get; set; }
        public string email { get; set; }
        public string estado { get; set; }
        public string observacion { get; set; }
        public string fechaEntrega { get; set; }
        public string numRegistro { get; set; }
        public string observacion2 { get; set; }
        public string observacion3 { get; set; }
        public string observacion4 { get; set; }
        /// <summary>
        /// Unlike the string properties, which start as null, the int properties here start at 0
        /// when a value is never set.
        /// </summary>
        public int tipoPublicacion { get; set; }
        public string txtNombreLicitacion { get; set; }
        public string fechaPublicacion { get; set; }
        /// <summary>
        /// fechaPublicacion, fechaPublicacion2 and fechaPublicacion3 are separate strings, and
        /// nothing here links or orders them.
        /// </summary>
        public string fechaPublicacion2 { get; set; }
        public string fechaPublicacion3 { get; set; }
        public string horaEntrega { get; set; }
        public string userModif { get; set; }
        public string fechaModif { get; set; }
        public string modifName { get; set; }
        public int idUsuario { get; set; }
        public int numReg { get; set; }
        public int numFolio { get; set; }
        public string nombre { get; set; }
        public string apellidoPaterno { get; set; }
        public string apellidoMaterno { get; set; }
        public string area { get; set; }
        public string cargo { get; set; }
        public string archivo { get; set; }
        public string respuesta { get; set; }
        /// <summary>
        /// respuesta and respuestaBase64 are independent strings, and nothing here converts one
        /// into the other.
        /// </summary>
        public string respuestaBase64 { get; set; }
    }
}
