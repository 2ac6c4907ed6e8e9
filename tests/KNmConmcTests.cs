using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Text;
using AppServerStub;
using Xunit;

namespace AppServerBridge.Tests
{
    public class KNmConmcTests : IDisposable
    {
        /// <summary>
        /// The text that the lost-connection tests expect at the end of the COMException message,
        /// after the exception's type name.
        /// </summary>
        private const string inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly KNmConmc conn = new KNmConmc();

        public KNmConmcTests()
        {
            // The host is opened before Set_Appserver so that the server is already listening when
            // the client's channel is created.
            host = AppServer.Open(port);
            conn.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open sessions, and works too after
            // a test has already closed the host.
            host.Abort();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose an unused port; Stop releases it again so that
            // AppServer.Open can bind to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private int Login(string user, out object dataOut, out string error)
        {
            return conn.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error);
        }

        private void LoggedIn()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        private object Apply(string provider, params string[] records)
        {
            int errorCount;
            object ownerData = null;
            return conn.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(string.Join("\n", records)), -1, out errorCount, ref ownerData);
        }

        private string GetRecords(string provider, int count, out int recsOut, ref object param)
        {
            object ownerData = null;
            return Encoding.UTF8.GetString((byte[])conn.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref ownerData));
        }

        private void RestartHost()
        {
            // The new host has no session for this client, so the client's next call meets a
            // dropped connection.
            host.Close();
            host = AppServer.Open(port);
        }

        private void LoseConnection()
        {
            LoggedIn();
            RestartHost();
        }

        [Fact]
        public void ProgramLogin_logs_in_and_a_refused_login_returns_1_with_the_server_text()
        {
            object dataOut;
            string error;
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Login refused: no user given", error);

            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_without_a_server_returns_0_with_the_transport_error_and_login_data_not_an_array_throws()
        {
            // Mono's channel connects when it is created, so the server goes away after Set_Appserver.
            LoggedIn();
            host.Close();
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
            // After a transport failure the test expects 0 in dataOut and a non-empty error,
            // rather than an exception.
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));

            // A login argument that is a string rather than an object array must fail as a
            // COMException.
            Assert.Throws<COMException>(() => conn.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void AS_ApplyUpdates_stores_the_records_and_returns_DBNull_for_a_null_result()
        {
            LoggedIn();
            Assert.Equal(DBNull.Value, Apply("apply", "a", "b"));
            Assert.Equal(new[] { "a", "b" }, AppServer.Records["apply"]);
        }

        [Fact]
        public void AS_GetRecords_reads_at_most_Count_records_and_returns_Params_as_empty()
        {
            LoggedIn();
            Apply("getrecords", "a", "b", "c");
            int recsOut;
            object param = DBNull.Value;
            Assert.Equal("a\nb", GetRecords("getrecords", 2, out recsOut, ref param));
            Assert.Equal(2, recsOut);
            Assert.Equal("", param);
        }

        [Fact]
        public void AS_GetProviderNames_and_AS_GetParams_describe_the_providers()
        {
            LoggedIn();
            Apply("params", "a", "b");
            // Other tests' providers remain in the static store, so only membership is checked.
            Assert.Contains("params", ((string)conn.AS_GetProviderNames()).Split('\n'));
            object ownerData = null;
            Assert.Equal(2, conn.AS_GetParams("params", ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_sends_DBNull_as_one_empty_value_and_AS_RowRequest_reads_a_row()
        {
            LoggedIn();
            Assert.Equal("", conn.AS_DataRequest("rows", DBNull.Value));
            Assert.Equal("a,1", conn.AS_DataRequest("rows", new object[] { "a", 1 }));
            Apply("rows", "a", "b");
            object ownerData = null;
            // Row 1 is a zero-based index into a, b, so the answer is "b".
            Assert.Equal("b", conn.AS_RowRequest("rows", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_Execute_runs_the_command_on_the_provider()
        {
            LoggedIn();
            Apply("execute", "a", "b", "a");
            object param = null, ownerData = null;
            conn.AS_Execute("execute", "a", ref param, ref ownerData);
            Assert.Equal(new[] { "b" }, AppServer.Records["execute"]);
        }

        [Fact]
        public void Generic_returns_the_server_result_and_data()
        {
            LoggedIn();
            object dataOut;
            Assert.Equal(2, conn.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_date()
        {
            LoggedIn();
            // Client and server run on the same machine, so a one-minute window on each side
            // absorbs the call's delay.
            Assert.InRange(conn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_records_the_program_exit()
        {
            LoggedIn();
            conn.ActualizarSalidas("EXIT1");
            Assert.Contains("EXIT1", AppServer.Exits);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            LoggedIn();
            object dataOut;
            conn.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "ana/P1", "ana/P2" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_hands_the_values_to_the_server()
        {
            LoggedIn();
            Assert.Equal(2, conn.GenerarRMT(new object[] { "RMT1", "RMT2" }));
            Assert.Contains("RMT2", AppServer.RmtValues);
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            LoggedIn();
            conn.AsignaEmpresa(new object[] { "EMP1" });
            object dataOut;
            string error;
            conn.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
            Assert.Equal("EMP1", ((object[])dataOut)[0]);
        }

        [Fact]
        public void EjecutarSQL_returns_the_server_answer_and_its_error_text()
        {
            LoggedIn();
            object dataOut;
            string error;
            Assert.Equal(0, conn.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal("select 1", ((object[])dataOut)[1]);
            Assert.Equal(1, conn.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No SQL statement given", error);
        }

        [Fact]
        public void Dispose_closes_the_channel_and_aborts_a_faulted_one()
        {
            LoggedIn();
            // Once disposed, a call must fail as a COMException instead of reaching the server.
            conn.Dispose();
            Assert.Throws<COMException>(() => conn.BuscarFechaServidor());

            // Mono's client channel never faults by itself on a lost connection, so the test faults
            // the channel behind Mono's proxy.
            conn.Set_Appserver("localhost", port.ToString());
            // Reads KNmConmc's private field "com", takes Mono's real proxy behind it and the
            // proxy's private "channel" field, then calls the non-public CommunicationObject.Fault
            // to put that channel into the Faulted state.
            object proxy = RemotingServices.GetRealProxy(typeof(KNmConmc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conn));
            ICommunicationObject channel = (ICommunicationObject)proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            typeof(System.ServiceModel.Channels.CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
            conn.Dispose();
            // A faulted channel cannot be closed normally, so ending Closed shows that Dispose
            // took it down through Abort.
            Assert.Equal(CommunicationState.Closed, channel.State);
        }

        [Fact]
        public void Calls_reconnect_and_log_in_again_after_a_lost_connection_and_resend_no_update_or_SQL()
        {
            LoggedIn();
            Apply("retry", "a");
            RestartHost();
            int recsOut;
            object param = new object[] { "p" };
            Assert.Equal("a", GetRecords("retry", 0, out recsOut, ref param));
            Assert.Equal("", param);

            // The first attempt may have reached the server, so these report the failure instead.
            RestartHost();
            // The expected message is the exception's type name followed directly by the
            // inactivity text, with no space between them.
            Assert.Matches(@"^System\.[\w.]+Exception" + inactivity + "$", Assert.Throws<COMException>(() => Apply("retry", "b")).Message);
            // Only "a" is stored, which shows the lost update was not sent a second time.
            Assert.Equal(new[] { "a" }, AppServer.Records["retry"]);
            RestartHost();
            object dataOut;
            string error;
            // EjecutarSQL's message puts two spaces between the type name and the text.
            Assert.Matches(@"^System\.[\w.]+Exception  " + inactivity + "$", Assert.Throws<COMException>(() => conn.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error)).Message);
            // The next call succeeds, so the connection is usable again after the failure.
            Assert.Equal(0, conn.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        }

        [Fact]
        public void Calls_that_do_not_retry_report_a_lost_connection_in_their_own_formats()
        {
            // On Mono the first call after the server's restart fails with a TimeoutException.
            LoseConnection();
            // BuscarFechaServidor uses the two-space format.
            Assert.Matches(@"^System\.[\w.]+Exception  " + inactivity + "$", Assert.Throws<COMException>(() => conn.BuscarFechaServidor()).Message);
            // Each part starts again from a new channel before its own login and restart.
            conn.Set_Appserver("localhost", port.ToString());
            LoseConnection();
            object dataOut;
            // Generic and AS_Execute use the format without a space.
            Assert.Matches(@"^System\.[\w.]+Exception" + inactivity + "$", Assert.Throws<COMException>(() => conn.Generic(new object[] { "a" }, out dataOut)).Message);
            conn.Set_Appserver("localhost", port.ToString());
            LoseConnection();
            object param = null, ownerData = null;
            Assert.Matches(@"^System\.[\w.]+Exception" + inactivity + "$", Assert.Throws<COMException>(() => conn.AS_Execute("execute", "a", ref param, ref ownerData)).Message);
        }

        [Fact]
        public void A_server_fault_reaches_the_caller_as_a_COMException_with_its_text()
        {
            Assert.Equal("BuscarFechaServidor: the session has not logged in", Assert.Throws<COMException>(() => conn.BuscarFechaServidor()).Message);
        }
    }
}
