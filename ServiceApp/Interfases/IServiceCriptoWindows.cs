/*
 * Adds the window-side lifecycle: start work asynchronously, cancel it, and show the log.
 */
namespace ServiceAppInterfases
{
    public interface IServiceCriptoWindows : IServiceCripto
    {
        #region Metodos
        void IniciaWorkAsync();
        void CancelaAccion();
        void ShowBitacora();
        void ShowBitacora(string nameBitacora);
        #endregion
    }
}
