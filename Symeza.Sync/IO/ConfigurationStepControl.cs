using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Base of the root-folder step screens: entering and leaving the step, saving or dropping what
    /// it set, and telling the host when a change of folder starts (Changing) and ends (Changed).
    /// </summary>
    public class ConfigurationStepControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Changing;

        public event EventHandler<bool> Changed;

        protected virtual void OnEnter()
        {
        }

        protected virtual bool OnBeforeLeave()
        {
            return true;
        }

        public virtual bool SaveConfiguration(out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        public virtual void DeleteConfiguration()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnChanging()
        {
            Changing?.Invoke(this, EventArgs.Empty);
        }

        protected void OnChanged(bool changed)
        {
            Changed?.Invoke(this, changed);
        }
    }
}
