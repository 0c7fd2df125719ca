using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel to the service from the client endpoint of the calling program's
    /// configuration, as a generated WCF client does with the same two values.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string endpointConfigurationName, string remoteAddress)
        {
            Channel = new ChannelFactory<T>(endpointConfigurationName, new EndpointAddress(remoteAddress)).CreateChannel();
        }

        /// <summary>
        /// The channel created by the factory.
        /// </summary>
        public T Channel { get; private set; }
    }
}
