using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// The items of a stream description, kept by their ID; EvtState tells of every change.
    /// </summary>
    public class StreamItems<T> where T : InfoBase
    {
        public event Action EvtState;

        private readonly Dictionary<int, T> items = new Dictionary<int, T>();

        /// <summary>
        /// An item whose ID is already held makes Add throw.
        /// </summary>
        public void Add(T item)
        {
            items.Add(item.ID, item);
            if (EvtState != null) EvtState();
        }

        public void Clear()
        {
            if (items.Count == 0)
                return;
            items.Clear();
            if (EvtState != null) EvtState();
        }

        /// <summary>
        /// Returns the items by ID in a new dictionary, so changing it does not change the stream.
        /// </summary>
        public Dictionary<int, T> GetItems()
        {
            return new Dictionary<int, T>(items);
        }
    }
}
