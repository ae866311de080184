using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Symeza.Proom.ClientApi;
using Symeza.Proom.ClientApi.Sync;
using Xunit;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// The remote-server stand-in, the service and the configurator stand-in as processes, as a
    /// user starts them; the account synchronises the project space "Room". The programs run from a
    /// copy of bin/ whose configuration names free ports, so other runs don't interfere.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        /// <summary>
        /// The server knows one user and two project spaces; only Room is synchronised, and a test
        /// checks that the folder of Other never appears.
        /// </summary>
        public readonly StandInServer Server = new StandInServer(
            "{\"Users\":[{\"LoginName\":\"anna\",\"Password\":\"secret\"}],\"ProjectSpaces\":[{\"Name\":\"Room\"},{\"Name\":\"Other\"}]}");
        public readonly TestFolder Root = new TestFolder(false);
        public readonly TestFolder Bin = new TestFolder(false);
        /// <summary>
        /// Port is the service port; the query endpoint uses Port + 1, so both have to be free.
        /// </summary>
        public readonly int Port = FreePortPair();
        public readonly MonoProgram Service;
        public readonly MonoProgram Configurator;
        // Names a file of the service's name, as `tail -f` of its trace does, while the service starts.
        private readonly System.Diagnostics.Process _Tail;

        public ServiceRun()
        {
            // The configuration must be in place before any program starts.
            CopyBin(Bin.Path, Port);
            // The upload comes before the service starts, so remote.txt is already on the server
            // for the first synchronisation.
            Upload("remote.txt", "from the server");
            var trace = Path.Combine(Bin.Path, "Symeza.Sync.Service.txt");
            // The trace file is created empty before tail opens it.
            File.WriteAllText(trace, "");
            _Tail = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("tail", "-f \"" + trace + "\"") { UseShellExecute = false });
            Service = new MonoProgram(Bin.Path, "Symeza.Sync.Service.exe");
            // The configurator gets the local root, the server URL, the login, the password and
            // the space to synchronise.
            Configurator = new MonoProgram(Bin.Path, "ConfiguratorStandIn.exe", Root.Path, Server.Url, "anna", "secret", "Room");
            try
            {
                // If registered does not appear within the default 60 seconds, everything started
                // so far is ended before the exception leaves the constructor, since no object
                // exists to be disposed.
                Configurator.WaitForLine(l => l == "registered");
            }
            catch
            {
                End();
                throw;
            }
        }

        /// <summary>
        /// bin/ copied to the folder, its programs' configurations naming the port.
        /// </summary>
        internal static void CopyBin(string folder, int port)
        {
            // Only files are copied, not subfolders. In each program configuration the default
            // ServicePort value is then replaced by the chosen port, a plain text replace that
            // needs the attribute written exactly as matched.
            foreach (var file in Directory.GetFiles(StandInServer.BinFolder))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            foreach (var config in Directory.GetFiles(folder, "*.exe.config"))
                File.WriteAllText(config, File.ReadAllText(config).Replace("\"ServicePort\" value=\"48731\"", "\"ServicePort\" value=\"" + port + "\""));
        }

        internal static int FreePortPair()
        {
            // Listening on port 0 lets the system pick a free port; the next port up is then
            // tried, and if it is taken the loop tries again. first is stopped in finally either
            // way, so on return both ports are released for the service.
            while (true)
            {
                var first = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                first.Start();
                var port = ((System.Net.IPEndPoint)first.LocalEndpoint).Port;
                try
                {
                    var second = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port + 1);
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                finally
                {
                    first.Stop();
                }
            }
        }

        /// <summary>
        /// The configurator synchronises into the account folder DefaultAccount under the root.
        /// </summary>
        public string RoomFolder => Path.Combine(Root.Path, "DefaultAccount", "Room");

        public Connection Connect()
        {
            return Connection.Create(new ConnectionSettings { Url = Server.Url, Login = "anna", Password = "secret", Locale = "en" });
        }

        public Guid RoomRootItem(Connection connection)
        {
            // The first sync item of Room is the item uploads go into.
            var room = connection.GetProjectSpaces(out _, p => { }).Single(s => s.Name == "Room");
            return connection.GetSyncItems(room.Id).First().ItemId;
        }

        public void Upload(string name, string content)
        {
            using (var connection = Connect())
            {
                var bytes = Encoding.UTF8.GetBytes(content);
                connection.Upload(RoomRootItem(connection), name, null, new MemoryStream(bytes), bytes.Length, null, null);
            }
        }

        public string ServerContent(string name)
        {
            using (var connection = Connect())
            {
                var room = connection.GetProjectSpaces(out _, p => { }).Single(s => s.Name == "Room");
                // Null when the server has no item of that name, which callers use while polling.
                var item = connection.GetSyncItems(room.Id).FirstOrDefault(i => i.Name == name);
                if (item == null)
                    return null;
                using (var reader = new StreamReader(connection.Download(item.ItemId)))
                    return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            try
            {
                // CloseApplication ends the service process.
                Configurator.Send("close");
                // If the service does not exit within 60 seconds Dispose fails, but End still runs
                // in finally.
                MonoProgram.Wait(() => Service.HasExited, 60, () => "the service did not end after CloseApplication");
            }
            finally
            {
                End();
            }
        }

        private void End()
        {
            // The processes end before the server and the folders they use are removed.
            Configurator.Dispose();
            Service.Dispose();
            _Tail.Kill();
            _Tail.Dispose();
            Server.Dispose();
            Root.Dispose();
            Bin.Dispose();
        }
    }

    public class ServiceTests : IClassFixture<ServiceRun>
    {
        private readonly ServiceRun _Run;

        public ServiceTests(ServiceRun run)
        {
            _Run = run;
        }

        [Fact]
        public void ServerFilesArriveLocallyAndLocalFilesOnTheServer()
        {
            var remote = Path.Combine(_Run.RoomFolder, "remote.txt");
            MonoProgram.Wait(() => File.Exists(remote) && File.ReadAllText(remote) == "from the server", 90, () => "remote.txt did not arrive");
            // Other exists on the server but must not be synchronised.
            Assert.False(Directory.Exists(Path.Combine(_Run.Root.Path, "DefaultAccount", "Other")));

            File.WriteAllText(Path.Combine(_Run.RoomFolder, "local.txt"), "from here");
            MonoProgram.Wait(() => _Run.ServerContent("local.txt") == "from here", 90, () => "local.txt did not arrive on the server");

            // The end-of-run summary reaches the configurator and the run finishes.
            _Run.Configurator.WaitForLine(l => l.StartsWith("message | Information | ") && l.Contains("was created"));
            _Run.Configurator.WaitForLine(l => l == "synchronization finished");
        }

        [Fact]
        public void StopPausesAndStartResumes()
        {
            MonoProgram.Wait(() => Directory.Exists(_Run.RoomFolder), 90, () => "the project space folder did not arrive");
            // Only lines after this point count, so state lines from earlier tests in the shared
            // run are ignored.
            var from = _Run.Configurator.LineCount;
            _Run.Configurator.Send("stop");
            _Run.Configurator.WaitForLine(l => l == "state | StopNormal", from);
            File.WriteAllText(Path.Combine(_Run.RoomFolder, "paused.txt"), "later");
            // Six seconds in which the file does not reach the server are taken as proof of the
            // pause.
            System.Threading.Thread.Sleep(6000);
            Assert.Null(_Run.ServerContent("paused.txt"));

            _Run.Configurator.Send("start");
            // from is still the count taken before stop, and the start reply comes after the stop
            // line.
            _Run.Configurator.WaitForLine(l => l == "start | True | ", from);
            MonoProgram.Wait(() => _Run.ServerContent("paused.txt") == "later", 90, () => "paused.txt did not arrive after Start");
        }

        [Fact]
        public void EachCycleReleasesThePreviousCyclesFolderWatcher()
        {
            MonoProgram.Wait(() => Directory.Exists(_Run.RoomFolder), 90, () => "the project space folder did not arrive");
            // Two full cycles, one per file, so watchers left over from earlier cycles would show
            // as extra inotify entries.
            foreach (var name in new[] { "first.txt", "second.txt" })
            {
                File.WriteAllText(Path.Combine(_Run.RoomFolder, name), name);
                MonoProgram.Wait(() => _Run.ServerContent(name) == name, 90, () => name + " did not arrive on the server");
            }
            // One watcher, of the synchronizer in use, holds an inotify watch per folder of the account.
            var account = Path.GetDirectoryName(_Run.RoomFolder);
            // Counts the inotify lines in each fdinfo entry of the service process; a descriptor
            // that closes while being read counts as zero.
            var watches = Directory.GetFiles("/proc/" + _Run.Service.Id + "/fdinfo")
                .Sum(f => { try { return File.ReadLines(f).Count(l => l.StartsWith("inotify")); } catch (IOException) { return 0; } });
            // At most one watch for each folder below the account plus one for the account folder.
            Assert.InRange(watches, 0, Directory.GetDirectories(account, "*", SearchOption.AllDirectories).Length + 1);
        }

        [Fact]
        public void GetFileLinkAnswersAnUnknownIdWithAnError()
        {
            // The default query port in the address is replaced with Port + 1, the second port of
            // the free pair.
            var address = ServiceEndpoints.GetAddress(ServiceEndpoints.QueryName).Replace(":48732/", ":" + (_Run.Port + 1) + "/");
            var factory = new ChannelFactory<IQueryService>(ServiceEndpoints.CreateBinding(false), new EndpointAddress(address));
            IQueryService query = null;
            // The channel is retried until the query host accepts it, for up to 90 seconds.
            MonoProgram.Wait(() =>
            {
                try
                {
                    query = factory.CreateChannel();
                    ((IClientChannel)query).Open();
                    return true;
                }
                catch (Exception e) when (e is CommunicationException || e is System.Net.Sockets.SocketException)
                {
                    return false;
                }
            }, 90, () => "the query host did not open");
            // An unknown id gives no link and an error message that names the id.
            var result = query.GetFileLink("no-such-id");
            Assert.Null(result.Link);
            Assert.Contains("no-such-id", result.ErrorMessage);
            factory.Abort();
        }
    }
}
