/*
 * Adds a getter-only ShellViewModel, assignable only in BaseViewModel's constructors.
 */
using DrasaNia.Infrastructure.Interfaces;

namespace DrasaNia.Infrastructure.Classes
{
    public partial class BaseViewModel
    {
        public IShellViewModel ShellViewModel { get; }
    }
}
