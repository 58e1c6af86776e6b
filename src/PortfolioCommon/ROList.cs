using System.Collections;
using System.Collections.Generic;

namespace PortfolioCommon
{
    /// <summary>
    /// Read-only indexed list; only the subclass changes the items, through m_impl.
    /// </summary>
    public class ROList<T> : IReadOnlyList<T>
    {
        protected readonly ImplList m_impl = new ImplList();

        public T this[int index]
        {
            get { return m_impl[index]; }
        }

        public int Count
        {
            get { return m_impl.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_impl.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected class ImplList : List<T>
        {
            /// <summary>
            /// Drops the items from index _size on.
            /// </summary>
            public void ReduceSize(int _size)
            {
                RemoveRange(_size, Count - _size);
            }
        }
    }
}
