/*
 * Entries sit in a plain list that is scanned by reference identity of the key. Lookups are
 * therefore linear, and two equal but distinct key objects stay separate. Each read or removal
 * first purges entries whose key or value was collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaRix.Helpers.Collections.Weak
{
    /// <summary>A map that holds neither its keys nor its values alive; dead entries are dropped as the map is used.</summary>
    public class WeakKeyWeakValueDictionary<K, V> where K : class where V : class
    {
        private readonly List<KeyValuePair<WeakReference, WeakReference>> _entries = new List<KeyValuePair<WeakReference, WeakReference>>();

        public V this[K key]
        {
            get => GetOrDefault(key) ?? throw new KeyNotFoundException();
            // Setting a key replaces any entry for the same key. A null value makes a reference
            // that is never alive, so the next purge drops that entry.
            set { Remove(key); _entries.Add(new KeyValuePair<WeakReference, WeakReference>(new WeakReference(key), new WeakReference(value))); }
        }

        public V GetOrDefault(K key)
        {
            Purge();
            return _entries.Where(e => ReferenceEquals(e.Key.Target, key)).Select(e => e.Value.Target as V).FirstOrDefault();
        }

        public bool Remove(K key)
        {
            Purge();
            return _entries.RemoveAll(e => ReferenceEquals(e.Key.Target, key)) > 0;
        }

        private void Purge() => _entries.RemoveAll(e => !e.Key.IsAlive || !e.Value.IsAlive);
    }
}

namespace JaltaRix.Helpers.Collections.Dictionaries
{
}
