/*
 * Checks that a tracer taken in a static field before any configuration still writes, under its
 * own name, to a file in the local config folder. It also checks that nested method tracers indent
 * their lines and that each reconfiguration changes what gets written. Outer runs under the first
 * configuration, Inner alone under a second, and a third is applied before the file is read.
 */
using System.IO;
using Symeza.ProSystem.Trace;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class TraceTests
    {
        private static readonly PTracer Log = PTrace.getTracer("Symeza.Sync.Tests.Trace", typeof(TraceTests));

        private static string TraceFile => Path.Combine(TraceSettingsSerializer.GetLocalConfigFilePath(), "Symeza.Sync.Tests.Trace.txt");

        private static void Outer()
        {
            using (var t = Log.GetMethodTracer("arg"))
            {
                Inner();
                t.Trace("mid", new[] { 1, 2 });
            }
        }

        private static void Inner()
        {
            using (Log.GetMethodTracer())
                Log.Debug("debug line");
        }

        [Fact]
        public void ConfiguredTracerWritesNestedLinesAndFiltersByLevel()
        {
            // The old file is removed so the line count covers only this run.
            if (File.Exists(TraceFile)) File.Delete(TraceFile);

            // The tracer exists before the configuration, as the static fields of the service do.
            PTrace.SetNewTraceConfiguration(1, 3, 1, false);
            Outer();
            PTrace.SetNewTraceConfiguration(1, 4, 1, false);
            Inner();
            PTrace.SetNewTraceConfiguration(0, 3, 0, false);

            var lines = File.ReadAllLines(TraceFile);
            // Five lines come from Outer; Inner's debug line is absent there, but after the second
            // argument goes from 3 to 4 the lone Inner call writes three lines, its debug line at
            // index 6.
            Assert.Equal(8, lines.Length);
            Assert.EndsWith(" : >>TraceTests.Outer, arg", lines[0]);
            Assert.EndsWith(" :   >>TraceTests.Inner", lines[1]);
            Assert.EndsWith(" :   <<TraceTests.Inner", lines[2]);
            Assert.EndsWith(" :   ><TraceTests.Outer: mid[1, 2]", lines[3]);
            Assert.EndsWith(" : <<TraceTests.Outer", lines[4]);
            Assert.EndsWith(" :   ><debug line", lines[6]);
        }
    }
}
