/*
 * Serves queries over WCF as one shared instance whose calls may run at the same time. The
 * constructor hands hosting to a pool thread, which opens the query endpoint on this object and
 * then never returns. Change detection and configurator presence come from static state on
 * ConfigurationService. GetFileLink turns a file id into a link by way of the sync record, its
 * access info and a new sync provider.
 */
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.WCF;
using Symeza.Sync.Proom;
using Symeza.ProSystem.Trace;
using System;
using System.Linq;
using System.Threading;
using System.ServiceModel;

namespace Symeza.Sync.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class QueryService : SynchronizerQueryState, IQueryService
    {
        private static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IProomSyncDataService _proomSyncDataService;
        private ServiceHost _ServiceHost = null;
        private int _CounterChanges = 0;


        internal QueryService(ISynchronizerDataService synchronizerDataService, IProomSyncDataService proomSyncDataService) : base(synchronizerDataService)
        {
            _proomSyncDataService = proomSyncDataService;

            using (log.GetMethodTracer())
            {
                // Hosting is queued, so the constructor returns before the endpoint is open.
                // _ServiceHost stays null until that thread sets it, and a Close before then does
                // nothing.
                ThreadPool.QueueUserWorkItem(StartWcfQueryHost);
            }
        }

        /// <summary>
        /// Reports each change once. For example, with the local value 3 and the global value 5, it
        /// stores 5 and returns true, and the next call returns false while the global stays 5. The
        /// local value starts at 0, so any nonzero global counts as a change on the first call.
        /// </summary>
        protected override bool AreChangesDetected()
        {
            if (_CounterChanges != ConfigurationService.GlobalCounterChanges)
            {
                _CounterChanges = ConfigurationService.GlobalCounterChanges;
                return true;
            }
            else
                return false;
        }

        protected override bool IsConfiguratorAttached()
        {
            return ConfigurationService.ConfigurationServiceActive;
        }

        private void StartWcfQueryHost(object state)
        {
            using (log.GetMethodTracer(state))
            {
                _ServiceHost = WCF.Host.OpenQueryHost(this);
                _ServiceHost.Closing += _ServiceHost_Closing;

                // The loop never ends, so this pool thread stays taken for the life of the
                // process.
                while (true)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void _ServiceHost_Closing(object sender, EventArgs e)
        {
            using (log.GetMethodTracer(sender, e))
            {

            }
        }

        internal void Close()
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                try
                {
                    if (_ServiceHost != null)
                    {
                        _ServiceHost.Close();
                        _ServiceHost = null;
                    }
                }
                catch (Exception generalException)
                {
                    methodTracer.TraceException(generalException);
                }
            }
        }

        public FileLinkResult GetFileLink(string fileId)
        {
            // Quotes in the id are doubled before it goes into the filter text, and a null id
            // gives an empty quoted value. Only the first matching row is used.
            var syncInfo = _synchronizerDataService.GetSyncInformations(null, "c_id1 = '" + fileId?.Replace("'", "''") + "'").ToList().FirstOrDefault();
            if (syncInfo == null)
                return new FileLinkResult() { ErrorMessage = "File Id " + fileId + " is not fount" };

            var accessInfo = _proomSyncDataService.GetAccessInfos().ToList().FirstOrDefault((x) => x.Id == syncInfo.AccessInfoId);
            if (accessInfo == null)
                return new FileLinkResult() { ErrorMessage = $"AccessInfo Id {syncInfo.AccessInfoId} is not fount" };


            // Settings are rebuilt from the stored access info on every call. Init must run before
            // GetFileLink, which is asked with the record's second id.
            var syncSettings = new SyncSettings(accessInfo.Id, accessInfo.Uri, accessInfo.UserName, accessInfo.Password, accessInfo.MaxFileSize, "", accessInfo.Locale, accessInfo.Name, null);
            IProomService syncProvider = new SyncProvider("Provider2", syncSettings, _proomSyncDataService);
            ((IDataProvider)syncProvider).Init();

            return syncProvider.GetFileLink(syncInfo.Id2);
        }
    }
}
