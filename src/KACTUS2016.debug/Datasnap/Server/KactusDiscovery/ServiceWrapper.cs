using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>Abre el canal WCF (net.tcp, con sesión) al servicio del servidor (host:puerto).</summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            // No security, matching the server's binding; servidor is host:port.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            KnownTypesBehavior.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }
}
