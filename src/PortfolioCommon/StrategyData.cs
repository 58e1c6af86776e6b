/*
 * Adapts a portfolio strategy and its collection of sub-strategies into rows for the progress
 * grid, building one Row per sub-strategy in collection order so row i matches Strategies[i]. The
 * constructor subscribes to the collection's Changed event and Dispose unsubscribes. Change
 * notifications only mark the listed rows dirty, and the grid refreshes a row by calling
 * EnsureUpdated(row). StrategyDataAT changes the caption and the column set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMAdapterInterface.portfolio;
using SimplesNet.GridUISettings;
using RTProgress = PortfolioCommon.RTProgress;
namespace PortfolioCommon
{
	/// <summary>
	/// Abstract grid data source: a caption, value objects addressed by row and column type, and
	/// lazy refresh per row.
	/// </summary>
	abstract class IStrategyData
	{
		public abstract string Caption { get;}
		public abstract RTProgress.IValueObj this[int row, RTProgress.ePerformanceDataType data_type] { get;}
		public abstract int Rows { get;}
		public abstract int Cols { get;}
		public abstract RTProgress.ePerformanceDataType[] PerformanceData { get; }
		public abstract void SetGridInterval(int begin, int end);
		public abstract void EnsureUpdated(int row);
		public abstract IStrategyAT RawItem(int row);
	}

	class StrategyData : IStrategyData, IDisposable
	{
		protected readonly IPortfolioStrategyAT m_strategy;
		private volatile bool disposed;
		private PowerLanguage.Pair<int> m_grid_bounds;
		private readonly List<Row> m_rows = new List<Row>();

		public StrategyData(IPortfolioStrategyAT str, IPortfolioProperties props, GridSettingsRegistry gridSettings)
		{
			m_strategy = str;
			IStrategyATCollection sc = str.Strategies;
			// Rows follow the collection order, which RawItem and the Changed handler rely on when
			// they index by position.
			for (int count = str.Strategies.Count, i = 0; i < count; ++i)
			{
				IStrategyAT stat = sc[i];
				var row = new Row(PerformanceData, stat, props, gridSettings);
				m_rows.Add(row);
			}
			m_strategy.Strategies.Changed += Strategies_Changed;
		}
		/// <summary>
		/// Indexes from the event address m_rows directly, so they must fall within the rows built
		/// at construction; passing false defers the work until the grid calls EnsureUpdated.
		/// </summary>
		void Strategies_Changed(IStrategyAT[] items, int[] indexes)
		{
			foreach (int t in indexes)
			{
				m_rows[t].UpdateValues(false);
			}
		}
		/// <summary>
		/// Shifts a row index by the start of the grid interval: after SetGridInterval(10, 20),
		/// index 2 maps to 12.
		/// </summary>
		int _2grid_index(int index)
		{
			return index + m_grid_bounds.First;
		}
		/// <summary>
		/// The flag makes repeated calls return before unsubscribing again.
		/// </summary>
		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			m_strategy.Strategies.Changed -= Strategies_Changed;
		}
		public override string Caption
		{
			get
			{
				return m_strategy.Name;
			}
		}
		public override int Rows
		{
			get
			{
				return m_rows.Count;
			}
		}
		public override RTProgress.IValueObj this[int row, RTProgress.ePerformanceDataType data_type]
		{
			get { return m_rows[row][data_type]; }
		}
		public override int Cols
		{
			get
			{
				return RTProgress.RT_Types.Length;
			}
		}
		public override RTProgress.ePerformanceDataType[] PerformanceData
		{
			get
			{
				return RTProgress.RT_Types;
			}
		}
		public override void SetGridInterval(int begin, int end)
		{
			m_grid_bounds = new PowerLanguage.Pair<int>(begin, end);
		}
		public override void EnsureUpdated(int row)
		{
			m_rows[row].EnsureUpdated();
		}

		public override IStrategyAT RawItem(int row)
		{
			return m_strategy.Strategies[row];
		}

	}

	class StrategyDataAT : StrategyData
	{
		public StrategyDataAT(IPortfolioStrategyAT str, IPortfolioProperties props, GridSettingsRegistry gridSettings)
			: base(str, props, gridSettings)
		{
		}

		public override string Caption
		{
			get
			{
				// Appends profile, account and mode after the name, giving "Name ( Profile,
				// Account, Mode )".
				return string.Format("{0} ( {1}, {2}, {3} )", m_strategy.Name, m_strategy.Profile, m_strategy.Account, m_strategy.ATMode );
			}
		}

		protected virtual RTProgress.ePerformanceDataType[] cols
		{
			get { return RTProgress.AT_Types; }
		}
		public override int Cols
		{
			get
			{
				return RTProgress.AT_Types.Length;
			}
		}
		public override RTProgress.ePerformanceDataType[] PerformanceData
		{
			get
			{
				return RTProgress.AT_Types;
			}
		}
	}

}
