/*
 * Wraps an async delegate as a WPF ICommand, in a parameterless form and a typed form, and refuses
 * to start while an earlier run of the same instance is still awaiting. ExecuteAsync checks
 * CanExecute, sets the executing flag, awaits the delegate, clears the flag in finally, and then
 * raises CanExecuteChanged so bound controls query the command again. The ICommand.Execute entry
 * point does not await: it hands the task and the optional error handler to
 * TaskUtilities.FireAndForgetSafeAsync.
 */
using System;
using System.Threading.Tasks;

namespace Symeza.Sync.Configuration.Commands.AsyncCommands
{
  public class AsyncCommand : IAsyncCommand
  {
    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Set only while a run is being awaited, so CanExecute returns false and a second invocation
    /// during the await does nothing.
    /// </summary>
    private bool _isExecuting;
    private readonly Func<Task> _execute;
    private readonly Func<bool> _canExecute;
    private readonly Action<Exception> _handleError;

    public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, Action<Exception> handleError = null)
    {
      _execute = execute;
      _canExecute = canExecute;
      _handleError = handleError;
    }

    public bool CanExecute()
    {
      // A null canExecute counts as true, so the command is enabled whenever it is idle.
      return !_isExecuting && (_canExecute?.Invoke() ?? true);
    }

    public async Task ExecuteAsync()
    {
      if (CanExecute())
      {
        try
        {
          _isExecuting = true;
          await _execute();
        }
        finally
        {
          // The flag is cleared even when the delegate throws, but the exception then leaves the
          // method before CanExecuteChanged is raised.
          _isExecuting = false;
        }
      }

      // Raised also when CanExecute refused the run, so listeners always re-query after an
      // invocation that completes normally.
      RaiseCanExecuteChanged();
    }

    public void RaiseCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    bool System.Windows.Input.ICommand.CanExecute(object parameter)
    {
      return CanExecute();
    }

    void System.Windows.Input.ICommand.Execute(object parameter)
    {
      TaskUtilities.FireAndForgetSafeAsync(ExecuteAsync(), _handleError);
    }
  }

  public class AsyncCommand<T> : IAsyncCommand<T>
  {
    public event EventHandler CanExecuteChanged;

    private bool _isExecuting;
    private readonly Func<T, Task> _execute;
    private readonly Func<T, bool> _canExecute;
    private readonly Action<Exception> _handleError;

    public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, Action<Exception> handleError = null)
    {
      _execute = execute;
      _canExecute = canExecute;
      _handleError = handleError;
    }

    public bool CanExecute(T parameter)
    {
      return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
    }

    public async Task ExecuteAsync(T parameter)
    {
      if (CanExecute(parameter))
      {
        try
        {
          _isExecuting = true;
          await _execute(parameter);
        }
        finally
        {
          _isExecuting = false;
        }
      }

      RaiseCanExecuteChanged();
    }

    public void RaiseCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    bool System.Windows.Input.ICommand.CanExecute(object parameter)
    {
      // Casting from object throws InvalidCastException when the bound parameter is not a T.
      return CanExecute((T)parameter);
    }

    void System.Windows.Input.ICommand.Execute(object parameter)
    {
      TaskUtilities.FireAndForgetSafeAsync(ExecuteAsync((T)parameter), _handleError);
    }
  }
}
