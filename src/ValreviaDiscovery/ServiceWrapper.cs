using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds the WCF channel of contract T to the application server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel to net.tcp://host:port/, where host is the server's host name or address
        /// and port its TCP port.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
