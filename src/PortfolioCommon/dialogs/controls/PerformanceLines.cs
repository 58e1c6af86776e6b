/*
 * Holds the drawing styles for the performance chart lines and tells listeners when any of them is
 * replaced. Four LineProperties properties, each backed by a field with its own initial colour,
 * raise LinePropertyChanged from their setters through NotifyPropertyChanged. Their attributes
 * supply localized names, one shared category and default values to a property grid. The static
 * PerformanceValue2string maps the enum to localized captions, and the enum has an UnrealizedPnL
 * member for which this class keeps no line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using AttrHelper;
using PortfolioCommon.Properties;

namespace PortfolioCommon.dialogs.controls
{
    [Serializable]
    public class PerformanceLines
    {
        #region Enums

        /// <summary>
        /// Values are numbered from 0 in declaration order, so casting the int 2 yields
        /// UnrealizedPnL.
        /// </summary>
        public enum PerformanceValue
        {
            InitialCapital = 0,
            NetProfit,
            UnrealizedPnL,
            BuyingPower,
            Equity
        }

        #endregion

        #region Events

        /// <summary>
        /// Marked NonSerialized on the backing field, so handlers are left out when the object is
        /// serialized, and the event is hidden from the property grid. After deserialization the
        /// event starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        [Browsable(false)]
        public event EventHandler LinePropertyChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a string representation of the given PerformanceValue
        /// </summary>
        /// <param name="val"></param>
        /// <returns>The string representation of the PerformanceValue</returns>
        public static string PerformanceValue2string(PerformanceValue val)
        {
            switch (val)
            {
                case PerformanceValue.InitialCapital: 
                    return Resources.PerformanceLines_PerformanceValue2string_Initial_Capital;
                case PerformanceValue.NetProfit: 
                    return Resources.PerformanceLines_PerformanceValue2string_Net_Profit;
                case PerformanceValue.UnrealizedPnL:
                    return Resources.PerformanceLines_PerformanceValue2string_Unrealized_Profit_Loss;
                case PerformanceValue.BuyingPower:
                    return Resources.PerformanceLines_PerformanceValue2string_Buying_Power;
                case PerformanceValue.Equity:
                    return Resources.PerformanceLines_PerformanceValue2string_Equity;
                // Any value outside the five named members, such as a cast integer 9, ends up here
                // and throws.
                default:
                    throw new ArgumentOutOfRangeException("val");
            }
        }

        #endregion
        #region Private methods
        /// <summary>
        /// Raises the event with null arguments, and only when at least one handler is attached.
        /// Every setter calls it, even when the new value is the same as the old one.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            if (null != LinePropertyChanged)
            {
                LinePropertyChanged(this, null);
            }
        }

        #endregion
        #region Properties

        #region Public properties
        /// <summary>
        /// The display-name keys are the same resource names that PerformanceValue2string reads, so
        /// the grid labels match the captions that method returns.
        /// </summary>
        [AttrHelper.LocalizedDisplayName("PerformanceLines_PerformanceValue2string_Initial_Capital")]
        [DefaultValue("Visible; Black; Solid; 1")]
        [LocalizedCategory("PerformanceLines_NotifyPropertyChanged_Performance_Lines")]
        public LineProperties InitialCapital
        {
            get
            {
                return _initialCapital; 
            }

            set
            {
                // Only replacing the whole LineProperties object raises the event; changing a
                // property on the object returned by the getter never reaches this setter.
                _initialCapital = value;
                NotifyPropertyChanged();
            }
        }

        [LocalizedCategory("PerformanceLines_NotifyPropertyChanged_Performance_Lines")]
        [AttrHelper.LocalizedDisplayName("PerformanceLines_PerformanceValue2string_Net_Profit")]
        [DefaultValue("Visible; Green; Solid; 1")]
        public LineProperties NetProfit
        {
            get
            {
                return _NetProfit; 
            }

            set
            {
                _NetProfit = value;
                NotifyPropertyChanged();
            }
        }

        [DefaultValue("Visible; Red; Solid; 1")]
        [AttrHelper.LocalizedDisplayName("PerformanceLines_PerformanceValue2string_Buying_Power")]
        [LocalizedCategory("PerformanceLines_NotifyPropertyChanged_Performance_Lines")]
        public LineProperties BuyingPower
        {
            get
            {
                return _BuyingPower; 
            }

            set
            {
                _BuyingPower = value;
                NotifyPropertyChanged();
            }
        }

        [DefaultValue("Visible; Gray; Solid; 1")]
        [AttrHelper.LocalizedDisplayName("PerformanceLines_PerformanceValue2string_Equity")]
        [LocalizedCategory("PerformanceLines_NotifyPropertyChanged_Performance_Lines")]
        public LineProperties Equity
        {
            get
            {
                return _Equity; 
            }

            set
            {
                _Equity = value;
                NotifyPropertyChanged();
            }
        }
        #endregion
        #endregion

        #region Private data
        /// <summary>
        /// Initial styles are black for initial capital, green with width 2 for net profit, red set
        /// not visible for buying power, and gray for equity.
        /// </summary>
        private LineProperties _initialCapital = new LineProperties(Color.Black);
        private LineProperties _NetProfit = new LineProperties(Color.Green) { Width = 2 };
        private LineProperties _BuyingPower = new LineProperties(Color.Red) { Visible = false };
        private LineProperties _Equity = new LineProperties(Color.Gray);

        #endregion

    }
}
