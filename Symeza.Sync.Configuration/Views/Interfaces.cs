/*
 * Declares two view contracts over IView. One reports the active tab, toggles tabs by name and
 * signals that loading has finished. The other shows titled error and info messages.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.Configuration.Views;
using Symeza.ViewModel;
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Presentation;


namespace Symeza.Sync.Configuration.Views
{
  public interface IStateView : IView
  {
    string GetActiveTabName();
    void SetTabState(string tabName, bool isEnabled);

    void SetLoadIsFinished();
  }



  public interface IMainView : IView
  {
    void ShowError(string title, string message);
    void ShowInfo(string title, string infoMessage);
  }
}
