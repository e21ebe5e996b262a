using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using ValreviaDiscovery;
using KNmHeasiBD.ServiceReference;

namespace KNmHeasiBD
{
    /// <summary>
    /// Funciones publicas de la clase KNmHeasi 
    /// </summary>
    [ComVisible(true), Guid("DF71B7FA-E5A3-4455-99BA-94107CBCC96D")]
    [ClassInterface(ClassInterfaceType.AutoDual),
    ProgId("KNmHeasiBD.KNmHeasi")]
    public class KNmHeasi : IKNmHeasi, Midas.IAppServer, IDisposable
    {
        #region VARIABLES GLOBALES
        /// <summary>
        /// The WCF session channel for every call. Set_Appserver replaces it, and InicializaServer
        /// replaces it again before a retry.
        /// </summary>
        private IAppServerService com;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// g_host and g_port keep the server's host and port from the last Set_Appserver call, so
        /// InicializaServer can build a new channel to the same endpoint without asking the COM
        /// caller again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Mensaje de error cuando el servidor se reinicia por permanececer inactivo 
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        /// <summary>
        /// Constructor de la clase KNmHeasi
        /// </summary>
        public KNmHeasi()
        {
            
        }

        /// <summary>
        /// Inicializa y hace login al servidor
        /// </summary>
        private void InicializaServer()
        {
            // The order matters. The contract is SessionMode.Required, so a new channel opens a
            // new server session with no login yet. ProgramLogin must run on that new channel
            // before the failed call is retried.
            Set_Appserver(g_host, g_port);
            // This replays the login with the last p_data_in that ProgramLogin stored. Only a
            // result of 1 counts as a failure here. ProgramLogin returns 0 when it catches a
            // CommunicationException or TimeoutException, so in that case no exception is thrown
            // here and the caller goes on to its retry or its report.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// This must be called before any other member, because com stays null until then. It
        /// records valueA and valueB for later re-logins, aborts the previous channel and then
        /// builds a new one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            var factory = new ServiceWrapper<IAppServerService>(valueA, valueB);
            com = factory.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Destructor de las clases
        /// </summary>
        public void Dispose()
        {
            // Abort is used on a faulted channel, and on one whose Close fails, because Close on
            // a faulted or dropped WCF channel throws instead of closing.
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    try
                    {
                        ((IClientChannel)this.com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)this.com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)this.com).Abort();
                    }
                }
            }
        }

        
        /// <summary>
        /// Aplica los cambios de la tabla en el servidor
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Delta"></param>
        /// <param name="MaxErrors"></param>
        /// <param name="ErrorCount"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        #region Midas.IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first.
            // Otherwise server-side faults would trigger a reconnect and retry. TimeoutException
            // is not a CommunicationException, so it needs its own catch.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so the COM caller receives a null variant
                // instead of an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // error del server inactivo, reinicializar
                InicializaServer();
                // This is the only retry, and it runs inside the catch block. An exception here is
                // not caught by the later catch clauses of the same try. It reaches the caller as
                // is, not wrapped in a COMException.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException te)
            {
                // The client logs in again, but does not resend the delta: the server may already
                // have applied it. Like AS_DataRequest, AS_GetProviderNames, AS_GetParams and
                // AS_RowRequest, it reports the timeout with Message.
                InicializaServer();
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Recibe resultado de un select del servidor
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Count"></param>
        /// <param name="RecsOut"></param>
        /// <param name="Options"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }

            // A DBNull from the COM side becomes "". The else branch below then wraps it, so the
            // server receives { "" }.
            if (Params is System.DBNull) { Params = ""; }

            object[] objConvParams;

            if (Params is object[])
            {
                objConvParams = (object[])Params;
            }
            else
            {
                // Any non-array value is wrapped in a one-element array to match the object[]
                // contract. For example, 5 becomes { 5 }.
                objConvParams = new object[] { Params };
            }
            
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objConvParams, ref OwnerData);
                // After a successful call, Params always comes back to the caller as "". Values
                // the server returns in objConvParams are not copied back.
                Params = "";
                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // error del server inactivo, reinicializar
                InicializaServer();
                // The retry sends the same objConvParams array that was built before the first
                // attempt.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objConvParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objConvParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Recibe un request a executar
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objConvParams;

            if (!(Data is DBNull))
            {
                // This cast runs outside the try block. A value that is neither DBNull nor
                // object[] raises InvalidCastException directly, not a COMException.
                objConvParams = (object[])Data;
            }
            else
            {
                // A DBNull input is sent as a one-element array holding "".
                objConvParams = new object[] { ""};
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objConvParams);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objConvParams);
            }
            catch (TimeoutException te)
            {
                // Message is appended to the exception type name with no separator, so the caller
                // sees, for example, "System.TimeoutException" followed directly by the text.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Recibe los providers del servidor
        /// </summary>
        /// <returns></returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Recibe los parametros de un provider dado
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Solicita una fila al servidor
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Row"></param>
        /// <param name="RequestType"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // error del server inactivo, reinicializar
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Envia un un procedimiento (procedure)
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ members, AS_Execute never reconnects or retries. A dropped
                // session surfaces as a COMException carrying the channel's own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
    
        #endregion IAppServer Members del server

        #region Implementacion de la Interface IKNmHeasi
        #region IKNmHeasi Members
        /// <summary>
        /// Valida log de usuario en el programa
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            
            try
            {
                // The input is stored before the cast. InicializaServer depends on this to repeat
                // the login after reconnecting. A value that is not object[] is still stored, and
                // the cast then fails through the general catch.
                this.g_data_in = p_data_in;
                object[] arrParams = (object[])p_data_in;
                object[] arrResultado;
                int resultado = com.ProgramLogin(arrParams, out arrResultado, out p_txtError);
                p_data_out = arrResultado;
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                // On a channel failure or timeout, ProgramLogin does not throw. It returns 0 with
                // p_data_out set to 0 and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = comEx.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {

                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Sends a generic request. DBNull input is sent as { "" }, and any other input must be an
        /// object[]. There is no reconnect: a channel failure or timeout throws a COMException with
        /// Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrIN;

            if(pDataIN is System.DBNull)
            {
                // This matches the substitution AS_DataRequest uses for DBNull.
                arrIN = new object[]{""};
            }
            else
            {
                arrIN = (object[])pDataIN;
            }
            
            try
            {
                object[] arrOUT;
                int resultado = com.Generic(arrIN, out arrOUT);
                pDataOUT = arrOUT;
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime. There is no retry, so an idle-session drop reaches the
        /// caller as a COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                // The members from here to GenerarRMT and AsignaEmpresa separate the type name and
                // the text with two spaces. The AS_ members do not add that separator.
                throw new COMException(comEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The server fills pDataOUT. A failure of any kind is
        /// rethrown as a COMException, with no retry.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
           try
            {
                object[] arrIN = (object[])pArrPrograma;
                object[] arrResultado;
                com.BuscarPathProgramaArreglo(arrIN, pStParams, pStTipUsua, pStCodUsua, out arrResultado);
                pDataOUT = arrResultado;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]. The int comes back from the server unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrConexion = (object[])pDataIN;
                return com.GenerarRMT(arrConexion);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]. Nothing is returned, so the call either completes or throws
        /// a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrIN = (object[])pDataIN;
                com.AsignaEmpresa(arrIN);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new COMException(comEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// This is the only IKNmHeasi member that logs in again and retries after a channel
        /// failure. After a timeout it logs in again but does not retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrIN = (object[])pDataIN;
                object[] arrOUT;
                int resultado = com.EjecutarSQL(arrIN, out arrOUT, out pStError);
                pDataOUT = arrOUT;
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // error del server inactivo, reinicializar
                InicializaServer();
                // The array is cast again because the arrIN declared in the try block is not in
                // scope inside the catch.
                object[] arrIN = (object[])pDataIN;
                object[] arrOUT;
                int resultado = com.EjecutarSQL(arrIN, out arrOUT, out pStError);
                pDataOUT = arrOUT;
                return resultado;
            }
            catch (TimeoutException te)
            {
                // The client logs in again, but does not run the statement again: the server may
                // already have run it.
                InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Interface de KNmHeasi
    /// </summary>
    [ComVisible(true), Guid("9551E200-B5BF-4B28-A688-249E313AC58C")]
    public interface IKNmHeasi
    {
        /// <summary>
        /// IKNmHeasi is COM-visible with the default dual interface layout. Reordering, inserting
        /// or removing members shifts the vtable slots that early-bound COM clients were compiled
        /// against.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
