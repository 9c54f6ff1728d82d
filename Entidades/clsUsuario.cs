/*
 * Holds one user record with its role-task list, matching clsGlobalUsuario property for property.
 */
using System.Collections.Generic;

namespace Entidades
{
    public class clsUsuario
    {
        public int idUsuario { get; set; }
        public int codEstatus { get; set; }
        public int intentos { get; set; }
        public string email { get; set; }
        /// <summary>
        /// Null unless set, so callers should check it before iterating.
        /// </summary>
        public List<clsRolesTareas> listRolesTareas { get; set; }
        public int permisoAdm { get; set; }
    }
}
