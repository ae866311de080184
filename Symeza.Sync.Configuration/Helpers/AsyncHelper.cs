using System;
using System.Threading.Tasks;

namespace Symeza.Sync.Configuration.Helpers
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the function on a worker thread.
        /// </summary>
        public static Task<T> RunAsync<T>(Func<T> function)
        {
            return Task.Run(function);
        }
    }
}
