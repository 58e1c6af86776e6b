/*
 * Represents one static portfolio strategy together with the real-time strategies running for it,
 * taking profile, account and mode from the first one. Update polls every real-time strategy and
 * reports those that changed in a single Changed event on the inner collection. Dispose clears
 * that collection, which disposes each strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PMAdapterInterface.portfolio {
    internal sealed class PortfolioStrategyAT : IPortfolioStrategyAT{
        readonly IPortfolioStrategy m_strategy_static;

        public IPortfolioStrategy StaticStrategy {
            get { return m_strategy_static; }
        }

        private readonly StrategyATCollection m_items = new StrategyATCollection();

        public PortfolioStrategyAT(IPortfolioStrategy strat, IStrategyAT _rt_str) {
            m_strategy_static = strat;
            Profile = _rt_str.Profile;
            Account = _rt_str.Account;
            ATMode = _rt_str.ATMode;
            m_items.Add(_rt_str);
        }

        public IStrategyATCollection Strategies{
            get { return m_items; }
        }
        public void Update(){
            var indexes = new List<int>(m_items.Count);
            var update = new List<IStrategyAT>(m_items.Count);
            // Every strategy is polled even after one reports a change, and Changed is raised once
            // per call, with empty arrays when nothing changed.
            for (int i = 0; i < m_items.Count; i++) {
                var item = m_items[i];
                if (item.Update()) {
                    update.Add(item);
                    indexes.Add(i);
                }
            }
            m_items.Update(update.ToArray(), indexes.ToArray());
        }

        public string Name{ get {
                return m_strategy_static.Name;
            } }

        public string Profile{ get; private set; }

        public string Account{ get; private set; }

        public ATMode ATMode{ get; private set; }

        private volatile bool disposed;
        public void Dispose(){
            // The flag makes any repeated Dispose return at once.
            if (disposed)
                return;
            disposed = true;
            Clear();
        }
        private void Clear() {
            m_items.Clear();
        }

        public void Add(IStrategyAT strategyAt) {
            m_items.Add(strategyAt);
        }
    }
}
