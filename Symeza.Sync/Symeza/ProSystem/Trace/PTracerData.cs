/*
 * Holds the trace state for one top namespace: a trace level and an optional append-mode text file
 * named after the namespace in a trace folder. updateTracerData applies new folder, level and
 * on/off settings and decides whether to open, reopen or close the file. Open and Close keep the
 * writer and the file name in step, so OpenFilename is empty whenever no writer exists. The level
 * gates the Fatal through Debug checks, and -1 turns all of them off.
 */
using System;
using System.IO;

namespace Symeza.ProSystem.Trace
{
    /// <summary>
    /// Object to hold the data for a tracer in the context of an http application on the server.
    /// </summary>
    [Serializable]
    class PTracerData : IDisposable
    {
        #region Constructor helper

        /// <summary>
        /// Starts with no folder and no writer, so nothing is written until updateTracerData
        /// supplies a folder; the level comes from the PTrace defaults.
        /// </summary>
        private void initData(String nameSpace)
        {
            _TraceFolder = "";
            _OpenTraceFileName = "";
            _TopNameSpace = nameSpace;
            IniTraceLevel(PTrace.DefaulttraceLev, PTrace.DefaulttraceOn);
            _DebugWriter = null;
        }
        #endregion //Constructor helper

        private string _OpenTraceFileName;
        #region Default constructor
        internal PTracerData(String nameSpace)
        {
            initData(nameSpace);
        }
        #endregion //Default constructor

        #region Update TracerData
        /// <summary>
        /// An empty folder or namespace closes the file. Otherwise the file is reopened only when
        /// the folder changed (compared ignoring case) or no writer is open, so repeated calls with
        /// the same folder keep the current file. Any exception is reported and leaves the tracer
        /// closed.
        /// </summary>
        internal void updateTracerData(String foldername, Int32 newLevel, Boolean traceOn)
        {
            try
            {
                if (String.IsNullOrEmpty(foldername) || String.IsNullOrEmpty(_TopNameSpace))
                {
                    this.Close();
                }
                else
                {
                    Boolean newFolder = false;
                    if (String.Compare(foldername, _TraceFolder, true) != 0)
                    {
                        _TraceFolder = foldername;
                        newFolder = true;
                    }

                    IniTraceLevel(newLevel, traceOn);
                    // A file is kept only while tracing is on and not redirected to memory;
                    // otherwise the writer is closed even though the level was just set.
                    if (_Lev > -1 && !PTrace.TraceInMemory)
                    {
                        if (newFolder || DebugWriter == null)
                        {
                            Open();
                        }
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                Close();
            }
        }

        /// <summary>
        /// Turning tracing off stores -1, which fails every Enabled check, FatalEnabled included;
        /// for example newLevel 3 with traceOn true enables Info, Warn, Error and Fatal but not
        /// Debug.
        /// </summary>
        private void IniTraceLevel(Int32 newLevel, Boolean traceOn)
        {
            if (traceOn)
            {
                _Lev = newLevel;
            }
            else
            {
                _Lev = -1;
            }
        }
        #endregion Update TracerData

        #region Properties
        public String TopNameSpace
        {
            get { return _TopNameSpace; }
        }

        internal TextWriter DebugWriter
        {
            get { return _DebugWriter; }
        }

        internal String OpenFilename
        {
            get
            {
                if (_DebugWriter != null)
                {
                    return _OpenTraceFileName;
                }
                else
                {
                    return "";
                }
            }
        }

        internal Int32 Lev
        {
            get { return _Lev; }
        }

        internal Boolean DebugEnabled
        {
            get { return (_Lev >= 4); }
        }

        internal Boolean InfoEnabled
        {
            get { return (_Lev >= 3); }
        }

        internal Boolean WarnEnabled
        {
            get { return (_Lev >= 2); }
        }

        internal Boolean ErrorEnabled
        {
            get { return (_Lev >= 1); }
        }

        internal Boolean FatalEnabled
        {
            get { return (_Lev >= 0); }
        }
        #endregion Properties

        #region Close and Open
        /// <summary>
        /// Clears the file name first so OpenFilename reports no file even if closing the writer
        /// throws; the writer reference is dropped in every case.
        /// </summary>
        internal void Close()
        {
            try
            {
                _OpenTraceFileName = "";
                if (_DebugWriter != null)
                {
                    _DebugWriter.Close();
                    _DebugWriter.Dispose();
                    _DebugWriter = null;
                }
            }
            catch
            {
                _DebugWriter = null;
            }
            _DebugWriter = null;
        }

        /// <summary>
        /// Writes to TopNameSpace plus ".txt" inside the trace folder, e.g. namespace App gives
        /// App.txt, and creates the folder when it is missing. The file is opened for append with
        /// ReadWrite sharing, so earlier output is kept and the file can still be opened elsewhere
        /// while this writer holds it.
        /// </summary>
        internal void Open()
        {
            if (_DebugWriter != null)
            {
                Close();
            }

            try
            {
                FileInfo outFile = new FileInfo(Path.Combine(_TraceFolder, _TopNameSpace + ".txt"));
                if (outFile != null)
                {
                    if (!outFile.Directory.Exists)
                    {
                        outFile.Directory.Create();
                    }

                    _DebugWriter = new StreamWriter(outFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    _OpenTraceFileName = outFile.FullName;
                }
            }
            catch (Exception ex)
            {
                // A failed open sets the level to -1, so every Enabled check fails until the next
                // updateTracerData.
                _DebugWriter = null;
                _OpenTraceFileName = "";
                _Lev = -1;
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Close and Open

        #region IDispose
        /// <summary>
        /// Disposes the writer at most once, guarded by _disposed; errors are reported instead of
        /// thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!_disposed)
                {
                    if (_DebugWriter != null)
                    {
                        _DebugWriter.Dispose();
                        _DebugWriter = null;
                    }
                    _disposed = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        private TextWriter _DebugWriter;
        private String _TopNameSpace;
        private String _TraceFolder;
        private Int32 _Lev;
        Boolean _disposed = false;
        #endregion IDispose
    }
}
