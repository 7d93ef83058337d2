/*
 * Drives KSoTrape as the Delphi client does, both through its own methods and through IAppServer,
 * against a KactusServer process of its own. xUnit builds a new instance per test, so each test
 * gets a fresh server on a fresh port and a KSoTrape pointed at it. Dispose releases KSoTrape
 * before it stops the server.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using Xunit;

namespace KSoTrapeBD.Tests
{
    // Cada prueba llama a KSoTrape como el cliente Delphi, contra su propio KactusServer
    public class KSoTrapeTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, and Iniciar waits for the server's
        /// first line, so the server is already listening when Set_Appserver gets its port.
        /// </summary>
        private readonly ServidorPrueba g_servidor = new ServidorPrueba();
        private readonly KSoTrape g_ksotrape = new KSoTrape();

        public KSoTrapeTests()
        {
            g_ksotrape.Set_Appserver("localhost", g_servidor.Puerto);
        }

        public void Dispose()
        {
            g_ksotrape.Dispose();
            g_servidor.Dispose();
        }

        /// <summary>
        /// The password is fixed. Only the user name varies between tests, and an empty name is
        /// what the server rejects with code 1.
        /// </summary>
        private int Ingresar(string pStUsuario, out object pDataOUT, out string pStError)
        {
            return g_ksotrape.ProgramLogin(new object[] { pStUsuario, "clave" }, out pDataOUT, out pStError);
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOErrorDelServidor()
        {
            object loDatos;
            string lStError;

            Assert.Equal(1, Ingresar("", out loDatos, out lStError));
            Assert.Equal("Usuario o clave vacíos", lStError);

            Assert.Equal(0, Ingresar("ana", out loDatos, out lStError));
            Assert.Equal("ana", ((object[])loDatos)[0]);
        }

        [Fact]
        public void Proveedores_GuardanYLeenPaquetesPorIAppServer()
        {
            object loDatos;
            string lStError;
            Ingresar("ana", out loDatos, out lStError);
            IAppServer loAppServer = g_ksotrape;

            object loOwnerData = null;
            object loParams = DBNull.Value;
            int liCantidad;
            byte[] laPaquete = { 1, 2, 3 };
            // The server returns null from AS_ApplyUpdates, but the test expects DBNull.Value to
            // reach the caller. AS_GetRecords then hands back the same bytes with a count of 1.
            Assert.Equal(DBNull.Value, loAppServer.AS_ApplyUpdates("dspEmple", laPaquete, -1, out liCantidad, ref loOwnerData));
            Assert.Equal(laPaquete, loAppServer.AS_GetRecords("dspEmple", -1, out liCantidad, 0, null, ref loParams, ref loOwnerData));
            Assert.Equal(1, liCantidad);

            object loParamsExec = new object[] { "p1", 2 };
            // The server replaces Params with an array of the command text and the original
            // Params, so the parameters come back nested one level down.
            loAppServer.AS_Execute("dspEmple", "UPDATE", ref loParamsExec, ref loOwnerData);
            object[] loRespuesta = (object[])loParamsExec;
            Assert.Equal("UPDATE", loRespuesta[0]);
            Assert.Equal(new object[] { "p1", 2 }, (object[])loRespuesta[1]);
        }

        [Fact]
        public void Servicios_EmpresaSQLYProgramas()
        {
            object loDatos;
            string lStError;
            Ingresar("ana", out loDatos, out lStError);

            g_ksotrape.AsignaEmpresa(new object[] { "01" });
            // Generic gets DBNull.Value, and the server answers with the length of the array it
            // receives, so 1 is expected. Element 0 is the company set just before.
            Assert.Equal(1, g_ksotrape.Generic(DBNull.Value, out loDatos));
            Assert.Equal("01", ((object[])loDatos)[0]);

            Assert.Equal(1, g_ksotrape.EjecutarSQL(new object[] { "" }, out loDatos, out lStError));
            Assert.Equal("Sentencia vacía", lStError);

            g_ksotrape.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "-u", "A", "ana", out loDatos);
            // Each name gets ".exe " and the parameters appended, so "nomina" becomes "nomina.exe
            // -u".
            Assert.Equal(new object[] { "nomina.exe -u", "personal.exe -u" }, (object[])loDatos);
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuMensaje()
        {
            // No login has happened, so the server faults with "Sesión no iniciada", and that text
            // is expected as the COMException message.
            COMException loError = Assert.Throws<COMException>(() => g_ksotrape.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", loError.Message);
        }

        [Fact]
        public void ConexionPerdida_SeReconectaEIngresaDeNuevo()
        {
            object loDatos;
            string lStError;
            Ingresar("ana", out loDatos, out lStError);

            // Killing and restarting the process drops every session. The server requires a login
            // per session, so GenerarRMT can only return 1 after a reconnect and a new login.
            g_servidor.Detener();
            g_servidor.Iniciar();

            Assert.Equal(1, g_ksotrape.GenerarRMT(new object[] { "rmt" }));

            // Lo que cambia datos no se repite, pues el servidor pudo aplicarlo: falla y la sesión queda iniciada
            object loOwnerData = null;
            object loParams = new object[] { "p1" };
            int liErrores;
            Action[] laCambios =
            {
                () => g_ksotrape.AS_ApplyUpdates("dspEmple", new byte[] { 1 }, -1, out liErrores, ref loOwnerData),
                () => g_ksotrape.AS_Execute("dspEmple", "UPDATE", ref loParams, ref loOwnerData),
                () => g_ksotrape.EjecutarSQL(new object[] { "UPDATE" }, out loDatos, out lStError)
            };
            foreach (Action loCambio in laCambios)
            {
                g_servidor.Detener();
                g_servidor.Iniciar();
                // Right after each restart the change must throw once. The second call has no
                // assertion around it, so if it fails, the test fails.
                Assert.Throws<COMException>(loCambio);
                loCambio();
            }
        }
    }
}
