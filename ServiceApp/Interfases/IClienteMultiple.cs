/*
 * Signing client for whole folders: it receives a destination and a document list, and names
 * unsigned files.
 */
using System.Collections.Generic;
using ServiceApp;

namespace ServiceAppInterfases
{
    public interface IClienteMultiple : IServiceCriptoWindows
    {
        #region Propiedades
        string NameFilesNoSign { get; }
        #endregion

        #region Metodos
        void SetFilesSign(string pDirectorioDestino, List<CDocsSign> pDocumentos);
        #endregion
    }
}
