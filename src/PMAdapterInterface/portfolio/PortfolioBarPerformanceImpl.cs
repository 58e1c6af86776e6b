/*
 * Keeps a local copy of portfolio bar performance in step with a raw source, refetching only the
 * bars the source reports as changed.
 */
using System;
using PowerLanguage;
using PortfolioCommon;
namespace PMAdapterInterface.portfolio
{
    public sealed class PortfolioBarPerformanceImpl:ROList<PortfolioBarPerformance>, IPortfolioBarPerformance
    {
        private readonly IPortfolioBarPerformanceRaw m_raw;

        public PortfolioBarPerformanceImpl(IPortfolioBarPerformanceRaw raw)
        {
            m_raw = raw;
        }
        
        public int Update() {
            int from_bar, to_bar;
            m_raw.Update(out from_bar, out to_bar);
            // With 10 bars cached and a changed range of 8..12, the cache is cut at 8 and 5 bars
            // are fetched. With a range of 15..20, from_bar becomes 10 and 11 bars are fetched,
            // leaving no gap. The return value is the first refreshed index.
            if(from_bar < m_impl.Count)
                m_impl.ReduceSize(from_bar);
            else
                from_bar = m_impl.Count;
        
            int count = to_bar - from_bar + 1;
            if (count < 0) return from_bar;
            var brs = m_raw.Get(from_bar, count);
            m_impl.AddRange(brs);
            return from_bar;
        }

        public void Clear() {
            m_impl.Clear();
        }
    }
}
