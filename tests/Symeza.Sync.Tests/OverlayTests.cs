/*
 * Checks the overlay icons two ways. With the shared ServiceRun, a separate host program is run on
 * a synchronised file and on a file outside the root, and must print ok.ico for the first and none
 * for the second. In the process itself, the four overlay classes must each return the same icon
 * when asked again, whatever order they are created in.
 */
using System;
using System.IO;
using System.Linq;
using LogicNP.EZShellExtensions;
using Symeza.Sync.IO;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class OverlayTests : IClassFixture<ServiceRun>
    {
        private readonly ServiceRun _Run;

        public OverlayTests(ServiceRun run)
        {
            _Run = run;
        }

        [Fact]
        public void HostShowsOkForASynchronisedFileAndNoneOutsideTheRoot()
        {
            // The room folder may not exist yet, so the test waits up to 90 seconds before writing
            // into it.
            MonoProgram.Wait(() => Directory.Exists(_Run.RoomFolder), 90, () => "the project space folder did not arrive");
            // Upper case in the name: the path must reach the service as it is.
            var file = Path.Combine(_Run.RoomFolder, "Plan.TXT");
            File.WriteAllText(file, "badge");
            var outside = Path.Combine(Path.GetTempPath(), "outside-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(outside, "no badge");
            try
            {
                // Once the server holds the content, the file has been through a full cycle.
                MonoProgram.Wait(() => _Run.ServerContent("Plan.TXT") == "badge", 90, () => "Plan.TXT did not arrive on the server");
                string[] badges = null;
                // Each attempt starts a new host and keeps its output once the outside file's line
                // is printed; badges[0] is read as the synchronised file's line and badges[1] as
                // the outside file's.
                MonoProgram.Wait(() =>
                {
                    using (var host = new MonoProgram(_Run.Bin.Path, "ExplorerHost.exe", file, outside))
                    {
                        host.WaitForLine(l => l.StartsWith(outside + ": "));
                        badges = host.Lines.ToArray();
                    }
                    return badges[0] == file + ": ok.ico";
                }, 90, () => string.Join("\n", badges));
                Assert.Equal(outside + ": none", badges[1]);
            }
            finally
            {
                File.Delete(outside);
            }
        }
    }

    public class OverlayClassTests
    {
        [Fact]
        public void EachOverlayClassKeepsItsIconWhenAskedAgain()
        {
            try
            {
                // Loaded in another order than the slots, and each asked twice, as the shell does.
                var overlays = new OverlayIconExtension[] { new ProomExt4(), new ProomExt2(), new ProomExt1(), new ProomExt3() };
                for (int round = 0; round < 2; round++)
                {
                    // Each class yields its icon's file name, or null when GetOverlayInfo returns
                    // false.
                    var icons = Array.ConvertAll(overlays, o => o.GetOverlayInfo(out var icon) ? Path.GetFileName(icon) : null);
                    // Order follows the array: ProomExt4 gives transfer, ProomExt2 warning,
                    // ProomExt1 ok and ProomExt3 error.
                    Assert.Equal(new[] { "transfer.ico", "warning.ico", "ok.ico", "error.ico" }, icons);
                }
            }
            finally
            {
                // The overlay classes put the local provider in Explorer mode for this process.
                DirFile.ReadOnly = false;
            }
        }
    }
}
