/*
 * Describes the outcome of a provider's FileOperation: a state and a finer error, the ids and
 * version before and after, and any exception. FileOperationResult is the settable form.
 */
using System;

namespace Symeza.Sync
{
    public interface IFileOperationResult
    {
        Result State { get; }

        ResultError AdvancedState { get; }

        string Id { get; }

        string NewId { get; }

        string NewVersion { get; }

        Exception Exception { get; }
    }

    public class FileOperationResult : IFileOperationResult
    {
        public Result State { get; set; }

        public ResultError AdvancedState { get; set; }

        public string Id { get; set; }

        public string NewId { get; set; }

        public string NewVersion { get; set; }

        public Exception Exception { get; set; }

        public override string ToString()
        {
            // Id and Exception are left out of this text.
            return string.Format("{0}/{1} {2} {3}", State, AdvancedState, NewId, NewVersion);
        }
    }

    public static class FileOperationResultExtension
    {
        /// <summary>
        /// A missing result counts as an error.
        /// </summary>
        public static bool HasError(this IFileOperationResult result)
        {
            // Retry counts as an error just as Failed does, so callers testing HasError treat a
            // retry as not done.
            return result == null || result.State == Result.Failed || result.State == Result.Retry;
        }
    }
}
