/*
 * A first-in, first-out queue that locks on the instance: Add appends to the end and GetNext
 * removes and returns the oldest item. After Add(a) and then Add(b), GetNext returns a, then b.
 */
using System.Collections.Generic;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// Encapsulates a simple list with thread-safe mutators.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ThreadSafeList<T>
    {
        #region Fields
        private IList<T> safeList;

        #endregion

        #region Constructors

        public ThreadSafeList()
        {
            this.safeList = new List<T>();
        }

        #endregion

        #region Public Members

        public int Count
        {
            get { lock (this) { return safeList.Count; } }
        }

        public void Add(T item)
        {
            Validation.CheckNotNull(item, "item");
            lock (this) { safeList.Add(item); }
        }

        public T GetNext()
        {
            T item = default(T);
            lock (this)
            {
                // An empty list returns default(T), such as 0 for int, so for value types an empty
                // list looks the same as a stored default value.
                if (this.safeList.Count > 0)
                { item = this.safeList[0]; this.safeList.RemoveAt(0); }
                return item;
            }
        }

        #endregion
    }
}
