/*
 * Declares the contracts that the configuration program's view models work against. These cover
 * wizard-style steps with back and next checks, dialog and prompt services, project-space lookup,
 * root-folder moves and window lookup by key. The file also declares the async command interfaces
 * implemented by AsyncCommand and a closable dialog with a result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.Configuration.Views;
using System.Threading.Tasks;
using Symeza.ViewModel;
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Presentation;


namespace Symeza.Sync.Configuration.ViewModels.Controls
{
  public interface IConfigurationStep
  {
    bool CanPrev { get; }
    bool CanNext { get; }
    /// <summary>
    /// Asynchronous, so a step can await work before answering with a bool.
    /// </summary>
    Task<bool> BeforeNext();
  }


}


namespace Symeza.Sync.Configuration.Services.Interfaces
{
  public interface IDialogService
  {
    /// <summary>
    /// When no image is given, the message shows with the Asterisk icon.
    /// </summary>
    void ShowMessage(string message, System.Windows.MessageBoxImage image = System.Windows.MessageBoxImage.Asterisk);
    string SelectFolder(string selectedFolder, string description);
    bool Prompt(string message);
    /// <summary>
    /// Receives the existing entries read-only and a parent window for ownership, and returns a
    /// single AccessInfo.
    /// </summary>
    Symeza.Sync.DataAccess.Models.AccessInfo EditConnection(IProomApiService proomApiService, 
      IDataAccessFactory dataAccessFactory, 
      Symeza.Sync.Configuration.ViewModels.Controls.AccessInfoViewModel accessInfoViewModel,
      IReadOnlyCollection<Symeza.Sync.DataAccess.Models.AccessInfo> accessInfos,
    System.Windows.Window parentWindow);
  }


}

namespace Symeza.Sync.Configuration.Services.Interfaces
{
  public interface IProomApiService
  {
    /// <summary>
    /// Returns a member id through the out parameter alongside the collection.
    /// </summary>
    IReadOnlyCollection<Proteam.Web.Services.REST.ProjectSpaceInfoWithClient> GetProjectSpaces(Symeza.Sync.DataAccess.Models.AccessInfo accessInfo, out Guid memberId);
  }
}

namespace Symeza.Sync.Configuration.Services.Interfaces
{
  public interface IRootFolderService
  {
    /// <summary>
    /// Progress is reported as strings through the callback while the bool result is computed.
    /// </summary>
    bool ChangeRootFolder(string targetFolder, Action<string> progress);
    void Cancel();
    string GetEmptyRootFolder();
    void DeleteFolder(string folderName);

    void MoveFilesToDefaultAccountFolder();
  }
}

namespace Symeza.Sync.Configuration
{
  public interface IWindowsAccessor
  {
    System.Windows.Window GetWindow(string key);
  }
}

/// <summary>
/// Declared in the global namespace, outside the Symeza namespaces.
/// </summary>
public interface ISynchronizeProcessView : Symeza.Sync.Configuration.Views.IMainView, IView
{
  void OnDataLoaded();
}

namespace Symeza.Sync.Configuration.Commands.AsyncCommands
{
  /// <summary>
  /// Extends ICommand so WPF bindings can use it. AsyncCommand implements ICommand's
  /// object-parameter members explicitly and these members publicly.
  /// </summary>
  public interface IAsyncCommand : ICommand
  {
    Task ExecuteAsync();
    bool CanExecute();
    void RaiseCanExecuteChanged();
  }
}

namespace Symeza.Sync.Configuration.Commands.AsyncCommands
{
  /// <summary>
  /// Because T is contravariant, an IAsyncCommand&lt;object&gt; can be assigned where an
  /// IAsyncCommand&lt;string&gt; is expected.
  /// </summary>
  public interface IAsyncCommand<in T> : ICommand
  {
    Task ExecuteAsync(T parameter);
    bool CanExecute(T parameter);
    void RaiseCanExecuteChanged();
  }
}

namespace Symeza.Sync.Configuration.Presentation
{
  public interface IDialog
  {
    void Close();
    /// <summary>
    /// Nullable, so a dialog can close without a true or false result.
    /// </summary>
    bool? DialogResult { get; set; }
  }
}
