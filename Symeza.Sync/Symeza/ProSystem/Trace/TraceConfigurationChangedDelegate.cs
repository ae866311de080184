/*
 * Declares the callback signature carrying new trace settings and the current folder.
 */
using System;

namespace Symeza.ProSystem.Trace
{
    public delegate void TraceConfigurationChangedDelegate(TraceSettingsList newSettings, String currentTraceFolder);
}
