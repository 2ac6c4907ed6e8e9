/*
 * Declares the COM-visible contract that KNmConmc implements under a fixed interface GUID: channel
 * setup through Set_Appserver, login through ProgramLogin, and further server calls that pass
 * loosely typed object values and return results or error text through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [ComVisible(true)]
    [GuidAttribute("B0A97512-DB09-4FB0-8E2D-DC4A9CEC2BD4")]
    public interface IAppServerClient
    {
        void Set_Appserver(string host, string port);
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
