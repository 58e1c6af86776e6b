/*
 * Keeps a portfolio's bar-by-bar performance as chart lines over a shared time axis in OLE
 * Automation dates. Initialize takes the bar performance source, initial capital and line styles
 * from the manager, then builds the axis and four lines. UpdateLines later refreshes both,
 * starting from the bar index the source returns. OnRescle or OnRescleIndexes choose a visible
 * index window; UpdateViewPortion or ResetScale push that window to every line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PMAdapterInterface.portfolio;

namespace PortfolioCommon.dialogs.controls
{
    class LinesContainer
    {
        public IList<double> TimeLine { get { return m_time_line; } }
        /// <summary>
        /// The first and last entries serve as minimum and maximum, which relies on the axis being
        /// ascending; both read 0 when the axis is empty.
        /// </summary>
        public double MinTime { get { return m_time_line.Count == 0 ? 0 : m_time_line[0];} }
        public double MaxTime { get { return m_time_line.Count == 0 ? 0 : m_time_line[m_time_line.Count - 1]; } }
        /// <summary>
        /// Only lines whose style is visible widen the range. With none visible, min stays
        /// Double.MaxValue and max stays Double.MinValue, so min ends above max.
        /// </summary>
        public void CalcMinMax(out double min, out double max)
        {
            min = System.Double.MaxValue;
            max = System.Double.MinValue;

            foreach (KeyValuePair<PerformanceLines.PerformanceValue, PerformanceLineBase> line in lines)
            {
                LineProperties line_properties = LineStyle(line.Key);
                if (line_properties.Visible)
                {
                    line.Value.UpdateMinMax(ref min, ref max);
                }
            }
        }
        public bool UpdateLines()
        {
            bool has_changed = false;
            try
            {
                if (performance != null)
                {
                    // The returned index is taken as the first bar to refresh; a negative value,
                    // like a null source, makes the method return false.
                    int last_success_index = performance.Update();
                    if (last_success_index >= 0)
                    {
                        int perfomance_count = performance.Count;
                        for (int _idx = last_success_index; _idx < perfomance_count; ++_idx)
                        {
                            PortfolioBarPerformance pr = performance[_idx];
                            // A bar index equal to the axis length appends a new point. A smaller
                            // index overwrites an existing point, which counts as a change only
                            // when its time differs.
                            if (_idx == m_time_line.Count)
                            {
                                //  here is a pynful peace - portfolio timeline in ticks, but NT used OADate
                                // we need to convert every time into OADate and than convert it back in dialog_presenter
                                m_time_line.Add(new DateTime(pr.TimeInTicks).ToOADate());
                                has_changed = true;
                            }
                            else
                            {   // rewrite last element
                                Trace.Assert(_idx < m_time_line.Count);
                                double _old_val = m_time_line[_idx];
                                double _new_val = new DateTime(pr.TimeInTicks).ToOADate();
                                m_time_line[_idx] = _new_val;
                                if (_old_val != _new_val)
                                {   has_changed = true;
                                }
                            }
                        }

                        // All lines are then refreshed over the same bar range, and any line
                        // reporting a change makes the result true.
                        foreach (KeyValuePair<PerformanceLines.PerformanceValue, PerformanceLineBase> el_pair in AllLines)
                        {
                            if (el_pair.Value.Update(last_success_index, perfomance_count))
                            {
                                has_changed = true;
                            }
                        }
                        
                        return has_changed;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception during the update is swallowed and reported as no change.
            return false;
        }
        private void CreateLines()
        {
            lines.Clear();
            // The source is updated before its Count is read, so the axis and lines start from
            // current data. With zero bars no lines are created, and Empty stays true.
            performance.Update();
            int _perfomance_count = performance.Count;
            if(_perfomance_count > 0)
            {
                m_time_line = _perfomance_count > 0
                    ? performance.Select(v => new DateTime(v.TimeInTicks).ToOADate()).ToList()
                    : new List<double>();

                lines.Add(PerformanceLines.PerformanceValue.InitialCapital
                    , new HorizLine(performance, initial_capital, m_time_line));

                // Per-bar line values, e.g. with initial capital 100000, closed equity 2000, open
                // profit -500 and risk capital 30000: net profit 102000, equity 101500, buying
                // power 71500.
                lines.Add(PerformanceLines.PerformanceValue.NetProfit
                    , new PerformanceLine(performance
                    , (PortfolioBarPerformance pf) => pf.ClosedEquity + initial_capital
                    , m_time_line));

                lines.Add(PerformanceLines.PerformanceValue.Equity
                    , new PerformanceLine(performance
                    , (PortfolioBarPerformance pf) => pf.OpenProfit + initial_capital + pf.ClosedEquity
                    , m_time_line));

                lines.Add(PerformanceLines.PerformanceValue.BuyingPower
                    , new PerformanceLine(performance
                    , (PortfolioBarPerformance pf) => pf.OpenProfit + initial_capital + pf.ClosedEquity 
                        -  pf.RiskCapital 
                    , m_time_line));
            }

        }
        /// <summary>
        /// Maps each of the four line keys to its style in line_styles; any other key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LineProperties LineStyle(PerformanceLines.PerformanceValue val)
        {
            switch (val)
            {
                case PerformanceLines.PerformanceValue.InitialCapital:
                    return line_styles.InitialCapital;
                case PerformanceLines.PerformanceValue.NetProfit:
                    return line_styles.NetProfit;
                case PerformanceLines.PerformanceValue.BuyingPower:
                    return line_styles.BuyingPower;
                case PerformanceLines.PerformanceValue.Equity:
                    return line_styles.Equity;
                default:
                    throw new System.ArgumentOutOfRangeException("val");
            }

        }
        public IDictionary<PerformanceLines.PerformanceValue, PerformanceLineBase> AllLines
        {
            get { return lines; }
        }
        public PerformanceLines Style
        {
            get { return line_styles; }
            set { line_styles = value; }
        }
        public bool Empty
        {
            get { return lines.Count == 0 || m_time_line.Count == 0; }
        }
        /// <summary>
        /// Removes the lines but keeps the time axis; Empty becomes true either way.
        /// </summary>
        public void Clear()
        {
            lines.Clear();
        }
        /// <summary>
        /// Clamps the window to the axis without pushing it to the lines, so call UpdateViewPortion
        /// afterwards. E.g. min -3 and max 9 on 8 points give from 0 and count 10, cut to 8, so
        /// everything is visible.
        /// </summary>
        public void OnRescleIndexes(int min, int max)
        {
            from = min;
            if (from < 0)
            {
                from = 0;
            }
            count = max - from + 1;
            if (from + count > m_time_line.Count)
            {
                count = m_time_line.Count - from;
            }
            is_all_visible = from == 0 && count == m_time_line.Count;
        }
        public void OnRescle(double from_time, double to_time)
        {
            if (Empty)
            {
                return;
            }
            /// NOTE: searching require _sorted_ent range           
            int _idx = m_time_line.FindIndex(0, d => d >= from_time);
            // A start time after the last point leaves the window unchanged.
            if (_idx < 0 )
            {
                return;
            }
            int _idx_end = m_time_line.FindIndex(_idx, d => d > to_time);
            if (_idx_end < 0)
            {
                _idx_end = m_time_line.Count;
            }
            // The window runs from the first point at or after from_time to the last point not
            // after to_time; e.g. points 1 to 5 with 2.5 to 4 give from 2, count 2. An empty
            // result shows everything.
            count = _idx_end - _idx;
            if (count > 0)
            {
                from = _idx;
                is_all_visible = count == m_time_line.Count;
            }
            else
            {
                is_all_visible = true;
            }
            UpdateViewPortion();
        }
        /// <summary>
        /// When everything is visible, each line drops its window through ResetViewPortion instead
        /// of receiving an explicit range.
        /// </summary>
        public void UpdateViewPortion()
        {
            foreach (KeyValuePair<PerformanceLines.PerformanceValue, PerformanceLineBase> el_pair in lines)
            {
                if (is_all_visible)
                {
                    el_pair.Value.ResetViewPortion();
                }
                else
                {
                    el_pair.Value.From = from;
                    el_pair.Value.Length = count;
                }
            }
        }
        /// <summary>
        /// Restores the full range and pushes it to the lines at once.
        /// </summary>
        public void ResetScale()
        {
            from = 0;
            count = TimeLine.Count;
            is_all_visible = true;
            UpdateViewPortion();
        }
        /// <summary>
        /// Must run before UpdateLines can do any work, because until then the performance source
        /// is null; it rebuilds the lines and axis from scratch.
        /// </summary>
        public void Initialize(IPortfolioManager manager, PerformanceLines _line_styles)
        {
            performance = manager.ATRT.BarPerformance;
            initial_capital = manager.PortfolioProperties.InitialCapital;
            line_styles = _line_styles;
            CreateLines();
        }
        private Dictionary<PerformanceLines.PerformanceValue, PerformanceLineBase> lines
            = new Dictionary<PerformanceLines.PerformanceValue, PerformanceLineBase>();
        private double initial_capital;
        private IPortfolioBarPerformance performance;
        private PerformanceLines line_styles;
        private List<double> m_time_line = new List<double>();
        /// <summary>
        /// from and count select the visible slice of the axis; is_all_visible marks that no slice
        /// applies.
        /// </summary>
        private bool is_all_visible = true;
        private int from;
        private int count;
    }
}
