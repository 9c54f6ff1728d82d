/*
 * Holds a reply with a message code, response text and one nested clsEntregaPublicaciones record.
 */
namespace Entidades
{
    public class clsConsultaPublicacionPorCodEntregaResponse
    {
        public int messageCode { get; set; }
        public string response { get; set; }
        public clsEntregaPublicaciones entregaPublicaciones { get; set; }
    }
}
