// Stand-in for the application server that KNmConmc's channel reaches, which can't be had here.
// It hosts the contract at net.tcp://localhost:PORT/KNmConmcWCF and answers from its input and a
// little in-memory state: records per provider (a data packet is UTF-8 text, one record a line).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmConmcWCF
    {
        public static readonly Dictionary<string, List<string>> Records = new Dictionary<string, List<string>>();
        public static readonly List<string> Exits = new List<string>();
        public static readonly List<object> RmtValues = new List<object>();

        private string user;
        private string company;

        public static void Main(string[] args)
        {
            using (Open(int.Parse(args[0])))
            {
                Console.WriteLine("AppServer stand-in listening on port " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmConmcWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmConmcWCF");
            host.Open();
            return host;
        }

        private void Serve(string call, bool needsLogin = true)
        {
            Console.WriteLine("AppServer: " + call);
            if (needsLogin && user == null)
                throw new FaultException(call + ": the session has not logged in");
        }

        // Callers hold the lock on Records.
        private static List<string> Provider(string name)
        {
            if (!Records.ContainsKey(name))
                throw new FaultException("Unknown provider " + name);
            return Records[name];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("ProgramLogin", false);
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Login refused: no user given";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates");
            lock (Records)
            {
                if (!Records.ContainsKey(ProviderName))
                    Records[ProviderName] = new List<string>();
                Records[ProviderName].AddRange(Encoding.UTF8.GetString((byte[])Delta).Split('\n'));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords");
            lock (Records)
            {
                List<string> read = Provider(ProviderName).Take(Count > 0 ? Count : int.MaxValue).ToList();
                RecsOut = read.Count;
                return Encoding.UTF8.GetBytes(string.Join("\n", read));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest");
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            lock (Records)
                return string.Join("\n", Records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams");
            lock (Records)
                return Provider(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest");
            lock (Records)
                return Provider(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute");
            lock (Records)
                Provider(ProviderName).RemoveAll(record => record == CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas");
            lock (Exits)
                Exits.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(program => (object)(pStCodUsua + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT");
            lock (RmtValues)
                RmtValues.AddRange(pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa");
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL");
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "No SQL statement given";
                return 1;
            }
            pDataOUT = new object[] { company, pDataIN[0] };
            pStError = "";
            return 0;
        }
    }
}
