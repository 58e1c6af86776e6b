/*
 * Decides whether a grid selection spread over several strategies' grids can be treated as
 * whole-row blocks. StrategyInterval keeps, for one grid, a cell map of selected cells and the
 * bounding box of every range merged into it. RangesMerger builds one StrategyInterval per
 * strategy, feeds each selected range to the interval of its owner ID, and checks that every row
 * in each box is either fully selected or fully unselected, with matching column spans across
 * strategies. When all checks pass, it replaces the selection with runs of fully selected rows.
 */
using System;
using System.Collections.Generic;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon.grid
{
	/// <summary>
	/// The cell map is sized to the grid when the interval is built, so a range outside those
	/// bounds throws IndexOutOfRangeException.
	/// </summary>
	public class StrategyInterval
	{
		private GridRange m_range;
		private bool is_initialized;
		private ISymbolsGrid m_grid;
		private bool[,] m_select_map;

		public StrategyInterval( ISymbolsGrid _grid )
		{
			InitSelectMap( _grid );
			Reset();
		}

		public StrategyInterval( GridRange range, ISymbolsGrid _grid )
		{
			InitSelectMap( _grid );
			Initialize( current( range ) );
		}

		/// <summary>
		/// Widens the box to cover both ranges. Merging (5,1)-(6,2) into (1,0)-(2,3) gives
		/// (1,0)-(6,3). The first merge into a reset interval just takes the range as it is.
		/// </summary>
		public void Merge( GridRange other_range )
		{
			GridRange curr_range = current( other_range );

			if( is_initialized ) {
				m_range.From = new GridRC( Math.Min( m_range.From.Row, curr_range.From.Row ),
					                       Math.Min( m_range.From.Column, curr_range.From.Column ) );

				m_range.To = new GridRC( Math.Max( m_range.To.Row, curr_range.To.Row ),
					                     Math.Max( m_range.To.Column, curr_range.To.Column ) );
			} else {
				Initialize( curr_range );
			}
		}

		/// <summary>
		/// Resolves an end marker in To to the grid's last row or column. It also marks every
		/// covered cell in the select map, so each call through the constructor or Merge records
		/// selected cells as a side effect.
		/// </summary>
		GridRange current( GridRange other_range )
		{
			GridRange ret_range = new GridRange( other_range.From, other_range.To );

			int to_row = ret_range.To.RowIsEnd ? m_grid.RowCount - 1 : ret_range.To.Row;
			int to_col = ret_range.To.ColumnIsEnd ? m_grid.ColumnCount - 1 : ret_range.To.Column;

			ret_range.To = new GridRC( to_row, to_col );

			for( int r = ret_range.From.Row; r <= ret_range.To.Row; r++ ) {
				for( int c = ret_range.From.Column; c <= ret_range.To.Column; c++ ) {
					m_select_map[r, c] = true;
				}
			}
			return ret_range;
		}

		public GridRange MergedInterval
		{
			get { return m_range; }
		}

		public bool IsInitialized
		{
			get { return is_initialized; }
		}

		public bool IsFirstRowSelected
		{
			get { return m_range.From.Row == 0; }
		}

		public bool IsLastRowSelected
		{
			get { return m_range.To.Row == ( m_grid.RowCount - 1 ); }
		}

		/// <summary>
		/// True when every cell of the row inside the box's column span is selected.
		/// IsNotSelectedRow is the opposite test: no cell in that span is selected.
		/// </summary>
		public bool IsSelectedRow( int row_number )
		{
			for( int i = m_range.From.Column; i <= m_range.To.Column; i++ ) {
				if( !m_select_map[row_number, i] ) {
					return false;
				}
			}

			return true;
		}

		bool IsNotSelectedRow( int row_number )
		{
			for( int i = m_range.From.Column; i <= m_range.To.Column; i++ ) {
				if( m_select_map[row_number, i] ) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The first column of each row in the box decides which test that row must pass. With rows
		/// 1-2 selected over columns 0-3 and rows 5-6 over columns 1-2, row 5 has column 0
		/// unselected but column 1 selected, so the result is false.
		/// </summary>
		public bool IsCorossLineSelection()
		{
			if( !IsInitialized ) {
				return false;
			}

			for( int i = m_range.From.Row; i <= m_range.To.Row; i++ ) {
				if( m_select_map[i, m_range.From.Column] ) {
					if( !IsSelectedRow( i ) ) {
						return false;
					}
				} else {
					if( !IsNotSelectedRow( i ) ) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Marks the interval as empty with -1 coordinates. Merge checks is_initialized rather than
		/// these values.
		/// </summary>
		void Reset()
		{
			m_range.From = new GridRC( -1, -1 );
			m_range.To = new GridRC( -1, -1 );
			is_initialized = false;
		}

		void Initialize( GridRange range )
		{
			m_range = new GridRange( range.From, range.To );
			is_initialized = true;
		}

		void InitSelectMap( ISymbolsGrid _grid )
		{
			m_grid = _grid;
			m_select_map = new bool[m_grid.RowCount, m_grid.ColumnCount];
		}
	}

	public class RangesMerger
	{
		List<StrategyInterval> m_Intervals = new List<StrategyInterval>();
		IPortfolioStrategies m_strategies;
		ICurrentSymbols m_ranges;
		bool m_is_merged;
		int _from_col = -1;
		int _to_col = -1;

		public bool IsMerged
		{
			get { return m_is_merged; }
		}

		public ICurrentSymbols CurrentSelection
		{
			get { return m_ranges; }
		}

		#region CurrentSelection private impementation

		/// <summary>
		/// Rebuilt selection: for each initialized interval it collects runs of fully selected
		/// rows. Each run spans the interval's merged columns and is owned by the interval's index.
		/// </summary>
		class _ICurrentSelectionImpl : ICurrentSymbols
		{
			List<GridRangeOwned> m_grid_ranges = new List<GridRangeOwned>();

			public _ICurrentSelectionImpl( List<StrategyInterval> _Intervals )
			{
				for( int interval = 0; interval < _Intervals.Count; interval++ ) {
					if( _Intervals[interval].IsInitialized ) {
						int from = _Intervals[interval].MergedInterval.From.Row, to = from;

						// A run starts open at the box's first row. With rows 1, 2 and 5 selected
						// and rows 3 and 4 not, row 3 closes run 1-2, row 4 adds nothing, and row
						// 5 opens a new run that is added after the loop as 5-5.
						for( int row = _Intervals[interval].MergedInterval.From.Row; row <= _Intervals[interval].MergedInterval.To.Row; row++ ) {
							if( _Intervals[interval].IsSelectedRow( row ) ) {
								if( from < 0 ) {
									from = row;
									to = from;
								} else
									to = row;
							} else {
								if( from >= 0 ) {
									m_grid_ranges.Add( new GridRangeOwned( interval, NewRange( from, to, _Intervals[interval] ) ) );
								}
								from = -1;
							}
						}
						if( from >= 0 ) {
							m_grid_ranges.Add( new GridRangeOwned( interval, NewRange( from, to, _Intervals[interval] ) ) );
						}
					}
				}
			}

			GridRange NewRange( int start_row, int end_row, StrategyInterval _interval )
			{
				return new GridRange( new GridRC( start_row, _interval.MergedInterval.From.Column ),
					                  new GridRC( end_row, _interval.MergedInterval.To.Column ) );
			}

			#region ICurrentSelectionImpl Members

			public int Count
			{
				get { return m_grid_ranges.Count; }
			}

			public GridRangeOwned this[int index]
			{
				get { return m_grid_ranges[index]; }
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// The order of calls matters. PrepareIntervals must come first because FirstInterval
		/// indexes m_Intervals by range ID. The checks then decide whether m_ranges is replaced. If
		/// any check fails, CurrentSelection stays the input unchanged.
		/// </summary>
		public RangesMerger( ICurrentSymbols _ranges, IPortfolioManager _pm )
		{
			m_strategies = _pm.Strategies;
			m_ranges = _ranges;

			PrepareIntervals();

			int from = FirstInterval();
			int to = CheckStrategies( from );

			if( m_is_merged ) {
				m_is_merged = Check_Intervals( from, to );
			}
			if( m_is_merged ) {
				//do merge
				m_ranges = new _ICurrentSelectionImpl( m_Intervals );
			}
		}

		/// <summary>
		/// Merges each input range into its owner's interval and returns the smallest owner ID, or
		/// -1 when the input is empty.
		/// </summary>
		int FirstInterval()
		{
			int firstID = -1;
			for( int i = 0; i < m_ranges.Count; i++ ) {
				GridRangeOwned range = m_ranges[i];

				GridRange grange = range.Range;

				if( i == 0 ) {
					firstID = range.ID;
				} else
					firstID = Math.Min( firstID, range.ID );

				m_Intervals[range.ID].Merge( grange );

			}

			return firstID;
		}

		void PrepareIntervals()
		{
			for( int i = 0; i < m_strategies.Count; i++ ) {
				m_Intervals.Add( new StrategyInterval( m_strategies[i].Grid ) );
			}
		}

		/// <summary>
		/// Sets m_is_merged to true only when there is at least one range. It returns the highest
		/// index at or after from whose interval received a range.
		/// </summary>
		int CheckStrategies( int from )
		{
			int last = from;

			if( from < 0 ) {
				m_is_merged = false;
			} else {
				m_is_merged = true;
				for( int i = from; i < m_Intervals.Count; i++ ) {
					if( m_Intervals[i].IsInitialized ) {
						last = i;
					}
				}
			}

			return last;
		}

		bool Check_Columns( GridRange range )
		{
			if( ( _from_col == range.From.Column ) && ( _to_col == range.To.Column ) ) {
				return true;
			} else
				return false;
		}

		/// <summary>
		/// With one strategy, only the full-row test applies. With several, the first interval's
		/// column span becomes the reference kept in _from_col and _to_col. The last interval and
		/// every initialized interval between must match that span and also pass the full-row test.
		/// Intervals with no ranges are skipped.
		/// </summary>
		bool Check_Intervals( int from, int to )
		{
			if( from == to ) {
				return m_Intervals[from].IsCorossLineSelection();
			} else {
				_from_col = m_Intervals[from].MergedInterval.From.Column;
				_to_col = m_Intervals[from].MergedInterval.To.Column;

				if( !m_Intervals[from].IsCorossLineSelection() ) {
					return false;
				}
				if( !Check_Columns( m_Intervals[to].MergedInterval ) ) {
					return false;
				}
				if( !m_Intervals[to].IsCorossLineSelection() ) {
					return false;
				} else {
					for( int i = from + 1; i < to; i++ ) {
						if( m_Intervals[i].IsInitialized ) {
							if( !Check_Columns( m_Intervals[i].MergedInterval ) ) {
								return false;
							}
							if( !m_Intervals[i].IsCorossLineSelection() ) {
								return false;
							}
						}
					}
				}
			}
			return true;
		}
	}
}
