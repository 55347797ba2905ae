// Stand-in for the application server: serves IKEdHismeWCF on net.tcp, one instance per session, and
// answers each call from its input and the session. Sign-in is not rebuilt: any password is taken.
namespace AppServer {
    using System;
    using System.Linq;
    using System.ServiceModel;
    using KEdHismeBD.ServiceReference;

    // Mono sends a FaultException's own text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KEdHismeService : IKEdHismeWCF {
        private static string[] providers = new string[0];
        private string user;
        private object company;

        /// <summary>
        /// Opens the host at net.tcp://localhost:{port}/KEdHismeWCF on the binding of ServiceWrapper.
        /// </summary>
        public static ServiceHost Open(int port, string[] providerNames){
            providers = providerNames;
            var host = new ServiceHost(typeof(KEdHismeService));
            host.AddServiceEndpoint(typeof(IKEdHismeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KEdHismeWCF");
            host.Open();
            return host;
        }

        private static string Text(object value){
            var items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items.Select(Text)) + "}";
        }

        private static string Join(params object[] items){
            return string.Join("|", items.Select(Text));
        }

        private static void Print(string operation, params object[] args){
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Text)) + ")");
        }

        /// <summary>
        /// Prints the call and refuses it on a session that has not logged in.
        /// </summary>
        private void Call(string operation, params object[] args){
            Print(operation, args);
            if (user == null) {
                throw new FaultException("No ha iniciado sesión: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError){
            Print("ProgramLogin", (object) pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (name == "") {
                pDataOUT = new object[0];
                pStError = "Usuario no indicado";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN){
            Call("AsignaEmpresa", (object) pDataIN);
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT){
            Call("Generic", (object) pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor(){
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg){
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT){
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object) Join(program, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN){
            Call("GenerarRMT", (object) pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError){
            Call("EjecutarSQL", (object) pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_GetProviderNames(){
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData){
            Call("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData){
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Join(new object[] { ProviderName, CommandText }.Concat(Params).ToArray());
        }

        public object AS_DataRequest(string ProviderName, object[] Data){
            Call("AS_DataRequest", ProviderName, Data);
            return Join(new object[] { ProviderName }.Concat(Data).ToArray());
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData){
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Join(ProviderName, Row, RequestType);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData){
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData){
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }
    }

    public static class Program {
        public static void Main(string[] args){
            KEdHismeService.Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + args[0] + "/KEdHismeWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
