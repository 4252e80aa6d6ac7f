using System.Collections.Generic;
using System.Collections.Specialized;

namespace Garvirix.Controls
{
    /// <summary>
    /// A stack with a change event (BreadcrumbBarNew listens to it).
    /// Enumeration runs from the top, as for any stack.
    /// </summary>
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
