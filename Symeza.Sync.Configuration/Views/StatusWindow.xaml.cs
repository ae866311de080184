/*
 * Shows the synchronisation status window and keeps a tray icon beside it, both driven by the
 * MainViewModel set as DataContext. When a model arrives, the window subscribes to its property
 * changes, so a State change swaps the tray icon and a ToolTip change replaces its text. The tray
 * menu is rebuilt from the model's ContextMenuItems each time it opens. Closing only hides the
 * window, and the view methods show balloon messages, enable tabs and hide the loading text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Symeza.Sync.Configuration.ViewModel;
using Symeza.Sync.Configuration.ViewModels;
using Forms = System.Windows.Forms;

namespace Symeza.Sync.Configuration.Views
{
    /// <summary>
    /// The status window (pending transfers, errors, history) and the tray icon with the main
    /// model's menu. It lives as long as the application: closing it hides it.
    /// </summary>
    public partial class StatusWindow : Window, IStateView, ISynchronizeProcessView
    {
        /// <summary>
        /// The icon starts as the generic application icon with an empty menu; GetIcon replaces the
        /// icon once the model reports a State.
        /// </summary>
        private readonly Forms.NotifyIcon _NotifyIcon = new Forms.NotifyIcon { Icon = SystemIcons.Application, ContextMenuStrip = new Forms.ContextMenuStrip() };

        public StatusWindow()
        {
            InitializeComponent();
            // Double-clicking the tray icon brings back a hidden or minimised window.
            _NotifyIcon.DoubleClick += (s, e) => ShowAndActivate();
            // The menu is built from the model's entries each time it opens, so it shows their
            // current names and check marks.
            _NotifyIcon.ContextMenuStrip.Opening += (s, e) =>
            {
                var viewModel = DataContext as MainViewModel;
                if (viewModel != null)
                    BuildMenu(_NotifyIcon.ContextMenuStrip.Items, viewModel.ContextMenuItems);
                // A strip with no items is cancelled by default; clearing Cancel lets it open with
                // the items just built.
                e.Cancel = false;
            };
            DataContextChanged += (s, e) =>
            {
                var viewModel = e.NewValue as MainViewModel;
                if (viewModel != null)
                {
                    // From here on, State and ToolTip changes of this model reach the tray icon.
                    viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // The product name stays as the tray text until the first ToolTip change.
                    _NotifyIcon.Text = viewModel.PRODUCTNAME;
                }
            };
            _NotifyIcon.Visible = true;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = (MainViewModel)sender;
            if (e.PropertyName == nameof(MainViewModel.State))
                _NotifyIcon.Icon = GetIcon(viewModel.State);
            else if (e.PropertyName == nameof(MainViewModel.ToolTip))
            {
                // A tray icon's text takes at most 63 characters.
                var text = viewModel.ToolTip ?? string.Empty;
                // Example: a 70-character tooltip keeps its first 63 characters, and a
                // 40-character one is used as it is.
                _NotifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            }
        }

        private static Icon GetIcon(SynchronizeState state)
        {
            switch (state)
            {
                case SynchronizeState.Error:
                case SynchronizeState.StopError:
                case SynchronizeState.ConnectionError:
                case SynchronizeState.ErrorOperational:
                    return SystemIcons.Error;
                case SynchronizeState.Warning:
                case SynchronizeState.Reconnecting:
                    return SystemIcons.Warning;
                case SynchronizeState.StopNormal:
                    return SystemIcons.Exclamation;
                case SynchronizeState.Start:
                    return SystemIcons.Information;
                // Any state not listed above gets the application icon.
                default:
                    return SystemIcons.Application;
            }
        }

        /// <summary>
        /// Replaces the collection's items with one item per model entry and recurses into each
        /// entry's children, so nested entries become submenus.
        /// </summary>
        private static void BuildMenu(Forms.ToolStripItemCollection items, IEnumerable<ContextMenuItem> menuItems)
        {
            // Clearing first drops the items built at the last opening, so entries are not added
            // twice.
            items.Clear();
            foreach (var menuItem in menuItems)
            {
                if (menuItem.IsSeparator)
                {
                    items.Add(new Forms.ToolStripSeparator());
                    continue;
                }
                var item = new Forms.ToolStripMenuItem(menuItem.Name) { Checked = menuItem.IsChecked };
                // Copying the command and parameter into locals ties each click handler to the
                // values read when the menu was built.
                var command = menuItem.Command;
                var parameter = menuItem.Parameter;
                // When the entry has no command, clicking it does nothing.
                item.Click += (s, e) => command?.Execute(parameter);
                BuildMenu(item.DropDownItems, menuItem.ContextMenuItems);
                items.Add(item);
            }
        }

        /// <summary>
        /// Show alone leaves a minimised window minimised, so the state is reset to Normal before
        /// the window is activated.
        /// </summary>
        public void ShowAndActivate()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        public void ShowError(string title, string message)
        {
            // Asks for a five-second error balloon from the tray icon.
            _NotifyIcon.ShowBalloonTip(5000, title, message, Forms.ToolTipIcon.Error);
        }

        public void ShowInfo(string title, string infoMessage)
        {
            _NotifyIcon.ShowBalloonTip(5000, title, infoMessage, Forms.ToolTipIcon.Info);
        }

        public string GetActiveTabName()
        {
            // Null when the selected item is not a TabItem or no tab is selected.
            return (Tabs.SelectedItem as TabItem)?.Name;
        }

        public void SetTabState(string tabName, bool isEnabled)
        {
            var tab = Tabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Name == tabName);
            // An unknown tab name is ignored.
            if (tab != null)
                tab.IsEnabled = isEnabled;
        }

        public void SetLoadIsFinished()
        {
            LoadingText.Visibility = Visibility.Collapsed;
        }

        public void OnDataLoaded()
        {
            // Both load notifications end the same way: the loading text is collapsed.
            SetLoadIsFinished();
        }

        /// <summary>
        /// Closing hides the window; when the application shuts down, WPF closes it regardless.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window, its tray icon and its model alive, so ShowAndActivate
            // can show it again.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Disposing removes the icon from the notification area once the window is really
            // closed.
            _NotifyIcon.Dispose();
            base.OnClosed(e);
        }
    }
}
