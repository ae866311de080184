/*
 * Plain holder for the outcome of a state refresh, with no logic.
 */
namespace Symeza.Sync
{
    public class RefreshStateResult
    {
        public bool Successful { get; set; }

        public string Message { get; set; }

        public ResultError ErrorFlag { get; set; }

        public bool ForceStop { get; set; }
    }
}
