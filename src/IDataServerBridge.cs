using System;
using System.Runtime.InteropServices;
namespace ComServiceBridge
{
    [Guid("F882A8D1-588C-47D5-94F4-1C6C3F2EB946")]
    [ComVisible(true)]
    public interface IDataServerBridge
    {
        /// <summary>
        /// Must be called first. It stores the two values that reconnects reuse.
        /// </summary>
        void Set_Appserver(string endpointConfigurationName, string remoteAddress);
        /// <summary>
        /// A return value of 1 means login failed. p_data_in must be an object[].
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        /// <summary>
        /// pDataIN must be an object[]. After a lost connection the call is sent once more; after a
        /// timeout it is not, and the timeout is reported.
        /// </summary>
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }
}
