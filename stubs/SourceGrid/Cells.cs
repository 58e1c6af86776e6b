// Stand-in for the SourceGrid/DevAge grid library in the form the product's maker changed (no
// package serves it), written for this project from its callers: the cells, their views and
// controllers, and the maker's extension SetImageAndText.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid
{
	/// <summary>
	/// What a view is given while it prepares and draws one cell.
	/// </summary>
	public class CellContext
	{
		internal readonly Grid m_grid;
		internal readonly Cells.Cell m_cell;

		internal CellContext(Grid grid, Cells.Cell cell)
		{
			m_grid = grid;
			m_cell = cell;
		}

		public object Value
		{
			get { return m_cell.Value; }
		}
	}
}

namespace SourceGrid.Cells
{
	/// <summary>
	/// A grid cell: a value shown through its ToString, an optional image, and a shared view.
	/// </summary>
	public class Cell
	{
		private readonly List<Controllers.ControllerBase> m_controllers = new List<Controllers.ControllerBase>();
		private object m_value;
		private Views.Cell m_view = Views.Cell.Default;
		private Image m_image;
		private int m_columnSpan = 1;
		internal Grid m_grid;

		public Cell(object value)
		{
			m_value = value;
		}

		public object Value
		{
			get { return m_value; }
			set { m_value = value; Invalidate(); }
		}

		public Views.Cell View
		{
			get { return m_view; }
			set { m_view = value; Invalidate(); }
		}

		public Image Image
		{
			get { return m_image; }
			set { m_image = value; Invalidate(); }
		}

		public int ColumnSpan
		{
			get { return m_columnSpan; }
			set { m_columnSpan = Math.Max(1, value); Invalidate(); }
		}

		public string ToolTipText { get; set; }

		public void AddController(Controllers.ControllerBase controller)
		{
			m_controllers.Add(controller);
		}

		internal bool HasController<T>() where T : Controllers.ControllerBase
		{
			return m_controllers.Exists(c => c is T);
		}

		internal void OnClick(CellContext context)
		{
			foreach (Controllers.ControllerBase controller in m_controllers.ToArray())
			{
				controller.OnClick(context);
			}
		}

		internal void Invalidate()
		{
			if (m_grid != null)
			{
				m_grid.Invalidate();
			}
		}
	}

	/// <summary>
	/// A push button cell; a disabled one is drawn greyed and its Button controller does not run.
	/// </summary>
	public class Button : Cell
	{
		private bool m_enabled = true;

		public Button(string text)
			: base(text)
		{
			View = Views.Button.Default;
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; Invalidate(); }
		}
	}
}

namespace SourceGrid.Cells.Views
{
	/// <summary>
	/// How a cell looks. One view serves many cells: PrepareView sets it up for the cell at hand
	/// right before that cell is measured or drawn.
	/// </summary>
	public class Cell
	{
		internal static readonly Cell Default = new Cell();

		private Color m_backColor = SystemColors.Window;
		private string m_text = string.Empty;
		private Font m_textFont;
		private Color m_textColor;

		public Font Font { get; set; }

		public Color ForeColor { get; set; } = SystemColors.WindowText;

		public DevAge.Drawing.ContentAlignment TextAlignment { get; set; } = DevAge.Drawing.ContentAlignment.MiddleLeft;

		public DevAge.Drawing.ContentAlignment ImageAlignment { get; set; } = DevAge.Drawing.ContentAlignment.MiddleLeft;

		public bool WordWrap { get; set; }

		public DevAge.Drawing.RectangleBorder Border { get; set; }

		public DevAge.Drawing.VisualElements.ColumnHeader Background { get; set; }

		/// <summary>
		/// The colour behind the cell: the Background element's colour when there is one.
		/// </summary>
		public Color BackColor
		{
			get { return Background != null ? Background.BackColor : m_backColor; }
			set
			{
				m_backColor = value;
				if (Background != null)
				{
					Background.BackColor = value;
				}
			}
		}

		protected virtual void PrepareView(CellContext context)
		{
			PrepareVisualElementText(context);
		}

		/// <summary>
		/// Takes the text, font and text colour that the cell is drawn with.
		/// </summary>
		protected virtual void PrepareVisualElementText(CellContext context)
		{
			object value = context.Value;
			m_text = value == null ? string.Empty : value.ToString() ?? string.Empty;
			m_textFont = Font ?? context.m_grid.Font;
			m_textColor = ForeColor;
		}

		internal int MeasureWidth(CellContext context)
		{
			PrepareView(context);
			int width = 6 + TextRenderer.MeasureText(m_text, m_textFont).Width;
			Image image = context.m_cell.Image;
			if (image != null)
			{
				width += image.Width + 2;
			}
			return width;
		}

		internal void Draw(CellContext context, Graphics g, Rectangle rect, bool selected)
		{
			PrepareView(context);
			DrawBackground(context, g, rect);
			if (selected)
			{
				using (var brush = new SolidBrush(Color.FromArgb(70, SystemColors.Highlight)))
				{
					g.FillRectangle(brush, rect);
				}
			}
			Rectangle content = Rectangle.Inflate(rect, -3, -1);
			var button = context.m_cell as Cells.Button;
			bool enabled = button == null || button.Enabled;
			Image image = context.m_cell.Image;
			if (image != null)
			{
				int x = content.X;
				if (m_text.Length == 0 && ImageAlignment == DevAge.Drawing.ContentAlignment.MiddleCenter)
				{
					x += (content.Width - image.Width) / 2;
				}
				int y = content.Y + (content.Height - image.Height) / 2;
				if (enabled)
				{
					g.DrawImage(image, x, y, image.Width, image.Height);
				}
				else
				{
					ControlPaint.DrawImageDisabled(g, image, x, y, Color.Transparent);
				}
				int left = x + image.Width + 2;
				content = new Rectangle(left, content.Y, Math.Max(0, content.Right - left), content.Height);
			}
			if (m_text.Length > 0)
			{
				using (var format = new StringFormat())
				using (var brush = new SolidBrush(enabled ? m_textColor : SystemColors.GrayText))
				{
					format.Alignment = TextAlignment == DevAge.Drawing.ContentAlignment.MiddleCenter
						? StringAlignment.Center
						: StringAlignment.Near;
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisCharacter;
					if (!WordWrap)
					{
						format.FormatFlags |= StringFormatFlags.NoWrap;
					}
					g.DrawString(m_text, m_textFont, brush, content, format);
				}
			}
			Border.Draw(g, rect);
			if (Background != null)
			{
				Background.Border.Draw(g, rect);
			}
		}

		internal virtual void DrawBackground(CellContext context, Graphics g, Rectangle rect)
		{
			if (Background != null)
			{
				Background.DrawBackground(g, rect);
				return;
			}
			using (var brush = new SolidBrush(BackColor))
			{
				g.FillRectangle(brush, rect);
			}
		}
	}

	/// <summary>
	/// A header cell's look: a raised header background.
	/// </summary>
	public class ColumnHeader : Cell
	{
		public ColumnHeader()
		{
			Background = new DevAge.Drawing.VisualElements.ColumnHeader();
			ForeColor = SystemColors.ControlText;
		}
	}

	/// <summary>
	/// A button cell's look: a push button face, flat and grey while the button is disabled.
	/// </summary>
	public class Button : Cell
	{
		internal static new readonly Button Default = new Button();

		internal override void DrawBackground(CellContext context, Graphics g, Rectangle rect)
		{
			base.DrawBackground(context, g, rect);
			var button = context.m_cell as Cells.Button;
			bool enabled = button == null || button.Enabled;
			Rectangle face = Rectangle.Inflate(rect, -1, -1);
			if (face.Width > 0 && face.Height > 0)
			{
				ControlPaint.DrawButton(g, face, enabled ? ButtonState.Normal : ButtonState.Inactive);
			}
		}
	}
}

namespace SourceGrid.Cells.Controllers
{
	/// <summary>
	/// Behaviour added to a cell; the grid tells each of a cell's controllers about clicks on it.
	/// </summary>
	public abstract class ControllerBase
	{
		internal virtual void OnClick(CellContext context)
		{
		}
	}

	/// <summary>
	/// Raises Executed when its cell is clicked, unless the cell is a disabled button.
	/// </summary>
	public class Button : ControllerBase
	{
		public event EventHandler Executed;

		internal override void OnClick(CellContext context)
		{
			var button = context.m_cell as Cells.Button;
			if (button != null && !button.Enabled)
			{
				return;
			}
			Executed?.Invoke(context, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A click on the cell does not select its row.
	/// </summary>
	public sealed class Unselectable : ControllerBase
	{
		public static readonly Unselectable Default = new Unselectable();

		private Unselectable()
		{
		}
	}

	/// <summary>
	/// The mouse over the cell shows the cell's ToolTipText. The grid's own ToolTipText is one
	/// of these made from a string: its text shows over cells that give none.
	/// </summary>
	public sealed class ToolTipText : ControllerBase
	{
		public static readonly ToolTipText Default = new ToolTipText(null);

		internal readonly string m_text;

		private ToolTipText(string text)
		{
			m_text = text;
		}

		public static implicit operator ToolTipText(string text)
		{
			return new ToolTipText(text);
		}
	}

	/// <summary>
	/// On a header cell: the user can drag the right edge of its column to change the width.
	/// </summary>
	public sealed class Resizable : ControllerBase
	{
		public static readonly Resizable ResizeWidth = new Resizable();

		private Resizable()
		{
		}
	}
}

namespace _SourceGridExt_
{
	/// <summary>
	/// The maker's additions to the grid's cells.
	/// </summary>
	public static class CellExtensions
	{
		/// <summary>
		/// Shows image left of text, the text in the given font (that of the cell's view).
		/// </summary>
		public static void SetImageAndText(this SourceGrid.Cells.Cell cell, Image image, string text, Font font)
		{
			if (font != null && cell.View != null)
			{
				cell.View.Font = font;
			}
			cell.Image = image;
			cell.Value = text;
		}
	}
}
