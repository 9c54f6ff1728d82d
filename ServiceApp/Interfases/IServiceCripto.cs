/*
 * Inputs for a signing job: certificate bytes, private key bytes and password text, reason,
 * location, timestamp flag, output path and certificate name, plus adding files to sign and saving
 * the log.
 */
namespace ServiceAppInterfases
{
    public interface IServiceCripto
    {
        #region Propiedades
        string NombreCertificado { get; set; }
        string Razon { get; set; }
        bool TimeStamp { get; set; }
        string Ubicacion { get; set; }
        string FileOutPut { get; set; }
        byte[] Certificado { get; set; }
        byte[] LlavePrivadaFile { get; set; }
        string LlavePrivada { get; set; }
        #endregion

        #region Metodos
        void AddFileToSign(string file, byte[] contenido);
        void SaveBitacora(string destino);
        #endregion
    }
}
