/*
 * Pairs an integer type code with a message text.
 */
namespace ServiceApp
{
    public class CMensajes
    {
        #region Propiedades
        public int mTipo { get; set; }
        public string mMensaje { get; set; }
        #endregion
    }
}
