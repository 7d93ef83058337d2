/*
 * Exposes the remote service to COM clients in two forms: data-provider calls (the
 * Midas.IAppServer members) and the application operations of IKSoTrape, all forwarded over the
 * single channel held in com. Set_Appserver creates that channel, and ProgramLogin records its
 * input. Both are kept so InicializaServer can rebuild the channel and log in again when a call
 * fails with a CommunicationException. Most operations then repeat the call once, but
 * AS_ApplyUpdates, AS_Execute and EjecutarSQL repeat it only after a faulted-channel error.
 * Failures caught on the first attempt reach COM callers as COMException, and Dispose closes or
 * aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KSoTrapeBD.ServiceReference;
using KactusDiscovery;

namespace KSoTrapeBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("287371B4-DE77-43AE-B7B1-254EBC82E4C6")]
    [ProgId("KSoTrapeBD.KSoTrape")]
    public class KSoTrape : IKSoTrape, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service. It is null until Set_Appserver runs and is replaced on
        /// every reconnect.
        /// </summary>
        private IKSoTrapeWCF com;
        /// <summary>
        /// Session-expired text, appended to the exception type name when a call times out.
        /// </summary>
        private String Message = "Su Sesión ha expirado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can replay it; g_data_out and
        /// g_Txterror only receive the results of that replay.
        /// </summary>
        private Object g_data_in, g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Last server and port passed to Set_Appserver, reused to rebuild the channel.
        /// </summary>
        private String g_Servidor, g_Puerto;

        // INICIALIZACION DEFAULT
        public KSoTrape()
        {
        }

        /// <summary>
        /// Reconnects by rebuilding the channel from the stored server and port and logging in
        /// again with the stored input. A nonzero login code throws a COMException with the
        /// server's error text, so the caller's retry line is never reached on a session that
        /// failed to authenticate.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        // Sólo un canal ya en falla no envió la llamada; si no, el servidor pudo aplicarla y no se repite
        private static void VerificaReenvio(CommunicationException ex)
        {
            // Returns normally only for CommunicationObjectFaultedException. Any other
            // communication error becomes a COMException whose text is the type name joined
            // directly to the message, with no separator.
            if (!(ex is CommunicationObjectFaultedException))
                throw new COMException(ex.GetType().FullName + ex.Message);
        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object aoRet;

            try
            {
                aoRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null reply becomes DBNull.Value, which COM interop marshals as a Null variant
                // instead of an empty one.
                if(aoRet == null)
                    return DBNull.Value;

                return aoRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the next one, or server-side faults would trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The reconnect runs before the resend check, so even when the call is not
                // repeated the instance is left with a fresh, logged-in channel.
                InicializaServer();

                VerificaReenvio(ex);

                // This second call sits outside the try, so its exceptions reach the caller
                // without the COMException wrapping below.
                aoRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (aoRet == null)
                    return DBNull.Value;

                return aoRet;
            }
            catch (System.TimeoutException ex)
            {
                // TimeoutException is not a CommunicationException, so timeouts skip the reconnect
                // and report the session-expired text instead.
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                // Any other exception is reported as its full type name joined to its message.
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        /// <summary>
        /// Normalizes the untyped COM arguments to the service's parameter shapes: a null
        /// CommandText is sent as an empty string, and Params always goes out as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] lParams;

            if(CommandText == null)
                CommandText = "";

            // DBNull turns into an empty string here and is then wrapped below, so a Null variant
            // is sent as the one-element array [""].
            if (Params is DBNull)
                Params = "";

            // An array passes through unchanged, while any other value is wrapped; for example,
            // Params = 5 is sent as [5].
            if ((Params is object[]) && !(Params is DBNull))
            {
                lParams = (object[])Params;
            }
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }


            object aoRet;

            try
            {
                aoRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);

                // Params is reset to an empty string after the call, so whatever the server
                // returns through lParams does not reach the COM caller; OwnerData is still passed
                // back.
                Params = "";

                return aoRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Repeated unconditionally after the reconnect, using the same lParams built
                // before the first attempt.
                aoRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);

                Params = "";

                return aoRet;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lData;

            // Any non-DBNull Data must be an object[]. This cast runs before the try, so a wrong
            // type escapes as an InvalidCastException and is not turned into a COMException.
            if (!(Data is DBNull))
                lData = (object[])(Data);
            else
            {
                lData = new object[1];
                lData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Resent without a faulted-channel check, since this only requests data.
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no arguments, so a reconnect simply repeats the call.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels both ways by reference, on the first call and on the retry
                // alike.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as is, with no DBNull or array normalization, unlike Data in
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The command is resent only when the channel was already faulted, as in
                // AS_ApplyUpdates; Params and OwnerData then come from the second call.
                VerificaReenvio(ex);
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        // *** PROCEDIMIENTOS EFECTIVOS
        #region IKSoTrape Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so reconnects replay this input even if
                // this login fails or the input is not an array.
                g_data_in = p_data_in;

                // The COM caller must pass an object[]; any other type throws
                // InvalidCastException, which is caught below.
                Object[] lData = (Object[])p_data_in;
                Object[] aoDataOUT;
                int liRetorno = com.ProgramLogin(lData, out aoDataOUT, out p_txtError);

                p_data_out = aoDataOUT;

                return liRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Login does not reconnect, whatever the channel state: a communication error is
                // reported as a COMException holding only its message.
                if (((IClientChannel)com).State != System.ServiceModel.CommunicationState.Opened)
                {
                    throw new COMException(ex.Message);
                }
                else
                {
                    throw new COMException(ex.Message);
                }
            }
            catch (System.TimeoutException ex)
            {
                // Unlike the other members, every failure here is reported with its message only,
                // without the type name prefix.
                throw new COMException(ex.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] lDataIn;

            // DBNull is sent as [""], the same as in AS_DataRequest. Any other value must be an
            // object[], and this cast also runs outside the try.
            if (pDataIN is DBNull)
            {
                lDataIn = new Object[1];
                lDataIn[0] = "";
            }
            else
            {
                lDataIn = (Object[])pDataIN;
            }

            Object[] lDataOUT;

            try
            {
                // The return code and pDataOUT are passed back from the server as they arrive,
                // with no check on their content.
                int retorno = com.Generic(lDataIn, out lDataOUT);

                pDataOUT = lDataOUT;

                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Resent after reconnecting, without the faulted-channel check.
                int retorno = com.Generic(lDataIn, out lDataOUT);

                pDataOUT = lDataOUT;

                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }

        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's DateTime rather than the local clock, and a reconnect
                // retries it once.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.BuscarFechaServidor();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // Resent on the new session without checking whether the first attempt reached the
                // server.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array argument surfaces as a COMException
                // that begins with System.InvalidCastException.
                object[] loArrPrograma = (Object[])pArrPrograma;
                Object[] lDataOUT;
                com.BuscarPathProgramaArreglo(loArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lDataOUT);

                pDataOUT = lDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Cast again because the variable declared in the try block is out of scope in
                // this handler.
                object[] loArrPrograma = (Object[])pArrPrograma;
                Object[] lData;
                com.BuscarPathProgramaArreglo(loArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lData);
                pDataOUT = lData;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }

        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {

                object[] loDataIN = (Object[])pDataIN;
                // The integer result from the server is returned as the COM method's result.
                int liRetorno = com.GenerarRMT(loDataIN);

                return liRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Resent unconditionally after the reconnect.
                object[] loDataIN = (Object[])pDataIN;
                int liRetorno = com.GenerarRMT(loDataIN);

                return liRetorno;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] loDataIN = (object[])pDataIN;
                // Nothing is returned, so success is signalled only by the absence of an
                // exception.
                com.AsignaEmpresa(loDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                object[] loDataIN = (object[])pDataIN;
                // Resent on the new session, with no resend guard.
                com.AsignaEmpresa(loDataIN);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }

        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] loDataIN = (object[])pDataIN;
                Object[] lDataOUT;
                // The server's status code is returned, and pStError carries its error text
                // without being raised as an exception.
                int liRetorno = com.EjecutarSQL(loDataIN, out lDataOUT, out pStError);

                pDataOUT = lDataOUT;
                return liRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The reconnect always runs, but the statement is repeated only after a
                // faulted-channel error; pDataOUT and pStError then come from that second call.
                VerificaReenvio(ex);

                object[] loDataIN = (object[])pDataIN;
                Object[] lDataOUT;

                int liRetorno = com.EjecutarSQL(loDataIN, out lDataOUT, out pStError);

                pDataOUT = lDataOUT;
                return liRetorno;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);                    
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);                                        
            }
        }

        #endregion


        #endregion

        #region IKSoTrape Members

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;

            // Each call creates a new channel through ServiceWrapper for the given server and port
            // and stores it in com, which every operation uses afterwards.
            com = new ServiceWrapper<IKSoTrapeWCF>(pStServidor, pStPuerto).Channel;
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Does nothing when Set_Appserver was never called.
            if (com != null)
            {
                switch (((IClientChannel)com).State)
                {
                    // A faulted channel is aborted, because Close on a faulted WCF channel throws;
                    // a channel in any other state is closed normally.
                    case CommunicationState.Faulted:

                        ((IClientChannel)com).Abort();
                        break;

                    default:

                        ((IClientChannel)com).Close();
                        break;
                }
            }
        }

        #endregion
    }
}
