using System.Collections.Generic;
using System.Collections.Specialized;

namespace Garvirix.Controls
{
    /// <summary>
    /// A stack that tells its listeners when it changes (BreadcrumbBarNew redraws on it).
    /// Enumeration runs from the top, as for any stack.
    /// </summary>
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public new void Push(T item)
        {
            base.Push(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, 0));
        }

        public new T Pop()
        {
            var item = base.Pop();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, 0));
            return item;
        }
    }
}
