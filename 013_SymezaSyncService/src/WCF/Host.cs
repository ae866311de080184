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
        public static ServiceHost OpenConfigurationHost(IConfigurationService o)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                ServiceHost host = new ServiceHost(o);

                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                // Configuration messages may be large, so the size limit is raised to the maximum;
                // the query binding keeps the default.
                binding.MaxReceivedMessageSize = int.MaxValue;
                // A 10-day receive timeout keeps idle pipe sessions from being dropped.
                binding.ReceiveTimeout = TimeSpan.FromDays(10);

                methodTracer.Trace("new", binding.CloseTimeout, binding.OpenTimeout, binding.ReceiveTimeout, binding.SendTimeout);

                // Both hosts listen on local named pipes only, under distinct addresses, so the
                // two endpoints never collide.
                host.AddServiceEndpoint(typeof(IConfigurationService), binding, "net.pipe://localhost/ProomSynchronizer");
                host.Open();
                return host;
            }
        }

        /// <summary>
        /// Создание и открытие хоста для методов запросов к серверу (мн.число)
        /// </summary>
        public static ServiceHost OpenQueryHost(IQueryService o)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                ServiceHost host = new ServiceHost(o);

                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                binding.ReceiveTimeout = TimeSpan.FromDays(10);

                methodTracer.Trace("new", binding.CloseTimeout, binding.OpenTimeout, binding.ReceiveTimeout, binding.SendTimeout);

                host.AddServiceEndpoint(typeof(IQueryService), binding, "net.pipe://localhost/ProomSynchronizerQuery");
                host.Open();
                return host;
            }
        }
    }
}
