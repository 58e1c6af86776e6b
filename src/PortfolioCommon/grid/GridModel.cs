/*
 * Holds a rectangular block of instruments taken from selected ranges of strategy grids, from a
 * whole strategy grid, or from scanner text rows, and moves it through the clipboard. Saving
 * stores the model itself under a custom format alongside a Unicode scanner-row stream, and
 * restoring prefers the model, then the stream. Apply writes the block back. A single instrument
 * fills every selected range. A larger block is pasted from the top-left of the first range,
 * clipped to the grid's columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon.grid
{
	[Serializable]
	public sealed class GridModel
	{
		#region Properties

		[NonSerialized]
		private const string FormatName = "AlviZo Grid Clipboard Format Name 1.0";

		/// <summary>
		/// Indexed as rows by columns. A 0x0 array marks a failed or empty extraction.
		/// </summary>
		private readonly Instrument[,] m_symbols;

		public bool Empty
		{
			get { return null == m_symbols || 0 == m_symbols.Length; }
		}

		public bool IsSingle
		{
			get
			{
				if (Empty)
					return false;
				// True only for exactly one cell, 1x1.
				if ( 1 < Symbols.GetLength(0) || 1 < Symbols.GetLength(1))
					return false;
				return true;
			}
		}

		public Instrument[,] Symbols { get { return m_symbols; } }

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Ranges are stacked vertically, so their row counts are summed and every range must match
		/// the first one's column count. Ranges of 3x2 and 4x2 give 7 rows and 2 columns, while 3x2
		/// with 4x3 fails.
		/// </summary>
		private static bool calc_columns_count(ICurrentSymbols _symbols, out int _rows, out int _columns)
		{
			_rows = 0;
			_columns = 0;
			if (0 == _symbols.Count)
				return false;
			GridRange r0 = _symbols[0].Range;
			_columns = r0.ColumnsCount;
			_rows = r0.RowsCount;
			for (int i = 1; i < _symbols.Count; ++i)
			{
				GridRangeOwned _range = _symbols[i];
				_rows += _range.Range.RowsCount;
				if (_range.Range.ColumnsCount != _columns)
					return false;
			}
			if (0 >= _rows || 0 >= _columns)
				return false;
			return true;
		}

		private static Instrument[,] extract_cells(ICurrentSymbols _symbols, IPortfolioManager _pm)
		{
			Instrument[,] not_found = new Instrument[0, 0];
			int rows, columns;
			RangesMerger merger = new RangesMerger(_symbols, _pm);
			// The result is empty if the merger reports that the selection could not be merged.
			if (!merger.IsMerged)
			{
				return not_found;
			}
			if (!calc_columns_count(merger.CurrentSelection, out rows, out columns))
			{
				return not_found;
			}
			Instrument[,] result = new Instrument[rows, columns];
			IPortfolioStrategies strategies = _pm.Strategies;
			int row_offset = 0;
			for (int i = 0; i < merger.CurrentSelection.Count; ++i)
			{
				GridRangeOwned _range = merger.CurrentSelection[i];
				ISymbolsGrid _grid = strategies[_range.ID].Grid;
				GridRange range = _range.Range;
				fill_range(_grid, result, row_offset, range);
				row_offset += range.RowsCount;
			}
			// The rows actually copied must equal the computed total, or the result is discarded.
			if (rows != row_offset)
				return not_found;
			return result;
		}

		private static void fill_range(ISymbolsGrid _grid, Instrument[,] _result, int _row_offset, GridRange _range)
		{
			int col_from = _range.From.Column;
			int row_from = _range.From.Row;
			// An open end runs to the grid's last row or column. Otherwise To is inclusive, hence
			// the +1, so From row 2 to row 5 gives 4 rows.
			int row_to = _range.To.RowIsEnd ? _grid.RowCount : _range.To.Row + 1;
			int rows = row_to - row_from;
			int col_to = _range.To.ColumnIsEnd ? _grid.ColumnCount : _range.To.Column + 1;
			int columns = col_to - col_from;
			for (int i = 0; i < rows; ++i)
			{
				for (int j = 0; j < columns; ++j)
				{
					// Cells land from column 0 of the result, below the rows of earlier ranges.
					_result[i + _row_offset, j] = _grid.Symbols[row_from + i, col_from + j];
				}
			}
		}

		private static Instrument[,] extract_cells(int strategy_id, IPortfolioManager _pm)
		{
			ISymbolsGrid grid = _pm.Strategies[strategy_id].Grid;
			Instrument[,] result = new Instrument[grid.RowCount, grid.ColumnCount];
			int rows = result.GetLength(0);
			int columns = result.GetLength(1);
			for (int i = 0; i < rows; ++i)
				for (int j = 0; j < columns; ++j)
					result[i, j] = grid.Symbols[i, j];
			return result;
		}

		/// <summary>
		/// Each row that parses becomes one cell of a single-column model. Rows that fail to parse
		/// are skipped, and having none gives a 0x0 model.
		/// </summary>
		public GridModel(string[] scanner_rows)
		{
			Instrument[,] not_found = new Instrument[0, 0];
			List<Instrument> _symbols = new List<Instrument>();
			foreach (string s in scanner_rows)
			{
				Instrument? _symbol = Instrument.ParseScannerRow(s);
				if (_symbol.HasValue)
					_symbols.Add(_symbol.Value);
			}
			m_symbols = _symbols.Count > 0 ? new Instrument[_symbols.Count, 1] : not_found;
			for (int i = 0; i < _symbols.Count; ++i)
				m_symbols[i, 0] =  _symbols[i];
		}

		public GridModel(int strategy_id, IPortfolioManager _pm)
		{
			m_symbols = extract_cells(strategy_id, _pm);
		}

		public GridModel(ICurrentSymbols _symbols, IPortfolioManager _pm)
		{
			m_symbols = extract_cells(_symbols, _pm);
		}

		public void Apply(ICurrentSymbols _symbols, IPortfolioManager _pm)
		{
			// When the model is not a single cell, _symbols must hold at least one range, because
			// its first range is the insert position.
			if (IsSingle)
				ApplySingle(_symbols, _pm);
			else
				ApplyBlock(_symbols[0], _pm);
		}

		private void ApplyBlock(GridRangeOwned _insert_pos, IPortfolioManager _pm)
		{
			ISymbolsGrid grid = _pm.Strategies[ _insert_pos.ID ].Grid;
			int column = _insert_pos.Range.From.Column;
			// Columns past the grid's right edge are dropped. Rows are not clipped, so the grid
			// must have enough rows below the insert row.
			int columns = Math.Min(Symbols.GetLength(1),grid.ColumnCount - column);
			for (int row = 0; row < Symbols.GetLength(0); ++row)
			{
				for (int col = 0; col < columns; ++col)
				{
					grid.Symbols[row + _insert_pos.Range.From.Row, col + column] = Symbols[row, col];
				}
			}
		}

		private void ApplySingle(ICurrentSymbols _symbols, IPortfolioManager _pm)
		{
			IPortfolioStrategies strategies = _pm.Strategies;
			Instrument symbol = Symbols[0, 0];
			for (int i = 0; i < _symbols.Count; ++i)
			{
				GridRangeOwned _range = _symbols[i];
				ISymbolsGrid _grid = strategies[_range.ID].Grid;
				apply_range(_grid, _range.Range, symbol);
			}
		}

		private static void apply_range(ISymbolsGrid _grid, GridRange _range, Instrument _symbol)
		{
			ISymbolsGridSymbols symbols = _grid.Symbols;
			// Unlike fill_range, the bounds here are inclusive, so open ends map to the last
			// index.
			int row_to = _range.To.RowIsEnd ? _grid.RowCount - 1 : _range.To.Row;
			int col_to = _range.To.ColumnIsEnd ? _grid.ColumnCount - 1 : _range.To.Column;
			for (int row = _range.From.Row; row <= row_to; ++row)
			{
				for (int col = _range.From.Column; col <= col_to; ++col)
				{
					symbols[row, col] = _symbol;
				}
			}
		}

		private static void SaveMeToDataObjectAsScannerRows(GridModel _grid, DataObject data)
		{
			// Each non-empty scanner row goes on its own line, read row by row, and a line holding
			// a NUL character is appended after them.
			string to_bank = "";
			for (int i = 0; i < _grid.Symbols.GetLength(0); ++i)
			{
				for (int j = 0; j < _grid.Symbols.GetLength(1); ++j)
				{
					string row = _grid.Symbols[i, j].AsScannerRow();
					if (!string.IsNullOrEmpty(row))
					{
						to_bank += row + System.Environment.NewLine;
					}
				}
			}
			to_bank += "\0" + System.Environment.NewLine;
			// Encoded as UTF-16, matching the Unicode reader in ParseScannerRow.
			byte[] array = Encoding.Unicode.GetBytes(to_bank);
			MemoryStream ms = new MemoryStream(array);
			data.SetData(ScannerDataFmt, ms);
		}

		public static void SaveMeToClipboard(GridModel _grid)
		{
			DataObject data = new DataObject();
			// One DataObject carries both formats, so a paste can use either.
			data.SetData(FormatName, _grid);
			SaveMeToDataObjectAsScannerRows(_grid, data);
			Clipboard.SetDataObject(data);
		}

		private static GridModel ParseScannerRow(MemoryStream data)
		{
			// Disposing the reader also closes the stream taken from the clipboard.
			using (StreamReader streamReader = new StreamReader(data, Encoding.Unicode))
			{
				List<string> _rows = new List<string>();
				string _row;
				while( (_row = streamReader.ReadLine()) != null)
				{
					_rows.Add(_row);
				}
				GridModel _grid = new GridModel(_rows.ToArray());
				return _grid;
			}
		}

		public static GridModel RestoreMeFromClipboard()
		{
			return RestoreMeFromClipboard(IsMeInClipboard());
		}

		public static GridModel RestoreMeFromClipboard(eClipBoardFmt cbFmt)
		{
			switch (cbFmt)
			{
				case eClipBoardFmt.eScanner:
					{
						MemoryStream streams = (MemoryStream)Clipboard.GetData(ScannerDataFmt);
						return ParseScannerRow(streams);
					}
				case eClipBoardFmt.ePortfolio:
					{
						return  (GridModel)Clipboard.GetData(FormatName);
					}
			}
			// eNone and eUnicode reach this throw, so the parameterless overload throws when
			// neither custom format is present.
			throw new ArgumentOutOfRangeException("cbFmt");
		}

		public static eClipBoardFmt IsMeInClipboard()
		{
			try
			{
				// Formats are checked in order of preference: the model itself, then the scanner
				// stream, then any text.
				return Clipboard.ContainsData(FormatName) 
					? eClipBoardFmt.ePortfolio 
					: Clipboard.ContainsData(ScannerDataFmt) 
					? eClipBoardFmt.eScanner
					: Clipboard.ContainsText()
					? eClipBoardFmt.eUnicode
					: eClipBoardFmt.eNone; 
			}
			catch (Exception)
			{
			}
			// Clipboard errors are swallowed and reported as eNone.
			return eClipBoardFmt.eNone;
		}

		public enum eClipBoardFmt
		{
			eNone,
			eScanner,
			ePortfolio,
			eUnicode,
		}

		private static string ScannerDataFmt = "{222AE73F-3304-48d7-AC63-8128ED7E0088}";

		#endregion // Methods
	}
}
