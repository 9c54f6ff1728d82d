/*
 * Signing client that can also open the Jalmetro viewer.
 */
namespace ServiceAppInterfases
{
    public interface IClienteJalmetro : IServiceCriptoWindows
    {
        #region Metodos
        void ShowEnlaceJalmetroViewer();
        #endregion
    }
}
