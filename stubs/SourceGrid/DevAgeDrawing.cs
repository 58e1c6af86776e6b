// Stand-in for the SourceGrid/DevAge grid library in the form the product's maker changed (no
// package serves it), written for this project from its callers: DevAge.Drawing, the look of a cell.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevAge.Drawing
{
	/// <summary>
	/// Where a cell puts its text or image inside its area.
	/// </summary>
	public enum ContentAlignment
	{
		MiddleLeft,
		MiddleCenter
	}

	/// <summary>
	/// How a background element fills its area.
	/// </summary>
	public enum BackgroundColorStyle
	{
		Solid,
		/// <summary>A raised header face: a gradient from a light tone down to BackColor.</summary>
		BackgroundImage
	}

	/// <summary>
	/// One line of a cell border; an empty colour draws nothing.
	/// </summary>
	public struct BorderLine
	{
		internal readonly Color m_color;

		public BorderLine(Color color)
		{
			m_color = color;
		}

		internal void Draw(Graphics g, int x1, int y1, int x2, int y2)
		{
			if (m_color.IsEmpty || m_color.A == 0)
			{
				return;
			}
			using (var pen = new Pen(m_color))
			{
				g.DrawLine(pen, x1, y1, x2, y2);
			}
		}
	}

	/// <summary>
	/// A cell's border. Each cell draws only its bottom and right lines, so neighbours share them.
	/// </summary>
	public struct RectangleBorder
	{
		private readonly BorderLine m_bottom;
		private readonly BorderLine m_right;

		public RectangleBorder(BorderLine bottom, BorderLine right)
		{
			m_bottom = bottom;
			m_right = right;
		}

		internal void Draw(Graphics g, Rectangle rect)
		{
			m_bottom.Draw(g, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
			m_right.Draw(g, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
		}
	}
}

namespace DevAge.Drawing.VisualElements
{
	/// <summary>
	/// The background of a header cell.
	/// </summary>
	public class ColumnHeader
	{
		public Color BackColor { get; set; } = SystemColors.Control;

		public BackgroundColorStyle BackgroundColorStyle { get; set; }

		public RectangleBorder Border { get; set; }

		internal void DrawBackground(Graphics g, Rectangle rect)
		{
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				return;
			}
			if (BackgroundColorStyle == BackgroundColorStyle.BackgroundImage)
			{
				Color light = System.Windows.Forms.ControlPaint.LightLight(BackColor);
				using (var brush = new LinearGradientBrush(rect, light, BackColor, LinearGradientMode.Vertical))
				{
					g.FillRectangle(brush, rect);
				}
				return;
			}
			using (var brush = new SolidBrush(BackColor))
			{
				g.FillRectangle(brush, rect);
			}
		}
	}
}
