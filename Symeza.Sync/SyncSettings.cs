using System;
using System.Collections.Generic;
using System.Linq;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync
{
    /// <summary>
    /// The settings of one account as the providers use them; the password given is the stored,
    /// encrypted one and is kept decrypted.
    /// </summary>
    public class SyncSettings
    {
        public SyncSettings(Guid accessInfoId, string uri, string userName, string password, int? maxFileSize, string rootFolder, string locale, string name, IReadOnlyCollection<ProjectSpace> projectSpaces)
        {
            AccessInfoId = accessInfoId;
            Uri = uri;
            UserName = userName;
            Password = Proom.Crypting.Decrypt(password);
            MaxFileSize = maxFileSize;
            RootFolder = rootFolder;
            Locale = locale;
            Name = name;
            ProjectSpaces = projectSpaces;
        }

        public Guid AccessInfoId { get; }

        public string Uri { get; }

        public string UserName { get; }

        public string Password { get; }

        public int? MaxFileSize { get; }

        public string RootFolder { get; }

        public string Locale { get; }

        public string Name { get; }

        public IReadOnlyCollection<ProjectSpace> ProjectSpaces { get; }

        /// <summary>
        /// One settings object per enabled account, with its project spaces. An account whose
        /// password cannot be decrypted is left out.
        /// </summary>
        public static IEnumerable<SyncSettings> Load(IProomSyncDataService proomSyncDataService, PTracer.MethodTracer tracer, IRegistryHandler registryHandler)
        {
            var rootFolder = registryHandler.GetRootFolder();
            var result = new List<SyncSettings>();
            foreach (var accessInfo in proomSyncDataService.GetAccessInfos().Where(a => a.IsEnabled))
            {
                try
                {
                    result.Add(new SyncSettings(accessInfo.Id, accessInfo.Uri, accessInfo.UserName, accessInfo.Password, accessInfo.MaxFileSize,
                        rootFolder, accessInfo.Locale, accessInfo.Name, proomSyncDataService.GetProjectSpaces(accessInfo.Id)));
                }
                catch (Exception e)
                {
                    tracer.TraceException(e, accessInfo.Name);
                }
            }
            tracer.Trace("Accounts", result.Count);
            return result;
        }

        /// <summary>
        /// The first enabled account, or null when there is none.
        /// </summary>
        public static void Load(IProomSyncDataService proomSyncDataService, PTracer.MethodTracer tracer, IRegistryHandler registryHandler, out SyncSettings syncSettings)
        {
            syncSettings = Load(proomSyncDataService, tracer, registryHandler).FirstOrDefault();
        }
    }
}
