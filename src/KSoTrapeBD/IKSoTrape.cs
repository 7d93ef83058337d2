/*
 * Declares the COM-visible contract that KSoTrape implements. It mirrors the remote service
 * operations, but takes loosely typed object parameters so COM clients can pass variants. The
 * implementation casts these to object[] before forwarding them.
 */
using System;
using System.Runtime.InteropServices;
using KSoTrapeBD;

namespace KSoTrapeBD
{
    [ComVisible(true)]
    [Guid("3F275810-2323-4C57-8738-15C58EDAD443")]
    public interface IKSoTrape
    {

        /// <summary>
        /// This builds the channel that every other member uses, so it must be called first.
        /// ProgramLogin should follow, so that reconnects have login input to replay.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma
                                    , string pStParams
                                    , string pStTipUsua
                                    , string pStCodUsua
                                    , out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
