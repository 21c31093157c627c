// Replacement for the outside library Branelor.Tools: a dictionary that also finds the key of a
// value. Only the members the project calls.
using System.Collections.Generic;

namespace Branelor.Tools.Flow
{
    public class BiDirectionalDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> reverse = new Dictionary<TValue, TKey>();

        public int Count
        {
            get { return forward.Count; }
        }

        public IEnumerable<TValue> Values
        {
            get { return forward.Values; }
        }

        /// <summary>
        /// Setting a key replaces its old value; a value held by another key moves to this one.
        /// </summary>
        public TValue this[TKey key]
        {
            set
            {
                Remove(key);
                TKey oldKey;
                if (reverse.TryGetValue(value, out oldKey))
                    Remove(oldKey);
                forward[key] = value;
                reverse[value] = key;
            }
        }

        public TKey this[TValue value]
        {
            get { return reverse[value]; }
        }

        public bool ContainsKey(TKey key)
        {
            return forward.ContainsKey(key);
        }

        public bool ContainsValue(TValue value)
        {
            return reverse.ContainsKey(value);
        }

        public bool Remove(TKey key)
        {
            TValue value;
            if (!forward.TryGetValue(key, out value))
                return false;
            forward.Remove(key);
            reverse.Remove(value);
            return true;
        }
    }
}
