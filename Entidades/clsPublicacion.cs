/*
 * Carries one publication record as plain string properties, nested in
 * clsProcesaPublicacionResponse. Its members match clsGlobalPublicacion one for one, so a field
 * added here must also be added there for the static copy to hold it.
 */
namespace Entidades
{
    public class clsPublicacion
    {
        public string folio { get; set; }
        public string nombreLicitacion { get; set; }
        public string referencia { get; set; }
        public string fechaPublicacion { get; set; }
        public string tipoPublicacion { get; set; }
        public string stamp { get; set; }
        public string valido { get; set; }
        public string razonSocial { get; set; }
        public string fechaPresentacion { get; set; }
        /// <summary>
        /// Amounts, dates and the md5 value are all kept as text, and this class does no parsing or
        /// validation.
        /// </summary>
        public string montoEfectivamentePagado { get; set; }
        public string llavePago { get; set; }
        public string noOperacion { get; set; }
        public string md5 { get; set; }
        public string tipoPersona { get; set; }
        public string nombrePDF { get; set; }
        public string nombrePublicador { get; set; }
        public string cargoPublicador { get; set; }
        public string areaPublicador { get; set; }
    }
}
