using Symeza.ViewModel;

namespace Symeza.Sync.Configuration.ViewModels
{
    /// <summary>
    /// Base of the configurator's window and control models: the bindable base of Symeza.ViewModel.
    /// </summary>
    public abstract class BaseViewModel : ViewModelDataBase
    {
    }
}
