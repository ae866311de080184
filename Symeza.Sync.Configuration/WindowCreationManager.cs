/*
 * Keeps at most one open window per key, matching keys without regard to case. ShowWindow creates
 * and shows a window on the first request and otherwise restores and activates the existing one.
 * When a window closes, it is disposed through its DataContext and its key is removed, so the next
 * request builds a new window.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Symeza.Sync.Configuration
{
    public class WindowCreationManager : IWindowsAccessor
    {
        private readonly Dictionary<string, Window> _createdWindows = new Dictionary<string, Window>(StringComparer.InvariantCultureIgnoreCase);

        public void ShowWindow(string key, Func<Window> createWindow)
        {
            if (!_createdWindows.ContainsKey(key))
            {
                var window = createWindow();
                // A factory that returns null leaves nothing registered, so a later call tries
                // again.
                if (window == null)
                    return;

                window.Closed += window_Closed;
                _createdWindows.Add(key, window);
                _createdWindows[key].Show();
            }
            else
            {
                // The window is restored first so that a minimized window becomes visible before
                // it is activated.
                _createdWindows[key].WindowState = WindowState.Normal;
                _createdWindows[key].BringIntoView();
                _createdWindows[key].Activate();
            }
        }

        private void window_Closed(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window == null)
                return;

            window.Closed -= window_Closed;

            var windowViewModel = window.DataContext as IDisposable;
            windowViewModel?.Dispose();

            // The lookup goes by value because the handler only has the window. It breaks right
            // after Remove, since continuing to enumerate a changed dictionary would throw.
            foreach (var pair in _createdWindows)
            {
                if (pair.Value != window)
                    continue;

                _createdWindows.Remove(pair.Key);
                break;
            }
        }
        public Window GetWindow(string key)
        {
            // Returns null for keys that were never shown or whose window has already closed.
            if (!_createdWindows.ContainsKey(key))
            {
                return null;
            }

            return _createdWindows[key];
        }
    }
}
