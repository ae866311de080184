using System.Linq;
using System;
using System.Collections.Generic;

namespace Symeza.Sync
{
    /// <summary>
    /// Final event data: all recorded steps and the overall state.
    /// </summary>
    public class SynchronizeOperationFinish : System.EventArgs
    {
        public IEnumerable<SyncOperationStep> Steps
        { get; internal set; }

        public SynchronizeState State
        { get; internal set; }

        /// <summary>
        /// Count the SyncSteps
        /// </summary>
        /// <param name="direction">only steps in this direction</param>
        /// <param name="changeType">only steps with this operation</param>
        /// <param name="type">Directory or File</param>
        /// <param name="actionForFoundElement">
        /// Action, that is executed each operation, that is counted.
        /// 
        /// For example if the parameter Value is set, that value is the operation, only that counted and the parameter is executed in this operation.
        /// If the operation is changed the action with that operation is executed. <br />
        /// For instance use summary parameter to get the size of all new/changed Data.
        /// </param>
        /// <returns>The number of sync steps</returns>
        public int GetCount(SynchronizeDirection direction, ChangeType changeType, Action<SyncOperationStep> actionForFoundElement, FileSystemType type = FileSystemType.Unknown)
        {
            // The action callback runs inside the predicate, so it fires once per counted step
            // during Count; counting again repeats it.
            return Steps.Where(p =>
            {
                if ((direction == p.Direction) && ((type == FileSystemType.Unknown) || (p.FileType == type)))
                {
                    // changeType is a flag mask; any overlapping bit counts, e.g. a Delete mask
                    // matches steps whose Action has the Delete bit.
                    bool isFind = (((p.Action & changeType) != 0));
                    if (isFind && (p.Action == ChangeType.Delete))
                    {
                        if ((p.Parameters != null) && (p.Parameters.Count > 0))
                        {
                            // Delete steps whose first parameter is "ROOTID" are left out of the
                            // count.
                            isFind = p.Parameters[0] != "ROOTID";
                        }
                    }

                    if (isFind)
                    {
                        if (actionForFoundElement != null)
                            actionForFoundElement(p);
                    }

                    return (isFind);
                }
                else
                    return false;
            }).Count();
        }

        public override string ToString()
        {
            return string.Format("Finish. Count Steps: {0}", this.Steps.Count());
        }

    }
}
