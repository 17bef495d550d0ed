// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PacketParser
{
    public interface IPopularityList<TKey, TValue>
    {
        event PopularityList<TKey, TValue>.PopularityLostEventHandler PopularityLost;
        int Count { get; }
        IEnumerable<TValue> Values { get; }
        TValue this[TKey key] { get; set; }
        bool ContainsKey(TKey key);
        void Add(TKey key, TValue value);
        void Remove(TKey key, bool raisePopularityLost);
    }

    /// <summary>
    /// A dictionary of bounded size that keeps its entries in order of last use (Add and both
    /// indexer forms count as use; ContainsKey does not). An entry that has to leave
    /// because the list is full or has expired is dropped from the least recently used end and
    /// reported through PopularityLost.
    /// </summary>
    public class PopularityList<TKey, TValue> : IPopularityList<TKey, TValue>
    {
        public delegate bool ListCanExpand(PopularityList<TKey, TValue> list);
        public delegate void PopularityLostEventHandler(TKey key, TValue value);

        public event PopularityLostEventHandler PopularityLost;

        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        // First = most recently used, Last = least recently used.
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly int maxSize;
        private readonly ListCanExpand canExpand;
        private readonly Func<TValue, TValue, bool> isExpired;
        private int size;

        /// <summary>A list that holds at most maxSize entries.</summary>
        public PopularityList(int maxSize) : this(maxSize, maxSize, null, null)
        {
        }

        /// <summary>
        /// A list that holds initialSize entries and, when full, asks canExpand whether it may
        /// double (up to maxSize) before it drops its least recently used entry. Each Add first
        /// drops least recently used entries for which isExpired(entry, added value) is true.
        /// </summary>
        public PopularityList(int initialSize, int maxSize, ListCanExpand canExpand, Func<TValue, TValue, bool> isExpired)
        {
            size = Math.Max(1, Math.Min(initialSize, maxSize));
            this.maxSize = Math.Max(size, maxSize);
            this.canExpand = canExpand;
            this.isExpired = isExpired;
        }

        public int Count => nodes.Count;

        public IEnumerable<TValue> Values => order.Select(pair => pair.Value).ToList();

        /// <summary>The values, most recently used first, as a copy that may outlive changes.</summary>
        public IEnumerable<TValue> GetValueEnumerator() => Values;

        public bool ContainsKey(TKey key) => nodes.ContainsKey(key);

        /// <summary>Getting a missing key throws KeyNotFoundException; setting one adds it.</summary>
        public TValue this[TKey key]
        {
            get
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node = nodes[key];
                order.Remove(node);
                order.AddFirst(node);
                return node.Value.Value;
            }
            set
            {
                Add(key, value);
            }
        }

        /// <summary>Adds the entry, or replaces the value of a key already present.</summary>
        public void Add(TKey key, TValue value)
        {
            if (nodes.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> existing))
            {
                order.Remove(existing);
                nodes.Remove(key);
            }
            while (isExpired != null && order.Count > 0 && isExpired(order.Last.Value.Value, value))
                DropLeastPopular();
            if (nodes.Count >= size)
            {
                if (size < maxSize && canExpand != null && canExpand(this))
                    size = (int)Math.Min(maxSize, 2L * size);
                else
                    DropLeastPopular();
            }
            nodes.Add(key, order.AddFirst(new KeyValuePair<TKey, TValue>(key, value)));
        }

        /// <summary>Removes the entry if present; raisePopularityLost reports it as lost.</summary>
        public void Remove(TKey key, bool raisePopularityLost)
        {
            if (!nodes.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node)) return;
            order.Remove(node);
            nodes.Remove(key);
            if (raisePopularityLost) PopularityLost?.Invoke(key, node.Value.Value);
        }

        /// <summary>Empties the list without raising PopularityLost.</summary>
        public void Clear()
        {
            nodes.Clear();
            order.Clear();
        }

        private void DropLeastPopular()
        {
            Remove(order.Last.Value.Key, true);
        }
    }
}
