namespace KEdHismeBD.Tests {
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Drives KEdHisme as a COM client does, against the stand-in service hosted in this process.
    /// </summary>
    public class KEdHismeTests : IDisposable {
        private readonly int port;
        private ServiceHost host;
        private readonly KEdHisme client = new KEdHisme();
        private object ownerData;

        public KEdHismeTests(){
            // Binding port 0 makes the system pick a free port; the listener is stopped at once so
            // the host, and later RestartHost, can open that same port.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            // Open keeps the provider names in a static field, so every session sees them;
            // ProviderReads expects them back as "EMPLEADOS,NOMINA".
            host = KEdHismeService.Open(port, new[] { "EMPLEADOS", "NOMINA" });
            client.Set_Appserver("localhost:" + port, "KEdHismeWCF");
        }

        public void Dispose(){
            host.Abort();
        }

        private int Login(string user, out object dataOut, out string error){
            return client.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        private void Login(){
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        /// <summary>
        /// Takes the stand-in's printed calls and drops the session's connection right after the
        /// call named in Drop has run on the server.
        /// </summary>
        private class CallLog : System.IO.StringWriter {
            public string Drop;

            public override void WriteLine(string value){
                base.WriteLine(value);
                if (Drop != null && value.StartsWith(Drop + "(")) {
                    Drop = null;
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        /// <summary>
        /// The client's session belongs to the old host, so its next call has to reconnect to the
        /// reopened one.
        /// </summary>
        private void RestartHost(){
            host.Close();
            host = KEdHismeService.Open(port, new[] { "EMPLEADOS" });
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrServerError(){
            object dataOut;
            string error;
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario no indicado", error);
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic_AnswersWithCompanyAndInput(){
            Login();
            client.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "A", 7 }, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "A", 7 }, dataOut);
            // DBNull is expected to reach the server as a one-element array holding "", so the
            // count is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "" }, dataOut);
        }

        [Fact]
        public void ServerMembers_AnswerFromInput(){
            Login();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("NOM001");
            object dataOut;
            string error;
            client.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "/P", "ADM", "ana", out dataOut);
            Assert.Equal(new object[] { "NOM001|/P|ADM|ana", "CON002|/P|ADM|ana" }, dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { "2026", "12", "A" }));
            Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT 1 WHERE ? = 1", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1 WHERE ? = 1", 1 }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProviderReads_WrapTheirInput(){
            Login();
            Midas.IAppServer appServer = client;
            Assert.Equal("EMPLEADOS,NOMINA", appServer.AS_GetProviderNames());
            Assert.Equal("NOMINA", appServer.AS_GetParams("NOMINA", ref ownerData));
            int recsOut;
            object parameters = DBNull.Value;
            // DBNull Params is expected to arrive as one empty element. Joining EMPLEADOS, SELECT
            // and "" gives "EMPLEADOS|SELECT|" with a count of 1, and Params comes back as "".
            Assert.Equal("EMPLEADOS|SELECT|", appServer.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = 5;
            // A scalar 5 is expected to arrive as a one-element array, and the null CommandText
            // prints as an empty field.
            Assert.Equal("EMPLEADOS||5", appServer.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            parameters = new object[] { "A", 2 };
            Assert.Equal("EMPLEADOS|X|A|2", appServer.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "X", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("EMPLEADOS|", appServer.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Assert.Equal("EMPLEADOS|P|1", appServer.AS_DataRequest("EMPLEADOS", new object[] { "P", 1 }));
            Assert.Equal("EMPLEADOS|FILA|2", appServer.AS_RowRequest("EMPLEADOS", "FILA", 2, ref ownerData));
        }

        [Fact]
        public void ProviderWrites_ReturnDBNullForNoErrors(){
            Login();
            Midas.IAppServer appServer = client;
            object parameters = "EMP01";
            appServer.AS_Execute("EMPLEADOS", "DELETE FROM T WHERE C = :C", ref parameters, ref ownerData);
            int errorCount;
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("EMPLEADOS", "DELTA", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void Errors_BecomeCOMException(){
            object dataOut;
            string error;
            var ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "A" }));
            Assert.Contains("ProgramLogin", ex.Message);
            Login();
            // A string where EjecutarSQL takes an array is expected to fail with a message naming
            // InvalidCastException.
            ex = Assert.Throws<COMException>(() => client.EjecutarSQL("SELECT 1", out dataOut, out error));
            Assert.Contains("InvalidCastException", ex.Message);
            client.Dispose();
            Assert.Throws<COMException>(() => client.Generic(new object[] { "A" }, out dataOut));
        }

        [Fact]
        public void LostConnection_RetriesWithLoginAndCompanyReplayed(){
            Login();
            client.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;
            string error;
            int recsOut;
            object parameters = "A";
            RestartHost();
            Assert.Equal("EMPLEADOS|X|A", ((Midas.IAppServer) client).AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "X", ref parameters, ref ownerData));
            // Writes that ran before the connection dropped are reported, not sent again; the next call runs on a new session.
            var console = Console.Out;
            var log = new CallLog();
            Console.SetOut(log);
            log.Drop = "EjecutarSQL";
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            log.Drop = "AS_ApplyUpdates";
            Assert.Throws<COMException>(() => ((Midas.IAppServer) client).AS_ApplyUpdates("EMPLEADOS", "DELTA", 0, out recsOut, ref ownerData));
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // Console.Out is process-wide, so it is restored before the asserts read the captured
            // text.
            Console.SetOut(console);
            // Two EjecutarSQL lines are the dropped call and the later successful one; any resend
            // would raise these counts.
            Assert.Equal(2, log.ToString().Split('\n').Count(line => line.StartsWith("EjecutarSQL(")));
            Assert.Equal(1, log.ToString().Split('\n').Count(line => line.StartsWith("AS_ApplyUpdates(")));
            client.Generic(new object[0], out dataOut);
            // User and company are still present after the reconnects, so the company is expected
            // to be replayed along with the login.
            Assert.Equal(new object[] { "ana", "EMP01" }, dataOut);
            RestartHost();
            // After this second restart the call is expected to fail with this text instead of
            // reconnecting.
            var ex = Assert.Throws<COMException>(() => client.Generic(new object[0], out dataOut));
            Assert.Contains("El tiempo de inactividad", ex.Message);
            // Mono's net.tcp channel connects when created: the server goes after a login on a new one.
            client.Set_Appserver("localhost:" + port, "KEdHismeWCF");
            Login();
            host.Close();
            // With the host closed, ProgramLogin is expected to return 0 but fill pStError instead
            // of throwing.
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.NotEmpty(error);
        }
    }
}
