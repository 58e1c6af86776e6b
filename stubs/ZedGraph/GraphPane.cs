// Stand-in for the ZedGraph charting library in the form the product's maker changed, written for
// this project from its callers (GraphPanel, LinesContainer, TPerformanceExtracter).
// This file: the pane - title, chart, X and Y axes, curves and legend - its layout and drawing.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ZedGraph
{
    /// <summary>
    /// Lays out and draws a chart pane with GDI+, and nothing else here draws it. Draw runs
    /// CalcLayout on every call, so the fonts, tics, scale factor and rectangles kept in fields
    /// always come from the latest layout. Layout scales fonts to the pane size, puts the legend in
    /// a strip at the bottom, sizes the plot area from the tic labels, then gives each scale its
    /// pixel span. AxisChange fits the auto bounds to the visible curves; the range follows the
    /// data only after it has been called.
    /// </summary>
    public class GraphPane
    {
        /// <summary>The title and its settings are kept as set; the title is not drawn here.</summary>
        public Label Title { get; } = new Label("", 16, true);
        public float TitleGap { get; set; } = 0.5f;
        public AlignH TitleAlignH { get; set; }
        public AlignV TitleAlignV { get; set; }
        /// <summary>Fonts (and pen widths, with IsPenWidthScaled) grow and shrink with the pane.</summary>
        public bool IsFontsScaled { get; set; } = true;
        public bool IsPenWidthScaled { get; set; }
        public Legend Legend { get; } = new Legend();
        public Chart Chart { get; } = new Chart();
        public Axis XAxis { get; } = new Axis(true);
        public Axis YAxis { get; } = new Axis(true);
        /// <summary>Kept for its settings; the right-hand axis is not drawn.</summary>
        public Axis Y2Axis { get; } = new Axis(false);
        public CurveList CurveList { get; } = new CurveList();

        public LineItem AddCurve(string label, IPointList points, Color color, SymbolType symbolType)
        {
            var curve = new LineItem(label, points, color);
            CurveList.m_items.Add(curve);
            return curve;
        }

        /// <summary>Fits the X and Y bounds that are on auto to the visible curves.</summary>
        public void AxisChange()
        {
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (var curve in CurveList.m_items.Where(c => c.IsVisible))
            {
                double x0, x1, y0, y1;
                curve.GetRange(out x0, out x1, out y0, out y1, false, false, this);
                xMin = Math.Min(xMin, x0);
                xMax = Math.Max(xMax, x1);
                yMin = Math.Min(yMin, y0);
                yMax = Math.Max(yMax, y1);
            }
            // Unlike ZedGraph, which rounds auto bounds out to whole major steps, the stub keeps
            // the bounds as grace leaves them, so the ends of the axes need not sit on a tic.
            XAxis.Scale.Fit(xMin, xMax);
            YAxis.Scale.Fit(yMin, yMax);
        }

        /// <summary>The pane's area and the chart's (plot) area as last laid out.</summary>
        internal RectangleF Rect { get; private set; }
        internal RectangleF ChartRect { get; private set; }

        /// <summary>Places title, legend, axes and chart in rect and works out the tics.</summary>
        internal void CalcLayout(Graphics g, RectangleF rect)
        {
            Rect = rect;
            m_scale = IsFontsScaled ? Math.Max(0.75f, Math.Min(1.25f, Math.Min(rect.Width, rect.Height) / 400f)) : 1f;
            foreach (var font in m_fonts)
                font?.Dispose();
            m_fonts = new[] { Legend.FontSpec, XAxis.Scale.FontSpec, YAxis.Scale.FontSpec, XAxis.Title.FontSpec, YAxis.Title.FontSpec }
                .Select(f => f.MakeFont(m_scale)).ToArray();
            var inner = RectangleF.Inflate(rect, -6 * m_scale, -6 * m_scale);
            LayoutLegend(g, ref inner);

            float tic = 5 * m_scale, xLabel = m_fonts[1].GetHeight(g), yLabel = m_fonts[2].GetHeight(g);
            float top = inner.Top + yLabel / 2;
            float bottom = inner.Bottom - (XAxis.IsVisible ? tic + xLabel + 2 + (XAxis.Title.IsShown ? m_fonts[3].GetHeight(g) : 0) : 0);
            YAxis.Scale.SetPixels(bottom, top);
            m_yTics = YAxis.Scale.Tics(yLabel * 2, null);
            m_yLabelWidth = m_yTics.Select(t => g.MeasureString(t.Value, m_fonts[2]).Width).DefaultIfEmpty(0).Max();
            float left = YAxis.IsVisible ? tic + m_yLabelWidth + 2 + (YAxis.Title.IsShown ? m_fonts[4].GetHeight(g) + 2 : 0) : 0;
            ChartRect = RectangleF.FromLTRB(inner.Left + left, top, inner.Right - 12 * m_scale, Math.Max(top + 1, bottom));
            XAxis.Scale.SetPixels(ChartRect.Left, ChartRect.Right);

            // The X labels are dated from the longest curve.
            var dates = CurveList.m_items.Select(c => c.Points).OrderByDescending(p => p.Count).FirstOrDefault();
            string sample = XAxis.Scale.IsOrdinal && dates != null && dates.Count > 0 ? XAxis.Scale.DateLabel(dates[0].X) : XAxis.Scale.Max.ToString("F2");
            m_xTics = XAxis.Scale.Tics(g.MeasureString(sample, m_fonts[1]).Width + 16 * m_scale, dates);
        }

        /// <summary>Lays the visible curves' entries out in rows, each entry a line sample and the label.</summary>
        private void LayoutLegend(Graphics g, ref RectangleF inner)
        {
            m_legendItems.Clear();
            var rowWidths = new List<float>();
            float lineHeight = m_fonts[0].GetHeight(g) + 2;
            foreach (var curve in CurveList.m_items.Where(c => c.IsVisible && !string.IsNullOrEmpty(c.Label.Text)))
            {
                float width = 40 * m_scale + g.MeasureString(curve.Label.Text, m_fonts[0]).Width;
                if (rowWidths.Count == 0 || rowWidths[rowWidths.Count - 1] + width > inner.Width)
                    rowWidths.Add(0);
                m_legendItems.Add(Tuple.Create(curve, new PointF(rowWidths[rowWidths.Count - 1], (rowWidths.Count - 1) * lineHeight)));
                rowWidths[rowWidths.Count - 1] += width;
            }
            for (int i = 0; i < m_legendItems.Count; ++i)
            {
                var at = m_legendItems[i].Item2;
                float shift = (inner.Width - rowWidths[(int)Math.Round(at.Y / lineHeight)]) / 2;
                m_legendItems[i] = Tuple.Create(m_legendItems[i].Item1, new PointF(at.X + shift, at.Y + lineHeight / 2 + 2));
            }
            float height = rowWidths.Count == 0 ? 0 : rowWidths.Count * lineHeight + 4;
            m_legendRect = new RectangleF(inner.X, inner.Bottom - height, inner.Width, height);
            inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right, inner.Bottom - height - 4);
        }

        internal void Draw(Graphics g, RectangleF rect, bool isAntiAlias)
        {
            CalcLayout(g, rect);
            g.TextRenderingHint = isAntiAlias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SystemDefault;
            var chart = ChartRect;
            using (var brush = Chart.Fill?.MakeBrush())
                if (brush != null)
                    g.FillRectangle(brush, chart);
            DrawGrid(g, XAxis, m_xTics, true);
            DrawGrid(g, YAxis, m_yTics, false);

            var clip = g.Clip;
            g.SetClip(chart);
            // Curves are drawn in list order, so the last one ends up on top; ZedGraph draws from
            // the end of its curve list, which puts the first curve on top.
            foreach (var curve in CurveList.m_items.Where(c => c.IsVisible))
                curve.Draw(g, this, m_scale);
            g.Clip = clip;
            g.SmoothingMode = SmoothingMode.None;
            g.DrawRectangle(Pens.Black, chart.X, chart.Y, chart.Width, chart.Height);

            // Only major tics are drawn, on the axis side only; ZedGraph also draws minor tics by
            // default, and the minor tic and minor grid settings do nothing here.
            float tic = 5 * m_scale;
            using (var format = new StringFormat { Alignment = StringAlignment.Center })
            {
                foreach (var t in XAxis.IsVisible ? m_xTics : m_noTics)
                {
                    float x = XAxis.Scale.Transform(t.Key);
                    g.DrawLine(Pens.Black, x, chart.Bottom, x, chart.Bottom + tic);
                    DrawText(g, t.Value, m_fonts[1], XAxis.Scale.FontSpec, new PointF(x, chart.Bottom + tic), format);
                }
                if (XAxis.IsVisible && XAxis.Title.IsShown)
                    DrawText(g, XAxis.Title.Text, m_fonts[3], XAxis.Title.FontSpec,
                        new PointF(chart.Left + chart.Width / 2, chart.Bottom + tic + m_fonts[1].GetHeight(g) + 2), format);

                // Y labels sit right-aligned at the tics (Inside).
                format.Alignment = StringAlignment.Far;
                format.LineAlignment = StringAlignment.Center;
                float labelRight = chart.Left - tic - 1;
                foreach (var t in YAxis.IsVisible ? m_yTics : m_noTics)
                {
                    float y = YAxis.Scale.Transform(t.Key);
                    g.DrawLine(Pens.Black, chart.Left - tic, y, chart.Left, y);
                    DrawText(g, t.Value, m_fonts[2], YAxis.Scale.FontSpec, new PointF(labelRight, y), format);
                }
                if (YAxis.IsVisible && YAxis.Title.IsShown)
                {
                    // Rotated to read upwards, to the left of the labels.
                    var state = g.Save();
                    g.TranslateTransform(labelRight - m_yLabelWidth - 2, chart.Top + chart.Height / 2);
                    g.RotateTransform(-90);
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Far;
                    DrawText(g, YAxis.Title.Text, m_fonts[4], YAxis.Title.FontSpec, PointF.Empty, format);
                    g.Restore(state);
                }
            }
            DrawLegend(g);
        }

        private void DrawGrid(Graphics g, Axis axis, List<KeyValuePair<double, string>> tics, bool isX)
        {
            var chart = ChartRect;
            if (axis.IsVisible && axis.MajorGrid.IsVisible)
                using (var pen = axis.MajorGrid.MakePen())
                    foreach (var t in tics)
                    {
                        float p = axis.Scale.Transform(t.Key);
                        if (isX)
                            g.DrawLine(pen, p, chart.Top, p, chart.Bottom);
                        else
                            g.DrawLine(pen, chart.Left, p, chart.Right, p);
                    }
        }

        private static void DrawText(Graphics g, string text, Font font, FontSpec spec, PointF at, StringFormat format)
        {
            using (var brush = new SolidBrush(spec.FontColor))
                g.DrawString(text, font, brush, at, format);
        }

        private void DrawLegend(Graphics g)
        {
            if (m_legendRect.Height == 0)
                return;
            if (Legend.Border.IsVisible)
                g.DrawRectangle(Pens.Black, m_legendRect.X, m_legendRect.Y, m_legendRect.Width, m_legendRect.Height);
            using (var format = new StringFormat { LineAlignment = StringAlignment.Center })
                foreach (var item in m_legendItems)
                {
                    float x = m_legendRect.X + item.Item2.X + 4 * m_scale, y = m_legendRect.Y + item.Item2.Y;
                    var line = ((LineItem)item.Item1).Line;
                    using (var pen = new Pen(item.Item1.Color, Math.Max(1f, line.Width)) { DashStyle = line.Style == DashStyle.Custom ? DashStyle.Solid : line.Style })
                        g.DrawLine(pen, x, y, x + 22 * m_scale, y);
                    DrawText(g, item.Item1.Label.Text, m_fonts[0], Legend.FontSpec, new PointF(x + 26 * m_scale, y), format);
                }
        }

        private float m_scale = 1f;
        private float m_yLabelWidth;
        /// <summary>Legend, X scale, Y scale, X title and Y title fonts of the last layout.</summary>
        private Font[] m_fonts = new Font[0];
        private RectangleF m_legendRect;
        private List<KeyValuePair<double, string>> m_xTics = new List<KeyValuePair<double, string>>();
        private List<KeyValuePair<double, string>> m_yTics = new List<KeyValuePair<double, string>>();
        private readonly List<KeyValuePair<double, string>> m_noTics = new List<KeyValuePair<double, string>>();
        private readonly List<Tuple<CurveItem, PointF>> m_legendItems = new List<Tuple<CurveItem, PointF>>();
    }
}
