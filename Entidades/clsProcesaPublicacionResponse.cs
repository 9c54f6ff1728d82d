namespace Entidades
{
    /// <summary>
    /// Wraps a message code and response text around one clsPublicacion record.
    /// </summary>
    public class clsProcesaPublicacionResponse
    {
        public int messageCode { get; set; }
        public string response { get; set; }
        public clsPublicacion publicacion { get; set; }
    }
}
