/*
 * Exposes a remote WCF session service to COM clients. Each public method forwards its call to the
 * channel held in com, turns COM-style arguments such as DBNull or variant arrays into the
 * object[] shapes the contract expects, and reports failures as COMException. Callers must call
 * Set_Appserver to build the channel and then ProgramLogin, whose input is stored so
 * InicializaServer can rebuild the channel and log in again. Several methods react to a
 * CommunicationException by calling InicializaServer and retrying the call once on the new
 * channel; others only report the failure. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using ComServiceBridge.ServiceReference;


namespace ComServiceBridge
{
    /// <summary>
    /// Registered for COM with a fixed ProgId and class GUID. AutoDual generates a class interface
    /// from the public members, so COM clients can bind to them early or late, in addition to the
    /// two explicit interfaces.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmBasrpBD.KNmBasrp")]
    [Guid("1E3969F5-357C-4BFB-BB4F-614ED9C034BD")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ComServiceClient : IComServiceClient, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed Spanish text appended to the exception type name when a call times out or, in some
        /// methods, loses its connection. It tells the user that the inactivity time has been
        /// exceeded and asks them to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the remote service. It is null until Set_Appserver runs, so a call made
        /// before that fails with a NullReferenceException inside its try block and reaches COM as
        /// a COMException.
        /// </summary>
        IRemoteAppServer com;

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; InicializaServer reads only the
        /// error text.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint settings from the last Set_Appserver call, kept so InicializaServer can build a
        /// new channel to the same place.
        /// </summary>
        string g_endpointConfigurationName;
        string g_remoteAddress;

        /// <summary>
        /// Builds no channel; Set_Appserver must be called before any service method.
        /// </summary>
        public ComServiceClient()
        {

        }

        /// <summary>
        /// Reconnects by rebuilding the channel from the stored endpoint settings and replaying the
        /// stored login before the caller retries its request. It therefore depends on
        /// Set_Appserver and ProgramLogin having run first.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_endpointConfigurationName, g_remoteAddress);
            // A connection or timeout failure here makes ProgramLogin return 0 rather than throw,
            // so no exception is raised and the caller's retry runs on the new channel.
            int iResult = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // Only a return value of 1 counts as a failed login; any other value lets the retry go
            // ahead.
            if (iResult == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Replaces the channel every time it is called, aborting the channel it replaces.
        /// </summary>
        public void Set_Appserver(string endpointConfigurationName, string remoteAddress)
        {
            // Stored before the channel is built, so a later reconnect uses these values even if
            // building this channel throws.
            g_endpointConfigurationName = endpointConfigurationName;
            g_remoteAddress = remoteAddress;
            if (com != null) (com as IClientChannel).Abort();
            // Dispose and this method both cast the channel to IClientChannel to manage its state.
            com = new ServiceWrapper<IRemoteAppServer>(endpointConfigurationName, remoteAddress).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// A failed connection triggers one reconnect and retry. An exception from the retry is not
        /// caught here and reaches the COM caller as it is. A timeout is not retried, as the server
        /// may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Result;
            try
            {
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant instead of Empty.
                if (Result == null) return System.DBNull.Value;
                else return Result;

            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must come
                // first or faults would trigger a reconnect. The server's fault message goes to
                // COM without the type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null) return System.DBNull.Value;
                else return Result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Before calling, a null CommandText becomes "". Params is passed on unchanged if it is an
        /// array and otherwise wrapped in a one-element array: DBNull becomes {""} and a scalar 5
        /// becomes {5}. Unlike the other calls, a timeout here also triggers a reconnect and one
        /// retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                                    ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            object[] objParams;

            if (Params is object[] && !(Params is System.DBNull))
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            object Result;
            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to "" after the call, so anything the service writes back into
                // objParams is not returned to the COM caller, while OwnerData and RecsOut are.
                Params = "";
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // An exception from this retry leaves the catch block without passing through the
                // handlers below and reaches COM unconverted.
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;

            // Any non-DBNull value is cast to object[]. A non-array throws InvalidCastException
            // here, before the try, so it reaches COM unconverted; null passes through as a null
            // array.
            if (!(Data is System.DBNull))
            {
                objData = (object[])Data;
            }
            else
            {
                // DBNull becomes the one-element array {""}.
                objData = new object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the same objData is sent again.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Faults keep the server message, a lost connection reconnects and retries once, and a
        /// timeout reports the fixed Message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern; OwnerData passes by reference into both
        /// attempts.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern, sending the same Row and RequestType on the
        /// retry.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Does not reconnect: a lost connection is reported as a COMException carrying only the
        /// exception message, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IComServiceClient Members
        /// <summary>
        /// Returns the service's result. A lost connection or timeout is reported through the
        /// return value 0, with p_data_out set to 0 and the message in p_txtError, not by an
        /// exception.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even an input that fails the cast becomes the login
                // that InicializaServer replays.
                g_data_in = p_data_in;

                // A non-array argument throws InvalidCastException, which the last handler turns
                // into a COMException.
                object[] Lp_data_in = (object[])p_data_in;
                object[] Lp_data_out;
                Int32 iRetVal;

                iRetVal = com.ProgramLogin(Lp_data_in, out Lp_data_out, out p_txtError);
                p_data_out = Lp_data_out;
                return iRetVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Sends DBNull as {""} and otherwise requires an object[]. The cast runs before the try,
        /// so a non-array input reaches COM as an unconverted InvalidCastException. Failures are
        /// not retried: a lost connection or a timeout both report the fixed Message.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] LDataIN;

            if (pDataIN is System.DBNull)
            {
                LDataIN = new object[1];
                LDataIN[0] = "";
            }
            else
            {
                LDataIN = (object[])pDataIN;
            }

            try
            {
                object[] LDataOUT;
                int iRetVal;

                iRetVal = com.Generic(LDataIN, out LDataOUT);
                pDataOUT = LDataOUT;
                return iRetVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same handling as Generic with no retry, but joins the type name and message
        /// with two spaces; the following methods up to EjecutarSQL use this form.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported as a COMException
                // naming InvalidCastException.
                object[] LArrPrograma = (object[])pArrPrograma;
                object[] LDataOUT;

                com.BuscarPathProgramaArreglo(LArrPrograma, pStParams, pStTipUsua, pStCodUsua, out LDataOUT);
                pDataOUT = LDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                // As above, a failed cast becomes a COMException rather than reaching the service.
                object[] LDataIN = (object[])pDataIN;

                return com.GenerarRMT(LDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] LDataIN = (object[])pDataIN;

                com.AsignaEmpresa(LDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Communication failures reconnect and retry once with the same input. Faults and timeouts
        /// are not retried, as a timed-out statement may already have run on the server.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] LDataIN;
            int iRetVal;

            object[] LDataOUT;

            try
            {
                // The cast is inside the try, so a non-array input goes to the general handler
                // instead of triggering a reconnect.
                LDataIN = (object[])pDataIN;

                iRetVal = com.EjecutarSQL(LDataIN, out LDataOUT, out pStError);
                pDataOUT = LDataOUT;

                return iRetVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated here, as LDataIN does not count as assigned in this handler.
                LDataIN = (object[])pDataIN;
                // Exceptions from this retry are not caught by the handlers below.
                iRetVal = com.EjecutarSQL(LDataIN, out LDataOUT, out pStError);
                pDataOUT = LDataOUT;

                return iRetVal;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        #region IDisposable Members
        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead and any other
        /// state gets a graceful Close. The field keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        }
        #endregion
    }
}
