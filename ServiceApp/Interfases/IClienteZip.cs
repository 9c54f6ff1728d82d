/*
 * Signing client for ZIP mode; it adds nothing to the base contract.
 */
namespace ServiceAppInterfases
{
    public interface IClienteZip : IServiceCriptoWindows
    {
    }
}
