// Stand-in for the configurator's user interface (Symeza.Sync.Configuration.exe is WPF, which Mono
// cannot run). It does the user's part and no more: stores the root folder and the account as the
// first-run wizard stores them, registers with the service through the configurator's Client, prints
// the callbacks it receives and passes typed commands to the service.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.Proom;

namespace Symeza.Sync.Configuration
{
    public static class Program
    {
        private const string Usage = "usage: ConfiguratorStandIn.exe <root folder> <server url> <user> <password> [<project space> ...]\n" +
            "commands: start, stop, reset, history, spaces, keepalive, close, quit";

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            var factory = new DataAccessFactory();
            // The root-folder step, then the data services as the configurator opens them.
            factory.GetRegistryHandler().SetRootFolder(args[0]);
            factory.GetSynchronizerDataService().CheckDb();
            var proomSyncDataService = factory.GetProomSyncDataService();
            proomSyncDataService.CheckDb();
            if (!proomSyncDataService.GetAccessInfos().Any())
            {
                StoreAccount(proomSyncDataService, args[1], args[2], args[3], args.Skip(4).ToList());
            }

            var handler = CallbackHandler.GetInstance();
            handler.MessageEvent += (s, e) => Print("message", e.MessageType, e.Message, e.AccountName);
            handler.ServiceStateChangedEvent += (s, e) => Print("state", e.State);
            handler.SynchronizationStartEvent += (s, e) => Print("synchronization start");
            handler.SynchronizationFinishedEvent += (s, e) => Print("synchronization finished");
            handler.SyncStateForItemChangedEvent += (s, e) => Print("step", e.Step.OperationState, e.Step.Message, e.Step.FileName, e.Step.Result);
            handler.ProgressChangedEvent += (s, e) => Print("progress", e.Id, e.CountTransferedBytes, e.Size);
            handler.ProcessAnotherAttemptToStartSyncAppEvent += (s, e) => Print("another start of the service");

            var service = Connect(handler, factory.GetSynchronizerDataService().DataBaseFullFolder);
            if (service == null)
            {
                Console.WriteLine("the service cannot be reached");
                return 2;
            }
            Console.WriteLine("registered");
            return Commands(service);
        }

        /// <summary>
        /// The wizard's last step: the account with the server's project spaces, those named (all
        /// when none is named) synchronised; the password is stored encrypted.
        /// </summary>
        private static void StoreAccount(DataAccess.Interfaces.IProomSyncDataService service, string url, string user, string password, System.Collections.Generic.IList<string> spaces)
        {
            var accessInfo = new AccessInfo { Name = "DefaultAccount", Uri = url, UserName = user, Password = password, Locale = CultureInfo.CurrentUICulture.Name };
            Guid memberId;
            var serverSpaces = new ProomApiService().GetProjectSpaces(accessInfo, out memberId);
            accessInfo.Password = Crypting.Encrypt(password);
            accessInfo.MemberId = memberId;
            accessInfo.MaxFileSize = 10;
            accessInfo.IsEnabled = true;
            service.InsertOrUpdateAccessInfo(accessInfo, serverSpaces.Select(p => new DataAccess.Models.ProjectSpace
            {
                Id = p.Id,
                Name = p.Name,
                MappedName = "",
                MappedNewName = "",
                Found = true,
                Locked = p.IsLocked,
                Length = p.Length,
                Synchronize = spaces.Count == 0 || spaces.Contains(p.Name),
                ClientId = p.ClientId,
                ClientName = p.ClientName
            }).ToList());
            Print("account stored", accessInfo.Name, string.Join(", ", serverSpaces.Select(p => p.Name)));
        }

        private static IConfigurationService Connect(CallbackHandler handler, string databaseFolder)
        {
            // As the configurator: five tries, half a second apart.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    var service = Client.GetServiceClientConfiguration(handler, () => Print("connection closed"));
                    service.Register(databaseFolder, CultureInfo.CurrentUICulture.Name);
                    return service;
                }
                catch (Exception e)
                {
                    Print("connect", e.Message);
                    Thread.Sleep(500);
                }
            }
            return null;
        }

        private static int Commands(IConfigurationService service)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    switch (line.Trim())
                    {
                        case "start":
                            string message;
                            Print("start", service.Start(out message), message);
                            break;
                        case "stop":
                            service.Stop(StopMode.Normal);
                            Print("stopped");
                            break;
                        case "reset":
                            service.ResetErrors();
                            Print("errors reset");
                            break;
                        case "history":
                            foreach (var step in service.GetTraceHistory())
                            {
                                Print("history", step.StartTime, step.AccountName, step.Message);
                            }
                            break;
                        case "spaces":
                            foreach (var space in service.GetProjectSpaceInformation())
                            {
                                Print("space", space.ProjectSpace, space.Synchronize, space.IsLocked);
                            }
                            break;
                        case "keepalive":
                            service.KeepAlive();
                            Print("alive");
                            break;
                        case "close":
                            service.CloseApplication();
                            Print("closed");
                            return 0;
                        case "quit":
                            return 0;
                        case "":
                            break;
                        default:
                            Console.WriteLine(Usage);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Print("error", e.Message);
                }
            }
            return 0;
        }

        private static void Print(string what, params object[] values)
        {
            Console.WriteLine(string.Join(" | ", new object[] { what }.Concat(values)));
        }
    }
}
