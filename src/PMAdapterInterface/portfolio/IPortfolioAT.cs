using System;
using System.Collections.Generic;

namespace PMAdapterInterface.portfolio
{
	public delegate void TItemsAddedDeleted<T>( T[] items );

	public delegate void TItemsChanged<T>( T[] items, int[] indexes );

	public enum ATMode
	{
		None,
		Synchronous,
		Asynchronous
	}

	/// <summary>
	/// Values of one run; Position is in contracts, the rest in money.
	/// </summary>
	[Serializable]
	public struct StrategyATPerformance
	{
		public int Position { get; set; }

		public double OpenPL { get; set; }

		public double NetProfit { get; set; }

		public double Risk { get; set; }
	}

	public interface IStrategyATControl
	{
		bool Pause { get; set; }

		void ClosePosition();
	}

	/// <summary>
	/// One live run of a strategy on one instrument.
	/// </summary>
	public interface IStrategyAT : IDisposable
	{
		string Profile { get; }

		string Account { get; }

		string Instrument { get; }

		string Status { get; }

		ATMode ATMode { get; }

		int ELTraderID { get; }

		IStrategyATControl Control { get; }

		StrategyATPerformance BackTestPerformance { get; }

		StrategyATPerformance ATPerformance { get; }

		IPortfolioStrategy PortfolioStrategy { get; }

		string SerializedInstrumentChartContent { get; }

		/// <summary>
		/// Refreshes the values; true when they changed.
		/// </summary>
		bool Update();
	}

	public interface IStrategyATCollection
	{
		event TItemsChanged<IStrategyAT> Changed;

		int Count { get; }

		IStrategyAT this[ int index ] { get; }
	}

	/// <summary>
	/// The live runs of one static strategy.
	/// </summary>
	public interface IPortfolioStrategyAT : IDisposable
	{
		string Name { get; }

		string Profile { get; }

		string Account { get; }

		ATMode ATMode { get; }

		IStrategyATCollection Strategies { get; }

		void Update();
	}

	public interface IPortfolioAT : IEnumerable<IPortfolioStrategyAT>
	{
		int Count { get; }

		IPortfolioStrategyAT this[ int index ] { get; }

		IPortfolioBarPerformance BarPerformance { get; }
	}

	/// <summary>
	/// The portfolio's values at the end of one bar.
	/// </summary>
	[Serializable]
	public struct PortfolioBarPerformance
	{
		public long TimeInTicks { get; set; }

		public double ClosedEquity { get; set; }

		public double OpenProfit { get; set; }

		public double RiskCapital { get; set; }
	}

	/// <summary>
	/// The source of the bars: Update tells which bars, from first to last, are new or rebuilt.
	/// </summary>
	public interface IPortfolioBarPerformanceRaw
	{
		void Update( out int from, out int to );

		PortfolioBarPerformance[] Get( int from, int count );
	}

	public interface IPortfolioBarPerformance : IReadOnlyList<PortfolioBarPerformance>
	{
		/// <summary>
		/// Loads new bars; returns the first index that changed.
		/// </summary>
		int Update();
	}
}
