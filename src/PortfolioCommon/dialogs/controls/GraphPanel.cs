/*
 * A WinForms user control that draws portfolio performance lines from a LinesContainer on a
 * ZedGraph chart whose X axis counts point indexes, with dates kept in the container's time line.
 * StartRT subscribes to each strategy's Changed event, loads the curves, scales the view and
 * starts a 500 ms timer. Changed events only raise a flag, and each timer tick turns that flag
 * into one redraw on the UI thread. Mouse handlers add drag-zoom on the axis scales, double-click
 * rescaling and tool tips, and they set is_lock so that OnUpdateGraph skips redraws while the user
 * is scaling. The autoX and autoY flags decide whether redraws move the view to follow new data.
 * StopRT undoes StartRT.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PortfolioCommon.Properties;
using PMAdapterInterface.portfolio;
using ZedGraph;

#endregion

namespace PortfolioCommon.dialogs.controls
{
    /// <summary>
    /// Панель представления графика.
    /// </summary>
    public partial class GraphPanel : UserControl
    {
        #region enums

        /// <summary>
        /// Which axis a left-button drag on a scale is zooming; ZSNone means no drag is in
        /// progress.
        /// </summary>
        private enum eZoomScaleMode
        {
            ZSNone,
            ZSX,
            ZSY
        } ;

        #endregion

        #region private fields

        /// <summary>
        /// Holds the time line (OLE Automation dates by point index) and every performance line,
        /// and each line is handed to the pane as a curve's point list.
        /// </summary>
        private readonly LinesContainer container = new LinesContainer();
        /// <summary>
        /// When true, redraws shift the X window to keep the last point in view; MyZoomEvent sets
        /// it from whether the last index is visible.
        /// </summary>
        private bool autoX = true;
        /// <summary>
        /// When true, AutoScaleY refits the Y range to the visible data; AutoScaleY(true) turns it
        /// back on once data reaches the current bounds.
        /// </summary>
        private bool autoY = true;
        /// <summary>
        /// Appended to the Y title and to every curve label; UpdateLineStyle finds curves by that
        /// label, so it must not change while curves exist.
        /// </summary>
        private string m_curr_sign = "$";

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public GraphPanel()
        {
            // Must run first: it creates zg1, which every later line uses.
            InitializeComponent();

            myPane = zg1.GraphPane;
            myPane.IsFontsScaled = true;
            myPane.Legend.Border.IsVisible = false;
            myPane.Legend.Position = LegendPos.BottomCenter;

            myPane.TitleGap = 0;
            myPane.TitleAlignH = AlignH.Left;
            myPane.TitleAlignV = AlignV.Center;
            myPane.Title.IsVisible = false;
            myPane.Title.Text = Resources.GraphPanel_GraphPanel_Performance_Graph;
            myPane.Title.FontSpec.StringAlignment = StringAlignment.Near;
            myPane.Title.FontSpec.Border.IsVisible = true;
            myPane.Title.FontSpec.Size = 24;
            myPane.Title.FontSpec.FontColor = Color.White;
            myPane.Title.FontSpec.Fill = new Fill(Color.DarkGray);

            myPane.XAxis.Title.Text = Resources.GraphPanel_GraphPanel_Date_Time;
            // Ordinal dates plot points by index, so X scale values are indexes into
            // container.TimeLine and are compared with its Count throughout.
            myPane.XAxis.Type = AxisType.DateAsOrdinal;

            myPane.YAxis.Title.Text = Resources.GraphPanel_GraphPanel_Equity_1 + @"("+m_curr_sign+@")";

            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.XAxis.MajorGrid.DashStyle = DashStyle.Custom;
            myPane.XAxis.MajorGrid.Color = Color.DarkGray;
            myPane.XAxis.MajorGrid.DashOn = 5;
            myPane.XAxis.MajorGrid.DashOff = 2;
            myPane.XAxis.MinorGrid.IsVisible = false;

            myPane.YAxis.Scale.FontSpec.FontColor = Color.Black;
            myPane.YAxis.Title.FontSpec.FontColor = Color.Black;

            myPane.YAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MajorGrid.DashStyle = DashStyle.Custom;
            myPane.YAxis.MajorGrid.Color = Color.DarkGray;
            myPane.YAxis.MajorGrid.DashOn = 5;
            myPane.YAxis.MajorGrid.DashOff = 2;
            myPane.YAxis.MinorGrid.IsVisible = false;

            myPane.YAxis.Scale.IsUseTenPower = true;
            myPane.YAxis.Title.IsOmitMag = false;

            // Axis ranges
            myPane.XAxis.Scale.MinGrace = 0.01;
            myPane.XAxis.Scale.MaxGrace = 0.1;

            myPane.YAxis.Scale.MinGrace = 0.01;
            myPane.YAxis.Scale.MaxGrace = 0.01;

            myPane.YAxis.MajorTic.IsOpposite = false;
            myPane.YAxis.MinorTic.IsOpposite = false;

            myPane.YAxis.MajorGrid.IsZeroLine = false;
            myPane.YAxis.Scale.Align = AlignP.Inside;

            // A starting Y range only, replaced by AutoScaleY as soon as data is present.
            myPane.YAxis.Scale.Min = -30;
            myPane.YAxis.Scale.Max = 30;
            myPane.YAxis.Scale.IsUseTenPower = false;

            // A fixed format with grouped digits and two decimals; MyPointValueHandler reuses it
            // for tool-tip values.
            myPane.YAxis.Scale.FormatAuto = false;
            myPane.YAxis.Scale.Mag = 0;
            myPane.YAxis.Scale.MagAuto = false;
            myPane.YAxis.Scale.Format = @"# ### ### ###.00";

            myPane.Y2Axis.IsVisible = false;

            myPane.IsPenWidthScaled = false;

            myPane.Chart.Fill = new Fill(Color.White);

            // Only a horizontal scroll bar, since the view is moved along the time axis.
            zg1.IsShowHScrollBar = true;
            zg1.IsShowVScrollBar = false;
            zg1.IsShowPointValues = true;
            // The handlers below replace several of ZedGraph's default mouse and zoom behaviours.
            zg1.PointValueEvent += MyPointValueHandler;
            zg1.ContextMenuBuilder += MyContextMenuBuilder;
            zg1.ZoomEvent += MyZoomEvent;
            zg1.RestoreScaleEvent += Zg1OnRestoreScaleEvent;
            zg1.MouseDoubleClick += Zg1OnMouseDoubleClick;
            zg1.MouseDownEvent += Zg1OnMouseDownEvent;
            zg1.MouseMoveEvent += Zg1OnMouseMoveEvent;
            zg1.MouseUpEvent += Zg1OnMouseUpEvent;
            zg1.MouseWheel += Zg1OnMouseWheel;

            SetSize();
            zg1.AxisChange();
            zg1.Invalidate();

            // A Windows Forms timer owned by components, so it ticks on the UI thread and is
            // disposed with the control; StartRT sets its interval and starts it.
            m_graph_timer = new Timer(components);
            m_graph_timer.Tick += MGraphTimerOnTick;
        }

        #endregion

        #region Private

        /// <summary>
        /// is_lock is raised around the wheel zoom, and MyZoomEvent also clears it when the zoom is
        /// reported.
        /// </summary>
        private void Zg1OnMouseWheel(object sender, MouseEventArgs mouseEventArgs)
        {
            is_lock = true;
            zg1.OnZoom(sender, mouseEventArgs, false);
            is_lock = false;
        }

        /// <summary>
        /// The flag is cleared before the redraw, so a change that arrives during OnUpdateGraph
        /// sets it again and is drawn on the next tick, which gives at most one redraw per
        /// interval.
        /// </summary>
        private void MGraphTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (m_strategies_changed)
            {
                m_strategies_changed = false;
                OnUpdateGraph();
            }
        }

        /// <summary>
        /// Returns at once while is_lock is set, and redraws only when container.UpdateLines()
        /// returns true and the container holds data.
        /// </summary>
        private void OnUpdateGraph()
        {
            if (is_lock) return;
            if (container.UpdateLines() && !container.Empty)
            {
                SuspendLayout();
                AddLines(container.AllLines);
                if (autoX)
                {
                    // Example: Max = 100 and Count = 101 give rdelta = -2, so AutoScaleX uses a
                    // gap of one sixth of the view width; when Max is beyond Count + 1, rdelta is
                    // non-negative and Max is left unchanged.
                    var rdelta = myPane.XAxis.Scale.Max - container.TimeLine.Count - 1;
                    AutoScaleX(rdelta);
                }
                if (autoY) AutoScaleY();
                ResumeLayout();
                zg1.Refresh();
            }
        }

        /// <summary>
        /// Only sets the volatile flag, so a Changed event raised on another thread never touches
        /// the chart; the timer tick does the work.
        /// </summary>
        private void StrategiesOnChanged(IStrategyAT[] items, int[] indexes)
        {
            m_strategies_changed = true;
        }

        /// <summary>
        /// is_lock is cleared before the Empty check, so the lock is always released; returning
        /// false keeps ZedGraph's default mouse-up handling.
        /// </summary>
        private bool Zg1OnMouseUpEvent(ZedGraphControl sender, MouseEventArgs mouseEventArgs)
        {
            is_lock = false;

            if (container.Empty) return false;
            m_zoom_mode = eZoomScaleMode.ZSNone;
            return false;
        }

        /// <summary>
        /// During a drag, the distance from the press point becomes a wheel-style delta for
        /// zg1.OnZoom, centred on the press point.
        /// </summary>
        private bool Zg1OnMouseMoveEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            if (container.Empty) return false;

            is_lock = true;

            switch (m_zoom_mode)
            {
                case eZoomScaleMode.ZSX:
                    {
                        // old_delta holds the part already applied, so only the increment is
                        // passed on. Example: a press at X = 200 and moves to 210 and then 215
                        // pass 10 and then 5.
                        var delta = (int)(e.X - m_mouse_pos.X);
                        if (delta != 0)
                        {
                            var new_e = new MouseEventArgs(MouseButtons.None, 0, (int)m_mouse_pos.X, (int)m_mouse_pos.Y, delta - old_delta);
                            zg1.OnZoom(sender, new_e, true);
                            old_delta = delta;
                        }
                        break;
                    }
                case eZoomScaleMode.ZSY:
                    {
                        // Screen Y grows downward, so an upward drag gives a positive delta.
                        var delta = (int)(m_mouse_pos.Y - e.Y);
                        if (delta != 0)
                        {
                            zg1.SuspendLayout();
                            var new_e = new MouseEventArgs(MouseButtons.None, 0, (int)m_mouse_pos.X, (int)m_mouse_pos.Y, delta - old_delta);
                            zg1.OnZoom(sender, new_e, true);
                            old_delta = delta;
                            zg1.ResumeLayout();
                        }
                        break;
                    }
                default:
                    {
                        // A move with no drag in progress still ends any scale zoom in the
                        // control.
                        ResetZoomState();
                        break;
                    }
            }

            is_lock = false;

            // поведение по умолчанию - движения мыши отображаются
            return false;
        }

        /// <summary>
        /// Zeroing old_delta makes the next drag start from a zero increment.
        /// </summary>
        private void ResetZoomState()
        {
            m_zoom_mode = eZoomScaleMode.ZSNone;
            old_delta = 0;
            zg1.OnStopScaleZoom();
        }

        /// <summary>
        /// A left press on the Y scale starts a Y drag, and one on the X scale starts an X drag;
        /// returning true reports the press as handled so ZedGraph does not handle it as well. Any
        /// other press ends drag mode.
        /// </summary>
        private bool Zg1OnMouseDownEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            if (container.Empty) return false;

            if (e.Button == MouseButtons.Left)
            {
                var mpos = zg1.GetMousePosRelativeChart(e);
                switch (mpos)
                {
                    case ZedGraphControl.eRelativePos.ScaleAxis:
                        {
                            is_lock = true;
                            m_zoom_mode = eZoomScaleMode.ZSY;
                            m_mouse_pos = e.Location;
                            zg1.OnStartScaleZoom(m_mouse_pos);
                            is_lock = false;
                            return true;
                        }
                    case ZedGraphControl.eRelativePos.XScaleAxis:
                        {
                            is_lock = true;
                            m_zoom_mode = eZoomScaleMode.ZSX;
                            m_mouse_pos = e.Location;
                            zg1.OnStartScaleZoom(m_mouse_pos);
                            is_lock = false;
                            return true;
                        }
                    default:
                        ResetZoomState();
                        break;
                }
            }
            else ResetZoomState();

            return false;
        }

        /// <summary>
        /// Double-click on the chart fits both axes, on the Y scale only Y, and on the X scale the
        /// X window through AutoControlScaleX.
        /// </summary>
        private void Zg1OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            ResetZoomState();
            if (container.Empty) return;

            is_lock = true;
            var mpos = zg1.GetMousePosRelativeChart(e);
            switch (mpos)
            {
                case ZedGraphControl.eRelativePos.Chart:
                    AutoScaleToAllGraph();
                    break;

                case ZedGraphControl.eRelativePos.ScaleAxis:
                    if (myPane.YAxis.IsVisible)
                        AutoScaleY();
                    break;

                case ZedGraphControl.eRelativePos.XScaleAxis:
                    if (myPane.XAxis.IsVisible)
                        AutoControlScaleX();
                    break;
            }
            is_lock = false;
        }

        /// <summary>
        /// ZedGraph's restore-scale action is replaced by this control's own full fit.
        /// </summary>
        private void Zg1OnRestoreScaleEvent(object sender, EventArgs eventArgs)
        {
            if (container.Empty) return;

            is_lock = true;
            AutoScaleToAllGraph();
            is_lock = false;
        }

        private void SetSize()
        {
            zg1.Location = new Point(10, 10);
            zg1.Size = new Size(ClientRectangle.Width - 20, ClientRectangle.Height - 20);
        }

        /// <summary>
        /// Tool tip of the hovered point: curve label, the point's date and its value in the Y
        /// axis format.
        /// </summary>
        private string MyPointValueHandler(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            // iPt must index both the time line and the curve's points; otherwise an empty string
            // is returned and no value is shown.
            if (container.Empty || iPt < 0 || iPt >= container.TimeLine.Count || iPt >= curve.Points.Count)
                return String.Empty;

            var date = DateTime.FromOADate(container.TimeLine[iPt]);
            // Trim removes the spaces that the literal spaces in the Y format can leave around
            // short numbers.
            var value = curve.Points[iPt].Y.ToString(pane.YAxis.Scale.Format).Trim();
            return curve.Label.Text + @": " + date.ToString(@"G") + @", " + value;
        }

        private void MyContextMenuBuilder(ZedGraphControl control, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
        }

        /// <summary>
        /// Chooses the X label format from the time span of the visible index window, compared in
        /// days (OLE Automation date differences) against ZedGraph's default range thresholds,
        /// widest first.
        /// </summary>
        private void CalcXScleFormat()
        {
            if (container.Empty) return;

            var format = ZedGraph.Scale.Default.FormatYearYear;
            // A container with data but an empty time line falls back to the year format.
            if (container.TimeLine.Count == 0)
            {
                myPane.XAxis.Scale.FormatAuto = false;
                myPane.XAxis.Scale.Format = format;
                return;
            }

            var real_min = (int)myPane.XAxis.Scale.Min;
            var real_max = (int)myPane.XAxis.Scale.Max;
            // Clamps the window to valid indexes; a Min past the end still fails the next test.
            // Example: Count = 50 and Min = 60 select the plain "d" format.
            if (real_min < 0) real_min = 0;
            if (real_max >= container.TimeLine.Count) real_max = container.TimeLine.Count - 1;

            if (real_min < container.TimeLine.Count && real_max < container.TimeLine.Count)
            {
                var delta = Math.Abs(container.TimeLine[real_max] - container.TimeLine[real_min]);
                if (delta > ZedGraph.Scale.Default.RangeYearYear)
                    format = ZedGraph.Scale.Default.FormatYearYear;
                else if (delta > ZedGraph.Scale.Default.RangeYearMonth)
                    format = ZedGraph.Scale.Default.FormatYearMonth;
                else if (delta > ZedGraph.Scale.Default.RangeMonthMonth)
                    format = ZedGraph.Scale.Default.FormatMonthMonth;
                else if (delta > ZedGraph.Scale.Default.RangeDayDay)
                    format = @"d";
                else if (delta > ZedGraph.Scale.Default.RangeDayHour)
                    format = @"g";
                else if (delta > ZedGraph.Scale.Default.RangeHourHour)
                    format = @"g";
                else if (delta > ZedGraph.Scale.Default.RangeHourMinute)
                    format = @"g";
                else if (delta > ZedGraph.Scale.Default.RangeMinuteMinute)
                    format = @"G";
                else if (delta > ZedGraph.Scale.Default.RangeMinuteSecond)
                    format = @"G";
                else if (delta > ZedGraph.Scale.Default.RangeSecondSecond)
                    format = @"HH:mm:ss.f";
                else
                    format = @"HH:mm:ss.ffffzzz";

                myPane.XAxis.Scale.FormatAuto = false;
                myPane.XAxis.Scale.Format = format;
            }
            else
            {
                myPane.XAxis.Scale.FormatAuto = false;
                myPane.XAxis.Scale.Format = @"d";
            }

            // Set to 3 index units, or to the time line length when there are fewer than 3 points.
            myPane.XAxis.Scale.MinViewRange = container.TimeLine.Count > 3 ? 3 : container.TimeLine.Count;
        }

        /// <summary>
        /// Runs after each zoom, pan or scroll: it refreshes the X label format and decides whether
        /// later redraws follow new data.
        /// </summary>
        private void MyZoomEvent(ZedGraphControl control, ZoomState oldState, ZoomState newState)
        {
            if (container.Empty) return;

            CalcXScleFormat();

            var last = container.TimeLine.Count - 1;
            curr_delta = (int)myPane.XAxis.Scale.Max - (int)myPane.XAxis.Scale.Min;
            if (curr_delta < 3) curr_delta = 3;

            // Example: with 100 points (last = 99), a view of 40..120 keeps following, while
            // 10..60 freezes the window.
            autoX = last <= myPane.XAxis.Scale.Max && last >= myPane.XAxis.Scale.Min;
            // A zoom that fixes Y limits sets autoY only for MinMax; otherwise AutoScaleY(true)
            // decides from the data.
            if (newState.YLimit != ZoomState.LimitType.None)
                autoY = newState.YLimit == ZoomState.LimitType.MinMax;
            else AutoScaleY(true);

            is_lock = false;
        }

        /// <summary>
        /// Restricts X scrolling to the range from 1 to the last index plus a margin of a quarter
        /// of (last - 1), capped at 125. Example: 101 points give a MaxLimit of 124.75, and 1001
        /// points give 1125. Fewer than 2 points leave the limits unchanged.
        /// </summary>
        private void UpdateTimeLimits()
        {
            if (container.Empty) return;

            if (myPane.CurveList.Count > 0)
            {
                if (container.TimeLine.Count < 2) return;

                var rmax_x = container.TimeLine.Count - 1.0;

                var rdelta_x = (rmax_x - 1.0)/4.0;
                if (rdelta_x > 125.0) rdelta_x = 125.0;

                myPane.XAxis.Scale.MinLimit = 1;
                myPane.XAxis.Scale.MaxLimit = rmax_x + rdelta_x;
                myPane.XAxis.Scale.IsLimitEnabled = true;
                myPane.XAxis.Scale.MaxAuto = false;
                myPane.XAxis.Scale.MinAuto = false;
            }
        }

        /// <summary>
        /// Автоматическое интэлегентное масштабирование координат со сдвигом
        /// </summary>
        private bool AutoScaleX(Double rdelta)
        {
            // Moves the X window only when its right edge has reached the last index, keeping its
            // width and adding a gap on the right; returns true when it moved the window.
            if (container.Empty) return false;

            autoX = true;
            Double xmin, xmax, ymin, ymax;
            myPane.CurveList[0].GetRange(out xmin, out xmax, out ymin, out ymax, false, false, myPane);

            // Сколько времени отображается
            var rdelta_x_real = myPane.XAxis.Scale.Max - myPane.XAxis.Scale.Min;
            // The measured width never drops below 3 index units.
            if (rdelta_x_real < 3) rdelta_x_real = 3;

            // Last point
            var rmax_x = myPane.XAxis.Scale.Max;

            // Проверяем границы
            UpdateTimeLimits();

            // Adjoin timeline
            if (rmax_x >= container.TimeLine.Count - 1)
            {
                // A time line of one point or none uses 3 as the last index.
                rmax_x = container.TimeLine.Count - 1;
                if (rmax_x <= 0)
                    rmax_x = 3;
                // A negative rdelta means no gap was given, so a sixth of the width is used.
                // Example: width 60 and last 100 give Max = 110 and Min = 50.
                var rjoin = rdelta;
                if (rjoin < 0)
                    rjoin = rdelta_x_real / 6.0;
                var rmax_real = rmax_x + rjoin;
                // The right edge only moves right; a smaller target leaves Max as it is, and Min
                // still follows Max minus the width.
                if (rmax_real > myPane.XAxis.Scale.Max)
                    myPane.XAxis.Scale.Max = rmax_real;
                myPane.XAxis.Scale.Min = myPane.XAxis.Scale.Max - rdelta_x_real;
                if (myPane.XAxis.Scale.Min < 1)
                    myPane.XAxis.Scale.Min = 1;
                myPane.XAxis.Scale.IsLimitEnabled = true; // Join move scale - нужно для вправо - для прыжка
                myPane.XAxis.Scale.MaxAuto = false;
                myPane.XAxis.Scale.MinAuto = false;

                zg1.SynchronizeAllPanes(myPane);
                myPane.AxisChange();
                zg1.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Автоматическое масштабирование графика по осу Х.
        /// </summary>
        private void AutoControlScaleX()
        {
            if (container.Empty) return;

            autoX = true;
            // Установка мин и макс Х
            UpdateTimeLimits();
            // Shows at most 500 index units ending at MaxLimit. Example: 1001 points give
            // 625..1125, while 101 points give 1..124.75 after clamping.
            myPane.XAxis.Scale.Min = myPane.XAxis.Scale.MaxLimit - 500;
            if (myPane.XAxis.Scale.Min < 1) myPane.XAxis.Scale.Min = 1;
            myPane.XAxis.Scale.Max = myPane.XAxis.Scale.MaxLimit;
            myPane.XAxis.Scale.IsLimitEnabled = true;
            myPane.XAxis.Scale.MaxAuto = false;
            myPane.XAxis.Scale.MinAuto = false;
            myPane.AxisChange();
        }

        /// <summary>
        /// Автоматическое масштабирование графика по осу Y.
        /// </summary>
        private bool AutoScaleY()
        {
            // Always checks whether the data has reached the current bounds before refitting.
            if (container.Empty) return false;
            return AutoScaleY(true);
        }

        /// <summary>
        /// Автоматическое масштабирование графика по осу Y.
        /// </summary>
        private bool AutoScaleY(bool is_calc_delta)
        {
            if (container.Empty) return false;

            // Gives the container the visible index window, so the min and max it returns cover
            // only the points in view.
            container.OnRescleIndexes((int)myPane.XAxis.Scale.Min, (int)myPane.XAxis.Scale.Max);
            container.UpdateViewPortion();

            Double rymin, rymax;
            container.CalcMinMax(out rymin, out rymax);

            if (is_calc_delta)
            {
                // Data touching or passing either bound turns autoY on. Example: a range of 0..100
                // with a data max of 120 gives -20.
                var ddel_max = myPane.YAxis.Scale.Max - rymax;
                var ddel_min = rymin - myPane.YAxis.Scale.Min;

                if (ddel_max <= 0 || ddel_min <= 0) // Минимальные значения выпали
                    autoY = true;
            }

            #region автомасштабирование по оси Y
            if (autoY)
            {
                // Pads by 5% of the span, or by 1 when the data is flat. Example: 200..300 gives
                // 195..305, and values that are all 50 give 49..51.
                var rdelta = rymax - rymin;
                if (Math.Abs(rdelta - 0) < 0.0000001)
                    rdelta = 1.0; // Аболютный старт, фикс деления на ноль
                else
                    rdelta = rdelta*0.05;
                myPane.YAxis.Scale.Min = rymin - rdelta;
                myPane.YAxis.Scale.Max = rymax + rdelta;
            }
            #endregion

            // Fixing both ends keeps the following AxisChange from choosing its own Y range.
            myPane.YAxis.Scale.MaxAuto = false;
            myPane.YAxis.Scale.MinAuto = false;

            myPane.AxisChange();
            zg1.Refresh();
            return true;
        }

        /// <summary>
        /// Автоматическое масштабирование графика по осям Х и Y.
        /// </summary>
        private void AutoScaleToAllGraph()
        {
            if (container.Empty) return;

            SuspendLayout();

            // The X window must be settled first, because AutoScaleY reads its Min and Max.
            AutoControlScaleX(); // Без объединения с AutoScaleX()
            AutoScaleX(-1);

            AutoScaleY();
            ResumeLayout();
            zg1.Refresh();
        }

        /// <summary>
        /// The sign is set before AddLines, so curve labels match the later lookups in
        /// UpdateLineStyle.
        /// </summary>
        public void StartRT(IPortfolioManager manager, PerformanceLines _line_styles, String sign)
        {
            m_curr_sign = sign;
            myPane.YAxis.Title.Text = Resources.GraphPanel_GraphPanel_Equity_1+@"("+m_curr_sign+@")";
            portfolioAT = manager.ATRT;
            foreach (IPortfolioStrategyAT item in portfolioAT)
            {
                item.Strategies.Changed += StrategiesOnChanged;
            }

            container.Initialize(manager, _line_styles);
            AddLines(container.AllLines);

            container.UpdateLines();

            AutoScaleToAllGraph();
            CalcXScleFormat();
            myPane.YAxis.Scale.MinViewRange = 0.03;
            zg1.Refresh();

            // The raised flag makes the first timer tick redraw without waiting for a Changed
            // event.
            m_strategies_changed = true;
            m_graph_timer.Interval = 500;
            m_graph_timer.Start();
        }

        private void AddLines(IDictionary<PerformanceLines.PerformanceValue, PerformanceLineBase> lines)
        {
            // Curves are created only while the pane has none, for example after StopRT, and later
            // style changes go through UpdateLineStyle.
            if (myPane.CurveList.Count == 0)
            {
                foreach (var line in lines)
                {
                    AddLine(PerformanceLines.PerformanceValue2string(line.Key), container.LineStyle(line.Key), line.Value);
                }
            }
        }

        private void AddLine(String name, LineProperties line_prop, IPointList points)
        {
            // Each curve is labelled with the line's name and the currency sign and draws from the
            // container's line for that key.
            var curv = myPane.AddCurve(CurveLabel(name), points, line_prop.Color, SymbolType.None);

            curv.Line.IsAntiAlias = true;
            curv.Line.IsSmooth = false;
            curv.Line.Width = (float)line_prop.Width;
            curv.Line.Style = line_prop.DashStyle;
            curv.IsVisible = line_prop.Visible;
            curv.Line.IsOptimizedDraw = true;
            curv.IsSelectable = false;
        }

        private String CurveLabel(String name)
        {
            return name+@"(" +m_curr_sign+@")";
        }

        private void UpdateLineStyle(PerformanceLines.PerformanceValue pv)
        {
            // The lookup uses the same label as AddLine, and the cast holds because AddCurve
            // created LineItems.
            var line = myPane.CurveList[CurveLabel(PerformanceLines.PerformanceValue2string(pv))];
            var style = container.LineStyle(pv);
            line.Color = style.Color;
            var line_item = (LineItem)line;
            line_item.Line.Style = style.DashStyle;
            line_item.Line.Width = (float)style.Width;
            line.IsVisible = style.Visible;
        }

        /// <summary>
        /// Событие - линии графика изменились.
        /// нужно перерисовать.
        /// </summary>
        /// <param name="lines">новые графические параметры</param>
        public void OnLinesChanged(PerformanceLines lines)
        {
            // After the styles change, X is refit only when the view starts at its lower limit,
            // and Y is always refit.
            container.Style = lines;
            foreach (var item in container.AllLines)
            {
                UpdateLineStyle(item.Key);
            }

            if (myPane.XAxis.Scale.IsLimitEnabled &&
                myPane.XAxis.Scale.Min == myPane.XAxis.Scale.MinLimit)
                AutoControlScaleX();
            AutoScaleY();
            zg1.Refresh();
        }

        public void StopRT()
        {
            // The timer stops first, so no tick can redraw while subscriptions, curves and
            // container data are being cleared.
            m_graph_timer.Stop();

            if (portfolioAT != null)
            {
                foreach (IPortfolioStrategyAT item in portfolioAT)
                {
                    item.Strategies.Changed -= StrategiesOnChanged;
                }
            }
            portfolioAT = null;
            // Clearing the curves lets the next StartRT add them again through AddLines.
            myPane.CurveList.Clear();
            container.Clear();
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns the graph timer, so disposing it also stops and releases the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region private fields
        private GraphPane myPane;
        /// <summary>
        /// Set while the user is scaling; OnUpdateGraph returns immediately while it is true.
        /// </summary>
        private Boolean is_lock;
        private Timer m_graph_timer;
        private volatile bool m_strategies_changed;

        private eZoomScaleMode m_zoom_mode;
        /// <summary>
        /// The drag's press point, which is both the zoom centre and the origin of the drag
        /// distance.
        /// </summary>
        private PointF m_mouse_pos;
        /// <summary>
        /// The drag distance already passed to OnZoom in the current drag.
        /// </summary>
        private Int32 old_delta;
        private Int32 curr_delta;

        private IPortfolioAT portfolioAT;
        private System.ComponentModel.IContainer components;
        private ZedGraph.ZedGraphControl zg1;
        private Panel panel1;

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new Panel();
            zg1 = new ZedGraph.ZedGraphControl();
            panel1.SuspendLayout();
            SuspendLayout();

            panel1.Controls.Add(zg1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(320, 288);
            panel1.TabIndex = 2;

            // 
            // zg1
            // 
            zg1.Dock = System.Windows.Forms.DockStyle.Fill;
            zg1.EditButtons = System.Windows.Forms.MouseButtons.None;
            zg1.EditModifierKeys = System.Windows.Forms.Keys.None;
            zg1.IsAntiAlias = false;
            zg1.IsZoomOnMouseCenter = true;
            zg1.LinkButtons = System.Windows.Forms.MouseButtons.None;
            zg1.Location = new System.Drawing.Point(0, 0);
            zg1.Name = "zg1";
            zg1.PanButtons2 = System.Windows.Forms.MouseButtons.Left;
            zg1.PanModifierKeys = System.Windows.Forms.Keys.Shift;
            zg1.ScrollGrace = 0;
            zg1.ScrollMaxX = 0;
            zg1.ScrollMaxY = 0;
            zg1.ScrollMaxY2 = 0;
            zg1.ScrollMinX = 0;
            zg1.ScrollMinY = 0;
            zg1.ScrollMinY2 = 0;
            zg1.SelectButtons = System.Windows.Forms.MouseButtons.None;
            zg1.Size = new System.Drawing.Size(320, 288);
            zg1.TabIndex = 0;
            zg1.ZoomModifierKeys = System.Windows.Forms.Keys.Control;

            // 
            // GraphPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(panel1);
            Name = "GraphPanel";
            Size = new Size(320, 288);

            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

    }
}
