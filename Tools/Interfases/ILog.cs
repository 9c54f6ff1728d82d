/*
 * Log entry shape: an int id with document and process text.
 */
namespace ToolsInterfases
{
    public interface ILog
    {
        #region Propiedades
        int Id { get; set; }
        string Documento { get; set; }
        string Proceso { get; set; }
        #endregion
    }
}
