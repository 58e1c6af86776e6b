/*
 * Captures grid cells from portfolio strategies as editable entries of strategy, row, column and
 * instrument, and writes them back. One constructor walks every owned range in the current
 * selection, pulls each cell's instrument from that strategy's grid and sorts the entries by row,
 * then column. The other constructor adopts a given list. Callers edit Symbol on the entries, may
 * drop empty ones with EraseEmptySymbols, and call Apply to write each instrument into the cell it
 * came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon
{
    /// <summary>
    /// Because Instrument is a struct, the stored symbol is a copy; changing it affects the grid
    /// only after SelectedSymbolsWrap.Apply.
    /// </summary>
    public class SelectedSymbol
    {
        private int m_row;
        private int m_col;
        private int m_StrategyID;
        private Instrument m_Symbol;
        public SelectedSymbol(int strategyID, int row, int col, Instrument symbol)
        {
            m_StrategyID = strategyID;
            m_row = row;
            m_col = col;
            m_Symbol = symbol;
        }
        public int StrategyID
        {
            get { return m_StrategyID; }
        }
        public int Row
        {
            get { return m_row; }
        }
        public int Col
        {
            get { return m_col; }
        }
        public Instrument Symbol
        {
            get { return m_Symbol; }
            set { m_Symbol = value; }
        }
    }

    public class SelectedSymbolsWrap
    {
        private IPortfolioStrategies m_strategies;
        private List<SelectedSymbol> m_current_selection = new List<SelectedSymbol>();
        public SelectedSymbolsWrap(ICurrentSymbols _symbols, IPortfolioManager _pm)
        {
            m_strategies = _pm.Strategies;
            for (int _idx_sym_range = 0; _idx_sym_range < _symbols.Count; _idx_sym_range++)
            {
                GridRangeOwned _range = _symbols[_idx_sym_range];
                // The range's ID serves as the strategy key into the strategies collection and is
                // stored as each entry's StrategyID for Apply.
                ISymbolsGrid _str_grid = m_strategies[_range.ID].Grid;
                GridRange _gr = _range.Range;
                extract_range(_range.ID, _str_grid, _gr);
            }

            // Sorting compares only row and column, so cells at the same position in different
            // strategies may end up in either order.
            sort_selection();
        }

        public SelectedSymbolsWrap(IPortfolioManager _pm, List<SelectedSymbol> symbol_list)
        {
            m_strategies = _pm.Strategies;
            // The list is used as given: the same list object, unsorted.
            m_current_selection = symbol_list;
        }
        public List<SelectedSymbol> SelectedSymbols
        {
            get { return m_current_selection; }
            set { m_current_selection = value; }
        }
        /// <summary>
        /// Writes in list order, so when two entries name the same strategy and cell, the later one
        /// wins.
        /// </summary>
        public void Apply()
        {
            foreach (SelectedSymbol _sel in SelectedSymbols)
            {
                ISymbolsGrid _str_grid = m_strategies[_sel.StrategyID].Grid;
                _str_grid.Symbols[_sel.Row, _sel.Col] = _sel.Symbol;
            }
        }
        public void EraseEmptySymbols()
        {
            int _realIdx = 0;
            // The index advances only when the current entry is kept; after RemoveAt, the next
            // entry has shifted into the same index.
            while (_realIdx < m_current_selection.Count)
            {
                Instrument _sym = m_current_selection[_realIdx].Symbol;
                if (_sym.Empty)
                {
                    // remove item
                    m_current_selection.RemoveAt(_realIdx);
                    continue;
                }
                else
                {
                    _realIdx++;
                }
            }

            foreach (SelectedSymbol _sel in m_current_selection)
            {
                if (_sel.Symbol.Empty)
                {
                    m_current_selection.Remove(_sel);
                }
            }
        }
        /*
           * Comparator of SelectedSymbol
        */
        private static int compare_items_by_cell(SelectedSymbol left, SelectedSymbol right)
        {
            // Orders by row first and column second, ignoring StrategyID; e.g. (1,5) sorts before
            // (2,0), and (2,0) before (2,3).
            if (left.Row < right.Row)
            {
                return -1;
            }

            if (left.Row > right.Row)
            {
                return 1;
            }

            if (left.Col < right.Col)
            {
                return -1;
            }

            if (left.Col > right.Col)
            {
                return 1;
            }

            return 0;
        }
        private void sort_selection()
        {
            m_current_selection.Sort(compare_items_by_cell);
        }
        /// <summary>
        /// Range bounds are inclusive, so 1 plus the end is the exclusive loop limit; e.g. rows 2
        /// to 3 give 2 rows. An end marker runs to the grid's last row or column.
        /// </summary>
        private void extract_range(int strategyID, ISymbolsGrid _grid, GridRange _range)
        {
            int _begin_row = _range.From.Row
                , _begin_col = _range.From.Column
                , _row_end = _range.To.RowIsEnd ? _grid.RowCount : _range.To.Row + 1
                , _col_end = _range.To.ColumnIsEnd ? _grid.ColumnCount : _range.To.Column + 1
                ;
            // Cells are added row by row; e.g. rows 1 to 2 with the column end marker on a
            // 4-column grid add 8 entries, (1,0) to (1,3), then (2,0) to (2,3).
            for (int _row_ = _begin_row; _row_ < _row_end; _row_++)
            {
                for (int _col_ = _begin_col; _col_ < _col_end; _col_++)
                {
                    m_current_selection.Add(
                        new SelectedSymbol(strategyID, _row_, _col_, _grid.Symbols[_row_, _col_])
                    );
                }
            }
        }
    }

}
