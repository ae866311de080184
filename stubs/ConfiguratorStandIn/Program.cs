// Stand-in for the configurator's user interface (Symeza.Sync.Configuration.exe is WPF, which Mono
// cannot run). It does the user's part and no more, through the configurator's own classes: stores
// the root folder and the account through the first-run wizard's model, registers with the service
// through the configurator's Client, prints the callbacks its CallbackHandler receives and passes
// typed commands to the service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Services;
using Symeza.Sync.Configuration.ViewModels;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.Sync.DataAccess;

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
                if (!StoreAccount(factory, args[1], args[2], args[3], args.Skip(4).ToList()))
                    return 1;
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
        /// The first-run wizard's model driven as a user clicks through it: the root folder set,
        /// then the connection checked against the server, then the project spaces named (all
        /// that can be when none is named) chosen, then Finish, which stores the account. False,
        /// with what the wizard would show, when the connection step is not valid or is refused.
        /// </summary>
        private static bool StoreAccount(DataAccessFactory factory, string url, string user, string password, IList<string> spaces)
        {
            var window = new Dialog();
            // The dialog service is left out: it shows WPF message boxes.
            var wizard = new InitialConfigurationViewModel(factory.GetRegistryHandler(), new RootFolderService(), null, new ProomApiService(), factory, window,
                PTrace.getTracer("ConfiguratorStandIn", typeof(Program)));
            wizard.NextCommand.ExecuteAsync().Wait();
            var connection = (ConnectionControlViewModel)wizard.CurrentStep;
            connection.Uri = url;
            connection.UserName = user;
            connection.Password = password;
            connection.Locale = CultureInfo.CurrentUICulture.Name;
            if (!wizard.NextCommand.CanExecute())
            {
                Print("refused", "the connection step is not valid (a server URL and a user are needed)");
                return false;
            }
            // The wizard shows a refusal in a WPF message box: the stand-in prints the check's error.
            var error = connection.CheckAsync().Result;
            if (error != null)
            {
                Print("refused", error);
                return false;
            }
            wizard.NextCommand.ExecuteAsync().Wait();
            var projectSpaces = (ProjectspaceControlViewModel)wizard.CurrentStep;
            foreach (var space in projectSpaces.ProjectSpaces)
            {
                space.Synchronize = !space.IsLocked && (spaces.Count == 0 || spaces.Contains(space.ProjectSpace));
            }
            wizard.FinishCommand.ExecuteAsync().Wait();
            Print("account stored", connection.Name, string.Join(", ", projectSpaces.ProjectSpaces.Select(p => p.ProjectSpace)), window.DialogResult);
            return true;
        }

        /// <summary>
        /// The wizard's window as its model sees it.
        /// </summary>
        private sealed class Dialog : IDialog
        {
            public bool? DialogResult { get; set; }

            public void Close()
            {
            }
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
