/*
 * Declares a contract for writing an object as text and one for an equivalence check with its own
 * hash code, plus a chain that disposes a fixed array of disposables together and can enumerate
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JaltaRix.Helpers.Traits
{
    public interface IDumpableAsText
    {
        void DumpAsText(TextWriter writer);
    }

    public interface IEquivatable<T>
    {
        bool Equiv(T other);
        int EquivHashCode();
    }
}

namespace JaltaRix.Helpers.Traits.Disposable
{
    /// <summary>Several disposables disposed as one, in the order given.</summary>
    public class DisposableChain : DisposableAction, IEnumerable<DisposableAction>
    {
        private readonly DisposableAction[] _items;

        public DisposableChain() : this(new DisposableAction[0]) { }
        /// <summary>
        /// ToArray snapshots the sequence, so later changes to the source do not alter the chain.
        /// </summary>
        public DisposableChain(IEnumerable<DisposableAction> items) : this(items.ToArray()) { }

        /// <summary>
        /// The dispose action captures the same array as _items and goes through it in order,
        /// skipping null entries.
        /// </summary>
        private DisposableChain(DisposableAction[] items) : base(() => { foreach (var item in items) item?.Dispose(); })
        {
            _items = items;
        }

        public IEnumerator<DisposableAction> GetEnumerator() => ((IEnumerable<DisposableAction>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
