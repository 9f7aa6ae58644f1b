/*
 * Declares the COM-visible calls that ComServiceClient adds beside IAppServer, typing array
 * parameters as object so COM clients can pass variants.
 */
using System;
using System.Runtime.InteropServices;

namespace ComServiceBridge
{
    [ComVisible(true)]
    [Guid("1ED220ED-61F6-43B0-86AA-F05C7FA9E855")]
    public interface IComServiceClient
    {
        void Set_Appserver(string endpointConfigurationName, string remoteAddress);
        /// <summary>
        /// The implementation keeps p_data_in so it can replay this login after reconnecting.
        /// </summary>
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
