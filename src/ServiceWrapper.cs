using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a WCF client channel for the contract T at net.tcp://{host}:{port}/{T's name
    /// without its leading I}, over a NetTcpBinding without security, which carries sessions.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name.Substring(1)));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
