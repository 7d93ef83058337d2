using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF (net.tcp, sin seguridad) al servicio T en net.tcp://<servidor>:<puerto>/<nombre de T>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            // The server must expose T under its interface name with an unsecured net.tcp binding.
            // CreateChannel does not connect, so errors surface on the first call.
            ChannelFactory<T> loFabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));

            Channel = loFabrica.CreateChannel();
        }
    }
}
