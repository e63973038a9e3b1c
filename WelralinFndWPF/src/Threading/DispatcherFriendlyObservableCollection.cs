using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace WelralinFndWPF.Threading
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: each change runs on the
    /// synchronization context (the UI thread) the collection was created on.
    /// </summary>
    public class DispatcherFriendlyObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        private void OnContext(Action change)
        {
            if (_context == null || SynchronizationContext.Current == _context)
                change();
            else
                _context.Send(_ => change(), null);
        }

        protected override void InsertItem(int index, T item) => OnContext(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => OnContext(() => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => OnContext(() => base.SetItem(index, item));

        protected override void MoveItem(int oldIndex, int newIndex) => OnContext(() => base.MoveItem(oldIndex, newIndex));

        protected override void ClearItems() => OnContext(() => base.ClearItems());
    }
}
