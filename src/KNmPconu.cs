/*
 * Bridges a COM client to a sessionful WCF service: each call is forwarded over one channel proxy,
 * with COM variants (object, DBNull) turned into the object[] parameters the contract expects.
 * Set_Appserver must run first; it builds the channel and keeps its arguments, and ProgramLogin
 * keeps its input, so that InicializaServer can open a new channel and replay the login. Because
 * the contract requires a session, a new channel starts without the server-side login, hence the
 * replay. Some methods then retry once on a CommunicationException or TimeoutException, while
 * others report those as a COMException. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmPconuBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmPconuBD
{
    /// <summary>
    /// AutoDual exposes the class's public members on a dual interface, so COM clients can bind
    /// early or late.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8FB768FB-7EDD-47FB-8944-49482579E54E")]
    [ProgId("KNmPconuBD.KNmPconu")]
    public class KNmPconu : IDisposable, IKNmPconu, Midas.IAppServer
    {
        /// <summary>
        /// Text sent to the COM caller, after the exception type name, when a channel error is
        /// reported rather than retried. It asks the user to log in again after inactivity.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Channel proxy used by every call; it stays null until Set_Appserver runs. A call made
        /// before then throws NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Last login input, kept so that InicializaServer can replay it on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the replayed login; InicializaServer checks it for the int 0 that marks a
        /// transport error.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Rebuilds the channel and replays the login, so the following retry runs in a fresh,
        /// logged-in session.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A result of 1 means the replayed login failed. ProgramLogin returns 0 on a transport
            // error too, with 0 in place of the output array, so that case throws as well.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region Funciones de Interfaz Midas
        /// <summary>
        /// Forwards the update delta; the three channel-error paths differ only in reconnecting
        /// before the same call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM interop marshals as VT_NULL
                // instead of an empty variant.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one. Otherwise an error raised by the service would trigger a
                // reconnect and a retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect, then retry once. An exception from InicializaServer or from the
                // retried call leaves this catch block as thrown and is not wrapped by the clauses
                // below.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException)
            {
                // A timeout takes the same reconnect-and-retry path as a lost connection.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Other errors carry the exception's full type name, with the message appended
                // directly and no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs into the array form the contract requires, then forwards the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced by "" so that it is wrapped below as the one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] pDatain;
            // An array is passed through as it is. A scalar is wrapped, so Params = 5 becomes {5}.
            if (Params is object[])
            {
                pDatain = (object[])Params;
            }
            else
            {
                pDatain = new object[1];
                pDatain[0] = Params;
            }
            try
            {
                object ObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDatain, ref OwnerData);
                // The caller always gets "" back in Params, whatever the service put into pDatain.
                Params = "";
                return ObjResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDatain, ref OwnerData);
                Params = "";
                return ObjResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDatain, ref OwnerData);
                Params = "";
                return ObjResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Turns a DBNull Data into {""}; any other value must already be an object array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;
            // This cast runs before the try, so a non-array Data raises InvalidCastException
            // directly instead of a COMException.
            if (!(Data is DBNull))
            {
                pData = (object[])Data;
            }
            else
            {
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A lost connection is retried once after reconnecting. A timeout, by contrast, is
                // reported below without a retry.
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException ex)
            {
                // The timeout message is the exception type name followed by Message, with no
                // separator.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists the service's provider names, reconnecting and retrying once if the connection is
        /// lost.
        /// </summary>
        public object AS_GetProviderNames()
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
        /// Forwards the request with the same error handling as AS_DataRequest: only a lost
        /// connection is retried.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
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
        /// Follows the same pattern as AS_GetParams. Row is passed through without conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
        /// No reconnect here: a lost connection comes back as a COMException carrying only its
        /// message, and a timeout carries the inactivity text.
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

        /// <summary>
        /// Logs in over the current channel and records the input for later replays. Transport
        /// errors are returned, not thrown, so InicializaServer can inspect them.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the input is kept even if this login
                // fails.
                g_data_in = p_data_in;
                // A non-array input fails this cast and reaches the last catch as a COMException.
                object[] pdatain = (object[])p_data_in;
                object[] pDataOUTOBJ;
                int iResult = com.ProgramLogin(pdatain, out pDataOUTOBJ, out p_txtError);
                p_data_out = pDataOUTOBJ;
                return iResult;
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
        /// Turns DBNull into {""} and forwards the call. This method never reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDatain;
            if (pDataIN is DBNull)
            {
                pDatain = new object[1];
                pDatain[0] = "";
            }
            else
            {
                // This cast is outside the try, so a non-array input throws InvalidCastException
                // unwrapped.
                pDatain = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTOBJ;
                int iResult = com.Generic(pDatain, out pDataOUTOBJ);
                pDataOUT = pDataOUTOBJ;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection is reported with the inactivity message, like a timeout.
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
        /// Returns the server's date and time. Errors are reported with two spaces between the type
        /// name and the text.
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

        /// <summary>
        /// Forwards the program code. Channel errors are reported, not retried.
        /// </summary>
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

        /// <summary>
        /// Converts the program array, forwards it and hands the service's output array back to the
        /// caller as an object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrProgramaOBJ = (object[])pArrPrograma;
                object[] pDataOUTOBJ;
                com.BuscarPathProgramaArreglo(pArrProgramaOBJ, pStParams, pStTipUsua, pStCodUsua, out pDataOUTOBJ);
                pDataOUT = pDataOUTOBJ;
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
        /// Forwards the input array and returns the service's integer result; channel errors are
        /// not retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDatain = (object[])pDataIN;
                return com.GenerarRMT(pDatain);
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
        /// Forwards the input array; channel errors are reported with the inactivity message.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDatain = (object[])pDataIN;
                com.AsignaEmpresa(pDatain);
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
        /// Runs the request on the service and returns its result code, output array and error
        /// text. This is the only non-Midas call that reconnects on channel errors.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            { 
                object[] pDatain = (object[])pDataIN;
                object[] pDataOUTOBJ;
                int iResult = com.EjecutarSQL(pDatain, out pDataOUTOBJ, out pStError);
                pDataOUT = pDataOUTOBJ;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The cast and locals are repeated because those of the try block are out of scope
                // here. Every return path must also assign both out parameters.
                InicializaServer();
                object[] pDatain = (object[])pDataIN;
                object[] pDataOUTOBJ;
                int iResult = com.EjecutarSQL(pDatain, out pDataOUTOBJ, out pStError);
                pDataOUT = pDataOUTOBJ;
                return iResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDatain = (object[])pDataIN;
                object[] pDataOUTOBJ;
                int iResult = com.EjecutarSQL(pDatain, out pDataOUTOBJ, out pStError);
                pDataOUT = pDataOUTOBJ;
                return iResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Must be called before any other method, and again whenever the target changes.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored first so that InicializaServer rebuilds the channel with the same arguments.
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel is aborted, as it may be faulted or its connection gone.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new channel starts a new session, so calls that need a login must follow
            // ProgramLogin.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on it would throw; so must one whose
        /// connection is gone without the channel being marked faulted.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A channel that is not faulted is closed normally, so the session ends in an
                // orderly way.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        // com is left set after closing, so a later Set_Appserver aborts this
                        // closed channel before replacing it.
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
    }
}
