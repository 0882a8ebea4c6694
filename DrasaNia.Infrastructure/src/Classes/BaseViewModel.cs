/*
 * Base for view models: Prism's BindableBase supplies change notification, and derived classes
 * must pass in the shared shell view model.
 */
using DrasaNia.Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Mvvm;

namespace DrasaNia.Infrastructure.Classes
{
    public partial class BaseViewModel : BindableBase
    {
        protected BaseViewModel(IShellViewModel shellViewModel)
        {
            ShellViewModel = shellViewModel;
        }
    }
}
