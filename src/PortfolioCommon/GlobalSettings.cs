/*
 * Provides one lazily created, process-wide set of appearance settings for two grids, a real-time
 * performance grid and a real-time auto-trading grid, both stored under RegistryPath. The
 * constructor reads each color from a resource string, passing a hex literal with it, and gives
 * both grids the same sixteen columns and default font. Apply, Revert and ApplyAndSave act on both
 * grids by iterating Settings, always in that order.
 */
using System.Collections.Generic;
using System.Drawing;

using SimplesNet;
using SimplesNet.GridUISettings;

namespace PortfolioCommon {
    public class GlobalSettings : Notify {

        #region Singleton
        static GlobalSettings _instance = null;
        static object _syncInstance = new object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static GlobalSettings Instance {
            get {
                if (_instance == null) {
                    lock (_syncInstance) {
                        if (_instance == null) {
                            _instance = new GlobalSettings();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Read only when the instance is built, so changing it after the first Instance call does
        /// not move the existing registries.
        /// </summary>
        public static string RegistryPath = @"AlviZo\GridsUISettings";

        public GridSettingsRegistry RTPerfomance_Grid { get; private set; }
        public GridSettingsRegistry RTAutoTrading_Grid { get; private set; }

        /// <summary>
        /// Returns a fresh array on each call, performance grid first; a new grid must be added
        /// here too, or the bulk methods below will skip it.
        /// </summary>
        public IEnumerable<GridSettingsRegistry> Settings {
            get {
                return new[] {
                    RTPerfomance_Grid
                    , RTAutoTrading_Grid
                };
            }
        }

        GlobalSettings() {
            // Default grid colors, used by the Instrument and CustomText columns.
            var dgBackColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridBackground, "#FFFFFF");
            var dgForeColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridForeground, "#000000");

            // Each state pair is shared by several columns: the flat colors serve the flat
            // position, open P/L, net profit, risk capital and equity columns, and the positive
            // and negative pairs serve their own columns the same way.
            var flatBgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridFlatBackground, "#FFFFFF");
            var flatFgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridFlatForeground, "#000000");
            var longBgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridLongBackground, "#1E90FF");
            var longFgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridLongForeground, "#000000");
            var negBgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridNegativeBackground, "#EF4341");
            var negFgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridNegativeForeground, "#000000");
            var posBgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridPositiveBackground, "#3C9E3C");
            var posFgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridPositiveForeground, "#000000");
            var shortBgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridShortBackground, "#FF0000");
            var shortFgColor = DrawingColorHelper.StrHexToColor(PowerLanguage.ResourcesPublic.DefaultGridShortForeground, "#000000");

            // The same font triple is passed twice. The size is cast to int, which drops the
            // fraction: 8.25 points becomes 8.
            RTPerfomance_Grid = new GridSettingsRegistry(RegistryPath, "RTPerfomance"
                , SystemFonts.DefaultFont.Name
                , (int)SystemFonts.DefaultFont.Size
                , SystemFonts.DefaultFont.Style.HasFlag(FontStyle.Bold)
                , SystemFonts.DefaultFont.Name
                , (int)SystemFonts.DefaultFont.Size
                , SystemFonts.DefaultFont.Style.HasFlag(FontStyle.Bold)
                );
            // These column names and their order match the auto-trading grid below; editing one
            // list without the other makes the two grids differ.
            RTPerfomance_Grid.AddColumnSettings("Instrument", dgBackColor, dgForeColor);
            RTPerfomance_Grid.AddColumnSettings("FlatPosition", flatBgColor, flatFgColor);
            RTPerfomance_Grid.AddColumnSettings("LongPosition", longBgColor, longFgColor);
            RTPerfomance_Grid.AddColumnSettings("ShortPosition", shortBgColor, shortFgColor);
            RTPerfomance_Grid.AddColumnSettings("FlatOpenPL", flatBgColor, flatFgColor);
            RTPerfomance_Grid.AddColumnSettings("PositiveOpenPL", posBgColor, posFgColor);
            RTPerfomance_Grid.AddColumnSettings("NegativeOpenPL", negBgColor, negFgColor);
            RTPerfomance_Grid.AddColumnSettings("FlatNetProfit", flatBgColor, flatFgColor);
            RTPerfomance_Grid.AddColumnSettings("PositiveNetProfit", posBgColor, posFgColor);
            RTPerfomance_Grid.AddColumnSettings("NegativeNetProfit", negBgColor, negFgColor);
            RTPerfomance_Grid.AddColumnSettings("FlatRiskCapital", flatBgColor, flatFgColor);
            RTPerfomance_Grid.AddColumnSettings("PositiveRiskCapital", posBgColor, posFgColor);
            RTPerfomance_Grid.AddColumnSettings("FlatEquity", flatBgColor, flatFgColor);
            RTPerfomance_Grid.AddColumnSettings("PositiveEquity", posBgColor, posFgColor);
            RTPerfomance_Grid.AddColumnSettings("NegativeEquity", negBgColor, negFgColor);
            RTPerfomance_Grid.AddColumnSettings("CustomText", dgBackColor, dgForeColor);

            RTAutoTrading_Grid = new GridSettingsRegistry(RegistryPath, "RTAutoTrading"
                , SystemFonts.DefaultFont.Name
                , (int)SystemFonts.DefaultFont.Size
                , SystemFonts.DefaultFont.Style.HasFlag(FontStyle.Bold)
                , SystemFonts.DefaultFont.Name
                , (int)SystemFonts.DefaultFont.Size
                , SystemFonts.DefaultFont.Style.HasFlag(FontStyle.Bold)
                );
            RTAutoTrading_Grid.AddColumnSettings("Instrument", dgBackColor, dgForeColor);
            RTAutoTrading_Grid.AddColumnSettings("FlatPosition", flatBgColor, flatFgColor);
            RTAutoTrading_Grid.AddColumnSettings("LongPosition", longBgColor, longFgColor);
            RTAutoTrading_Grid.AddColumnSettings("ShortPosition", shortBgColor, shortFgColor);
            RTAutoTrading_Grid.AddColumnSettings("FlatOpenPL", flatBgColor, flatFgColor);
            RTAutoTrading_Grid.AddColumnSettings("PositiveOpenPL", posBgColor, posFgColor);
            RTAutoTrading_Grid.AddColumnSettings("NegativeOpenPL", negBgColor, negFgColor);
            RTAutoTrading_Grid.AddColumnSettings("FlatNetProfit", flatBgColor, flatFgColor);
            RTAutoTrading_Grid.AddColumnSettings("PositiveNetProfit", posBgColor, posFgColor);
            RTAutoTrading_Grid.AddColumnSettings("NegativeNetProfit", negBgColor, negFgColor);
            RTAutoTrading_Grid.AddColumnSettings("FlatRiskCapital", flatBgColor, flatFgColor);
            RTAutoTrading_Grid.AddColumnSettings("PositiveRiskCapital", posBgColor, posFgColor);
            RTAutoTrading_Grid.AddColumnSettings("FlatEquity", flatBgColor, flatFgColor);
            RTAutoTrading_Grid.AddColumnSettings("PositiveEquity", posBgColor, posFgColor);
            RTAutoTrading_Grid.AddColumnSettings("NegativeEquity", negBgColor, negFgColor);
            RTAutoTrading_Grid.AddColumnSettings("CustomText", dgBackColor, dgForeColor);
        }

        /// <summary>
        /// Resets both grids to defaults, forwarding isOnFireChange to each.
        /// </summary>
        void InitToDefault(bool isOnFireChange) {
            foreach (var setting in Settings) {
                setting.InitToDefault(isOnFireChange, true);
            }
        }


        /// <summary>
        /// Calls Apply on each grid in Settings order.
        /// </summary>
        public void Apply() {
            foreach (var setting in Settings) {
                setting.Apply(true);
            }
        }

        /// <summary>
        /// Forwards isOnFireChange to each grid's Revert.
        /// </summary>
        public void Revert(bool isOnFireChange) {
            foreach (var setting in Settings) {
                setting.Revert(isOnFireChange, true);
            }
        }

        /// <summary>
        /// Each grid applies and saves in turn; if one throws, the grids after it are not
        /// processed.
        /// </summary>
        public void ApplyAndSave() {
            foreach (var setting in Settings) {
                setting.ApplyAndSave(true);
            }
        }

        public void Dispose() {
        }
    }
}
