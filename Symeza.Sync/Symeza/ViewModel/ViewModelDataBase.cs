using System.ComponentModel;

namespace Symeza.ViewModel
    {
    /// <summary>
    /// Base of every bindable object: raises PropertyChanged by name.
    /// </summary>
    public class ViewModelDataBase : INotifyPropertyChanged
        {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    /// <summary>
    /// Marker of a view a view model drives.
    /// </summary>
    public interface IView
        {
        }

    /// <summary>
    /// A view model bound to its view; disposing it lets the subclass release what it holds.
    /// </summary>
    public class ViewModelBase<TView> : ViewModelDataBase, System.IDisposable where TView : IView
        {
        public ViewModelBase(TView view)
            {
            View = view;
            }

        public TView View { get; }

        public void Dispose()
            {
            OnDispose();
            }

        protected virtual void OnDispose()
            {
            }
        }
    }
