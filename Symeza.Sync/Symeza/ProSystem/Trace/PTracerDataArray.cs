/*
 * Keeps a dictionary of PTracerData keyed by string, together with shared trace settings, a
 * bounded in-memory line queue, a running line number and a call-depth indent. The WriteLn
 * overloads build a line from a function name, a start, middle or end marker and optional
 * parameters, adjusting the indent, then pass it to WriteLn(pos, data, output). That method
 * mirrors the line to System.Diagnostics.Trace, optionally wraps nested calls in braces and hands
 * it to DoOutputToTrace, which adds the number and time and sends it to the queue or to the
 * tracer's file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Symeza.ProSystem.Trace
{
    [Serializable]
    class PTracerDataArray : Dictionary<String, PTracerData>
    {
        #region Properties

        /// <summary>
        /// Created on first use by Instance with isWebEnv false and then returned to every caller
        /// of Instance.
        /// </summary>
        private static PTracerDataArray nonWebInstance = null;

        private Int32 _Indent;
        private String _CurrentTraceDirectory;
        private String _httpName;
        private DateTime _FolderDate;

        private Boolean _isWebEnv;
        private Boolean _TraceOn;
        private const Int32 _MemQ_capacity = 10000;
        Queue<String> _MemQ;
        private TraceSettingsList _TraceSettingsList;
        private Boolean _TraceInMemory;
        private Int32 _TraceLev;

        public TraceSettingsList TraceSettingsList
        {
            get { return _TraceSettingsList; }
            set { _TraceSettingsList = value; }
        }

        public Int32 TraceLev
        {
            get { return _TraceLev; }
            set { _TraceLev = value; }
        }

        public Boolean TraceInMemory
        {
            get { return _TraceInMemory; }
            set { _TraceInMemory = value; }
        }

        public Boolean TraceOn
        {
            get { return _TraceOn; }
            set { _TraceOn = value; }
        }

        public Boolean IsWebEnv
        {
            get { return _isWebEnv; }
        }
        #endregion Properties
        /// <summary>
        /// Next line number handed out by LinePreFix; starts at 1 and goes back to 1 on Close.
        /// </summary>
        private Int32 _LineCount = 1;

        #region Constructor helper
        public PTracerDataArray()
        {
            iniValues(true);
        }

        public PTracerDataArray(Boolean isWebEnv)
        {
            iniValues(isWebEnv);
        }

        private void iniValues(Boolean isWebEnv)
        {
            _TraceSettingsList = new TraceSettingsList();
            _isWebEnv = isWebEnv;
            _MemQ = new Queue<String>(_MemQ_capacity);

            // In a web environment tracing starts off and has to be switched on through TraceOn;
            // elsewhere the PTrace default applies.
            if (isWebEnv)
            {
                _TraceOn = false;
            }
            else
            {
                _TraceOn = PTrace.DefaulttraceOn;
            }
            _TraceInMemory = PTrace.DefaulttraceInMem;
            _TraceLev = PTrace.DefaulttraceLev;
            _LineCount = 1;
        }
        #endregion //Constructor helper

        #region In memory Queue
        /// <summary>
        /// Adding the 10000th line brings the count to 10000, so the oldest line is removed at once
        /// and 9999 remain.
        /// </summary>
        public void Enqueue(String item)
        {
            _MemQ.Enqueue(item);
            if (_MemQ.Count >= _MemQ_capacity)
            {
                _MemQ.Dequeue();
            }
        }

        /// <summary>
        /// Flushes the memory queue into InMemTraceQ.txt in the current trace directory; nothing
        /// happens while that directory is unset.
        /// </summary>
        public void PrintAndClear()
        {
            PrintQueue(this._MemQ, this.CurrentTraceDirectory, "InMemTraceQ.txt");
        }

        /// <summary>
        /// Does nothing for an empty folder or an empty queue. Lines are appended to the file and
        /// the queue is cleared only after all of them were written, so a failure while writing
        /// leaves the queue as it was; the failure itself is swallowed.
        /// </summary>
        internal static void PrintQueue(Queue<String> queue, String foldername, String filename)
        {
            if (!String.IsNullOrEmpty(foldername))
            {
                if (queue.Count > 0)
                {
                    FileInfo file = new FileInfo(Path.Combine(foldername, filename));
                    try
                    {
                        if (!file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }
                        using TextWriter writer = new StreamWriter(file.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                        foreach (String line in queue)
                        {
                            writer.WriteLine(line);
                        }
                        queue.Clear();
                        writer.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion In memory Queue

        #region Singleton
        // the singleton class. All static stuff to provide easy access for the tracer functions
        public static PTracerDataArray Instance
        {
            get
            {
                // Created under the trace lock, so concurrent first calls share one instance.
                lock (PTrace.Lock)
                {
                    if (nonWebInstance == null)
                        nonWebInstance = new PTracerDataArray(false);
                    return nonWebInstance;
                }
            }
        }
        #endregion Singleton

        public String LinePreFix
        {
            get
            {
            	DateTime now = DateTime.Now;
                return String.Format("{0,-6} - {1}.{2:000} : ", _LineCount++, now, now.Millisecond);
            }
        }

        /// <summary>
        /// Lines meant for a file are dropped when the tracer or its writer is null.
        /// </summary>
        public void DoOutputToTrace(Boolean traceInMemory, Boolean addLinePrefix, PTracerData data, String output)
        {
            if (addLinePrefix)
            {
                output = LinePreFix + output;
            }

            if (traceInMemory)
            {
                Enqueue(output);
            }
            else
            {
                if (data != null && data.DebugWriter != null)
                {
                    data.DebugWriter.WriteLine(output);
                }
            }
        }

        #region Current Thread Tracer
        public DateTime FolderDate
        {
            get { return _FolderDate; }
            set { _FolderDate = value; }
        }

        public String CurrentTraceDirectory
        {
            get { return _CurrentTraceDirectory; }
            set { _CurrentTraceDirectory = value; }
        }

        public String HttpName
        {
            get { return _httpName; }
            set { _httpName = value; }
        }
        #endregion Current Thread Tracer

        #region Close
        /// <summary>
        /// Closes files only; the entries stay in the dictionary, so a later updateTracerData on
        /// each can reopen them.
        /// </summary>
        public void Close()
        {
            try
            {
                foreach (PTracerData item in Values)
                {
                    item.Close();
                }
                _LineCount = 1;
                Indent = 0;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Close

        #region Write to Debugger
        /// <summary>
        /// Never negative: the getter and the setter both turn values below 0 into 0.
        /// </summary>
        public Int32 Indent
        {
            get
            {
                if (_Indent >= 0)
                {
                    return _Indent;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                _Indent = value;
                if (_Indent < 0)
                {
                    _Indent = 0;
                }
            }
        }

        /// <summary>
        /// An end marker first steps the indent back so it lines up with its start. For example,
        /// start Foo at indent 0 gives "&gt;&gt;Foo" and raises the indent to 1, a mid line x then
        /// gives "  &gt;&lt;x", and end Foo lowers it to 0 and gives "&lt;&lt;Foo".
        /// </summary>
        private String getIndentTrailer(Int32 Index, PTrace.fnc pos, String fktname)
        {
            StringBuilder result = new StringBuilder(64);

            if (pos == PTrace.fnc.end && this.Indent > 0)
            {
                this.Indent--;
            }

            result.Append(' ', this.Indent * 2);

            switch (pos)
            {
                case PTrace.fnc.start:
                    result.Append(">>");
                    this.Indent++;
                    break;
                case PTrace.fnc.end:
                    result.Append("<<");
                    break;
                case PTrace.fnc.mid:
                    result.Append("><");
                    break;
            }

            result.Append(fktname);
            return result.ToString();
        }

        internal void WriteLn(PTracerData data, PTrace.fnc pos, String fktname)
        {
            String Str = this.getIndentTrailer(0, pos, fktname);

            this.WriteLn(pos, data, Str);
        }

        internal void WriteLn(PTracerData data, PTrace.fnc pos, String fktname, Int32 IntPar)
        {
			String Str = this.getIndentTrailer(0, pos, fktname);

            this.WriteLn(pos, data, String.Format("{0}, {1}", Str, IntPar));
        }

        /// <summary>
        /// Uses no marker and no indent, e.g. ("Foo", 3) writes "Foo, 3" as a mid line.
        /// </summary>
        internal void WriteLn(PTracerData data, String fktname, Int32 IntPar)
        {
            this.WriteLn(PTrace.fnc.mid, data, String.Format("{0}, {1}", fktname, IntPar));
        }

        internal void WriteLn(PTracerData data, PTrace.fnc pos, String fktname, Object[] Params)
        {
			String Str = this.getIndentTrailer(0, pos, fktname);
            this.WriteLn(pos, data, Str, Params);
        }

        /// <summary>
        /// Each scalar element adds ", " and its text and each null adds ", (null)", so [5, null]
        /// becomes ", 5, (null)"; elements implementing IList are formatted by
        /// PTrace.PrintArrayEllems instead. Null or empty input gives an empty string.
        /// </summary>
        internal static String ParamsArrayToString(object[] Params)
        {
            if (Params != null && Params.Length > 0)
            {
                StringBuilder Str = new StringBuilder();
                foreach (Object Element in Params)
                {
                    if (Element != null)
                    {
                        System.Collections.IList list = (Element as System.Collections.IList);
                        if (list != null)
                        {
                            Str.Append(PTrace.PrintArrayEllems(list));
                        }
                        else
                        {
                            Str.Append(", ");
                            Str.Append(Element.ToString());
                        }
                    }
                    else
                    {
                        Str.Append(", (null)");
                    }
                }
                return Str.ToString();
            }
            else
	        {
                return "";
	        }
        }

        internal void WriteLn(PTrace.fnc pos, PTracerData data, String fktname, Object[] Params)
        {
            try
            {
                if (Params != null && Params.Length > 0)
                {
	                this.WriteLn(pos, data, fktname + ParamsArrayToString(Params));
                }
                else
		        {
		            this.WriteLn(pos, data, fktname);
		        }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Shared by all instances: StartPending records that the last line written was a start
        /// marker, and AddCurlyBraces caches the environment setting (-1 unread, 0 off, 1 on).
        /// </summary>
        private static Boolean StartPending = false;
        private static Int32 AddCurlyBraces = -1;

        internal void WriteLn(PTrace.fnc pos, PTracerData data, String output)
        {
            try
            {
                // Nothing is written, not even to System.Diagnostics.Trace, unless lines go to
                // memory or the tracer has an open file.
                if (this.TraceInMemory || (data != null && data.DebugWriter != null))
                {
                    System.Diagnostics.Trace.WriteLine(output);

                    // Read once per process: any non-empty value of TraceAddCurlyBraces other than
                    // "no" (in any case) turns braces on.
                    if(AddCurlyBraces == -1)
                    {
                        AddCurlyBraces = 0;
                        String cstr = System.Environment.GetEnvironmentVariable("TraceAddCurlyBraces");
                        if(!String.IsNullOrEmpty(cstr))
                        {
                            if(String.Compare(cstr, "no", true) != 0)
                            {
                                AddCurlyBraces = 1;
                            }
                        }
                    }
                    if(AddCurlyBraces == 1)
                    {
                        // A "{" is written before the first line after a start unless that line is
                        // an end, so a start followed directly by its end gets no braces, while an
                        // end after other lines gets a "}" first.
                        if(StartPending)
                        {
                            StartPending = false; 
                            if(pos != PTrace.fnc.end)
                            {
                                DoOutputToTrace(this.TraceInMemory, false, data, "{");
                            }
                        }
                        else if(pos == PTrace.fnc.end)
                        {
                            DoOutputToTrace(this.TraceInMemory, false, data, "}");
                        }
                    }
                    // Braces go out without the prefix, while the line itself gets a number and
                    // the time.
                    DoOutputToTrace(this.TraceInMemory, true, data, output);

                    if(pos == PTrace.fnc.start)
                        StartPending = true;

                    // Flushed after every line so the file holds all output written so far.
                    if (!this.TraceInMemory && data.DebugWriter != null)
                    {
                        data.DebugWriter.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Write to Debugger
    }

    public interface IPTracer
    {
        void Error(string output);
    }
}
