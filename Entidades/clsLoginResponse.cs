namespace Entidades
{
    /// <summary>
    /// Holds a reply with a message code, response text, a clsUsuario record and a token string.
    /// </summary>
    public class clsLoginResponse
    {
        public int messageCode { get; set; }
        public string response { get; set; }
        public clsUsuario usuario { get; set; }
        public string token { get; set; }
    }
}
