/*
 * Exposes a WCF data-server session to COM clients: each public method forwards its arguments to
 * the same-named operation on one shared channel, reshapes COM variants into object arrays where
 * the contract needs them, and turns failures into COMException. Set_Appserver must be called
 * first, because it builds the channel and records the endpoint name and address. ProgramLogin
 * then records its input. InicializaServer uses those stored values to rebuild the channel and
 * replay the login when a call fails with a CommunicationException. After that, EjecutarSQL and
 * the AS_ methods other than AS_Execute are resent once. AS_GetRecords also resends after a
 * timeout, while the other methods report timeouts to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using ComServiceBridge.ServiceReference;

namespace ComServiceBridge
{
    /// <summary>
    /// COM registration: AutoDual gives COM clients both late-bound and early-bound access to the
    /// public methods through a generated class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("56AB1D74-5DC1-4E35-A40F-3438E5998562")]
    [ProgId("KNmMsejuBD.KNmMseju")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DataServerBridge : IDataServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. Every method dereferences it inside its try block, so a
        /// call made earlier reaches the COM caller as a COMException built from a
        /// NullReferenceException.
        /// </summary>
        private IDataServerContract channel;

        /// <summary>
        /// Holds the last input given to ProgramLogin, which InicializaServer replays after a
        /// reconnect. g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Endpoint configuration name and address from the last Set_Appserver call, kept so
        /// InicializaServer can rebuild the channel with the same settings.
        /// </summary>
        private string g_endpointConfigurationName = null;
        private string g_remoteAddress = null;

        /// <summary>
        /// Spanish text telling the user that the inactivity time was exceeded and asking them to
        /// log in again. It is appended to the exception type name, directly in the AS_ methods and
        /// after two spaces in the later methods.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public DataServerBridge()
        {
        }

        /// <summary>
        /// Rebuilds the session in two steps: first a new channel, then the stored login replayed
        /// on it. Without the replay, the resent call would run on a session that has no login.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_endpointConfigurationName, g_remoteAddress);
            // ProgramLogin returns 0 when the replayed login itself hits a communication failure
            // or timeout, so only a result of 1 stops the reconnect. For example, a server reply
            // of 1 with error text "x" throws a COMException("x") instead of resending the call.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Any method can call this again through InicializaServer, so it replaces the channel
        /// rather than assuming none exists yet.
        /// </summary>
        public void Set_Appserver(String endpointConfigurationName, String remoteAddress)
        {
            g_endpointConfigurationName = endpointConfigurationName;
            g_remoteAddress = remoteAddress;
            // The previous channel, if any, is aborted before it is replaced.
            if (channel != null)
                ((IClientChannel)channel).Abort();
            // The channel is taken from a ServiceWrapper built from the same two arguments that
            // were just stored.
            channel = new ServiceWrapper<IDataServerContract>(endpointConfigurationName, remoteAddress).Channel;
        }

        /// <summary>
        /// Null results are returned as DBNull.Value, which COM interop marshals as a Null variant
        /// rather than an empty reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object oResult = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oResult == null)
                    return System.DBNull.Value;
                else
                    return oResult;
            }
            catch (FaultException ex)
            {
                // In WCF, FaultException derives from CommunicationException, so this catch must
                // come before the next one. Otherwise server-reported faults would trigger a
                // reconnect and resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // An exception thrown by this resend leaves the catch block as it is, because the
                // later catch clauses of the same try do not apply to it.
                InicializaServer();
                object oResult = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oResult == null)
                    return System.DBNull.Value;
                else
                    return oResult;
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not resent: the session
                // is rebuilt and the timeout reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// COM inputs are normalized before the call. A null CommandText becomes "", a DBNull
        /// Params becomes the one-element array {""}, any other non-array value v becomes {v}, and
        /// an object[] is passed through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] myParams;
            if (Params is object[])
            {
                myParams = (object[])Params;
            }
            else
            {
                myParams = new object[1];
                myParams[0] = Params;
            }

            try
            {
                object oResult = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                // The caller's Params comes back as "" after every successful call, not as the
                // array the server may have returned through myParams.
                Params = "";
                return oResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object oResult = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return oResult;

            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here rebuilds the session and resends the
                // request.
                InicializaServer();
                object oResult = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] myParams;
            // This cast runs outside the try block, so a Data value that is neither DBNull nor
            // object[] reaches the caller as an InvalidCastException rather than a COMException.
            if (!(Data is System.DBNull))
            {
                myParams = (object[])Data;
            }
            else
            {
                myParams = new object[1];
                myParams[0] = "";
            }
            try
            {
                return channel.AS_DataRequest(ProviderName, myParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, myParams);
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

        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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
        /// AS_Execute never reconnects. A communication failure is reported with its own message,
        /// and the session stays as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so the value replayed by
                // InicializaServer is always the one most recently passed in, even if that login
                // failed.
                g_data_in = p_data_in;
                object[] pdata_in = (object[])p_data_in;
                object[] pdata_out;
                int oResult = channel.ProgramLogin(pdata_in, out pdata_out, out p_txtError);
                p_data_out = pdata_out;
                return oResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On connection loss, the caller gets 0 with the exception text in p_txtError and
                // a boxed 0 in p_data_out instead of an array. InicializaServer relies on this 0
                // to avoid throwing.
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
        /// A DBNull input is sent as {""}. Any other input must be an object[], and the cast
        /// happens before the try block.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] myParams;
            if (pDataIN is System.DBNull)
            {
                myParams = new object[1];
                myParams[0] = "";
            }
            else
            {
                myParams = (object[])pDataIN;
            }

            try
            {
                object[] pdata_out;
                int oResult = channel.Generic(myParams, out pdata_out);
                pDataOUT = pdata_out;
                return oResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect. Connection loss and timeout are both reported with
                // the log-in-again message, leaving the reconnect to a later AS_ call or
                // EjecutarSQL.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time, not the client's clock. No reconnect is
                // attempted on failure.
                return channel.BuscarFechaServidor();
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
                channel.ActualizarSalidas(pStCodProg);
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

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] oResult;
                // The server's output array is handed back to COM as an object through pDataOUT.
                channel.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out oResult);
                pDataOUT = oResult;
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

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // The cast is inside the try block, so a non-array input becomes a COMException
                // that names InvalidCastException.
                object[] myParams = (object[])pDataIN;
                return channel.GenerarRMT(myParams);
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

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] myParams = (object[])pDataIN;
                // Like GenerarRMT, this sends the input array unchanged and does not reconnect on
                // failure.
                channel.AsignaEmpresa(myParams);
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

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            object[] myParams;
            object[] myOut;
            int oResult;

            try
            {
                // On a retry after a lost connection the input is cast again and the statement is
                // sent a second time, after the reconnect and the replayed login.
                myParams = (object[])pDataIN;
                oResult = channel.EjecutarSQL(myParams, out myOut, out pStError);
                pDataOUT = myOut;
                return oResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                myParams = (object[])pDataIN;
                oResult = channel.EjecutarSQL(myParams, out myOut, out pStError);
                pDataOUT = myOut;
                return oResult;
            }
            catch (TimeoutException ex)
            {
                // The server may already have run the statement, so it is not resent: the session
                // is rebuilt and the timeout reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                // Other errors, including a failed cast of pDataIN, are reported as the exception
                // type name, two spaces, and the message.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region "IDisposable Members"

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// In WCF, Close on a faulted channel throws, so a faulted channel is aborted instead. The
        /// field is not cleared, so later calls still use the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((IClientChannel)channel).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)channel).Abort();
                else
                    ((IClientChannel)channel).Close();
            }
        }

        #endregion
    }
}
