/*
 * Holds the trace namespace name that CallbackWrapper passes to its tracer.
 */
namespace Symeza.Sync.Service
{
	internal static class Const
	{
		internal static readonly string NameSpaceForTrace = "Symeza.Sync.Service";

	}
}
