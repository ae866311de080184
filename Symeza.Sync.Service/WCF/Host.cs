using Symeza.ProSystem.Trace;
using System;
using System.ServiceModel;

namespace Symeza.Sync.Service.WCF
{
    /// <summary>
    /// Создание серверной задачи
    /// </summary>
    public class Host
    {
        private static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Открыть хост для запросов к серверу (ед.число)
        /// </summary>
        public static ServiceHost OpenConfigurationHost(IConfigurationService service)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                ServiceHost host = new ServiceHost(service);

                // Configuration messages may be large, so the size limit is raised to the maximum;
                // the query binding keeps the default. A 10-day receive timeout keeps idle
                // sessions from being dropped.
                var binding = ServiceEndpoints.CreateBinding(true);

                methodTracer.Trace("new", binding.CloseTimeout, binding.OpenTimeout, binding.ReceiveTimeout, binding.SendTimeout);

                // Both hosts listen on this machine only, under distinct addresses, so the two
                // endpoints never collide.
                host.AddServiceEndpoint(typeof(IConfigurationService), binding, ServiceEndpoints.GetAddress(ServiceEndpoints.ConfigurationName));
                host.Open();
                return host;
            }
        }

        /// <summary>
        /// Создание и открытие хоста для методов запросов к серверу (мн.число)
        /// </summary>
        public static ServiceHost OpenQueryHost(IQueryService service)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                ServiceHost host = new ServiceHost(service);

                var binding = ServiceEndpoints.CreateBinding(false);

                methodTracer.Trace("new", binding.CloseTimeout, binding.OpenTimeout, binding.ReceiveTimeout, binding.SendTimeout);

                host.AddServiceEndpoint(typeof(IQueryService), binding, ServiceEndpoints.GetAddress(ServiceEndpoints.QueryName));
                host.Open();
                return host;
            }
        }
    }
}
