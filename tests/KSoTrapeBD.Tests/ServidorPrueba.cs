/*
 * Starts the stub KactusServer under mono on a loopback port chosen once at construction, and can
 * kill it and start it again on that same port. Iniciar returns only after the server has written
 * its first line, and throws if its output ends before that.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KSoTrapeBD.Tests
{
    // Arranca stubs/KactusServer con mono en un puerto libre de localhost
    public sealed class ServidorPrueba : IDisposable
    {
        private static readonly string g_ejecutable = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe"));
        private Process g_proceso;

        public string Puerto { get; }

        public ServidorPrueba()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server can bind that port itself.
            TcpListener loEscucha = new TcpListener(IPAddress.Loopback, 0);
            loEscucha.Start();
            Puerto = ((IPEndPoint)loEscucha.LocalEndpoint).Port.ToString();
            loEscucha.Stop();

            Iniciar();
        }

        public void Iniciar()
        {
            ProcessStartInfo loInicio = new ProcessStartInfo("mono", g_ejecutable + " " + Puerto)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            g_proceso = Process.Start(loInicio);

            if (g_proceso.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("KactusServer no arrancó en el puerto " + Puerto);
        }

        public void Detener()
        {
            g_proceso.Kill();
            g_proceso.WaitForExit();
        }

        public void Dispose()
        {
            // Closing standard input ends the server's ReadLine, so it closes its host and exits.
            // The process is killed only if this takes longer than 10 seconds.
            g_proceso.StandardInput.Close();
            if (!g_proceso.WaitForExit(10000))
                Detener();
        }
    }
}
