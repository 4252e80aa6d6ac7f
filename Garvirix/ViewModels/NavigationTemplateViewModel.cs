/*
 * Bindable view model with no properties or commands of its own.
 */
using Prism.Mvvm;

namespace Garvirix.ViewModels
{
    public class NavigationTemplateViewModel : BindableBase
    {
        public NavigationTemplateViewModel()
        {
        }
    }
}
