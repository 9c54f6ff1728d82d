/*
 * Holds fixed endpoint addresses for the login and publication services as compile-time constants.
 */
namespace Entidades
{
    public static class clsGlobalUrls
    {
        /// <summary>
        /// Because these are const, their values are inlined into referencing assemblies, so those
        /// assemblies must be rebuilt after a change.
        /// </summary>
        public const string serviceLogin = "https://publicaciones-qa.example/jalmetro/sidof/login/usuario";
        public const string serviceProcesaPublicacion = "https://publicaciones-qa.example/jalmetro/sidof/publicaciones/procesaPublicacion";
        public const string serviceAceptaPublicacion = "https://publicaciones-qa.example/jalmetro/sidof/publicaciones/procesaPublicacion/acepta";
        /// <summary>
        /// Callers must replace the {codEntrega} and {tipoEntregaPublicacion} placeholders.
        /// </summary>
        public const string serviceConsultaPublicacion = " https://publicaciones-qa.example/jalmetro/sidof/entregaPublicacion/consultaPublicacionPorCodEntrega/{codEntrega}/{tipoEntregaPublicacion}";
    }
}
