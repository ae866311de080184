/*
 * Runs the wrapped action on a new thread, followed by the optional after-action, so the caller
 * returns at once. The public _InExecute flag makes CanExecute report false until that thread
 * finishes, and the caller's own predicate is consulted only while no run is active.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace Symeza.ViewModel
    {
        public class AsyncRelayCommand : RelayCommand
        {
            #region Fields

            Action<object> _AfterExecute;
            Predicate<Object> _CanExecute;

            public Boolean _InExecute;

            #endregion // Fields

            #region Constructors

            public AsyncRelayCommand(Action<object> execute, Predicate<object> canExecute = null, Action<object> afterExecute = null) : base (execute)
            {
                _AfterExecute = afterExecute;
                // The base constructor received no predicate, so ExecutePossible is installed to
                // check the in-progress flag before the caller's predicate.
                CanExecuteDelegate = ExecutePossible;
                _CanExecute = canExecute;
            }
            #endregion

            Boolean ExecutePossible(Object param)
                {
                if (_InExecute)
                    return false;
                if (_CanExecute == null)
                    return true;
                return _CanExecute(param);
                   
                }
            public override void Execute(object parameter)
                {
                // Set on the calling thread before the worker starts, so any CanExecute query made
                // after this call returns false.
                _InExecute = true;
                // Captured here because the new thread has no context of its own; when it is null,
                // no requery is posted.
                var context = SynchronizationContext.Current;
                Thread thr = new Thread(delegate()
                           {
                               try
                                   {
                                   // Base Execute rethrows when GlobalHandleException returns
                                   // false; that exception lands in the catch below.
                                   base.Execute(parameter);
                                   if (_AfterExecute != null)
                                      _AfterExecute(parameter);
                                   }
                               catch (Exception ex)
                                   {
                                   // Nothing above this thread could handle it: it is traced.
                                   using (var _mt = log.GetMethodTracer())
                                       _mt.TraceException(ex, parameter);
                                   }

                               // Cleared after the after-action, also when either threw; bound
                               // controls are asked again on the thread that started the run.
                               _InExecute = false;
                               if (context != null)
                                   context.Post(o => CommandManager.InvalidateRequerySuggested(), null);
                          });
                       thr.Start();
            }
}
        }
