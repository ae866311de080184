using System;
using System.ServiceModel;

namespace Symeza.Sync.Configuration.ViewModels.Service
{
    /// <summary>
    /// The configurator's duplex channel to the service; one per process, cleared when it closes
    /// or faults so the next request connects again.
    /// </summary>
    public static class Client
    {
        private static IConfigurationService _ConfigurationService;

        /// <summary>
        /// The open channel, or null when not connected.
        /// </summary>
        public static IConfigurationService ConfigurationService
        {
            get { return _ConfigurationService; }
        }

        public static IConfigurationService GetServiceClientConfiguration(IConfigurationCallBack callbackHandler, Action closed)
        {
            var factory = new DuplexChannelFactory<IConfigurationService>(new InstanceContext(callbackHandler),
                ServiceEndpoints.CreateBinding(true), new EndpointAddress(ServiceEndpoints.GetAddress(ServiceEndpoints.ConfigurationName)));
            var channel = factory.CreateChannel();
            var communicationObject = (ICommunicationObject)channel;
            EventHandler onClosed = (sender, e) =>
            {
                _ConfigurationService = null;
                closed?.Invoke();
            };
            communicationObject.Closed += onClosed;
            communicationObject.Faulted += onClosed;
            communicationObject.Open();
            _ConfigurationService = channel;
            return channel;
        }
    }
}
