using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>Abre el canal WCF (net.tcp, con sesión) al servicio valueB del servidor valueA (host:puerto).</summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            KnownTypesBehavior.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }
}
