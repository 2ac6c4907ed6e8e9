/*
 * Bridges a COM client to a session-based WCF service by implementing IAppServerClient and
 * Midas.IAppServer, forwarding each call to the channel held in com and turning WCF failures into
 * COMException. Set_Appserver must run before any other call. Set_Appserver and ProgramLogin both
 * keep their inputs in fields, so InicializaServer can later rebuild the channel and replay the
 * login. Methods that check for DBNull input turn it into a one-element array holding an empty
 * string, and other inputs are cast to object[] to fit the service contract. Dispose closes the
 * channel, or aborts it when it is faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// COM entry point that forwards each call to a WCF session channel. When a call fails on
    /// communication or timeout, some methods rebuild the channel, log in again with the last login
    /// data and retry once. AS_ApplyUpdates and EjecutarSQL rebuild the channel and log in again but
    /// do not resend, as the first attempt may have reached the server. Others only turn the failure
    /// into a COMException.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("650F4B7B-DB1F-489D-B174-AE1EAE106596")]
    [ProgId("KNmConmcBD.KNmConmc")]
    public class KNmConmc : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so every forwarding method needs Set_Appserver called
        /// first. It is replaced on every reconnect, and the old channel is aborted.
        /// </summary>
        private ServiceReference.IKNmConmcWCF com;
        /// <summary>
        /// Appended to the exception type name when a communication failure or timeout is reported
        /// to the COM client; the text tells the user the inactivity time was exceeded and asks
        /// them to sign in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last input given to ProgramLogin, which InicializaServer replays after a reconnect. It
        /// is replaced even when that login fails.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive only the outputs of the replayed login; g_Txterror becomes the COMException text
        /// when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Set by Set_Appserver and read back by InicializaServer to rebuild the channel at the
        /// same address.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; com stays
        /// null here.
        /// </summary>
        public KNmConmc()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored data, in that order, because
        /// ProgramLogin runs on whatever com holds at the time.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only 1 is treated as a failed login. ProgramLogin returns 0 when its own call hits a
            // communication failure or timeout, so in that case no exception is raised and the
            // caller goes on to use the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region Implementación Midas

        /// <summary>
        /// Replaces the channel and aborts the previous one. Any session state on the server
        /// is tied to the new channel only.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Taken before com is replaced; on the first call com is null and the as cast yields
            // null, so nothing is aborted.
            IClientChannel previous = com as IClientChannel;
            // If building the new channel throws, com keeps the previous channel and it is not
            // aborted.
            com = new ServiceWrapper<ServiceReference.IKNmConmcWCF>(host, port).Channel;
            // Abort ends the old channel at once, and unlike Close it does not throw when that
            // channel is faulted.
            if (previous != null)
                previous.Abort();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // After a communication failure or timeout the branches below reconnect but do not
                // send the Delta again: the first attempt may have reached the server.
                object zValues = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                #region Normalizar Null para Clientes diferentes de OracleClient Delphi

                // A null reply becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than Empty.
                return zValues ?? DBNull.Value;
                #endregion
            }
            catch (FaultException fex)
            {
                // This handler must stay first: FaultException derives from
                // CommunicationException, so a server-side fault would otherwise trigger a
                // reconnect. Faults pass on with their message only.
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // A failure of the reconnect itself is not caught here and leaves as a raw WCF
                // exception, not a COMException.
                InicializaServer();
                // If the replayed login returns 1, the COMException thrown by InicializaServer
                // carries the login error and replaces this one.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            // DBNull becomes "", which the wrapping below turns into a one-element array: DBNull →
            // [""].
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] p_zParams;

            // The contract needs object[]. An array is passed as it is, and any other value is
            // wrapped: 5 → [5].
            if (Params is object[])
            {
                p_zParams = (object[])Params;
            }
            else
            {
                p_zParams = new object[1];
                p_zParams[0] = Params;
            }

            try
            {
                object zValues = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_zParams, ref OwnerData);
            
                // Params is reset to "" after the call, so the caller gets neither what it sent
                // nor anything the server wrote back into p_zParams.
                Params = "";
                return zValues;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on the new channel. A failure of the retry or of the reconnect is
                // not caught by the sibling handlers and reaches the caller as a raw WCF
                // exception.
                InicializaServer();
                object zValues = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_zParams, ref OwnerData);
            
                Params = "";
                return zValues;
            }
            catch (TimeoutException)
            {
                // Unlike most other methods, AS_GetRecords also reconnects and retries after a
                // timeout.
                InicializaServer();
                object zValues = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_zParams, ref OwnerData);
            
                Params = "";
                return zValues;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p_zData;

            // Any value other than DBNull is cast to object[]. A non-array value throws
            // InvalidCastException here, outside the try, so it reaches COM uncaught and not as a
            // COMException.
            if (!(Data is DBNull))
            {
                p_zData = (object[])Data;
            }
            else
            {
                // DBNull is sent as [""].
                p_zData = new object[1];
                p_zData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p_zData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures reconnect and retry. A timeout is reported without
                // rebuilding the channel.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p_zData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a reconnect, and again only for communication failures.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the request once; OwnerData is passed again as it stands
                // after the failed attempt.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a reconnect, and again only for communication failures.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: every failure is turned into a COMException and the channel is left as
        /// it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Carries only the WCF message, without the type name or the inactivity notice.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a rejected or failing login becomes the data
                // that InicializaServer replays.
                g_data_in = p_data_in;

                object[] p_data_out_;
                // A non-array input throws InvalidCastException inside the try, and the last
                // handler passes it on as a COMException with its message alone.
                int p_RESULT = com.ProgramLogin((object[])p_data_in, out p_data_out_, out p_txtError);
                p_data_out = p_data_out_;
               
                return p_RESULT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Communication failures and timeouts do not throw here. They return 0 with the
                // error text and a boxed 0 as output, and InicializaServer counts that 0 as
                // success.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the type name is left out of the message.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_zData;

            // DBNull is sent as [""]. Any other value is cast outside the try, so a non-array
            // value escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                p_zData = new object[1];
                p_zData[0] = "";
            }
            else
            {
                p_zData = (object[])pDataIN;
            }
            
            try
            {
                object[] p_data_out_;
                int p_RESULT = com.Generic(p_zData, out p_data_out_);
                pDataOUT = p_data_out_;

                return p_RESULT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // No reconnect: the caller gets the type name followed by the inactivity notice.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// This method and the ones after it join the type name and the text with two spaces, and
        /// none of them reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] p_data_out_;
                // The cast to object[] sits inside the try, so a wrong input type becomes a
                // COMException through the last handler.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_data_out_);
                pDataOUT = p_data_out_;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule as above: a non-array pDataIN turns into a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        /// <summary>
        /// Cierra la conexión
        /// </summary>
        public void Dispose()
        {
            // com is null until Set_Appserver runs, so disposing an unused instance does nothing.
            if (com != null)
            {
                // A faulted channel is aborted because Close would throw on it.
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_data_out_;
                // On success the server's error text comes back in pStError. On failure the method
                // throws instead.
                int p_RESULT = com.EjecutarSQL((object[])pDataIN, out p_data_out_, out pStError);
                pDataOUT = p_data_out_;

                return p_RESULT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // The statement is not run again after the reconnect: the first attempt may have
                // executed before the failure.
                InicializaServer();
                // If the replayed login returns 1, its COMException replaces this message.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                // Failures here never rebuild the channel. com stays as it is until Set_Appserver
                // or a method that reconnects replaces it.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException FaEx)
            {
                throw new COMException(FaEx.Message);
            }
            catch (CommunicationException CoEx)
            {
                throw new COMException(CoEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TiEx)
            {
                throw new COMException(TiEx.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

    }
}
