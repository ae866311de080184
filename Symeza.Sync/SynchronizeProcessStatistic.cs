/*
 * Records one synchronization run in the data service as an operation with numbered steps, and
 * mirrors each step to in-process events. The constructor inserts the operation.
 * WriteOperationStep inserts a step row, raises Start on the first step and makes the new step
 * current. A following WriteResult stores the outcome on that row and completes the current step's
 * message and state. End, also reached through Dispose, stamps the operation end, works out the
 * final state, drops failed steps judged unimportant and raises Finish with the rest. The state of
 * the last run that was not a ForceRefresh is kept in a static field shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Runtime.InteropServices;
using Symeza;
using Symeza.ProSystem.Trace;
using Symeza.Sync.LocalResources;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using System.Collections.Generic;

namespace Symeza.Sync
{
    internal class SynchronizeProcessStatistic : IDisposable
    {
        private readonly SyncSettings _syncSettings;
        private readonly ISynchronizerDataService _synchronizerDataService;
        private static readonly Symeza.ProSystem.Trace.PTracer log = Symeza.ProSystem.Trace.PTrace.getTracer(Sync.Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it outlives each instance. End writes it after every run that is not a
        /// ForceRefresh, and reads it back for ForceRefresh runs.
        /// </summary>
        private static SynchronizeState _LastState = SynchronizeState.StartFinish;

        /// <summary>
        /// ID of the Operation
        /// </summary>
        Guid _ID;

        /// <summary>
        /// A 1-based sequence number written into each step row. The value 1 also triggers Start.
        /// </summary>
        int _StepId;

        /// <summary>
        /// Current Operation Step
        /// </summary>
        SyncOperationStep _CurrentStep;
        /// <summary>
        /// Database handle of the most recent step. The WriteResult overloads write the outcome
        /// through it, and SaveException finds that step by its Id.
        /// </summary>
        SynchronizeProcessStatisticStep _LastStep;
        /// <summary>
        /// Every step created in this run. End prunes it and hands it to Finish.
        /// </summary>
        List<SyncOperationStep> _OperationSteps;

        #region Event
        internal event EventHandler Start;
        internal event EventHandler<SynchronizeOperationFinish> Finish;
        internal event EventHandler<SyncOperationStep> Step;
        internal event EventHandler<SynchronizeErrorEventArgs> Error;
        internal event EventHandler<FileProgressEventArgs> Progress;

        /// <summary>
        /// Raises Error with only the message filled in, so State stays None and ForceStop stays
        /// false.
        /// </summary>
        protected virtual void OnError(string errorMessage)
        {
            if (Error != null)
            {
                Error(this, new SynchronizeErrorEventArgs() { Message = errorMessage });
            }
        }

        protected virtual void OnProgress(FileProgressEventArgs fos)
        {
            if (Progress != null)
            {
                Progress(this, fos);
            }
        }

        protected virtual void OnStart()
        {
            if (Start != null)
            {
                Start(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Finish is skipped when the data or its Steps list is null.
        /// </summary>
        protected virtual void OnFinish(SynchronizeOperationFinish finishData)
        {
            if ((Finish != null) && (finishData != null) && (finishData.Steps != null))
            {
                Finish(this, finishData);
            }
        }

        protected virtual void OnStep(SyncOperationStep step)
        {
            if (Step != null)
            {
                Step(this, step);
            }
        }
        #endregion

        /// <summary>
        /// Written to the operation row as its enum name in End. ForceRefresh also makes End reuse
        /// the previous state.
        /// </summary>
        SynchronizeOperationFinished _Endflag = SynchronizeOperationFinished.Normal;

        /// <summary>
        /// Creates an ProcesOperation "Sync" with data to the db. 
        /// 
        /// The Operation is not finished.
        /// </summary>
        /// <param name="syncSettings"></param>
        /// <param name="synchronizerDataService"></param>
        internal SynchronizeProcessStatistic(SyncSettings syncSettings, ISynchronizerDataService synchronizerDataService)
        {
            // The operation row is inserted right away, so it exists even if no step or End
            // follows.
            _syncSettings = syncSettings;
            using (PTracer.MethodTracerDebug tracer = log.GetDebugMethodTracer())
            {
                _synchronizerDataService = synchronizerDataService;

                _ID = Guid.NewGuid();
                _CurrentStep = null;

                _synchronizerDataService.InsertOperation(_ID);
                _OperationSteps = new List<SyncOperationStep>();

                _StepId = 1;

                tracer.TraceEnd("Operationsstep initialize");
            }
        }

        internal SynchronizeProcessStatisticStep WriteOperationStep(Guid syncInfoId, string msgId, SynchronizeDirection direction, ChangeType changeType,
            FileSystemType fileType, string fileName, string pathname, params string[] para)
        {
            // Fills up to five parameters, with missing ones left empty. For example, para
            // {"a","b"} gives Para1 "a", Para2 "b" and Para3 to Para5 empty. Extra values go into
            // neither the row nor the message, but they are kept in Parameters.
            using (PTracer.MethodTracer tracer = log.GetMethodTracer(msgId, direction, changeType, fileType, fileName))
            {
                var step = new SynchronizeProcessStatisticStep(_synchronizerDataService, Guid.NewGuid());
                _synchronizerDataService.InsertOperationStep(new OperationStep()
                {
                    Id = step.Id,
                    IdOperation = _ID,
                    StepId = _StepId,
                    IdSyncInfo = syncInfoId,
                    Name = fileName,
                    State = "",
                    Direction = (int)direction,
                    Action = (int)changeType,
                    MsgId = msgId,

                    Para1 = para.Length > 0 ? para[0] : string.Empty,
                    Para2 = para.Length > 1 ? para[1] : string.Empty,
                    Para3 = para.Length > 2 ? para[2] : string.Empty,
                    Para4 = para.Length > 3 ? para[3] : string.Empty,
                    Para5 = para.Length > 4 ? para[4] : string.Empty,

                    Path = pathname
                });

                // Start is raised once, after the first step row has been inserted.
                if (_StepId == 1)
                {
                    OnStart();
                }

                // A step that never got a WriteResult is raised again in its current state before
                // it is replaced.
                if (_CurrentStep != null)
                {
                    OnStep(_CurrentStep);
                }

                // A new step starts Running with EndTime at MinValue. Its message is built from
                // msgId, and CreateStepMessage later rebuilds it with the result suffix.
                _CurrentStep = new SyncOperationStep(_syncSettings.Name)
                {
                    Id = step.Id,
                    Action = changeType,
                    Direction = direction,
                    FileType = fileType,
                    FileId = syncInfoId,
                    FileName = fileName,
                    Message = Synchronizer.CreateMessageString(msgId, fileName, direction, string.Empty, para.Length > 0 ? para[0] : string.Empty, para.Length > 1 ? para[1] : string.Empty, para.Length > 2 ? para[2] : string.Empty, para.Length > 3 ? para[3] : string.Empty, para.Length > 4 ? para[4] : string.Empty),
                    StartTime = DateTime.Now,
                    EndTime = DateTime.MinValue,
                    Path = pathname,
                    MessageResourceId = msgId,
                    OperationState = SyncOperationState.Running,
                    Parameters = para.ToList()
                };
                // Each step is raised twice: here at creation and in CreateStepMessage on
                // completion. Handlers see the same object both times.
                OnStep(_CurrentStep);

                _OperationSteps.Add(_CurrentStep);

                _LastStep = step;

                tracer.TraceEnd("The operationstep is created. Created", _StepId);

                // Incremented after use, so steps are numbered 1, 2, 3, and so on.
                _StepId++;
                return step;
            }
        }

        /// <summary>
        /// The order is: stamp the operation end, pick the state, prune steps, apply the
        /// ForceRefresh rule, then raise Finish.
        /// </summary>
        internal void End()
        {
            using (log.GetDebugMethodTracer())
            {
                SynchronizeState state = SynchronizeState.StartFinish;

                _synchronizerDataService.UpdateOperationEnd(
                    new Operation()
                    {
                        Id = _ID,
                        EndTime = DateTime.UtcNow,
                        EndFlag = _Endflag.ToString()
                    });

                // If the data service reports such sync information for this access info, the run
                // ends as ErrorOperational instead of StartFinish.
                if (_synchronizerDataService.IsExistsSyncInformationWithPositiveState(_syncSettings.AccessInfoId))
                {
                    state = SynchronizeState.ErrorOperational;
                }

                RemoveSomeStepsBeforeFinish();

                // A ForceRefresh run does not record its own state. It reports the last one
                // recorded, which is StartFinish if nothing has been recorded yet, and leaves it
                // unchanged.
                if (_Endflag != Sync.SynchronizeOperationFinished.ForceRefresh)
                {
                    _LastState = state;
                }
                else
                {
                    state = _LastState;
                }

                OnFinish(new SynchronizeOperationFinish() { Steps = _OperationSteps, State = state });
            }
        }

        /// <summary>
        /// A few of Steps are not necessary, becaue it makes not cruical errors.
        /// 
        /// These Steps are now removed before finishing.
        /// </summary>
        private void RemoveSomeStepsBeforeFinish()
        {
            // Keeps steps with ErrorCode 0, which are those without a saved exception, and steps
            // whose code ExceptionChecker rates important. All other failed steps disappear from
            // Finish.
            _OperationSteps.RemoveAll(step => step.ErrorCode != 0 && !ExceptionChecker.IsImportant(step.ErrorCode));
        }

        /// <summary>
        /// Disposing ends the run, so a using block completes it. Calling End and then disposing
        /// writes the end and raises Finish twice.
        /// </summary>
        void IDisposable.Dispose()
        {
            End();
        }

        /// <summary>
        /// Null becomes an empty string. Any text containing " (403) " is replaced by the NoRights
        /// resource. For example, "The remote server returned an error: (403) Forbidden." becomes
        /// NoRights. Any other text is returned unchanged.
        /// </summary>
        public static string TranslateMessage(String s)
        {
            if (s == null)
            { 
                return (string.Empty);
            }
            else if (s.Contains(" (403) "))
            {
                return (MessageResources.NoRights);
            }
            return (s);
        }

        /// <summary>
        /// Writes the outcome to the last step's row, then completes the current step. Returns that
        /// step's Id, or Guid.Empty if no step is current.
        /// </summary>
        internal Guid WriteResult(Result result, ResultError advancedResult, string resultMessage)
        {
            using (log.GetMethodTracer(result, advancedResult, resultMessage))
            {

                _LastStep.WriteResult(result, advancedResult, resultMessage);

                return CreateStepMessage(result, advancedResult, resultMessage, string.Empty);
            }
        }

        /// <summary>
        /// Stores the result as "result/advanced" and appends "OK" or "Error" to the resource id,
        /// so for example msgId "X" becomes "XOK" or "XError". It then rebuilds the message, stamps
        /// EndTime and raises Step.
        /// </summary>
        private Guid CreateStepMessage(Result result, ResultError advancedResult, string resultMessage, string stacktrace)
        {
            Guid stepId = Guid.Empty;
            if (_CurrentStep != null)
            {
                _CurrentStep.Result = result.ToString() + "/" + advancedResult.ToString();
                _CurrentStep.ResultMessage = TranslateMessage(resultMessage);
                _CurrentStep.StackTrace = stacktrace;
                if (result == Result.OK)
                {
                    _CurrentStep.OperationState = SyncOperationState.OK;
                    _CurrentStep.MessageResourceId += "OK";
                }
                else
                {
                    _CurrentStep.OperationState = SyncOperationState.Error;
                    _CurrentStep.MessageResourceId += "Error";
                }

                var p = _CurrentStep.Parameters.ToArray();

                _CurrentStep.Message = Synchronizer.CreateMessageString(_CurrentStep.MessageResourceId, _CurrentStep.FileName, _CurrentStep.Direction, string.Empty, p.Length > 0 ? p[0] : string.Empty, p.Length > 1 ? p[1] : string.Empty, p.Length > 2 ? p[2] : string.Empty, p.Length > 3 ? p[3] : string.Empty, p.Length > 4 ? p[4] : string.Empty);
                _CurrentStep.EndTime = DateTime.Now;

                OnStep(_CurrentStep);

                stepId = _CurrentStep.Id;
            }
            // Cleared even when nothing was current. A second WriteResult for the same step still
            // updates its row through _LastStep, but returns Guid.Empty and raises no Step event.
            _CurrentStep = null;

            return (stepId);
        }

        internal void SetEndFlag(SynchronizeOperationFinished synchronizeOperationFinished)
        {
            _Endflag = synchronizeOperationFinished;
        }

        #region Steps

        /// <summary>
        /// A null exception gives an empty message and stack trace. The exception's HRESULT is
        /// saved on the listed step, and End's pruning uses it.
        /// </summary>
        internal Guid WriteResult(Result result, ResultError resultError, Exception e)
        {
            using (log.GetMethodTracer(result, resultError, e))
            {
                _LastStep?.WriteResult(result, resultError, e);
                SaveException(e);

                return (CreateStepMessage(result, resultError, e == null ? string.Empty : e.Message, e == null ? string.Empty : e.StackTrace));
            }
        }

        /// <summary>
        /// Finds the in-memory step matching _LastStep and stores the exception's HRESULT as its
        /// ErrorCode. A nonzero code puts the step up for removal in End.
        /// </summary>
        private void SaveException(Exception e)
        {
            if (e != null)
            {
                var step = _OperationSteps.FirstOrDefault(step1 => step1.Id == _LastStep.Id);
                if (step != null)
                {
                    step.ErrorCode = Marshal.GetHRForException(e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Forwards the per-file progress straight to the Progress event. It does not touch the
        /// step rows or the current step.
        /// </summary>
        internal void WriteProgress(Guid id, FileOperationState fos)
        {
            OnProgress(new FileProgressEventArgs(id, fos));
        }
    }

    /// <summary>
    /// Represents one Step in the 'ProcessOperation'
    /// 
    /// Responsibility:
    /// Save the most Attributes to the db and send all attributes to the events.
    /// </summary>
    internal class SynchronizeProcessStatisticStep
    {
        private readonly ISynchronizerDataService _synchronizerDataService;

        /// <summary>
        /// Unique Id of the Step
        /// </summary>
        internal Guid Id { get; private set; }

        internal SynchronizeProcessStatisticStep(ISynchronizerDataService synchronizerDataService, Guid stepId)
        {
            _synchronizerDataService = synchronizerDataService;
            Id = stepId;
        }

        /// <summary>
        /// Updates only Id, Result and ResultMessage on the row. The message is stored
        /// untranslated, while the event copy in CreateStepMessage goes through TranslateMessage.
        /// </summary>
        internal void WriteResult(Result result, ResultError advancedResult, string resultMessage)
        {
            // Result stored as "result/advanced", e.g. "OK/None".
            string sres = string.Format("{0}/{1}", result, advancedResult);

            _synchronizerDataService.UpdateOperationStepResult(new OperationStep()
            {
                Id = Id,
                Result = sres,
                ResultMessage = resultMessage
            });
        }

        /// <summary>
        /// Stores the translated exception message, the result as "result/error", the exception's
        /// HRESULT as ErrCode and its stack trace. A null exception leaves the message and stack
        /// trace empty.
        /// </summary>
        internal void WriteResult(Result result, ResultError resultError, Exception e)
        {

            String resultMessage = string.Empty;
            if (e != null)
            {
                resultMessage = SynchronizeProcessStatistic.TranslateMessage(e.Message);
            }
            string sres = string.Format("{0}/{1}", result, resultError);

            int hresult = Marshal.GetHRForException(e);
            _synchronizerDataService.UpdateOperationStepResult(new OperationStep()
            {
                Id = Id,
                Result = sres,
                ResultMessage = resultMessage,
                ErrCode = hresult,
                StackTrace = e == null ? string.Empty : e.StackTrace
            });
        }
    }
}
