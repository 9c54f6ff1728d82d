/*
 * Holds a reply with a message code, response text and a pdf string.
 */
namespace Entidades
{
    public class clsAceptaPublicacion
    {
        public int messageCode { get; set; }
        public string response { get; set; }
        public string pdf { get; set; }
    }
}
