/*
 * Exposes a remote service to COM clients: KNmPrcrd implements IKNmPrcrd and Midas.IAppServer by
 * forwarding each call over the WCF channel com, which Set_Appserver builds. COM variants arrive
 * as object and are turned into the object[] the contract expects. Errors leave as COMException,
 * though for some operations a communication failure or timeout triggers InicializaServer instead.
 * That method rebuilds the channel from the saved server and service names, replays the last
 * ProgramLogin input, and then the operation is retried once. A retry can only log in again after
 * ProgramLogin has run at least once, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;

namespace KNmPrcrdBD
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("F72C50F8-2901-40C3-B025-63455502CB79")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("KNmPrcrdBD.KNmPrcrd")]
    public class KNmPrcrd : IKNmPrcrd, System.IDisposable, Midas.IAppServer
    {
        #region "Variables"
        /// <summary>
        /// Session-based service channel. It stays null until Set_Appserver runs, so any service
        /// call made earlier fails with a NullReferenceException, which the general catch turns
        /// into a COMException.
        /// </summary>
        ServiceReference.IKNmPrcrdWCF com;
        /// <summary>
        /// Fixed user-facing inactivity text, appended to the exception type name when a timeout
        /// (and, in some methods, a communication failure) is reported instead of retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Input of the most recent ProgramLogin, kept so InicializaServer can log in again on a
        /// new channel.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receives the outputs of that replayed login; only g_Txterror is read, as the exception
        /// text when the replay returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Endpoint names saved by Set_Appserver and reused to rebuild the channel.
        /// </summary>
        String g_servidor;
        String g_servicio;

        #endregion

        #region "Metodos Genericos"
        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KNmPrcrd()
        {}


    

        /// <summary>
        /// Recovery step used by the retrying catch blocks. It builds a new channel and repeats the
        /// last login on it, because the contract requires a session and a new channel starts
        /// without one.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // Only a result of 1 counts as failure. If the replayed login itself hits a
            // communication error or timeout, ProgramLogin returns 0, so the caller goes on to
            // retry the original call anyway.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(String pStServidor, String pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // Each call replaces com with a new channel obtained from the wrapper for these names.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPrcrdWCF> serviceWrapper = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPrcrdWCF>(pStServidor, pStServicio);
            com = serviceWrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause has to come first;
            // a fault raised by the service is reported, never retried.
            try
            {
                object resultValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant.
                return resultValue == null ? System.DBNull.Value : resultValue;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch. If it fails again, the later clauses do not
                // handle that exception, and it reaches the caller unwrapped rather than as a
                // COMException.
                InicializaServer();
                object resultValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultValue == null ? System.DBNull.Value : resultValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultValue == null ? System.DBNull.Value : resultValue;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM input: a null command becomes an empty string, and so does a DBNull
            // Params, which the next step then wraps as a one-element array.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }


            object[] VarParams;

            // An array is passed as-is and any other value is wrapped. For example, Params = 5
            // gives VarParams = {5}, and DBNull gives {""}.
            if (Params is object[] && !(Params is DBNull))
            {
                VarParams = (object[])Params;
            }
            else
            {
                VarParams = new object[] { Params };
            }
            try
            {
            object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
            // On success the caller's Params comes back as an empty string; values the service
            // writes into VarParams are not copied back to it.
            Params = "";
            return rs;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same retry as the try block, reusing the already normalised VarParams.
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // The cast sits outside the try, so Data that is neither DBNull nor an object[] throws
            // InvalidCastException directly instead of a COMException.
            object[] VarParams;

            if (!(Data is DBNull))
            {
                VarParams = (object[])Data;
            }
            else
            {
                VarParams = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, VarParams);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here; a timeout is reported with the
                // inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, VarParams);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one retry after InicializaServer on a communication
        /// failure, and a timeout reported with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference both on the first call and on the retry, so the caller
        /// sees whatever the last completed call wrote.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }


        /// <summary>
        /// Same retry and timeout handling as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// No retry path: communication failures and timeouts both become a COMException without
        /// the channel being rebuilt.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Has no retry path, so InicializaServer cannot recurse into itself when the replayed
        /// login fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even the input of a failed login is what
                // InicializaServer later replays.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which is reported as a
                // COMException carrying only the message.
                object[] VarParams = (object[])p_data_in;
                object[] VarData;
                int resultValue = com.ProgramLogin(VarParams, out  VarData, out p_txtError);
                p_data_out = VarData;
                return resultValue;

            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // Communication failures and timeouts are returned, not thrown. The result is 0,
                // p_data_out is the integer 0 rather than an array, and the error text is in
                // p_txtError.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
        }
        #endregion

        #region "Metodos con WCF"
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] VarParams;

            // DBNull becomes a single empty-string element. Any other non-array value throws
            // InvalidCastException before the try, so it is not wrapped.
            if (pDataIN is DBNull)
            {
                VarParams = new object[] { "" };
            }
            else
            {
                VarParams = (object[])pDataIN;
            }
            try
            {

                object[] VarData;
                int resultValue = com.Generic(VarParams, out VarData);
                pDataOUT = VarData;
                return resultValue;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // No retry: communication failures and timeouts are both reported with the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Plain pass-through with no retry; each message joins the exception type name and text
        /// with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor; nothing is returned.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException naming
                // InvalidCastException.
                object[] VarParams = (object[])pArrPrograma;
                object[] VarData;
                com.BuscarPathProgramaArreglo(VarParams, pStParams, pStTipUsua, pStCodUsua, out VarData);
                pDataOUT = VarData;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Forwards the array and returns the service's integer result unchanged; a bad
                // cast is reported like any other error.
                object[] VarParams = (object[])pDataIN;
                return com.GenerarRMT(VarParams);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same mapping as GenerarRMT, without a result.
                object[] VarParams = (object[])pDataIN;
                com.AsignaEmpresa(VarParams);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Retries once after InicializaServer on a communication failure or timeout. The locals
        /// are declared outside the try so that the catch blocks can reuse them.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] VarParams;
            object[] VarData;

            int resultValue;

            try
            {
                VarParams = (object[])pDataIN;
                resultValue = com.EjecutarSQL(VarParams, out VarData, out pStError);
                pDataOUT = VarData;
                return resultValue;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The input is cast again because the assignment made in the try is not definitely
                // assigned inside the catch.
                VarParams = (object[])pDataIN;
                resultValue = com.EjecutarSQL(VarParams, out VarData, out pStError);
                pDataOUT = VarData;
                return resultValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                VarParams = (object[])pDataIN;
                resultValue = com.EjecutarSQL(VarParams, out VarData, out pStError);
                pDataOUT = VarData;
                return resultValue;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Unlike EjecutarSQL, transport failures are not retried. They return 0 with pDataOut set
        /// to the integer 0 and the error text in pStError, as ProgramLogin does.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] VarParams = (object[])pDataIn;
                object[] VarData;
                int resultValue = com.Procesar(VarParams, out VarData, out pStError);
                pDataOut = VarData;
                return resultValue;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                pDataOut = 0;
                pStError = exc.Message;
                return 0;
            }
            catch (TimeoutException exc)
            {
                pDataOut = 0;
                pStError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }


        /// <summary>
        /// Same retry scheme as EjecutarSQL: a communication failure or timeout rebuilds the
        /// channel, logs in again and repeats the call once.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] VarParams;
            object[] VarData;

            int resultValue;

            try
            {
                VarParams = (object[])pDataIn;
                resultValue = com.Progreso(VarParams, out VarData, out pStError);
                pDataOut = VarData;
                return resultValue;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                VarParams = (object[])pDataIn;
                resultValue = com.Progreso(VarParams, out VarData, out pStError);
                pDataOut = VarData;
                return resultValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                VarParams = (object[])pDataIn;
                resultValue = com.Progreso(VarParams, out VarData, out pStError);
                pDataOut = VarData;
                return resultValue;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
        #endregion

        public void Dispose()
        {
            // com is null if Set_Appserver never ran, and then there is nothing to release.
            if (com != null)
            {
                // The cast works because WCF channel proxies implement IClientChannel. A faulted
                // channel cannot be closed gracefully, so it is aborted; otherwise Close ends the
                // session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
