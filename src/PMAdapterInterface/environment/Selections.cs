/*
 * Declares read-only views of the current selections and Ex variants that can also change them.
 * Each kind fixes its element type: GridRangeOwned for symbols, SignalIdOwned for signals, and int
 * indexes for strategies, symbol lists and signal lists.
 */
using System.Collections.Generic;
using PMAdapterInterface.portfolio;

namespace PMAdapterInterface.environment
{
	/// <summary>
	/// Offers only Count and an indexer, with no enumeration, so readers loop by index.
	/// </summary>
	public interface ICurrentSelection<T>
	{
		int Count { get; }

		T this[ int index ] { get; }
	}

	/// <summary>
	/// A selection that can also be changed; SelectAsync hands the new selection on later.
	/// </summary>
	public interface ICurrentSelectionEx<T> : ICurrentSelection<T>
	{
		/// <summary>
		/// Write-only: the selection is given its portfolio manager but never exposes it.
		/// </summary>
		IPortfolioManager PortfolioManager { set; }

		void SelectAsync( T _selection );

		void SelectAsync( List<T> _selection );
	}

	public interface ICurrentSymbols : ICurrentSelection<GridRangeOwned>
	{
	}

	public interface ICurrentSymbolsEx : ICurrentSymbols, ICurrentSelectionEx<GridRangeOwned>
	{
	}

	public interface ICurrentStrategies : ICurrentSelection<int>
	{
	}

	public interface ICurrentStrategiesEx : ICurrentStrategies, ICurrentSelectionEx<int>
	{
	}

	public interface ICurrentSignals : ICurrentSelection<SignalIdOwned>
	{
	}

	public interface ICurrentSignalsEx : ICurrentSignals, ICurrentSelectionEx<SignalIdOwned>
	{
	}

	public interface ICurrentSymbolList : ICurrentSelection<int>
	{
	}

	public interface ICurrentSymbolListEx : ICurrentSymbolList, ICurrentSelectionEx<int>
	{
	}

	public interface ICurrentSignalList : ICurrentSelection<int>
	{
	}

	public interface ICurrentSignalListEx : ICurrentSignalList, ICurrentSelectionEx<int>
	{
	}
}
