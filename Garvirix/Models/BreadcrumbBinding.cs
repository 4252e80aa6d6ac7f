/*
 * A breadcrumb entry's title, icon and the Prism command it runs.
 */
using Prism.Commands;

namespace Garvirix.Models
{
    public class BreadcrumbBinding
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public DelegateCommand Command { get; set; }
    }
}
