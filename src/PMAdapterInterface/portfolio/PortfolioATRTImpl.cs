/*
 * Groups real-time strategies by the static portfolio strategy they belong to and refreshes them
 * on a window-message event queue. It also owns the bar-by-bar portfolio performance built from a
 * raw source. The item list is locked while adding, clearing and updating, because Update runs the
 * refresh on the queue's thread.
 */
using System.Linq;
using PowerLanguage;
using TSSupport.ActiveObject;
namespace PMAdapterInterface.portfolio {

    public sealed class PortfolioATRTImpl:Collection<IPortfolioStrategyAT>,IPortfolioAT{
        private readonly ActiveObject m_events = new ActiveObjectOnWindowMessages(true);
        private readonly PortfolioBarPerformanceImpl m_BarPerformance;

        public PortfolioATRTImpl(IPortfolioBarPerformanceRaw barPerformance){
            m_BarPerformance = new PortfolioBarPerformanceImpl(barPerformance);
        }

        public void AddRTStrategy(IStrategyAT _strat) {
            lock (m_items) {
                var perfstatic = _strat.PortfolioStrategy;
                // A strategy joins the last group only when its PortfolioStrategy is the same
                // reference; otherwise a new group starts. So A, A, B, A gives three groups: [A,
                // A], [B], [A].
                if(Count == 0){
                    Add(new PortfolioStrategyAT(perfstatic, _strat));
                    return;
                }
                var last = (PortfolioStrategyAT)this.Last();
                var istatic = last.StaticStrategy;
                if (!ReferenceEquals(istatic, perfstatic))
                    Add(new PortfolioStrategyAT(perfstatic, _strat));
                else
                    last.Add(_strat);
            }
        }

        public new void Clear(){
            lock (m_items)
                base.Clear();
            m_BarPerformance.Clear();
        }

        public void Update() {
            m_events.DoAsync(UpdateImpl);
        }
        public void UpdateImpl(){
            // Runs on the queue's thread; the groups may be added to or cleared from another.
            lock (m_items)
                foreach (var item in this) {
                    item.Update();
                }
        }       
        private volatile bool disposed;
        public void Dispose() {
            if (disposed)
                return;
            disposed = true;
            // The queue is disposed before the groups are cleared, and base Clear disposes each
            // group, which in turn disposes its strategies.
            m_events.Dispose();
            Clear();
        }
        public IPortfolioBarPerformance BarPerformance{
            get { return m_BarPerformance; }
        }
    }
}
