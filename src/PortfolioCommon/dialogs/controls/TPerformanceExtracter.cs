/*
 * Supplies chart point lists (ZedGraph IPointList) from a bar performance series. Each line caches
 * points whose X comes from a shared time line and whose Y comes from a per-bar getter or a fixed
 * value. Callers fill or refresh the cache with Update over an index range, choose the visible
 * window with From and Length, and widen a running min/max with UpdateMinMax. A static helper
 * computes the min/max and extracts values over a window of bars.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon.dialogs.controls
{
	#region Class UpdatePointList

	internal abstract class UpdatePointList : ZedGraph.IPointList, ICloneable
	{
		#region Methods

		/// <summary>
		/// Fills or refreshes the points from idx up to, but not including, to_idx, and returns
		/// whether the cache changed.
		/// </summary>
		public abstract bool Update(int idx, int to_idx);
		public abstract object Clone();

		#endregion // Methods

		#region Properties

		public ZedGraph.PointPair this[int index]
		{
			get
			{
				// Out-of-range indexes return a new, empty PointPair instead of throwing.
				return m_cache.Count > index && index >= 0 ? m_cache[index] : new ZedGraph.PointPair();
			}
		}

		public int Count
		{
			get { return m_cache.Count; }
		}

		protected List<ZedGraph.PointPair> m_cache = new List<ZedGraph.PointPair>();
		#endregion // Properties
	}
	#endregion // Class UpdatePointList

	#region Class PerformanceLineBase
	internal abstract class PerformanceLineBase : UpdatePointList
	{
		#region Properties

		protected IPortfolioBarPerformance performance;
		protected IList<double> time_line;
		protected int _from;
		protected int _length;
		#endregion // Properties

		#region Methods

		public PerformanceLineBase(IPortfolioBarPerformance _performance, IList<double> _time_line)
		{
			time_line = _time_line;
			performance = _performance;
			_from = 0;
		}

		/// <summary>
		/// Shows the whole cache, so call it after Update once Count is current.
		/// </summary>
		public void ResetViewPortion()
		{
			_from = 0;
			_length = Count;
		}

		public abstract void UpdateMinMax(ref double min, ref double max);

		#endregion // Methods

		#region Properties

		public int From
		{
			get { return _from; }
			set { _from = value; }
		}
		public int Length
		{
			get { return _length; }
			set
			{
				// Length is clamped to the points after From, and zero becomes 1 whenever points
				// exist. With Count 10 and From 7, setting 5 gives 3. With From 10, setting 5
				// clamps to 0 and then becomes 1.
				_length = value;
				int max_available_length = Count - _from;
				if (_length > max_available_length)
				{
					_length = max_available_length;
				}
				if (0 == _length)
					_length = Count > 0 ? 1 : 0;
			}
		}

		#endregion // Properties

	}
	#endregion // Class PerformanceLineBase

	#region Class HorizontalLine

	class HorizLine : PerformanceLineBase
	{
		private double fixed_value;
		#region Methods

		public HorizLine(IPortfolioBarPerformance _performance, double _fixed_value, IList<double> time_line)
			: base(_performance, time_line)
		{
			fixed_value = _fixed_value;
		}

		public double FixedValue
		{
			get { return fixed_value; }
			set { fixed_value = value; }
		}

		public override void UpdateMinMax(ref double min, ref double max)
		{
			// This only widens the range, and the line counts whatever the view window is.
			if (fixed_value < min)
				min = fixed_value;
			if (fixed_value > max)
				max = fixed_value;
		}

		public override bool Update(int from_idx, int to_idx)
		{
			bool modified = false;
			int from = from_idx;
			// An empty cache always restarts from index 0, so points are appended in order.
			if (0 == Count)
				from = 0;
			for (int i = from; i < to_idx; ++i)
			{
				// An index equal to Count appends and a lower index overwrites. from_idx must not
				// exceed Count, and to_idx must not exceed the time line's length.
				if (i == m_cache.Count)
				{
					m_cache.Add(new ZedGraph.PointPair(time_line[i], fixed_value));
					modified = true;
				}
				else
				{
					m_cache[i] = new ZedGraph.PointPair(time_line[i], fixed_value);
				}
			}
			// A change is reported only when points were appended.
			return modified;
		}

		public override object Clone()
		{
			// The clone shares the series and time line but starts with an empty cache, so it
			// needs an Update before use.
			return new HorizLine(performance, fixed_value, time_line);
		}

		#endregion // Methods
	}
	#endregion // Class HorizontalLine

	#region TPerformanceExtracter
	internal static class TPerformanceExtracter
	{
		public static void CalcMinMax(IPortfolioBarPerformance performance, TPerformanceGetter getter,  int from_idx, int count, out double min_val, out double max_val)
		{
			// A start past the end is pulled back to the last bar, and a non-positive or too-long
			// count becomes everything from the start. With 100 bars, from 120 and count 5, the
			// window becomes from 99 with count 1.
			if( from_idx >= performance.Count)
				from_idx = performance.Count -1 ;
			if (count <= 0 || performance.Count - from_idx < count)
				count = performance.Count - from_idx;
			var portion = performance.Skip(from_idx).Take(count);
			var values = portion.Select(pf => getter(pf));
			// With no values the outputs stay at MaxValue and MinValue, which leave a caller's
			// running min/max unchanged.
			min_val = double.MaxValue;
			max_val = double.MinValue;
			foreach (var val in values)
			{
				if (val > max_val)
					max_val = val;
				if (val < min_val)
					min_val = val;
			}
		}

		public static List<double> ExtractPoints(IPortfolioBarPerformance performance, TPerformanceGetter getter, int from_idx, int count)
		{
			// Unlike CalcMinMax, nothing is clamped here, so Skip and Take simply yield fewer
			// values.
			if (count <= 0)
				return new List<double>();
			var portion = performance.Skip(from_idx).Take(count).Select(pf => getter(pf));
			return portion.ToList();
		}
	}
	#endregion // TPerformanceExtracter

	#region Class PerformanceLine
	internal class PerformanceLine : PerformanceLineBase
	{
		/// <summary>
		/// Maps one bar of the series to the value plotted for it.
		/// </summary>
		readonly private TPerformanceGetter m_getter;

		#region Methods

		public PerformanceLine(IPortfolioBarPerformance _performance, TPerformanceGetter getter, IList<double> time_line)
			: base(_performance, time_line)
		{
			m_getter = getter;
		}

		public override void UpdateMinMax(ref double _min, ref double _max)
		{
			double min_val, max_val;
			// The min/max comes from the source bars in the From/Length window, not from the
			// cache.
			TPerformanceExtracter.CalcMinMax(performance, m_getter, From, Length, out min_val, out max_val);
			if (min_val < _min)
				_min = min_val;
			if (max_val > _max)
				_max = max_val;
		}

		public override bool Update(int from_idx, int to_idx)
		{
			bool modified = false;
			int from = from_idx;
			if (0 == Count)
				from = 0;
			for (int i = from; i < to_idx; ++i)
			{
				if (i == m_cache.Count)
				{
					m_cache.Add(new ZedGraph.PointPair(time_line[i], m_getter(performance[i])));
					modified = true;
				}
				else
				{
					// Existing points are refreshed, and a change is flagged only when the Y value
					// differs.
					double prev_value = m_cache[i].Y;
					double new_value = m_getter(performance[i]);
					m_cache[i] = new ZedGraph.PointPair(time_line[i], new_value);
					if (prev_value != new_value)
						modified = true;
				}
			}
			return modified;
		}

		public override object Clone()
		{
			return new PerformanceLine(performance, m_getter, time_line);
		}
		#endregion // Methods
	}
	#endregion // Class PerformanceLine
}
