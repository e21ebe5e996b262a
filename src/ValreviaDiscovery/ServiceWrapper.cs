using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds the WCF channel of contract T to the application server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel to net.tcp://valueA:valueB/, where valueA is the server's host name or
        /// address and valueB its TCP port.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
