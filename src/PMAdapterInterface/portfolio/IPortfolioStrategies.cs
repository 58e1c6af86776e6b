namespace PMAdapterInterface.portfolio
{
	public interface IPortfolioStrategies
	{
		int Count { get; }

		IPortfolioStrategy this[ int index ] { get; }
	}

	public interface IPortfolioStrategy
	{
		string Name { get; }

		ISymbolsGrid Grid { get; }
	}

	/// <summary>
	/// The symbols of one strategy, laid out in rows and columns.
	/// </summary>
	public interface ISymbolsGrid
	{
		int RowCount { get; }

		int ColumnCount { get; }

		ISymbolsGridSymbols Symbols { get; }

		/// <summary>
		/// The text of each cell, [row, column].
		/// </summary>
		string[,] Strings { get; }
	}

	public interface ISymbolsGridSymbols
	{
		Instrument this[ int row, int col ] { get; set; }
	}

	public interface ISymbolsProperties
	{
	}

	public interface IDefaultSymbolsInfo
	{
	}

	public interface IPortfolioProperties
	{
		double InitialCapital { get; }

		IPrefCurrency Currency { get; }
	}

	public interface IPrefCurrency
	{
		string Value { get; set; }

		string ValueSign { get; }
	}

	public interface ISignal
	{
		string Name { get; }

		string InputsStr { get; }
	}

	public enum DataServerMode
	{
		Online,
		Offline
	}

	/// <summary>
	/// eRTMBT: real-time back test; eRTMAT: auto trading.
	/// </summary>
	public enum ERTMode
	{
		eRTMBT,
		eRTMAT
	}
}
