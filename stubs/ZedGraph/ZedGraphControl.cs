// Stand-in for the ZedGraph charting library in the form the product's maker changed, written for
// this project from its callers (GraphPanel, LinesContainer, TPerformanceExtracter).
// This file: the control that paints one pane and handles the mouse - wheel and scale-drag zoom,
// panning, point value tool tips and the context menu.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZedGraph
{
    public class ZedGraphControl : UserControl
    {
        /// <summary>Where a mouse position lies: the chart, the Y scale beside it, the X scale below it.</summary>
        public enum eRelativePos { Outside, Chart, ScaleAxis, XScaleAxis }

        public enum ContextMenuObjectState { Background, Chart }

        /// <summary>Returning true tells the control the event is handled, so it does nothing itself.</summary>
        public delegate bool ZedMouseEventHandler(ZedGraphControl sender, MouseEventArgs e);
        /// <summary>The tool tip text of point iPt of the curve.</summary>
        public delegate string PointValueHandler(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt);
        public delegate void ZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState);
        public delegate void ContextMenuBuilderEventHandler(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ContextMenuObjectState objState);

        public event ZedMouseEventHandler MouseDownEvent;
        public event ZedMouseEventHandler MouseMoveEvent;
        public event ZedMouseEventHandler MouseUpEvent;
        public event PointValueHandler PointValueEvent;
        public event ZoomEventHandler ZoomEvent;
        public event ContextMenuBuilderEventHandler ContextMenuBuilder;
        /// <summary>Raised after "Set Scale to Default" put both axes back on auto.</summary>
        public event EventHandler RestoreScaleEvent;

        public ZedGraphControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public GraphPane GraphPane { get; } = new GraphPane();

        // Designer settings. PanButtons2 pans X with a drag on the chart; IsAntiAlias smooths the
        // text; the others (no scroll bars here) are kept as set.
        public MouseButtons EditButtons { get; set; }
        public Keys EditModifierKeys { get; set; }
        public MouseButtons LinkButtons { get; set; }
        public MouseButtons SelectButtons { get; set; }
        public MouseButtons PanButtons2 { get; set; } = MouseButtons.Left;
        public Keys PanModifierKeys { get; set; }
        public Keys ZoomModifierKeys { get; set; }
        public bool IsAntiAlias { get; set; }
        public bool IsShowHScrollBar { get; set; }
        public bool IsShowVScrollBar { get; set; }
        public double ScrollGrace { get; set; }
        public double ScrollMinX { get; set; }
        public double ScrollMaxX { get; set; }
        public double ScrollMinY { get; set; }
        public double ScrollMaxY { get; set; }
        public double ScrollMinY2 { get; set; }
        public double ScrollMaxY2 { get; set; }
        /// <summary>Zooms keep the value under the mouse in place (else the middle of the range).</summary>
        public bool IsZoomOnMouseCenter { get; set; }
        /// <summary>Hovering near a point shows PointValueEvent's text for it.</summary>
        public bool IsShowPointValues { get; set; }

        public void AxisChange() => GraphPane.AxisChange();

        /// <summary>One pane here: only redraws it.</summary>
        public void SynchronizeAllPanes(GraphPane pane) => Invalidate();

        public eRelativePos GetMousePosRelativeChart(MouseEventArgs e)
        {
            EnsureLayout();
            var chart = GraphPane.ChartRect;
            if (chart.Contains(e.X, e.Y))
                return eRelativePos.Chart;
            if (e.X < chart.Left && e.X >= GraphPane.Rect.Left && e.Y >= chart.Top && e.Y <= chart.Bottom)
                return eRelativePos.ScaleAxis;
            if (e.Y > chart.Bottom && e.Y <= GraphPane.Rect.Bottom && e.X >= chart.Left && e.X <= chart.Right)
                return eRelativePos.XScaleAxis;
            return eRelativePos.Outside;
        }

        /// <summary>
        /// Zooms around the mouse: Y over the Y scale, else X. A wheel notch (Delta 120) scales the range
        /// by 0.9; during a scale drag (isScaleZoom, after OnStartScaleZoom) the axis is the one the drag
        /// began on and Delta counts pixels, 0.99 each. Positive zooms in. Raises ZoomEvent.
        /// </summary>
        public void OnZoom(object sender, MouseEventArgs e, bool isScaleZoom)
        {
            var pos = isScaleZoom && m_scaleZoomPos != eRelativePos.Outside ? m_scaleZoomPos : GetMousePosRelativeChart(e);
            if (e.Delta == 0 || pos == eRelativePos.Outside)
                return;
            bool isY = pos == eRelativePos.ScaleAxis;
            var scale = isY ? GraphPane.YAxis.Scale : GraphPane.XAxis.Scale;
            double factor = isScaleZoom ? Math.Pow(0.99, e.Delta) : Math.Pow(0.9, e.Delta / 120.0);
            double center = IsZoomOnMouseCenter ? scale.ReverseTransform(isY ? e.Y : e.X) : (scale.Min + scale.Max) / 2;
            scale.SetRange(center - (center - scale.Min) * factor, center + (scale.Max - center) * factor);
            ViewChanged(isY ? scale.LimitReached() : ZoomState.LimitType.None);
        }

        public void OnStartScaleZoom(PointF pt)
        {
            m_scaleZoomPos = GetMousePosRelativeChart(new MouseEventArgs(MouseButtons.None, 0, (int)pt.X, (int)pt.Y, 0));
        }

        public void OnStopScaleZoom() => m_scaleZoomPos = eRelativePos.Outside;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            GraphPane.Draw(e.Graphics, ClientRectangle, IsAntiAlias);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (MouseDownEvent != null && MouseDownEvent(this, e))
                return;
            if ((e.Button & PanButtons2) != 0 && GetMousePosRelativeChart(e) == eRelativePos.Chart)
            {
                m_panX = e.X;
                m_panMin = GraphPane.XAxis.Scale.Min;
                m_panMax = GraphPane.XAxis.Scale.Max;
                m_isPanning = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MouseMoveEvent != null && MouseMoveEvent(this, e))
                return;
            if (m_isPanning && e.X != m_panX)
            {
                var chart = GraphPane.ChartRect;
                double shift = (e.X - m_panX) * (m_panMax - m_panMin) / Math.Max(1, chart.Width);
                GraphPane.XAxis.Scale.SetRange(m_panMin - shift, m_panMax - shift);
                Invalidate();
            }
            else if (!m_isPanning && IsShowPointValues)
                ShowPointValue(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool wasPanned = m_isPanning && GraphPane.XAxis.Scale.Min != m_panMin;
            m_isPanning = false;
            if (MouseUpEvent != null && MouseUpEvent(this, e))
                return;
            if (wasPanned)
                ViewChanged(ZoomState.LimitType.None);
            else if (e.Button == MouseButtons.Right)
                ShowContextMenu(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_toolTip.Dispose();
                m_menu?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Lays the pane out if it was never drawn at this size (hit tests need the chart's place).</summary>
        private void EnsureLayout()
        {
            RectangleF rect = ClientRectangle;
            if (GraphPane.Rect == rect)
                return;
            using (var bitmap = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bitmap))
                GraphPane.CalcLayout(g, rect);
        }

        private void ViewChanged(ZoomState.LimitType yLimit)
        {
            Invalidate();
            ZoomEvent?.Invoke(this, new ZoomState(ZoomState.LimitType.None), new ZoomState(yLimit));
        }

        /// <summary>Shows the text of the visible point nearest the mouse (within 6 pixels) as a tool tip.</summary>
        private void ShowPointValue(Point mouse)
        {
            CurveItem nearest = null;
            int index = -1;
            double best = 36;
            var xs = GraphPane.XAxis.Scale;
            var ys = GraphPane.YAxis.Scale;
            if (GraphPane.ChartRect.Contains(mouse))
                foreach (var curve in GraphPane.CurveList.m_items)
                {
                    if (!curve.IsVisible)
                        continue;
                    int first, last;
                    xs.VisibleIndexes(curve.Points.Count, out first, out last);
                    for (int i = first; i <= last; ++i)
                    {
                        var pt = curve.Points[i];
                        double dx = xs.Transform(xs.XOf(pt, i)) - mouse.X, dy = ys.Transform(pt.Y) - mouse.Y;
                        if (dx * dx + dy * dy < best)
                        {
                            best = dx * dx + dy * dy;
                            nearest = curve;
                            index = i;
                        }
                    }
                }
            string text = nearest == null ? null : PointValueEvent?.Invoke(this, GraphPane, nearest, index);
            if (text == m_toolTipText)
                return;
            m_toolTipText = text;
            if (string.IsNullOrEmpty(text))
                m_toolTip.Hide(this);
            else
                m_toolTip.Show(text, this, mouse.X + 12, mouse.Y + 12);
        }

        private void ShowContextMenu(MouseEventArgs e)
        {
            m_menu?.Dispose();
            m_menu = new ContextMenuStrip();
            m_menu.Items.Add("Set Scale to Default", null, (s, a) => RestoreScale());
            var state = GetMousePosRelativeChart(e) == eRelativePos.Chart ? ContextMenuObjectState.Chart : ContextMenuObjectState.Background;
            ContextMenuBuilder?.Invoke(this, m_menu, e.Location, state);
            if (m_menu.Items.Count > 0)
                m_menu.Show(this, e.Location);
        }

        private void RestoreScale()
        {
            foreach (var scale in new[] { GraphPane.XAxis.Scale, GraphPane.YAxis.Scale })
            {
                scale.MinAuto = true;
                scale.MaxAuto = true;
            }
            GraphPane.AxisChange();
            Invalidate();
            RestoreScaleEvent?.Invoke(this, EventArgs.Empty);
        }

        private readonly ToolTip m_toolTip = new ToolTip();
        private string m_toolTipText;
        private ContextMenuStrip m_menu;
        private eRelativePos m_scaleZoomPos = eRelativePos.Outside;
        private bool m_isPanning;
        private int m_panX;
        private double m_panMin;
        private double m_panMax;
    }
}
