/*
 * Writes log lines for one class into the trace data of its namespace. Each call first checks a
 * level flag on that data, then passes position, text and parameters to
 * PTracerDataArray.Instance.WriteLn while holding PTrace.Lock. The level methods put a prefix
 * before the first argument and pass the remaining arguments on as parameters. Method tracers
 * write a start line when created and an end line later.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Symeza.ProSystem.Trace
{
    /// <summary>
    /// The logger of one class; lines go to the file of its namespace.
    /// </summary>
    public class PTracer : IPTracer
    {
        /// <summary>
        /// PTrace.getTracer gives every PTracer of the same namespace this same data object, so
        /// they share its level flags and output.
        /// </summary>
        private readonly PTracerData _Data;
        /// <summary>
        /// Used only as the name when the stack frame yields no method.
        /// </summary>
        private readonly Type _Type;

        internal PTracer(PTracerData data, Type type)
        {
            _Data = data;
            _Type = type;
        }

        internal void Write(Boolean enabled, PTrace.fnc pos, String text, Object[] parameters)
        {
            // The level is checked before taking the lock, so a disabled line costs no locking.
            if (!enabled)
            {
                return;
            }
            lock (PTrace.Lock)
            {
                PTracerDataArray.Instance.WriteLn(_Data, pos, text, parameters);
            }
        }

        /// <summary>
        /// Splits the first argument off as text: level "WARN " and args {"n={0}", 5} give "WARN
        /// n={0}" with rest {5}. Null or empty args give the level alone and a null rest.
        /// </summary>
        private static String Text(String level, Object[] args, out Object[] rest)
        {
            rest = null;
            if (args == null || args.Length == 0)
            {
                return level;
            }
            rest = new Object[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return level + (args[0] == null ? "(null)" : args[0].ToString());
        }

        private void Write(Boolean enabled, String level, Object[] args)
        {
            Object[] rest;
            String text = Text(level, args, out rest);
            Write(enabled, PTrace.fnc.mid, text, rest);
        }

        public void Debug(params Object[] args)
        {
            Write(_Data.DebugEnabled, "", args);
        }

        public void Info(params Object[] args)
        {
            Write(_Data.InfoEnabled, "", args);
        }

        public void Info(PTrace.fnc pos, String fktname, params Object[] args)
        {
            Write(_Data.InfoEnabled, pos, fktname, args);
        }

        public void Warn(params Object[] args)
        {
            Write(_Data.WarnEnabled, "WARN ", args);
        }

        public void Error(params Object[] args)
        {
            Write(_Data.ErrorEnabled, "ERROR ", args);
        }

        public void Error(String output)
        {
            // The whole output is the text and there are no parameters, so a single string
            // argument binds to this overload rather than to the params one.
            Write(_Data.ErrorEnabled, PTrace.fnc.mid, "ERROR " + output, null);
        }

        public void TraceException(Exception ex, params Object[] args)
        {
            // Every argument is passed on as a parameter; none is joined into the text.
            Write(_Data.ErrorEnabled, PTrace.fnc.mid, "EXCEPTION " + ex, args);
        }

        /// <summary>
        /// NoInlining keeps the frame count in CallerName right; an inlined call would shift which
        /// frame is counted as the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MethodTracer GetMethodTracer(params Object[] args)
        {
            return new MethodTracer(this, false, CallerName(), args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MethodTracerDebug GetDebugMethodTracer(params Object[] args)
        {
            return new MethodTracerDebug(this, CallerName(), args);
        }

        /// <summary>
        /// The method that called GetMethodTracer: two frames above this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private String CallerName()
        {
            // Frame 0 is CallerName, frame 1 is GetMethodTracer or GetDebugMethodTracer, and frame
            // 2 is their caller.
            var method = new StackFrame(2).GetMethod();
            return method == null ? _Type.Name : (method.DeclaringType == null ? "" : method.DeclaringType.Name + ".") + method.Name;
        }

        /// <summary>
        /// Writes a start line when created and exactly one end line, by TraceEnd or Dispose.
        /// </summary>
        public class MethodTracer : IDisposable
        {
            private readonly PTracer _Tracer;
            private readonly String _Name;
            /// <summary>
            /// Fixed at construction, so the start, trace and end lines are all written or all
            /// skipped even if the level changes in between.
            /// </summary>
            private readonly Boolean _Started;
            private Boolean _Ended;

            internal MethodTracer(PTracer tracer, Boolean debug, String name, Object[] args)
            {
                _Tracer = tracer;
                _Name = name;
                _Started = debug ? tracer._Data.DebugEnabled : tracer._Data.InfoEnabled;
                tracer.Write(_Started, PTrace.fnc.start, name, args);
            }

            public void Trace(params Object[] args)
            {
                Object[] rest;
                String text = Text(_Name + ": ", args, out rest);
                _Tracer.Write(_Started, PTrace.fnc.mid, text, rest);
            }

            public void TraceEnd(params Object[] args)
            {
                // The flag lets a TraceEnd inside a using block be followed by Dispose without
                // writing a second end line.
                if (!_Ended)
                {
                    _Ended = true;
                    _Tracer.Write(_Started, PTrace.fnc.end, _Name, args);
                }
            }

            public void TraceException(Exception ex, params Object[] args)
            {
                // Delegated calls use the tracer's own level checks, not _Started.
                _Tracer.TraceException(ex, args);
            }

            public void Info(params Object[] args)
            {
                _Tracer.Info(args);
            }

            public void Warn(params Object[] args)
            {
                _Tracer.Warn(args);
            }

            public void Error(params Object[] args)
            {
                _Tracer.Error(args);
            }

            public void Dispose()
            {
                TraceEnd();
            }
        }

        /// <summary>
        /// A method tracer whose lines are written at debug level only.
        /// </summary>
        public class MethodTracerDebug : MethodTracer
        {
            internal MethodTracerDebug(PTracer tracer, String name, Object[] args)
                : base(tracer, true, name, args)
            {
            }
        }
    }
}
