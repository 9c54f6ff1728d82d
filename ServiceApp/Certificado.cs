/*
 * Holds one certificate record whose content is kept as Base64 text in Valor.
 */
namespace ServiceApp
{
    using System;

    public class Certificado
    {
        #region Propiedades
        public bool IsRoot
        {
            get;
            set;
        }
        public string Responsable
        {
            get;
            set;
        }
        public string Valor
        {
            get;
            set;
        }
        public string Archivo
        {
            get;
            set;
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Decodes Valor. A null value throws ArgumentNullException and invalid Base64 throws
        /// FormatException.
        /// </summary>
        public byte[] ToByte()
        {
            return Convert.FromBase64String(this.Valor);
        }
        #endregion
    }
}
