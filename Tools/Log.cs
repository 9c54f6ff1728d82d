/*
 * Holds one Bitacora event: message, time, Id, document, process, the fatal mark and a Si/No flag
 * for whether signing may continue.
 */
using ToolsInterfases;
using System;
namespace Tools
{
    [Serializable]
    public class Log: ILog
    {
        private bool esFatal;
        private string continuaProcesoParaFirmar;

        public int Id { get; set; }
        public string Documento { get; set; }
        public string Proceso { get; set; }
        public string Mensaje { get; set; }
        public DateTime Fecha { get; set; }

        public bool EsFatal
        {
            get { return this.esFatal; }
            // Keeps the flag in step with the mark, "No" when fatal and "Si" otherwise. Setting
            // ContinuaProcesoParaFirmar directly can break that pairing.
            set { 
                this.esFatal = value; 
                if (esFatal){
                    this.continuaProcesoParaFirmar="No";}
                else{
                    this.continuaProcesoParaFirmar="Si";
                }
            }
        }

        public string ContinuaProcesoParaFirmar {
            get {
                return this.continuaProcesoParaFirmar;
            }
            set {
                this.continuaProcesoParaFirmar = value;
            }
        }

        /// <summary>
        /// Leaves EsFatal false and the flag null. XmlSerializer needs this constructor.
        /// </summary>
        public Log() { }

        public Log(string mensajeError) {
            this.Mensaje = mensajeError;
            this.Fecha = System.DateTime.Now;
            EsFatal = true;
        }

    }
}
