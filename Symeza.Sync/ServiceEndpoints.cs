using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Symeza.Sync
{
    /// <summary>
    /// The transport between the service and its clients (configurator, Explorer extension). On
    /// Windows local named pipes; elsewhere NetTcp without security on 127.0.0.1, because Mono has
    /// no named-pipe client channel. The port comes from the exe's configuration (ServicePort); the
    /// query host takes the next one, as Mono's NetTcp hosts can't share a port.
    /// </summary>
    public static class ServiceEndpoints
    {
        public const string ConfigurationName = "ProomSynchronizer";
        public const string QueryName = "ProomSynchronizerQuery";
        private const int DefaultPort = 48731;

        private static bool UseNamedPipes
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static int Port
        {
            get
            {
                int port;
                return int.TryParse(ConfigurationManager.AppSettings["ServicePort"], out port) ? port : DefaultPort;
            }
        }

        /// <summary>
        /// A binding with the receive timeout the service hands to its clients (10 days); the
        /// configuration endpoint also takes messages of any size.
        /// </summary>
        public static Binding CreateBinding(bool largeMessages)
        {
            Binding binding;
            if (UseNamedPipes)
            {
                var pipe = new NetNamedPipeBinding();
                if (largeMessages)
                {
                    pipe.MaxReceivedMessageSize = int.MaxValue;
                }
                binding = pipe;
            }
            else
            {
                var tcp = new NetTcpBinding(SecurityMode.None);
                if (largeMessages)
                {
                    tcp.MaxReceivedMessageSize = int.MaxValue;
                }
                binding = tcp;
            }
            binding.ReceiveTimeout = TimeSpan.FromDays(10);
            return binding;
        }

        public static string GetAddress(string name)
        {
            return UseNamedPipes ? "net.pipe://localhost/" + name : string.Format("net.tcp://127.0.0.1:{0}/{1}", name == QueryName ? Port + 1 : Port, name);
        }
    }
}
