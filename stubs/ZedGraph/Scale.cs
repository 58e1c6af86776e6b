// Stand-in for the ZedGraph charting library in the form the product's maker changed, written for
// this project from its callers (GraphPanel, LinesContainer, TPerformanceExtracter).
// This file: an axis and its scale (range, auto fit, limits, tics, labels, value <-> pixel).

using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    public class Axis
    {
        internal Axis(bool isVisible)
        {
            IsVisible = isVisible;
            Scale = new Scale(this);
        }

        /// <summary>
        /// DateAsOrdinal: a point's X is its position in the curve (1-based), labelled with the date of
        /// the point's X value (an OLE date) in the first curve that has that index.
        /// </summary>
        public AxisType Type { get; set; }
        public AxisLabel Title { get; } = new AxisLabel();
        public Grid MajorGrid { get; } = new Grid();
        public Grid MinorGrid { get; } = new Grid();
        public Tic MajorTic { get; } = new Tic();
        public Tic MinorTic { get; } = new Tic();
        public bool IsVisible { get; set; }
        public Scale Scale { get; }
    }

    public class Scale
    {
        /// <summary>Spans (in days) and date formats for picking X label formats.</summary>
        public static class Default
        {
            public const double RangeYearYear = 1825;
            public const double RangeYearMonth = 365;
            public const double RangeMonthMonth = 90;
            public const double RangeDayDay = 10;
            public const double RangeDayHour = 3;
            public const double RangeHourHour = 0.4;
            public const double RangeHourMinute = 0.125;
            public const double RangeMinuteMinute = 10.0 / 1440;
            public const double RangeMinuteSecond = 1.0 / 1440;
            public const double RangeSecondSecond = 10.0 / 86400;
            public const string FormatYearYear = "yyyy";
            public const string FormatYearMonth = "MMM yyyy";
            public const string FormatMonthMonth = "dd MMM yy";
        }

        internal Scale(Axis axis)
        {
            m_axis = axis;
        }

        public double Min { get; set; }
        public double Max { get; set; } = 1;
        public bool MinAuto { get; set; } = true;
        public bool MaxAuto { get; set; } = true;
        /// <summary>Share of the data span an auto fit adds below the data.</summary>
        public double MinGrace { get; set; } = 0.1;
        public double MaxGrace { get; set; } = 0.1;
        /// <summary>With IsLimitEnabled, zooms and pans stay inside these and auto bounds take them.</summary>
        public double MinLimit { get; set; }
        public double MaxLimit { get; set; }
        public bool IsLimitEnabled { get; set; }
        /// <summary>The narrowest range a zoom may reach.</summary>
        public double MinViewRange { get; set; }
        /// <summary>Numeric or date format of the labels, used when FormatAuto is false.</summary>
        public string Format { get; set; } = "g";
        public bool FormatAuto { get; set; } = true;
        /// <summary>Mag, MagAuto and IsUseTenPower are kept as set: labels show the values as they are.</summary>
        public int Mag { get; set; }
        public bool MagAuto { get; set; } = true;
        public bool IsUseTenPower { get; set; }
        public AlignP Align { get; set; }
        public FontSpec FontSpec { get; } = new FontSpec(10, false);

        internal bool IsOrdinal => m_axis.Type == AxisType.DateAsOrdinal;

        /// <summary>The value a point has on this (X) scale.</summary>
        internal double XOf(PointPair pt, int index)
        {
            return IsOrdinal ? index + 1 : pt.X;
        }

        internal void SetPixels(float pixMin, float pixMax)
        {
            m_pixMin = pixMin;
            m_pixMax = pixMax;
        }

        internal float Transform(double value)
        {
            double span = Max - Min;
            double pix = m_pixMin + (span == 0 ? 0 : (value - Min) / span * (m_pixMax - m_pixMin));
            return (float)Math.Max(-1e6, Math.Min(1e6, pix));
        }

        internal double ReverseTransform(float pixel)
        {
            return m_pixMax == m_pixMin ? Min : Min + (pixel - m_pixMin) / (m_pixMax - m_pixMin) * (Max - Min);
        }

        /// <summary>The point indices worth drawing: on an ordinal scale those in range and one beyond each side.</summary>
        internal void VisibleIndexes(int count, out int first, out int last)
        {
            first = 0;
            last = count - 1;
            if (IsOrdinal && Max > Min)
            {
                first = (int)Math.Max(0, Math.Floor(Min) - 2);
                last = (int)Math.Min(count - 1, Math.Ceiling(Max));
            }
        }

        /// <summary>
        /// Sets the bounds that are on auto: to the limits while they are enabled, else to the data
        /// with grace (a single value gets 5% of itself, or 1, each side).
        /// </summary>
        internal void Fit(double dataMin, double dataMax)
        {
            if (IsLimitEnabled)
            {
                Min = MinAuto ? MinLimit : Min;
                Max = MaxAuto ? MaxLimit : Max;
                return;
            }
            if (dataMin > dataMax)
                return;
            double span = dataMax - dataMin;
            double pad = span == 0 ? (dataMin == 0 ? 1 : Math.Abs(dataMin) * 0.05) : 0;
            if (MinAuto)
                Min = dataMin - MinGrace * span - pad;
            if (MaxAuto)
                Max = dataMax + MaxGrace * span + pad;
        }

        /// <summary>
        /// Sets a zoomed or panned range: no narrower than MinViewRange and, with limits on, shifted
        /// (then cut) to lie inside them. Both bounds leave auto.
        /// </summary>
        internal void SetRange(double min, double max)
        {
            if (max - min < MinViewRange)
            {
                double mid = (min + max) / 2;
                min = mid - MinViewRange / 2;
                max = mid + MinViewRange / 2;
            }
            if (IsLimitEnabled && MaxLimit > MinLimit)
            {
                double span = Math.Min(max - min, MaxLimit - MinLimit);
                if (min < MinLimit)
                {
                    min = MinLimit;
                    max = min + span;
                }
                if (max > MaxLimit)
                {
                    max = MaxLimit;
                    min = max - span;
                }
            }
            Min = min;
            Max = max;
            MinAuto = false;
            MaxAuto = false;
        }

        internal ZoomState.LimitType LimitReached()
        {
            if (!IsLimitEnabled)
                return ZoomState.LimitType.Within;
            bool atMin = Min <= MinLimit;
            bool atMax = Max >= MaxLimit;
            return atMin && atMax ? ZoomState.LimitType.MinMax
                : atMin ? ZoomState.LimitType.Min
                : atMax ? ZoomState.LimitType.Max : ZoomState.LimitType.Within;
        }

        /// <summary>
        /// Major tic values with their labels, at most one per labelGap pixels. Ordinal tics fall on
        /// the whole positions of existing points.
        /// </summary>
        internal List<KeyValuePair<double, string>> Tics(float labelGap, IPointList dates)
        {
            var tics = new List<KeyValuePair<double, string>>();
            double span = Max - Min;
            double pixels = Math.Abs(m_pixMax - m_pixMin);
            if (!(span > 0) || pixels < 1)
                return tics;
            double step = NiceStep(span / Math.Max(1, pixels / labelGap));
            if (IsOrdinal)
                step = Math.Max(1, Math.Ceiling(step));
            string format = FormatAuto ? "F" + Math.Max(0, (int)Math.Ceiling(-Math.Log10(step))) : Format;
            for (double v = Math.Ceiling(Min / step) * step; v <= Max + step * 1e-9 && tics.Count < 500; v += step)
            {
                if (!IsOrdinal)
                    tics.Add(new KeyValuePair<double, string>(v, v.ToString(format).Trim()));
                else if (dates != null && v >= 1 && v <= dates.Count)
                    tics.Add(new KeyValuePair<double, string>(v, DateLabel(dates[(int)v - 1].X)));
            }
            return tics;
        }

        internal string DateLabel(double oleDate)
        {
            try
            {
                return DateTime.FromOADate(oleDate).ToString(FormatAuto ? "g" : Format);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                return "";
            }
        }

        /// <summary>1, 2 or 5 times a power of ten, at least raw.</summary>
        private static double NiceStep(double raw)
        {
            double pow = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double n = raw / pow;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * pow;
        }

        private readonly Axis m_axis;
        private float m_pixMin;
        private float m_pixMax;
    }
}
