namespace KactusDiscovery {
    using System.ServiceModel;

    /// <summary>
    /// Client channel of the contract T at net.tcp://{valueA}/{valueB}: valueA is the server's host
    /// and port, valueB the service's name. net.tcp carries the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB){
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
