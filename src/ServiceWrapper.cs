using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel from the client endpoint named in the application's configuration, at
    /// the given address, as a generated client's (endpointConfigurationName, remoteAddress)
    /// constructor does.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string endpointConfigurationName, string remoteAddress)
        {
            Channel = new ChannelFactory<T>(endpointConfigurationName, new EndpointAddress(remoteAddress)).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
