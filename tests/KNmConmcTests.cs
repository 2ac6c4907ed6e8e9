using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServerBridge;
using AppServerStub;
using Xunit;

namespace AppServerBridge.Tests
{
    public class KNmConmcTests : IDisposable
    {
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly KNmConmc conn = new KNmConmc();

        public KNmConmcTests()
        {
            host = AppServer.Open(port);
            conn.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        private static int FreePort()
        {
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
    }
}
