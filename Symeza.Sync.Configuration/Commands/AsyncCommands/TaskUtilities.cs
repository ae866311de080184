using System;
using System.Threading.Tasks;

namespace Symeza.Sync.Configuration.Commands.AsyncCommands
{
    public static class TaskUtilities
    {
        /// <summary>
        /// Awaits a task nobody else awaits; an exception goes to the handler (none given: dropped),
        /// so it never reaches the UI thread's loop.
        /// </summary>
        public static async void FireAndForgetSafeAsync(Task task, Action<Exception> handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                handler?.Invoke(e);
            }
        }
    }
}
