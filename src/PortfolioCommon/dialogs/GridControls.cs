/*
 * A SourceGrid grid that builds its own header and data cells and sizes their columns. The
 * constructor creates four cell views from the fonts in GridSettingsRegistry, and each cell made
 * by the Create methods points at one of these shared views, so a property set on a view, such as
 * a border, applies to all cells using it. The views reapply the current header or data font
 * before drawing, and header cells with images are redrawn when GridSettings raises
 * PropertyChanged. CalcColsWidths records column widths that AutoResizeColumns(List) later lays
 * back out, stretching one column to fill the client width.
 */
using System.Collections.Generic;
using System.Drawing;
using _SourceGridExt_;
using DevAge.Drawing;
using PortfolioCommon.Properties;
using static PortfolioCommon.RTProgress;
using SimplesNet.GridUISettings;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Views;


namespace PortfolioCommon.dialogs
{

internal sealed class GridControls : SourceGrid.Grid
{
	private static readonly Color header_border_line = SystemColors.ControlDarkDark;
	private static readonly Color cell_border_line = SystemColors.ControlLight;
	public GridSettingsRegistry GridSettings
	{
		get; private set;
	}

	/// <summary>
	/// Floor for non-fixed columns and for the stretched column, and the grid's MinimumWidth.
	/// </summary>
	private const int minWidth = 50;
	public static readonly Color DefaultCellsBackColor = System.Drawing.SystemColors.Window;
	public static readonly Color DefaultHeaderBackColor = System.Drawing.SystemColors.Control;

	public class ColumnHeaderExt : SourceGrid.Cells.Views.ColumnHeader
	{
		private System.Action<SourceGrid.Cells.Views.Cell> PrepareViewAction
		{
			get; set;
		}

		public ColumnHeaderExt(System.Action<SourceGrid.Cells.Views.Cell> prepareViewAction)
		{
			PrepareViewAction = prepareViewAction;
		}

		/// <summary>
		/// Runs before each render, so a font put into FontHeader or FontData after construction
		/// still reaches the view.
		/// </summary>
		protected override void PrepareView(SourceGrid.CellContext context)
		{
			if (PrepareViewAction != null)
			{
				PrepareViewAction(this);
			}
			base.PrepareView(context);
		}
	}

	public SourceGrid.Cells.Views.Cell StrategyHeaderView
	{
		get { return m_strategyHeaderView; }
	}

	public System.Drawing.Font FontHeader
	{
		get; set;
	}

	public System.Drawing.Font FontData
	{
		get; set;
	}

	private readonly SourceGrid.Cells.Views.Cell m_strategyHeaderView;
	private readonly SourceGrid.Cells.Views.Cell m_cellsHeaderView;
	private readonly SourceGrid.Cells.Views.Cell textView;
	private readonly ColoredTextView colored_text_view;

	public Color CellsBackColor
	{
		get
		{
			return m_cells_back_color;
		}
		set
		{
			m_cells_back_color = value;
			// Both data views are shared by all data cells, so the new color applies to every such
			// cell at once.
			colored_text_view.BackColor = m_cells_back_color;
			textView.BackColor = m_cells_back_color;
		}
	}

	private Color m_cells_back_color = DefaultCellsBackColor;

	private class TextViewCell : SourceGrid.Cells.Views.Cell
	{
		private System.Action<SourceGrid.Cells.Views.Cell> PrepareViewAction
		{
			get; set;
		}
		public TextViewCell(System.Action<SourceGrid.Cells.Views.Cell> prepareViewAction)
		{
			PrepareViewAction = prepareViewAction;
		}
		protected override void PrepareView(SourceGrid.CellContext context)
		{
			if (PrepareViewAction != null)
			{
				PrepareViewAction(this);
			}
			base.PrepareView(context);
		}
	}

	private class ColoredTextView : SourceGrid.Cells.Views.Cell
	{
		private System.Action<SourceGrid.Cells.Views.Cell> PrepareViewAction
		{
			get; set;
		}

		public ColoredTextView(System.Action<SourceGrid.Cells.Views.Cell> prepareViewAction)
		{
			PrepareViewAction = prepareViewAction;
		}

		protected override void PrepareVisualElementText(SourceGrid.CellContext context)
		{
			if (PrepareViewAction != null)
			{
				PrepareViewAction(this);
			}
			// The cell context's value must be an ICellStyle, whose colors override the view's for
			// this draw; any other type fails the cast with InvalidCastException.
			ICellStyle style = (ICellStyle)context.Value;
			base.BackColor = style.BGColor();
			base.ForeColor = style.FGColor();
			base.PrepareVisualElementText(context);
		}
	}

	public GridControls( GridSettingsRegistry gridSettings)
	{
		this.GridSettings = gridSettings;


		// Both fonts come from the registry once, in points; the PrepareView callbacks read these
		// properties, not the registry.
		FontHeader = new System.Drawing.Font(GridSettings.FontNameHeader, GridSettings.FontSizeHeader, GridSettings.FontBoldHeader ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

		FontData = new System.Drawing.Font(GridSettings.FontNameData, GridSettings.FontSizeData, GridSettings.FontBoldData ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

		m_strategyHeaderView = new ColumnHeaderExt( PrepareViewHeader )
		{
			Font = this.FontHeader,
			Background = new DevAge.Drawing.VisualElements.ColumnHeader()
			{
				BackColor = DefaultHeaderBackColor,
				BackgroundColorStyle = DevAge.Drawing.BackgroundColorStyle.BackgroundImage,
			},
			ForeColor = System.Drawing.Color.Black,
			TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,

			ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,
			WordWrap = true
		};

		m_cellsHeaderView = new ColumnHeaderExt(PrepareViewHeader)
		{
			Font = this.FontHeader,
			Background = new DevAge.Drawing.VisualElements.ColumnHeader()
			{
				BackColor = DefaultHeaderBackColor,
				BackgroundColorStyle = DevAge.Drawing.BackgroundColorStyle.BackgroundImage,
				Border = CreateBorder(System.Drawing.SystemColors.ControlDarkDark)
			},
			ForeColor = System.Drawing.Color.Black,
			TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,
			ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter
		};


		textView = new TextViewCell(PrepareViewData)
		{
			Font = FontData,
			BackColor = m_cells_back_color,
			ForeColor = System.Drawing.SystemColors.WindowText,
			TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,
			ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter,
			WordWrap = false
		};

		colored_text_view = new ColoredTextView(PrepareViewData)
		{
			Font = FontData,
			BackColor = m_cells_back_color,
			ForeColor = textView.ForeColor,
			TextAlignment = textView.TextAlignment,
		};

		this.MinimumWidth = minWidth;
	}

	void PrepareViewHeader(SourceGrid.Cells.Views.Cell cell)
	{
		cell.Font = this.FontHeader;
	}

	void PrepareViewData(SourceGrid.Cells.Views.Cell cell)
	{
		cell.Font = this.FontData;
	}

	public SourceGrid.Cells.Views.Cell CellView
	{
		get { return this.textView; }
	}

	internal SourceGrid.Cells.Cell CreateColorTextCell(IValueObj data)
	{
		var res = new SourceGrid.Cells.Cell(data);
		res.View = colored_text_view;
		return res;
	}

	internal SourceGrid.Cells.Cell CreateDataCell(ePerformanceDataType type, IValueObj data)
	{
		if (data == null)
		{
			// A missing value shows as the text n/a; otherwise the value object builds its own
			// kind of cell against this grid.
			return this.CreateTextCell(new TValueObj<string>(() => { return "n/a"; }));
		}

		return data.CreateCell(this);
	}

	/// <summary>
	/// Fills cols with each column's width in order and returns their sum.
	/// </summary>
	private int CalcColsWidth(ref List<int> cols)
	{
		cols.Clear();
		int count = this.Columns.Count;
		int width = 0;
		for (int i = 0; i < count; i++)
		{
			int w = this.Columns.GetWidth(i);
			cols.Add(w);
			width += w;
		}
		return width;
	}

	public void AutoResizeColumns()
	{
		this.SuspendLayout();
		int count = this.Columns.Count;

		// Layout was suspended above, so the early return must resume it too.
		if (count == 0)
		{
			this.ResumeLayout();
			return;
		}

		Columns.AutoSizeView();
		this.ResumeLayout();
	}

	private int CalcHeight()
	{
		int h = 0;
		for (int i = 0, sz = Rows.Count; i < sz; i++)
		{
			h += Rows[i].Height;
		}
		return h;
	}

	public void AutoResizeColumns(List<ColWidth> colWidths)
	{
		this.SuspendLayout();
		int cnt = colWidths.Count;
		// The third-from-last column absorbs the leftover width; colWidths needs at least three
		// entries, one per grid column.
		int fixedIndex = cnt - 3;
		int sumWidth = 0;
		int totalW = ClientRectangle.Width;
		// Room is kept for the vertical scrollbar when it shows or when the rows' total height
		// reaches the control height.
		if (this.VScrollBar.Visible || CalcHeight() >= this.Height)
		{
			totalW -= this.VScrollBar.Width;
		}
		for (int i = cnt - 1; i >= 0; i--)
		{
			var col = colWidths[i];

			int w = col.Width;

			if (i != fixedIndex)
			{
				if (!col.IsFixed)
				{
					// Columns marked fixed keep their stored width even below minWidth.
					if (w < minWidth)
					{
						w = minWidth;
					}
				}
				this.Columns.SetWidth(i, w );
				sumWidth += w;
			}
		}
		// Example: client width 600, no scrollbar, widths [40, 100, x, 60, 60] with the last two
		// fixed: column 0 rises to 50, the sum is 270, so column 2 gets 600 - 270 - 2 = 328,
		// floored at minWidth.
		int rem = totalW - sumWidth - 2;
		if (rem < minWidth)
		{
			rem = minWidth;
		}
		this.Columns.SetWidth(fixedIndex, rem);
		this.ResumeLayout();
	}

	internal List<ColWidth> CalcColsWidths()
	{
		int count = Columns.Count;
		List<int> cols = new List<int>();
		List<ColWidth> res = new List<ColWidth>();
		int width = CalcColsWidth(ref cols);
		for (int i = 0; i < count; i++)
		{
			// The last two columns are marked fixed, which AutoResizeColumns leaves unclamped.
			// Pcnt is each width's share of the total, e.g. 100 of 400 gives 0.25; if all widths
			// are zero it is NaN.
			bool isFixed = i >= count - 2;
			double pcnt = ((double)cols[i] / (double)width);
			res.Add(new ColWidth() { IsFixed = isFixed, Width = cols[i], Pcnt = pcnt });
		}
		return res;
	}

	internal SourceGrid.Cells.Cell CreateTextCell(IValueObj str)
	{
		var res = new SourceGrid.Cells.Cell(str);
		res.View = this.textView;
		// The border is set on the shared textView, so it holds for every text cell.
		res.View.Border = CreateBorder(cell_border_line);
		return res;
	}

	private static DevAge.Drawing.RectangleBorder CreateBorder(Color style)
	{
		return new DevAge.Drawing.RectangleBorder(new DevAge.Drawing.BorderLine(style), new DevAge.Drawing.BorderLine(style));
	}

	internal SourceGrid.Cells.Cell CreateStrategyHeader(string str)
	{
		var res = new SourceGrid.Cells.Cell(str);
		res.View = m_strategyHeaderView;
		res.View.Border = CreateBorder(header_border_line);
		res.AddController(Unselectable.Default);
		res.SetImageAndText(ResourceImagesManager.strategy, str, m_strategyHeaderView.Font);

		// Each call adds another handler to GridSettings; on any property change it reapplies the
		// header font and redraws this cell's image and text.
		GridSettings.PropertyChanged += (sender, args) =>
		{
			this.PrepareViewHeader(m_strategyHeaderView);
			res.SetImageAndText(ResourceImagesManager.strategy, str, m_strategyHeaderView.Font);
		};

		return res;
	}

	internal SourceGrid.Cells.Cell CreateHeader(ePerformanceDataType t)
	{
		var str = t.ColCaption();
		var res = new SourceGrid.Cells.Cell(str);
		res.View = this.m_cellsHeaderView;
		res.AddController(Unselectable.Default);
		res.AddController(ToolTipText.Default);
		string tt = t.ColToolTip();
		// Falls back to the caption when the type has no tooltip.
		res.ToolTipText = string.IsNullOrEmpty(tt) ? str : tt;


		switch (t)
		{
		// Paused and close columns get no resize controller, so their width can't be dragged.
		case ePerformanceDataType.ePaused:
		case ePerformanceDataType.eClose:
			break;
		default:
			res.AddController(Resizable.ResizeWidth);
			break;
		}

		var image = t.ImageForColumn();
		if (image != null)
		{
			res.SetImageAndText(image, str, m_cellsHeaderView.Font);

			// Only image headers subscribe; text-only headers pick up font changes through
			// PrepareViewHeader when drawn.
			this.GridSettings.PropertyChanged += (sender, args) =>
			{
				this.PrepareViewHeader(m_cellsHeaderView);
				res.SetImageAndText(t.ImageForColumn(), str, m_cellsHeaderView.Font);
			};
		}

		return res;
	}

	public void DrawLastRowBorder()
	{
		int row = Rows.Count - 1;
		for (int c = Columns.Count, i = 0; i < c; i++)
		{
			var cell = this[row, i];
			if (cell != null)
			{
				// Sets the border on each last-row cell's view, which other cells using the same
				// view share.
				cell.View.Border = CreateBorder(cell_border_line);
			}

		}
	}
}
}
