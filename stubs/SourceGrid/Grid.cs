// Stand-in for the SourceGrid/DevAge grid library in the form the product's maker changed (no
// package serves it), written for this project from its callers: the grid control, its rows,
// columns and row selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid
{
	public enum CellOptimizeMode
	{
		ForRows
	}

	/// <summary>
	/// A click selects the whole row under the mouse.
	/// </summary>
	public enum GridSelectionMode
	{
		Row
	}

	public struct Position
	{
		internal static readonly Position Empty = new Position(-1, -1);

		internal Position(int row, int column)
		{
			Row = row;
			Column = column;
		}

		public int Row { get; }

		internal int Column { get; }

		public bool IsEmpty()
		{
			return Row < 0 || Column < 0;
		}
	}

	/// <summary>
	/// The cells from (startRow, startCol) to (endRow, endCol), both corners included.
	/// </summary>
	public struct Range
	{
		internal readonly int m_startRow;
		internal readonly int m_endRow;

		public Range(int startRow, int startCol, int endRow, int endCol)
		{
			m_startRow = Math.Min(startRow, endRow);
			m_endRow = Math.Max(startRow, endRow);
		}
	}

	public class RangeRegion
	{
		private readonly int[] m_rows;

		internal RangeRegion(int[] rows)
		{
			m_rows = rows;
		}

		public int[] GetRowsIndex()
		{
			return (int[])m_rows.Clone();
		}
	}

	public class ColumnInfoEventArgs : EventArgs
	{
		internal ColumnInfoEventArgs()
		{
		}
	}

	public class RowInfo
	{
		internal readonly List<Cells.Cell> m_cells = new List<Cells.Cell>();
		private readonly Grid m_grid;
		private int m_height = 20;

		internal RowInfo(Grid grid, bool isHeader)
		{
			m_grid = grid;
			IsHeader = isHeader;
		}

		public int Height
		{
			get { return m_height; }
			set { m_height = Math.Max(0, value); m_grid.UpdateScroll(); }
		}

		public object Tag { get; set; }

		public bool IsHeader { get; }
	}

	public class RowInfoCollection : IEnumerable<RowInfo>
	{
		private readonly List<RowInfo> m_rows = new List<RowInfo>();
		private readonly Grid m_grid;

		internal RowInfoCollection(Grid grid)
		{
			m_grid = grid;
		}

		public int Count
		{
			get { return m_rows.Count; }
		}

		public RowInfo this[int index]
		{
			get { return m_rows[index]; }
		}

		public void Insert(int index, bool isHeader)
		{
			m_rows.Insert(index, new RowInfo(m_grid, isHeader));
			m_grid.Selection.OnRowInserted(index);
			m_grid.UpdateScroll();
		}

		/// <summary>
		/// The first non-fixed row shown in the client area, null when none is.
		/// </summary>
		public int? FirstVisibleScrollableRow
		{
			get
			{
				foreach (KeyValuePair<int, int> shown in m_grid.ShownRows())
				{
					if (shown.Key >= m_grid.FixedRows)
					{
						return shown.Key;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The last non-fixed row shown, even if only in part, in the client area; null when none is.
		/// </summary>
		public int? LastVisibleScrollableRow
		{
			get
			{
				int? last = null;
				foreach (KeyValuePair<int, int> shown in m_grid.ShownRows())
				{
					if (shown.Key >= m_grid.FixedRows)
					{
						last = shown.Key;
					}
				}
				return last;
			}
		}

		public IEnumerator<RowInfo> GetEnumerator()
		{
			return m_rows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ColumnInfoCollection
	{
		private const int DefaultWidth = 80;
		private readonly List<int> m_widths = new List<int>();
		private readonly Grid m_grid;

		internal ColumnInfoCollection(Grid grid)
		{
			m_grid = grid;
		}

		public event EventHandler<ColumnInfoEventArgs> ColumnWidthChanged;

		public int Count
		{
			get { return m_widths.Count; }
		}

		public int GetWidth(int column)
		{
			return m_widths[column];
		}

		public void SetWidth(int column, int width)
		{
			m_widths[column] = Math.Max(0, width);
			m_grid.Invalidate();
			ColumnWidthChanged?.Invoke(this, new ColumnInfoEventArgs());
		}

		/// <summary>
		/// Adds columns, DefaultWidth wide, up to count.
		/// </summary>
		public void SetCount(int count)
		{
			while (m_widths.Count < count)
			{
				m_widths.Add(DefaultWidth);
			}
			m_grid.Invalidate();
		}

		/// <summary>
		/// Each column gets the width of its widest cell (image and text), at least the grid's
		/// MinimumWidth; cells spanning several columns are left out.
		/// </summary>
		public void AutoSizeView()
		{
			for (int c = 0; c < m_widths.Count; c++)
			{
				int width = m_grid.MinimumWidth;
				for (int r = 0; r < m_grid.RowsCount; r++)
				{
					Cells.Cell cell = m_grid[r, c];
					if (cell != null && cell.ColumnSpan == 1 && cell.View != null)
					{
						width = Math.Max(width, cell.View.MeasureWidth(new CellContext(m_grid, cell)));
					}
				}
				SetWidth(c, width);
			}
		}
	}

	/// <summary>
	/// A grid of cells: fixed rows at the top, the other rows scrolled by a vertical scroll bar.
	/// A left click selects the row under the mouse and clicks the cell's controllers; the
	/// right edge of a Resizable header cell can be dragged.
	/// </summary>
	public class Grid : UserControl
	{
		private const int ResizeMargin = 3;
		private readonly RowInfoCollection m_rows;
		private readonly ColumnInfoCollection m_columns;
		private readonly Selection.RowSelection m_selection;
		private readonly VScrollBar m_vScrollBar = new VScrollBar();
		private readonly ToolTip m_toolTip = new ToolTip();
		private int m_fixedRows;
		private Position m_pressed = Position.Empty;
		private int m_resizeColumn = -1;
		private string m_shownTip;

		public Grid()
		{
			m_rows = new RowInfoCollection(this);
			m_columns = new ColumnInfoCollection(this);
			m_selection = new Selection.RowSelection(this);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			m_vScrollBar.Dock = DockStyle.Right;
			m_vScrollBar.Visible = false;
			m_vScrollBar.SmallChange = 1;
			m_vScrollBar.ValueChanged += (sender, args) => Invalidate();
			Controls.Add(m_vScrollBar);
		}

		public RowInfoCollection Rows
		{
			get { return m_rows; }
		}

		public ColumnInfoCollection Columns
		{
			get { return m_columns; }
		}

		public Selection.RowSelection Selection
		{
			get { return m_selection; }
		}

		public VScrollBar VScrollBar
		{
			get { return m_vScrollBar; }
		}

		public int RowsCount
		{
			get { return m_rows.Count; }
		}

		public int ColumnsCount
		{
			get { return m_columns.Count; }
		}

		public int FixedRows
		{
			get { return m_fixedRows; }
			set { m_fixedRows = Math.Max(0, value); UpdateScroll(); }
		}

		public int MinimumWidth { get; set; }

		public CellOptimizeMode OptimizeMode { get; set; }

		public GridSelectionMode SelectionMode { get; set; }

		public Cells.Controllers.ToolTipText ToolTipText { get; set; }

		public Cells.Cell this[int row, int column]
		{
			get
			{
				List<Cells.Cell> cells = m_rows[row].m_cells;
				return column < cells.Count ? cells[column] : null;
			}
			set
			{
				if (column < 0 || column >= m_columns.Count)
				{
					throw new ArgumentOutOfRangeException("column");
				}
				List<Cells.Cell> cells = m_rows[row].m_cells;
				while (cells.Count <= column)
				{
					cells.Add(null);
				}
				if (cells[column] != null)
				{
					cells[column].m_grid = null;
				}
				cells[column] = value;
				if (value != null)
				{
					value.m_grid = this;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// The rows in the client area, top to bottom, with their tops: the fixed rows, then the
		/// others from the scroll position on.
		/// </summary>
		internal IEnumerable<KeyValuePair<int, int>> ShownRows()
		{
			int top = 0;
			int height = ClientSize.Height;
			int fixedCount = Math.Min(m_fixedRows, m_rows.Count);
			int first = fixedCount + (m_vScrollBar.Visible ? m_vScrollBar.Value : 0);
			for (int r = 0; r < m_rows.Count && top < height; r++)
			{
				if (r >= fixedCount && r < first)
				{
					continue;
				}
				yield return new KeyValuePair<int, int>(r, top);
				top += m_rows[r].Height;
			}
		}

		/// <summary>
		/// Shows the scroll bar while the non-fixed rows don't fit below the fixed ones.
		/// </summary>
		internal void UpdateScroll()
		{
			int fixedCount = Math.Min(m_fixedRows, m_rows.Count);
			int room = ClientSize.Height;
			for (int r = 0; r < fixedCount; r++)
			{
				room -= m_rows[r].Height;
			}
			// How many rows fit at the end decides the last scroll position.
			int fit = 0;
			int used = 0;
			for (int r = m_rows.Count - 1; r >= fixedCount && used + m_rows[r].Height <= room; r--)
			{
				used += m_rows[r].Height;
				fit++;
			}
			int scrollable = m_rows.Count - fixedCount;
			if (fit >= scrollable)
			{
				m_vScrollBar.Value = 0;
				m_vScrollBar.Visible = false;
			}
			else
			{
				m_vScrollBar.Maximum = scrollable - 1;
				m_vScrollBar.LargeChange = Math.Max(1, fit);
				m_vScrollBar.Value = Math.Min(m_vScrollBar.Value, scrollable - Math.Max(1, fit));
				m_vScrollBar.Visible = true;
			}
			Invalidate();
		}

		private int ColumnLeft(int column)
		{
			int left = 0;
			for (int c = 0; c < column; c++)
			{
				left += m_columns.GetWidth(c);
			}
			return left;
		}

		/// <summary>
		/// The cell position under a client point; a cell spanning columns owns all of them.
		/// </summary>
		private Position HitTest(Point point)
		{
			foreach (KeyValuePair<int, int> shown in ShownRows())
			{
				int row = shown.Key;
				if (point.Y < shown.Value || point.Y >= shown.Value + m_rows[row].Height)
				{
					continue;
				}
				for (int c = 0, left = 0; c < m_columns.Count; left += m_columns.GetWidth(c), c++)
				{
					if (point.X >= left && point.X < left + m_columns.GetWidth(c))
					{
						for (int owner = c; owner >= 0; owner--)
						{
							Cells.Cell cell = this[row, owner];
							if (cell != null)
							{
								return new Position(row, owner + cell.ColumnSpan > c ? owner : c);
							}
						}
						return new Position(row, c);
					}
				}
			}
			return Position.Empty;
		}

		/// <summary>
		/// The column whose right edge, in a Resizable header cell, is under the point; -1 if none.
		/// </summary>
		private int ResizableEdgeAt(Point point)
		{
			for (int c = 0; c < m_columns.Count; c++)
			{
				int edge = ColumnLeft(c + 1);
				if (Math.Abs(point.X - edge) <= ResizeMargin)
				{
					Position pos = HitTest(new Point(edge - ResizeMargin - 1, point.Y));
					Cells.Cell cell = pos.IsEmpty() ? null : this[pos.Row, pos.Column];
					if (pos.Row < m_fixedRows && pos.Column == c && cell != null
						&& cell.HasController<Cells.Controllers.Resizable>())
					{
						return c;
					}
				}
			}
			return -1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (KeyValuePair<int, int> shown in ShownRows())
			{
				int row = shown.Key;
				bool selected = m_selection.IsSelected(row);
				for (int c = 0, left = 0; c < m_columns.Count; c++)
				{
					Cells.Cell cell = this[row, c];
					int width = m_columns.GetWidth(c);
					if (cell != null)
					{
						int span = Math.Min(cell.ColumnSpan, m_columns.Count - c);
						for (int k = 1; k < span; k++)
						{
							width += m_columns.GetWidth(c + k);
						}
						var rect = new Rectangle(left, shown.Value, width, m_rows[row].Height);
						if (rect.IntersectsWith(e.ClipRectangle))
						{
							(cell.View ?? Cells.Views.Cell.Default).Draw(new CellContext(this, cell), e.Graphics, rect, selected);
						}
						c += span - 1;
					}
					left += width;
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScroll();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			Focus();
			m_resizeColumn = ResizableEdgeAt(e.Location);
			if (m_resizeColumn >= 0)
			{
				return;
			}
			m_pressed = HitTest(e.Location);
			if (m_pressed.IsEmpty())
			{
				return;
			}
			Cells.Cell cell = this[m_pressed.Row, m_pressed.Column];
			if (cell == null || !cell.HasController<Cells.Controllers.Unselectable>())
			{
				m_selection.SelectRow(m_pressed);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			Position pressed = m_pressed;
			m_pressed = Position.Empty;
			if (m_resizeColumn >= 0)
			{
				m_resizeColumn = -1;
				return;
			}
			Position released = HitTest(e.Location);
			if (pressed.IsEmpty() || released.Row != pressed.Row || released.Column != pressed.Column)
			{
				return;
			}
			Cells.Cell cell = this[released.Row, released.Column];
			if (cell != null)
			{
				cell.OnClick(new CellContext(this, cell));
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_resizeColumn >= 0)
			{
				m_columns.SetWidth(m_resizeColumn, Math.Max(MinimumWidth, e.X - ColumnLeft(m_resizeColumn)));
				return;
			}
			Cursor = ResizableEdgeAt(e.Location) >= 0 ? Cursors.VSplit : Cursors.Default;
			Position pos = HitTest(e.Location);
			Cells.Cell cell = pos.IsEmpty() ? null : this[pos.Row, pos.Column];
			string tip = cell != null && cell.HasController<Cells.Controllers.ToolTipText>()
				? cell.ToolTipText
				: ToolTipText?.m_text;
			if (tip != m_shownTip)
			{
				m_shownTip = tip;
				m_toolTip.SetToolTip(this, tip ?? string.Empty);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!m_vScrollBar.Visible)
			{
				return;
			}
			int last = m_vScrollBar.Maximum - m_vScrollBar.LargeChange + 1;
			int value = m_vScrollBar.Value - Math.Sign(e.Delta) * 3;
			m_vScrollBar.Value = Math.Max(0, Math.Min(last, value));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_toolTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

namespace SourceGrid.Selection
{
	/// <summary>
	/// The selected rows, and the cell last clicked as the active position.
	/// </summary>
	public class RowSelection
	{
		private readonly SortedSet<int> m_rows = new SortedSet<int>();
		private readonly Grid m_grid;
		private Position m_active = Position.Empty;

		internal RowSelection(Grid grid)
		{
			m_grid = grid;
		}

		public event EventHandler SelectionChanged;

		public Position ActivePosition
		{
			get { return m_active; }
		}

		public bool IsEmpty()
		{
			return m_rows.Count == 0;
		}

		public RangeRegion GetSelectionRegion()
		{
			var rows = new int[m_rows.Count];
			m_rows.CopyTo(rows);
			return new RangeRegion(rows);
		}

		/// <summary>
		/// Adds the range's rows to the selection, or takes them out of it.
		/// </summary>
		public void SelectRange(Range range, bool select)
		{
			bool changed = false;
			int end = Math.Min(range.m_endRow, m_grid.RowsCount - 1);
			for (int r = Math.Max(0, range.m_startRow); r <= end; r++)
			{
				changed |= select ? m_rows.Add(r) : m_rows.Remove(r);
			}
			if (changed)
			{
				OnChanged();
			}
		}

		internal bool IsSelected(int row)
		{
			return m_rows.Contains(row);
		}

		/// <summary>
		/// A click: the clicked row alone becomes the selection and the cell the active position.
		/// </summary>
		internal void SelectRow(Position position)
		{
			m_rows.Clear();
			m_rows.Add(position.Row);
			m_active = position;
			OnChanged();
		}

		internal void OnRowInserted(int index)
		{
			var moved = new List<int>(m_rows);
			m_rows.Clear();
			foreach (int r in moved)
			{
				m_rows.Add(r >= index ? r + 1 : r);
			}
			if (!m_active.IsEmpty() && m_active.Row >= index)
			{
				m_active = new Position(m_active.Row + 1, m_active.Column);
			}
		}

		private void OnChanged()
		{
			m_grid.Invalidate();
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
