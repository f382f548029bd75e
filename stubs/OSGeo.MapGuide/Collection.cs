// Map server stand-in: the list behind the API's collections.
using System.Collections;
using System.Collections.Generic;

namespace OSGeo.MapGuide
{
    public abstract class MgCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count { get { return Items.Count; } }
        public int GetCount() { return Items.Count; }
        /// <summary>
        /// Out of range throws ArgumentOutOfRangeException, not MapGuide's
        /// MgIndexOutOfRangeException.
        /// </summary>
        public T GetItem(int index) { return Items[index]; }
        public T this[int index] { get { return Items[index]; } }
        public virtual void Add(T value) { Items.Add(value); }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
