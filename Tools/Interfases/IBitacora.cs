/*
 * Event log contract: records an exception and returns an int.
 */
using System;

namespace ToolsInterfases
{
    public interface IBitacora
    {
        #region Metodos
        int AddEvento(Exception error);
        #endregion
    }
}
