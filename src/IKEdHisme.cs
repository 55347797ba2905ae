/*
 * Declares the COM-visible operations that KEdHisme implements alongside Midas.IAppServer. Array
 * arguments are typed object and travel through COM as variants. KEdHisme casts them to object[],
 * and Generic first turns DBNull into a one-element array.
 */
using System;

namespace KEdHismeBD{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("8E20B3BE-CAE2-4932-A14D-F25B3E12ED0F")]
    public interface IKEdHisme{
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
