using System;
using System.Collections;
using System.Text;

namespace Symeza.ProSystem.Trace
{
    /// <summary>
    /// Entry point of the trace: one PTracerData per namespace, kept in PTracerDataArray.Instance.
    /// </summary>
    public static class PTrace
    {
        /// <summary>
        /// Position of a line: start indents the lines after it, end outdents, mid keeps the indent.
        /// </summary>
        public enum fnc { start, mid, end }

        public const Int32 DefaulttraceLev = 3;
        public const Boolean DefaulttraceOn = true;
        public const Boolean DefaulttraceInMem = false;

        /// <summary>
        /// Every write and every configuration change holds this lock: the service traces from several threads.
        /// </summary>
        internal static readonly Object Lock = new Object();

        public static Boolean TraceInMemory
        {
            get { return PTracerDataArray.Instance.TraceInMemory; }
        }

        public static String PrintArrayEllems(IList list)
        {
            StringBuilder result = new StringBuilder("[");
            for (Int32 i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    result.Append(", ");
                }
                result.Append(list[i] == null ? "(null)" : list[i].ToString());
            }
            return result.Append("]").ToString();
        }

        public static PTracer getTracer(String nameSpace, Type type)
        {
            lock (Lock)
            {
                PTracerDataArray array = PTracerDataArray.Instance;
                PTracerData data;
                if (!array.TryGetValue(nameSpace, out data))
                {
                    data = new PTracerData(nameSpace);
                    array.Add(nameSpace, data);
                    if (!String.IsNullOrEmpty(array.CurrentTraceDirectory))
                    {
                        data.updateTracerData(array.CurrentTraceDirectory, array.TraceLev, array.TraceOn);
                    }
                }
                return new PTracer(data, type);
            }
        }

        /// <summary>
        /// Applies the configuration to every tracer, also to those created before (static fields run before Main).
        /// traceToFile 0 leaves the trace folder empty, so no file is written.
        /// </summary>
        public static void SetNewTraceConfiguration(Int32 traceOn, Int32 traceLev, Int32 traceToFile, Boolean traceInMemory)
        {
            lock (Lock)
            {
                PTracerDataArray array = PTracerDataArray.Instance;
                array.TraceOn = traceOn != 0;
                array.TraceLev = traceLev;
                array.TraceInMemory = traceInMemory;
                array.FolderDate = DateTime.Now;
                array.CurrentTraceDirectory = traceToFile != 0 ? TraceSettingsSerializer.GetLocalConfigFilePath() : "";
                foreach (PTracerData data in array.Values)
                {
                    data.updateTracerData(array.CurrentTraceDirectory, array.TraceLev, array.TraceOn);
                }
            }
        }
    }
}
