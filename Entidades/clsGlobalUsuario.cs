/*
 * Keeps one user's fields as process-wide static state, mirroring clsUsuario, so any code can read
 * them without passing a user object.
 */
using System.Collections.Generic;

namespace Entidades
{
    public static class clsGlobalUsuario
    {
        public static int idUsuario { get; set; }
        public static int codEstatus { get; set; }
        public static int intentos { get; set; }
        public static string email { get; set; }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public static List<clsRolesTareas> listRolesTareas { get; set; }
        public static int permisoAdm { get; set; }
    }
}
