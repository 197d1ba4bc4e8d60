/*
 * Declares the COM-visible interface, with a fixed GUID, for the non-Midas calls of KNmPconu. Each
 * method mirrors a service operation, but arrays are typed as object so COM clients can pass
 * variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPconuBD
{
    [ComVisible(true)]
    [Guid("8F9B8CF2-1F70-4C9D-B140-4CD94BAC9822")]
    public interface IKNmPconu
    {
        void Set_Appserver(string valueA, string valueB);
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
