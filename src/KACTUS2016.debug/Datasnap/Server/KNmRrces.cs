/*
 * Exposes a COM-callable object that forwards each call to a WCF service proxy held in com,
 * turning COM variants into the object arrays the service contract expects and service exceptions
 * into COMException. Set_Appserver must run first, since it stores the server and service names
 * and builds the proxy the forwarding methods use. ProgramLogin saves its payload so that
 * InicializaServer can rebuild the proxy and log in again. Several methods call InicializaServer
 * after a CommunicationException or TimeoutException and then repeat the call once. Dispose closes
 * the proxy, or aborts it when it has faulted.
 */
using System;
using System.Runtime.InteropServices; 
using System.ServiceModel;

namespace KNmRrcesBD
{
/// <summary>
/// COM-facing contract. Array parameters and outputs are typed object rather than object[] so that
/// COM variants can be passed; the class casts or wraps them before calling the service.
/// </summary>
[ComVisible(true), Guid("6C37D304-CF3E-4E66-9633-668C953BDADE")]
public interface IKNmRrces
{
    /// <summary>
    /// Must be called before any other member, because the others use the proxy it creates.
    /// </summary>
    void Set_Appserver(string servidor, string servicio);
    /// <summary>
    /// Returns the service's result code. InicializaServer treats 1 as a failed login.
    /// </summary>
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int Generic(object pDataIN, out object pDataOUT);
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
}


/// <summary>
/// Registered for COM with an auto-dual class interface, so COM clients reach every public member,
/// including the AS_ methods of Midas.IAppServer.
/// </summary>
[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("7485F7E9-1AB4-4870-9A9D-DECE579A4F23"), ProgId("KNmRrcesBD.KNmRrces")]
    public class KNmRrces : IKNmRrces, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy. It is null until Set_Appserver runs and is replaced on each
        /// InicializaServer call.
        /// </summary>
        private KNmRrcesBD.ServiceReference.IAppServerService com;
        /// <summary>
        /// Login payload saved by ProgramLogin so that InicializaServer can replay it after a lost
        /// connection.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        /// <summary>
        /// Error text from the last replayed login. It becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept so that InicializaServer can rebuild the proxy against the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_servicio;
        /// <summary>
        /// Appended to the exception type name when a timeout or communication error is reported
        /// without a retry.
        /// </summary>
        private string MensajeInactividad="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmRrces()
        {
        }

        /// <summary>
        /// Rebuilds the proxy from the stored endpoint and then logs in again with the saved
        /// payload. It depends on earlier calls to Set_Appserver and ProgramLogin, which fill
        /// g_servidor, g_servicio and g_data_in.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_servidor, g_servicio);
            // A return of 1 stops the retry with the server's error text. A communication failure
            // or timeout inside ProgramLogin returns 0 instead, so the caller goes on to repeat
            // its own call on the new proxy.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Both names are saved before the proxy is built, so a later reconnect reuses the same
        /// endpoint.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;

            // The wrapper's Channel becomes the proxy, replacing any previous one in com.
            com = new KactusDiscovery.ServiceWrapper<KNmRrcesBD.ServiceReference.IAppServerService>(servidor, servicio).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        /// <summary>
        /// Returns DBNull.Value instead of null, which COM clients receive as a null variant. A
        /// CommunicationException or TimeoutException causes one reconnect and one repeat of the
        /// call. An exception thrown during that repeat is not caught by the sibling handlers and
        /// reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return valor == null ? DBNull.Value : valor;
            }
            catch (FaultException ex)
            {
                // This handler comes ahead of CommunicationException, from which FaultException
                // derives. In the other order, server faults would trigger a reconnect and retry
                // instead of passing the server's message on.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnects and logs in again, then repeats the call once with the same
                // arguments.
                InicializaServer();
                object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return valor == null ? DBNull.Value : valor;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return valor == null ? DBNull.Value : valor;
            }
            catch (Exception ex)
            {
                // The exception's full type name is prefixed to its message so the COM client can
                // tell what kind of failure occurred.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before forwarding. A null CommandText becomes an empty string, and
        /// Params becomes an object array: DBNull becomes {""}, a scalar 5 becomes {5}, and an
        /// object[] is passed unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                // Replacing DBNull with an empty string makes the wrapping below produce {""}
                // rather than {DBNull}.
                Params = "";
            }

            object[] parametros;
            if (Params is object[] && !(Params is System.DBNull))
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string after each successful call, so values the
                // service returns through parametros are not passed back to the COM caller.
                Params = "";
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // The retry reuses the already normalized parametros and CommandText.
                InicializaServer();
                object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return valor;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
               return valor;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array, and DBNull becomes {""}. The cast runs before
        /// the try, so a non-array Data raises an InvalidCastException that is not converted to
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;

            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Only communication errors reconnect and retry here. A timeout is reported as the
                // inactivity message with no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Single reconnect and retry, as in AS_DataRequest. A second failure propagates
                // unwrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Same handling as AS_GetProviderNames: reconnect and retry on communication
                // errors only.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // Reconnects and repeats with the same Row and RequestType. Timeouts below are not
                // retried.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // This is the only AS_ method with no reconnect. Communication errors are rethrown
                // with their own message, and timeouts with the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Communication errors and timeouts do not throw here. They return 0, set p_data_out to a
        /// boxed integer 0 rather than an array, and copy the exception message into p_txtError.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed attempt leaves this
                // payload as the one InicializaServer replays.
                g_data_in = p_data_in;
                // The payload must be an object array. Any other value throws
                // InvalidCastException, which is caught below and rethrown as a COMException
                // carrying only its message.
                object[] dataIn = ((object[])p_data_in);
                object[] dataOut;
                int ret = com.ProgramLogin(dataIn, out dataOut, out p_txtError);                
                p_data_out = dataOut;
                return ret;
                
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Callers that read p_data_out need to check the return value and p_txtError
                // first, because on this path it holds 0, not an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one does not prefix the type name to the message.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}. Any other non-array input fails the cast before the try and
        /// reaches the caller unwrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is System.DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int ret = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
// No retry: communication errors and timeouts both become the type name followed by the inactivity
// message.
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The methods from here through AsignaEmpresa share one pattern. There is no retry, and
        /// communication errors and timeouts both become the type name, two spaces and the
        /// inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code as given, with no conversion of the argument.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument surfaces as a COMException
                // that carries the InvalidCastException type name.
                object[] dataIn = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array pDataIN is reported through the catch-all as a COMException.
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the argument must be an object array.
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on communication errors and timeouts, as AS_ApplyUpdates
        /// does. A failure during the retry propagates unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {            
            try
            {
                object[] dataIn = ((object[])pDataIN);
                object[] dataOut;
                int ret = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // The cast is repeated because dataIn declared inside the try is not in scope in
                // the catch blocks.
                object[] dataIn = ((object[])pDataIN);
                object[] dataOut;
                int ret = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ret;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object[] dataIn = ((object[])pDataIN);
                object[] dataOut;
                int ret = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ret;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Aborts a faulted proxy, because Close on a faulted WCF channel throws; otherwise it
        /// closes the proxy gracefully. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The casts assume the proxy in com also implements IClientChannel.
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

        #endregion
    }
}
