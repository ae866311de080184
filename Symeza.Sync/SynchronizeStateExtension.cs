/*
 * Adds a stopped-state test that treats normal and error stops alike.
 */
namespace Symeza.Sync
{
    public static class SynchronizeStateExtension
    {
        public static bool IsStoppedState(this SynchronizeState state)
        {
            return state == SynchronizeState.StopNormal || state == SynchronizeState.StopError;
        }
    }
}
