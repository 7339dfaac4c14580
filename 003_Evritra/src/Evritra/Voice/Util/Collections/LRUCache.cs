/*
 * Keeps key-value pairs as linked-list nodes indexed by a dictionary, with the list running from
 * most to least recently used. Reads and writes move an entry to the front, so the tail is the
 * entry evicted when a new key arrives at capacity. One lock covers the dictionary and the list
 * together, because every change must update both in step.
 */
using System.Collections.Generic;

namespace Evritra.Voice.Util.Collections
{
    /// <summary>
    /// A dictionary of at most capacity entries; adding past it drops the least recently used one.
    /// Reads and writes count as use.
    /// </summary>
    public class LRUCache<TKey, TValue>
    {
        private readonly int capacity;
        /// <summary>
        /// Each key maps to its list node, so finding and moving an entry takes constant time.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> map = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly object sync = new object();

        public LRUCache(int capacity)
        {
            this.capacity = capacity;
        }

        public int Count { get { lock (sync) return map.Count; } }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (sync)
            {
                if (map.TryGetValue(key, out var node))
                {
                    order.Remove(node);
                    order.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
                value = default(TValue);
                return false;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                if (!TryGetValue(key, out TValue value))
                {
                    throw new KeyNotFoundException();
                }
                return value;
            }
            set
            {
                lock (sync)
                {
                    if (map.TryGetValue(key, out var node))
                    {
                        // An existing key is unlinked and re-added at the front with its new
                        // value, so an update never evicts.
                        order.Remove(node);
                    }
                    else if (map.Count >= capacity)
                    {
                        // Drops the tail. For example, with capacity 2, setting a then b and then
                        // reading a leaves b last, so setting c evicts b.
                        map.Remove(order.Last.Value.Key);
                        order.RemoveLast();
                    }
                    map[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
        }
    }
}
