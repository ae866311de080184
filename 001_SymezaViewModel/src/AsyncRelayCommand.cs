using System;
using System.Threading;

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
                // The base constructor stores null here; this wraps the caller's predicate so the
                // command reports disabled while a run is in progress.
                CanExecuteDelegate = ExecutePossible;
                _CanExecute = canExecute;
            }
            #endregion

            Boolean ExecutePossible(Object param)
                {
                // A running command refuses further execution before the caller's predicate is
                // consulted.
                if (_InExecute)
                    return false;
                if (_CanExecute == null)
                    return true;
                return _CanExecute(param);
                   
                }
            public override void Execute(object parameter)
                {
                _InExecute = true;
                // The action and the after-action run on a new thread, so they must not touch UI
                // objects directly.
                Thread thr = new Thread(delegate()
                           {
                               base.Execute(parameter);
                               if (_AfterExecute != null)
                                  _AfterExecute(parameter);

                               // Cleared only after the after-action returns; an exception from
                               // the after-action leaves the command disabled.
                               _InExecute = false;
                          });
                       thr.Start();
            }
}
        }
