// Does the desktop client's part: creates KNmConmc, as the client would by its ProgId, and drives it.
// Arguments: host port user password.
using System;
using System.Text;

namespace AppServerBridge.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmConmc conn = new KNmConmc();
            conn.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = conn.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            // A transport failure returns 0 with the error text, so both are checked.
            if (result == 0 && string.IsNullOrEmpty(error))
            {
                conn.AsignaEmpresa(new object[] { "01" });
                Console.WriteLine("BuscarFechaServidor: " + conn.BuscarFechaServidor());

                int errorCount, recsOut;
                object ownerData = null, param = DBNull.Value;
                conn.AS_ApplyUpdates("example", Encoding.UTF8.GetBytes("record 1\nrecord 2"), -1, out errorCount, ref ownerData);
                object records = conn.AS_GetRecords("example", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords:\n" + Encoding.UTF8.GetString((byte[])records));
                Console.WriteLine("RecsOut: " + recsOut);
            }
            conn.Dispose();
        }
    }
}
