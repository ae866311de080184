namespace Symeza.ViewModel
    {
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows.Input;

    using Symeza.ProSystem.Trace;

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the
    /// CanExecute method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly protected static PTracer log = PTrace.getTracer("RelayCommands", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        readonly Action<object> _Execute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _Execute = execute;
            this.CanExecuteDelegate = canExecute;
        }
        #endregion // Constructors



        protected Predicate<object> CanExecuteDelegate { get; set; }

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null delegate means the command is always enabled.
            return this.CanExecuteDelegate == null || this.CanExecuteDelegate(parameter);
        }

        public event EventHandler CanExecuteChanged
            {
            // Enabled state is re-queried whenever WPF's CommandManager suggests it, not raised by
            // this class; handlers go into the CommandManager's subscription list.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
            }

        public virtual void Execute(object parameter)
        {
            try
                {
                _Execute(parameter);
                }
            catch (Exception ex)
                {
                // When a global handler is set, it decides: returning false rethrows the original
                // exception with its stack intact.
                if (GlobalHandleException != null)
                    {
                    if (!GlobalHandleException(ex))
                        throw;
                    }
                else
                    using (var _mt = log.GetMethodTracer())
                        _mt.TraceException(ex,parameter);
               }
        }

        #endregion

        /// <summary>
        /// Shared by every command instance, including the asynchronous ones.
        /// </summary>
        public static Func<Exception, Boolean> GlobalHandleException;
        }
    }
