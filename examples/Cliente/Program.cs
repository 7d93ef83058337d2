// Hace la parte del cliente Delphi de Kactus: carga KSoTrape, se conecta, inicia sesión y llama
// uso: Cliente <servidor> <puerto> <usuario> <clave>
using System;
using System.Text;
using KSoTrapeBD;

namespace Cliente
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (KSoTrape loServidor = new KSoTrape())
            {
                // Server and port are passed as strings, straight from the first two arguments,
                // and every later call goes through this same object.
                loServidor.Set_Appserver(args[0], args[1]);

                object loDatos;
                string lStError;
                // User and password travel together in one object array. A non-zero result means
                // the login failed, with the reason in lStError, so the program prints it and
                // stops.
                int liRetorno = loServidor.ProgramLogin(new object[] { args[2], args[3] }, out loDatos, out lStError);
                if (liRetorno != 0)
                {
                    Console.WriteLine(lStError);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + liRetorno);

                // The company code is set for the session before Generic, which hands it back as
                // the first element of its output.
                loServidor.AsignaEmpresa(new object[] { "01" });

                object loOwnerData = null;
                object loParams = DBNull.Value;
                int liCantidad;
                // Storing an empty data packet under dspEmpleados gives the next AS_GetRecords
                // something to return. That result is cast to a byte array before it is decoded as
                // UTF-8.
                loServidor.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("<DATAPACKET Version=\"2.0\"/>"), -1, out liCantidad, ref loOwnerData);
                object loPaquete = loServidor.AS_GetRecords("dspEmpleados", -1, out liCantidad, 0, "", ref loParams, ref loOwnerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])loPaquete));
                Console.WriteLine("AS_GetProviderNames: " + loServidor.AS_GetProviderNames());

                loServidor.Generic(new object[] { "EMPLEADOS" }, out loDatos);
                Console.WriteLine("Generic: empresa " + ((object[])loDatos)[0]);
                Console.WriteLine("BuscarFechaServidor: " + loServidor.BuscarFechaServidor());

                liRetorno = loServidor.EjecutarSQL(new object[] { "SELECT * FROM BI_EMPLE" }, out loDatos, out lStError);
                Console.WriteLine("EjecutarSQL: " + liRetorno + " " + ((object[])loDatos)[0]);
            }
        }
    }
}
