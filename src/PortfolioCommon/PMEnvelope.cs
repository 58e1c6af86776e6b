/*
 * Wraps a selection of items (strategy ids, symbol ranges, signal ids, list ids) in an indexed
 * view that implements the adapter's selection interfaces. The generic base keeps one list behind
 * Count, the indexer and AsList. Each derived class only picks the element type and interface,
 * then forwards either a single item or a list to a base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PMAdapterInterface;
using PMAdapterInterface.environment;

namespace PortfolioCommon
{
    public abstract class CurrentContext<T> : ICurrentSelection<T> where T : IComparable
    {
        /// <summary>
        /// Backing list for every member. AsList hands out this same instance, so a caller that
        /// modifies it changes what Count and the indexer report.
        /// </summary>
        protected List<T> data;

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes the caller makes to
        /// that list show through this context.
        /// </summary>
        protected CurrentContext(List<T> _data)
        {
            data = _data;
        }

        public CurrentContext(T _data)
        {// Create temporary list with one item
            List<T> dataList = new List<T>();
            dataList.Add(_data);

            data = dataList;
        }

        /// <summary>
        /// Copies the selection element by element into a new list sized to its Count, so this
        /// context does not share storage with the source.
        /// </summary>
        protected CurrentContext(ICurrentSelection<T> _from)
        {
            data = new List<T>(_from.Count);
            for (int i = 0; i < _from.Count; i++)
            {
                data.Add(_from[i]);
            }
        }

        public int Count
        {
            get { return data.Count; }
        }

        public T this[int index]
        {
            get { return data[index]; }
        }

        public List<T> AsList()
        {
            return data;
        }
    }

    public class CurrentStrategyContext : CurrentContext<int>, ICurrentStrategies
    {
        public CurrentStrategyContext(int _data)
            : base(_data) { }

        public CurrentStrategyContext(List<int> _data)
            : base(_data) { }
    }

    public class CurrentSymbolsContext : CurrentContext<GridRangeOwned>, ICurrentSymbols
    {
        public CurrentSymbolsContext(GridRangeOwned _data)
            : base(_data) { }
        public CurrentSymbolsContext(List<GridRangeOwned> _data)
            : base(_data) { }
    }

    public class CurrentSignalsContext : CurrentContext<SignalIdOwned>, ICurrentSignals
    {
        public CurrentSignalsContext(SignalIdOwned _data)
            : base(_data) { }
        public CurrentSignalsContext(List<SignalIdOwned> _data)
            : base(_data) { }
    }

    /// <summary>
    /// Only a single-item constructor exists here, so a symbol list context starts out holding
    /// exactly one id.
    /// </summary>
    public class CurrentSymbolListContext : CurrentContext<int>, ICurrentSymbolList
    {
        public CurrentSymbolListContext(int _data)
            : base(_data) { }
    }

    public class CurrentSignalListContext : CurrentContext<int>, ICurrentSignalList
    {
        public CurrentSignalListContext(int _data)
            : base(_data) { }
    }
}
