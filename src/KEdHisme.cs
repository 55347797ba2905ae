/*
 * Exposes a WCF service contract that requires sessions through a COM-visible class. Each method
 * forwards its arguments to the current channel, turns DBNull or untyped inputs into the object[]
 * the contract expects, and rethrows failures as COMException. Set_Appserver creates the channel
 * and must run before any service call. ProgramLogin and AsignaEmpresa record their inputs in
 * fields. InicializaServer uses those fields, with the saved endpoint values, to rebuild the
 * session after a communication error or timeout. Recovery differs by method: some reconnect and
 * send the call again, some reconnect and only report the error, and the rest only report it,
 * ProgramLogin by its return value.
 */
namespace KEdHismeBD {
    using System;
    using KactusDiscovery;    
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    /// <summary>
    /// COM clients create this class by its ProgId, and AutoDual lets them bind to its public
    /// members either early or late. The AS_* members implement Midas.IAppServer, the others
    /// implement IKEdHisme, and Dispose ends the channel. One instance holds one channel and one
    /// stored login, so every call on it shares that server session.
    /// </summary>
    [Guid("82A3D63E-53EF-4A9C-9711-AF18AF70F1CE")]
    [ProgId("KEdHismeBD.KEdHisme")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KEdHisme : IKEdHisme, Midas.IAppServer, IDisposable{
        /// <summary>
        /// Null until the first Set_Appserver. The contract declares SessionMode.Required, so each
        /// call uses the session of this one channel instance, and InicializaServer replaces the
        /// instance.
        /// </summary>
        private ServiceReference.IKEdHismeWCF channel;
        /// <summary>
        /// Input of the latest ProgramLogin. It is stored before the service call, so a login that
        /// failed is still the one InicializaServer replays.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of a replayed login land here and in g_Txterror and are not returned to any
        /// caller. g_Txterror becomes the COMException message when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the latest Set_Appserver, passed to it again on every reconnect.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Stays null until an AsignaEmpresa call succeeds. While it is null, InicializaServer
        /// replays only the login.
        /// </summary>
        private object g_empresa;
        /// <summary>
        /// Appended directly to the exception's full type name in Generic and in the AS_* methods
        /// that use it, and after two spaces in the other methods. For example, a timeout in
        /// AS_DataRequest gives "System.TimeoutException" followed at once by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Leaves channel null. A service method called before Set_Appserver throws
        /// NullReferenceException, which that method's general catch rethrows as a COMException.
        /// </summary>
        public KEdHisme() {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again after a connection loss or timeout. The login and
        /// the last company set through AsignaEmpresa are replayed.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_valueA, g_valueB);
            // A new channel starts a new server session, so the last login input is replayed on
            // it. Only a result of 1 counts as failure. If ProgramLogin itself hits a connection
            // loss or timeout it returns 0, so the login step does not throw in that case; a
            // company to set again then fails with a COM error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
            if (g_empresa != null) {
                AsignaEmpresa(g_empresa);
            }
        }

        /// <summary>
        /// Replaces the channel, aborting the previous one. The two values are kept for later
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB){
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort is used instead of Close because it ends the old channel at once and does not
            // throw when that channel is already faulted, as it may be when InicializaServer calls
            // this.
            if (channel != null) {
                ((System.ServiceModel.IClientChannel) channel).Abort();
            }
            channel = new ServiceWrapper<ServiceReference.IKEdHismeWCF>(valueA, valueB).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData){
            try{
                var result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes to the client as a
                // null variant.
                return result ?? System.DBNull.Value;
            }catch (System.ServiceModel.FaultException ex){
                // FaultException derives from CommunicationException, so this clause must stay
                // before the CommunicationException clause. A fault raised by the service passes
                // on its message only and never triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                // Retries once, and only when the channel had already failed before this call, so
                // the delta never reached the server. Otherwise it may have been applied there and
                // is not sent again. An exception thrown by this retry or by InicializaServer comes
                // from inside a catch clause, so the later catch clauses do not handle it and it
                // reaches the caller unconverted.
                InicializaServer();
                // Any other CommunicationException, such as one raised while the delta was in
                // flight, ends here after the reconnect.
                if (!(ex is CommunicationObjectFaultedException)) {
                    throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
                }
                var result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? System.DBNull.Value;
            }catch (TimeoutException ex){
                // The server may have applied the delta before the timeout, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                // Handles everything else, including NullReferenceException before Set_Appserver.
                // The message is the full type name followed directly by the exception text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Prepares the COM arguments before forwarding, because the contract takes Params as
        /// object[]: a null CommandText becomes "" and a Params that is not an array is wrapped in
        /// a one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData){
            object[] paramsArray;
            if (CommandText == null) {
                CommandText = "";
            }
            // For example, DBNull Params becomes "" and the service receives {""}, Params 5 is
            // sent as {5}, and an object[] is sent as that same array.
            if (Params is System.DBNull) {
                Params = "";
            }
            if (!(Params is object[]) || Params is System.DBNull) {
                paramsArray = new object[1];
                paramsArray[0] = Params;
            }else{
                paramsArray = (object[]) Params;
            }

            try
            {
                var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                // A caller that passed an array receives the array returned by the service; any
                // other Params is reset to "" after the call.
                Params = Params is object[] ? (object) paramsArray : "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException){
                // Unlike AS_ApplyUpdates, this sends the request again after any communication
                // error, whatever state the channel was in before the call.
                InicializaServer();

                var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = Params is object[] ? (object) paramsArray : "";
                return result;
            }
            catch (TimeoutException){
                // A timeout also leads to a reconnect and a second request, which AS_ApplyUpdates
                // and EjecutarSQL do not do.
                InicializaServer();

                // The retry sends paramsArray as it was left by the failed call, because it is
                // passed by ref.
                var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = Params is object[] ? (object) paramsArray : "";
                return result;
            }
            catch (System.Exception ex){
                // Every other exception, including an unexpected failure of the service call,
                // becomes a COMException whose message is the type name followed directly by the
                // exception text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data){
            object[] dataArray;
            // Data must be DBNull or an object[]. DBNull is sent as {""}. The cast of any other
            // value runs before the try, so a wrong type raises InvalidCastException to the caller
            // rather than a COMException.
            if (!(Data is System.DBNull)) {
                dataArray = (object[]) Data;
            }else{
                dataArray = new object[1];
                dataArray[0] = "";
            }
            try {
                return channel.AS_DataRequest(ProviderName, dataArray);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException){
                // Like AS_GetRecords, this reconnects and sends again after any communication
                // error.
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, dataArray);
            }catch (TimeoutException ex){
                // A timeout here gets no reconnect and no second request, only the COMException.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's provider names, with the same recovery as AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames(){
            try {
                return channel.AS_GetProviderNames();
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException){
                InicializaServer();
                return channel.AS_GetProviderNames();
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref to both calls, so the second request carries whatever value
        /// the failed call left in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData){
            try{
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException){
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same recovery as AS_GetParams: reconnect and send again on a communication error, report
        /// only on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData){
            try{
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException){
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication error is reported with its own message only, without
        /// the type name or the timeout text, and the channel is left as it was.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData){
            try{
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's login code, and InicializaServer treats 1 as failure. A connection
        /// loss or timeout does not throw: the method returns 0, sets p_data_out to a boxed 0 and
        /// sets p_txtError to the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError){
            try{
                g_data_in = p_data_in;
                object[] dataOut;
                // p_data_in must be an object[]. The cast is inside the try, so a wrong type comes
                // back as a COMException carrying the cast error's message.
                int result = channel.ProgramLogin((object[]) p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }catch (TimeoutException ex){
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT){
            object[] dataIn;
            // DBNull becomes {""}. Any other value is cast before the try, so a value that is not
            // an array raises InvalidCastException rather than a COMException.
            if (pDataIN is DBNull) {
                dataIn = new object[1];
                dataIn[0] = "";
            }else{
                dataIn = (object[]) pDataIN;
            }
            try{
                object[] dataOut;
                int result = channel.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                // No reconnect here. If the channel is left faulted, a later call to a method such
                // as AS_GetRecords meets CommunicationObjectFaultedException and rebuilds the
                // session.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Failures are only reported, with two spaces between
        /// the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor(){
            try{
                return channel.BuscarFechaServidor();
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the code unchanged and only reports failures, the same way as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg){
            try{
                channel.ActualizarSalidas(pStCodProg);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type arrives
        /// as a COMException. The service's output array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT){
            try{
                object[] dataOut;
                channel.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's int result unchanged. The input cast and all errors are handled
        /// inside the try and reported as COMException without a reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN){
            try{
                return channel.GenerarRMT((object[]) pDataIN);
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN){
            try{
                // If this call throws, g_empresa keeps the previous company, and later reconnects
                // replay that one.
                channel.AsignaEmpresa((object[]) pDataIN);
                // Saved so that InicializaServer can set the same company on a new channel.
                g_empresa = pDataIN;
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }catch (CommunicationException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (TimeoutException ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes back the service's result code, output array and error text unchanged. The input
        /// cast sits inside the try, so a wrong type is reported as a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError){
            try{
                object[] dataOut;
                int result = channel.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }catch (System.ServiceModel.FaultException ex){
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Sends the same input again after logging in on a new channel only when the
                // channel had already failed before this call, so the statement never reached the
                // server. Otherwise it may have run there and is not sent again.
                InicializaServer();
                if (!(ex is CommunicationObjectFaultedException)) {
                    throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
                }

                object[] dataOut;
                int result = channel.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // The statement may have run on the server before the timeout, so it is not sent
                // again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex){
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Aborts a faulted channel, because Close would throw on it, and otherwise closes the
        /// channel so the session ends normally. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose(){
            if (channel != null) {
                if (((System.ServiceModel.IClientChannel) channel).State == System.ServiceModel.CommunicationState.Faulted){
                    ((System.ServiceModel.IClientChannel) channel).Abort();
                    return;
                }
                ((System.ServiceModel.IClientChannel) channel).Close();
            }
        }
    }
}
