/*
 * Empty interface declaring no members, so any type satisfies it.
 */
namespace ServiceAppInterfases
{
    public interface IFirmaDocumento
    {
    }
}
