using System;

namespace Symeza.Sync.Service
{
    /// <summary>
    /// The flags kernel32's RegisterApplicationRestart takes.
    /// </summary>
    [Flags]
    internal enum RestartFlags
    {
        NONE = 0,
        RESTART_NO_CRASH = 1,
        RESTART_NO_HANG = 2,
        RESTART_NO_PATCH = 4,
        RESTART_NO_REBOOT = 8
    }
}
