/*
 * Provides a list of disposable items that outsiders can read and enumerate but change only
 * through Add and Clear, each of which raises an event after the list changes. Update lets code in
 * the same assembly announce in-place changes to items. Clear hands the removed items to the
 * Removed handlers only for the duration of the call, and after they run every removed item is
 * disposed. StrategyAT is the base for real-time strategies: it keeps the static strategy and an
 * index and exposes itself as its own control interface. StrategyATCollection is the concrete list
 * of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace PMAdapterInterface.portfolio {
    public class Collection<T>:IList<T> where T:class, IDisposable {
        #region Events
        public event TItemsAddedDeleted<T> Added;
        public event TItemsChanged<T> Changed;
        public event TItemsAddedDeleted<T> Removed;
        #endregion Events
        #region Interface		
        public IEnumerator<T> GetEnumerator() {
            return m_items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator();}
        /// <summary>
        /// The IList and ICollection mutators reached through the interface do nothing, matching
        /// IsReadOnly returning true, so the public Add and Clear are the only ways to change the
        /// contents.
        /// </summary>
        void IList<T>.Insert(int index, T item) {}
        void IList<T>.RemoveAt(int index) {}
        void System.Collections.Generic.ICollection<T>.Add(T item) {}
        void System.Collections.Generic.ICollection<T>.Clear() {}
        bool System.Collections.Generic.ICollection<T>.Remove(T item) {return false;}
        #endregion Interface
        protected readonly List<T> m_items = new List<T>();
        #region ICollection
        public bool Contains(T item) {
            return m_items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            m_items.CopyTo(array, arrayIndex);
        }

        public int Count  {
            get { return m_items.Count; }
        }

        public bool IsReadOnly {
            get { return true; }
        }

        public int IndexOf(T item) {
            return m_items.IndexOf(item);
        }

        public T this[int index]  {
            get { return m_items[index]; }
            // Assignment through the indexer is ignored.
            set {}
        }

        public void Add(T item) {
            m_items.Add(item);
            _fire(Added, item);
        }
        /// <summary>
        /// params wraps a single added item into a one-element array, so Added and Removed handlers
        /// share one signature.
        /// </summary>
        private static void _fire(TItemsAddedDeleted<T> _event,params T[]item){
            if (!ReferenceEquals(null, _event))
                _event(item);
        }
        public void Clear() {
            // An empty list returns early, so Removed is never raised with an empty array.
            if(m_items.Count == 0)
                return;
            //NOTE m_items.ToArray() copy all items. In this moment they are existing.
            var removed = m_items.ToArray();
            m_items.Clear();
            // Handlers see the removed items before they are disposed, and the list is already
            // empty when they run.
            _fire(Removed, removed);
            foreach(var item in removed)
                item.Dispose();
        }
        #endregion ICollection
        /// <summary>
        /// PortfolioStrategyAT.Update passes these arrays in parallel, with indexes[k] being the
        /// list position of items[k].
        /// </summary>
        internal void Update(T[] _items, int[] indexes) {
                _fire(Changed, _items, indexes);
        }
        private static void _fire(TItemsChanged<T> _event, T[] items, int[] indexes) {
            if (!ReferenceEquals(null, _event))
                _event(items, indexes);
        }
    }
    public abstract class StrategyAT:IStrategyAT, IStrategyATControl {
        private readonly IPortfolioStrategy m_my_strat;
        private readonly int m_index;
        #region abstracts
        public abstract string SerializedInstrumentChartContent { get; }
        public abstract bool Pause { get; set; }
        public abstract void ClosePosition();
        public abstract void Dispose();
        public abstract bool Update();
        #endregion abstracts

        protected StrategyAT(IPortfolioStrategy _strat, int index){
            m_my_strat = _strat;
            m_index = index;
        }
        public string Profile { get; protected set; }
        public string Account { get; protected set; }
        public string Instrument { get; protected set; }
        public string Status { get; protected set; }
        public ATMode ATMode { get; protected set; }
        public int ELTraderID { get; protected set; }

        public IStrategyATControl Control {
            get { return this; }
        }

        protected StrategyATPerformance m_bt_perf;
        public StrategyATPerformance BackTestPerformance { get { return m_bt_perf; } }

        public StrategyATPerformance ATPerformance{ get { return m_at_perf; } }

        protected StrategyATPerformance m_at_perf;

        public IPortfolioStrategy PortfolioStrategy {
            get { return m_my_strat; }
        }
    }
    public class StrategyATCollection : Collection<IStrategyAT>, IStrategyATCollection{
        
    }
}
