/*
 * A plain data holder implementing IDocsSign with a path, a name, the content as bytes and two
 * flags; it has no logic, so callers give the values their meaning.
 */
namespace ServiceApp
{
    using ServiceAppInterfases;

    public class CDocsSign : IDocsSign
    {
        #region Propiedades
        public string Ruta
        {
            get;
            set;
        }
        public string Nombre
        {
            get;
            set;
        }
        public byte[] Contenido
        {
            get;
            set;
        }
        public bool Firmado
        {
            get;
            set;
        }
        public bool EsMultiple
        {
            get;
            set;
        }
        #endregion
    }
}
