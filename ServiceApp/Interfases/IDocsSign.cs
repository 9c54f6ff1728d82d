/*
 * Empty interface; it declares no members for implementers to provide.
 */
namespace ServiceAppInterfases
{
    public interface IDocsSign
    {
    }
}
