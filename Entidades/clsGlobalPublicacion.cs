/*
 * Keeps one process-wide copy of a publication's fields as static properties, matching
 * clsPublicacion's members name for name. Every caller in the process shares this state, so a
 * later write replaces an earlier one. Nothing here copies values in from a clsPublicacion, so
 * each property must be set by whoever fills it.
 */
namespace Entidades
{
    public static class clsGlobalPublicacion
    {
        /// <summary>
        /// Every property stays null until it is assigned.
        /// </summary>
        public static string folio { get; set; }
        public static string nombreLicitacion { get; set; }
        public static string referencia { get; set; }
        public static string fechaPublicacion { get; set; }
        public static string tipoPublicacion { get; set; }
        public static string stamp { get; set; }
        public static string valido { get; set; }
        public static string razonSocial { get; set; }
        public static string fechaPresentacion { get; set; }
        public static string montoEfectivamentePagado { get; set; }
        public static string llavePago { get; set; }
        public static string noOperacion { get; set; }
        public static string md5 { get; set; }
        public static string tipoPersona { get; set; }
        public static string nombrePDF { get; set; }
        public static string nombrePublicador { get; set; }
        public static string cargoPublicador { get; set; }
        public static string areaPublicador { get; set; }

    }
}
