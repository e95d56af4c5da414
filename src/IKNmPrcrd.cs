/*
 * Declares the COM-visible contract, with a fixed GUID, that KNmPrcrd implements. Parameters are
 * typed object so COM callers can pass variants, which the implementation casts to object[] before
 * calling the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPrcrdBD
{
    [ComVisible(true)]
    [Guid("7F399487-CAEB-4CA7-9E4D-7CBDBFCCDD14")]
    public interface IKNmPrcrd
    {
        /// <summary>
        /// Must run before any other method, because the implementation builds its service channel
        /// here.
        /// </summary>
        void Set_Appserver(String pStServidor, String pStServicio);

        #region "Metodos WCF"
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
        #endregion

    }
}
