// Does the COM client's part: creates KEdHisme, logs in and calls each member once with inputs of its own.
// Usage: Example.exe ADDRESS SERVICE USER PASSWORD COMPANY
namespace Example {
    using System;
    using KEdHismeBD;

    public static class Program {
        /// <summary>
        /// An object[] prints as the name, then one indented line per element; any other value,
        /// null included, prints after "name: " on one line.
        /// </summary>
        private static void Print(string name, object value){
            var items = value as object[];
            if (items == null) {
                Console.WriteLine(name + ": " + value);
                return;
            }
            Console.WriteLine(name + ":");
            foreach (var item in items) {
                Console.WriteLine("    " + item);
            }
        }

        /// <summary>
        /// Arguments in order are address, service, user, password and company; with fewer than
        /// five, IndexOutOfRangeException escapes the catch, though finally still disposes the
        /// client.
        /// </summary>
        public static int Main(string[] args){
            var client = new KEdHisme();
            try {
                object dataOut;
                string error;
                client.Set_Appserver(args[0], args[1]);
                int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Print("ProgramLogin", result);
                Print("  pDataOUT", dataOut);
                Print("  error", error);
                if (result == 1) {
                    return 1;
                }
                client.AsignaEmpresa(new object[] { args[4] });
                Console.WriteLine("AsignaEmpresa: " + args[4]);
                Print("Generic", client.Generic(new object[] { "CONSULTA", 2026 }, out dataOut));
                Print("  pDataOUT", dataOut);
                Print("BuscarFechaServidor", client.BuscarFechaServidor());
                client.ActualizarSalidas("NOM001");
                Console.WriteLine("ActualizarSalidas: NOM001");
                client.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "/P", "ADM", args[2], out dataOut);
                Print("BuscarPathProgramaArreglo", dataOut);
                Print("GenerarRMT", client.GenerarRMT(new object[] { "2026", "12" }));
                Print("EjecutarSQL", client.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE COD_EMPR = ?", args[4] }, out dataOut, out error));
                Print("  pDataOUT", dataOut);
                Print("  error", error);

                Midas.IAppServer appServer = client;
                object ownerData = null;
                // Held as object since AS_GetRecords takes Params by ref as object.
                object parameters = new object[] { args[4] };
                int count;
                object names = appServer.AS_GetProviderNames();
                Print("AS_GetProviderNames", names);
                // The names arrive as one comma-separated string and the first is used, so
                // "EMPLEADOS,NOMINA" gives EMPLEADOS.
                string provider = ((string) names).Split(',')[0];
                Print("AS_GetParams", appServer.AS_GetParams(provider, ref ownerData));
                Print("AS_GetRecords", appServer.AS_GetRecords(provider, -1, out count, 0, "SELECT * FROM EMPLEADOS WHERE COD_EMPR = :EMPRESA", ref parameters, ref ownerData));
                Print("  RecsOut", count);
                Print("AS_DataRequest", appServer.AS_DataRequest(provider, new object[] { "PAGINA", 1 }));
                Print("AS_RowRequest", appServer.AS_RowRequest(provider, "FILA", 1, ref ownerData));
                // A bare value rather than an array, as the tests also pass to AS_Execute.
                parameters = args[4];
                appServer.AS_Execute(provider, "DELETE FROM TEMPORAL WHERE COD_EMPR = :EMPRESA", ref parameters, ref ownerData);
                Console.WriteLine("AS_Execute: " + provider);
                Print("AS_ApplyUpdates", appServer.AS_ApplyUpdates(provider, "DELTA", 0, out count, ref ownerData));
                Print("  ErrorCount", count);
                return 0;
            }catch (System.Runtime.InteropServices.COMException ex){
                Console.WriteLine("COMException: " + ex.Message);
                return 1;
            }finally{
                // Runs on every exit, including the early return after a failed login.
                client.Dispose();
            }
        }
    }
}
