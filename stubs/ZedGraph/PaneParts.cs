// Stand-in for the ZedGraph charting library in the form the product's maker changed, written for
// this project from its callers (GraphPanel, LinesContainer, TPerformanceExtracter).
// This file: the parts of a pane (fills, fonts, labels, grids, legend) and the curves with their points.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZedGraph
{
    public enum AxisType { Linear, DateAsOrdinal }

    public enum AlignH { Left }

    public enum AlignV { Center }

    /// <summary>Scale labels sit next to the axis.</summary>
    public enum AlignP { Inside }

    /// <summary>The legend sits below the chart, centred.</summary>
    public enum LegendPos { BottomCenter }

    /// <summary>Curves are drawn as lines only.</summary>
    public enum SymbolType { None }

    public class Fill
    {
        public Fill(Color color) => m_color = color;

        internal Brush MakeBrush() => new SolidBrush(m_color);

        private readonly Color m_color;
    }

    public class Border
    {
        public bool IsVisible { get; set; } = true;
    }

    public class FontSpec
    {
        internal FontSpec(float size, bool isBold)
        {
            Size = size;
            m_isBold = isBold;
        }

        public float Size { get; set; }
        public Color FontColor { get; set; } = Color.Black;
        public Fill Fill { get; set; }
        public Border Border { get; } = new Border { IsVisible = false };
        public StringAlignment StringAlignment { get; set; } = StringAlignment.Center;

        internal Font MakeFont(float scale) =>
            new Font(FontFamily.GenericSansSerif, Math.Max(4f, Size * scale), m_isBold ? FontStyle.Bold : FontStyle.Regular);

        private readonly bool m_isBold;
    }

    public class Label
    {
        internal Label(string text, float size, bool isBold)
        {
            Text = text;
            FontSpec = new FontSpec(size, isBold);
        }

        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
        public FontSpec FontSpec { get; }

        internal bool IsShown => IsVisible && !string.IsNullOrEmpty(Text);
    }

    public class AxisLabel : Label
    {
        internal AxisLabel() : base("", 12, true)
        {
        }

        /// <summary>Kept as set: labels are never scaled by a magnitude here.</summary>
        public bool IsOmitMag { get; set; }
    }

    public class Grid
    {
        public bool IsVisible { get; set; }
        public Color Color { get; set; } = Color.Gray;
        public DashStyle DashStyle { get; set; } = DashStyle.Solid;
        public float DashOn { get; set; } = 1;
        public float DashOff { get; set; } = 5;
        /// <summary>Kept as set; no zero line is drawn.</summary>
        public bool IsZeroLine { get; set; }

        internal Pen MakePen()
        {
            var pen = new Pen(Color);
            if (DashStyle == DashStyle.Custom)
                pen.DashPattern = new[] { Math.Max(0.1f, DashOn), Math.Max(0.1f, DashOff) };
            else
                pen.DashStyle = DashStyle;
            return pen;
        }
    }

    public class Tic
    {
        /// <summary>Kept as set; tics are drawn on the axis side only.</summary>
        public bool IsOpposite { get; set; }
    }

    public class Legend
    {
        public Border Border { get; } = new Border();
        public LegendPos Position { get; set; }
        internal FontSpec FontSpec { get; } = new FontSpec(10, false);
    }

    public class Chart
    {
        public Fill Fill { get; set; } = new Fill(Color.White);
    }

    public class PointPair
    {
        public PointPair()
        {
        }

        public PointPair(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public interface IPointList
    {
        PointPair this[int index] { get; }
        int Count { get; }
    }

    public abstract class CurveItem
    {
        protected CurveItem(string label, IPointList points, Color color)
        {
            Label = new Label(label, 10, false);
            Points = points;
            Color = color;
        }

        public Label Label { get; }
        public IPointList Points { get; }
        public Color Color { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsSelectable { get; set; } = true;

        /// <summary>
        /// The curve's extent. On an ordinal X axis X is the point's position. ignoreInitial skips leading
        /// zero Y values; isBoundedRanges counts only points inside the pane's X scale. An empty curve
        /// gives MaxValue for the minima and MinValue for the maxima.
        /// </summary>
        public void GetRange(out double xMin, out double xMax, out double yMin, out double yMax,
            bool ignoreInitial, bool isBoundedRanges, GraphPane pane)
        {
            xMin = yMin = double.MaxValue;
            xMax = yMax = double.MinValue;
            var scale = pane.XAxis.Scale;
            bool initial = ignoreInitial;
            for (int i = 0; i < Points.Count; ++i)
            {
                var pt = Points[i];
                double x = scale.XOf(pt, i);
                if (!IsValid(x) || !IsValid(pt.Y) || (initial && pt.Y == 0))
                    continue;
                initial = false;
                if (isBoundedRanges && (x < scale.Min || x > scale.Max))
                    continue;
                xMin = Math.Min(xMin, x);
                xMax = Math.Max(xMax, x);
                yMin = Math.Min(yMin, pt.Y);
                yMax = Math.Max(yMax, pt.Y);
            }
        }

        internal static bool IsValid(double v)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v) && v != double.MaxValue && v != double.MinValue;
        }

        internal abstract void Draw(Graphics g, GraphPane pane, float scaleFactor);
    }

    public class Line
    {
        public float Width { get; set; } = 1;
        public DashStyle Style { get; set; } = DashStyle.Solid;
        public bool IsAntiAlias { get; set; }
        /// <summary>Kept as set; lines are drawn straight.</summary>
        public bool IsSmooth { get; set; }
        /// <summary>Points are always skipped outside the visible X range here; kept as set.</summary>
        public bool IsOptimizedDraw { get; set; }
    }

    public class LineItem : CurveItem
    {
        internal LineItem(string label, IPointList points, Color color) : base(label, points, color)
        {
        }

        public Line Line { get; } = new Line();

        internal override void Draw(Graphics g, GraphPane pane, float scaleFactor)
        {
            var xs = pane.XAxis.Scale;
            var ys = pane.YAxis.Scale;
            int first, last;
            xs.VisibleIndexes(Points.Count, out first, out last);
            float width = Line.Width * (pane.IsPenWidthScaled ? scaleFactor : 1f);
            using (var pen = new Pen(Color, Math.Max(0.1f, width)) { DashStyle = Line.Style == DashStyle.Custom ? DashStyle.Solid : Line.Style })
            {
                g.SmoothingMode = Line.IsAntiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;
                var run = new List<PointF>();
                for (int i = first; i <= last + 1; ++i)
                {
                    PointPair pt = i <= last ? Points[i] : null;
                    double x = pt == null ? 0 : xs.XOf(pt, i);
                    if (pt != null && IsValid(x) && IsValid(pt.Y))
                    {
                        run.Add(new PointF(xs.Transform(x), ys.Transform(pt.Y)));
                        continue;
                    }
                    // A missing value, or the end, closes the run of connected points.
                    if (run.Count > 1)
                        g.DrawLines(pen, run.ToArray());
                    run.Clear();
                }
            }
        }
    }

    public class CurveList
    {
        public int Count => m_items.Count;

        public CurveItem this[int index] => m_items[index];

        /// <summary>The first curve with this label, or null.</summary>
        public CurveItem this[string label] => m_items.Find(c => c.Label.Text == label);

        public void Clear()
        {
            m_items.Clear();
        }

        internal readonly List<CurveItem> m_items = new List<CurveItem>();
    }

    /// <summary>What a zoom did to the view, as handed to ZoomEvent.</summary>
    public class ZoomState
    {
        /// <summary>
        /// For a zoom of Y: which of the Y scale's limits the new range reaches (Within: neither, or
        /// limits off). None: the zoom left Y alone.
        /// </summary>
        public enum LimitType { None, Within, Min, Max, MinMax }

        internal ZoomState(LimitType yLimit)
        {
            YLimit = yLimit;
        }

        public LimitType YLimit { get; }
    }
}
