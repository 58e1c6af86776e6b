/*
 * Tests RTProgressCtrl against a FakeManager with two strategies and three runs, whose values
 * cover the positive, flat and negative cases. The grid is taken as the control's first child. It
 * is driven through its protected OnPaint and mouse handlers, and through the context menu's
 * OnOpening, all by reflection. Cell positions come from summing column widths and row heights.
 * Each instance uses a fresh registry key, and column widths persist there under "RTColsSettings".
 * The last test changes the process-wide GlobalSettings and resets it in finally.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using PortfolioCommon.dialogs;
using SimplesNet;
using Xunit;

namespace PortfolioCommon.Tests
{
    // The real-time progress grid: one header row per strategy, one row per live run.
    // Rows: 0 column captions, 1 "S1", 2 AAPL, 3 MSFT, 4 "S2", 5 IBM.
    public class RTProgressCtrlTests : IDisposable
    {
        readonly string m_savedPath = RegistryUtils.RegistryPath;
        readonly FakeManager m_pm = new FakeManager();
        readonly Run m_aapl, m_msft, m_ibm;

        public RTProgressCtrlTests()
        {
            RegistryUtils.RegistryPath = @"Software\AlviZo\PortfolioTests\" + Guid.NewGuid().ToString("N");
            var s1 = AddStrategy("S1", "AAPL", "MSFT");
            m_aapl = s1[0];
            m_msft = s1[1];
            m_ibm = AddStrategy("S2", "IBM")[0];
            // The first two values fill columns 1 and 2, the position and the open P/L, and their
            // signs choose the colours. AAPL is long and positive, MSFT is flat, and IBM is short
            // and negative.
            m_aapl.Set(5, 1234.5, 100, 50);
            m_msft.Set(0, 0, 0, 0);
            m_ibm.Set(-3, -20, 10, 0);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RegistryUtils.RegistryPath, false);
            RegistryUtils.RegistryPath = m_savedPath;
        }

        [Fact]
        public void ShowsTheRunsAndPausesOneFromItsButton()
        {
            using (var ctrl = new RTProgressCtrl(Mode.RT, m_pm))
            {
                var grid = GridOf(ctrl);
                string sign = m_pm.Properties.Currency.ValueSign;
                // The six rows are the caption row, two strategy headers and three runs.
                Assert.Equal(6, grid.RowsCount);
                Assert.Equal("S1", Text(grid, 1, 0));
                // A positive position gets a "+". Money shows two decimals with grouping, and the
                // currency sign comes first even on negatives, as "-20.00" shows.
                Assert.Equal(new[] { "AAPL", "+5", sign + "1,234.50", sign + "100.00" }, Enumerable.Range(0, 4).Select(c => Text(grid, 2, c)));
                Assert.Equal("S2", Text(grid, 4, 0));
                Assert.Equal(new[] { "IBM", "-3", sign + "-20.00" }, Enumerable.Range(0, 3).Select(c => Text(grid, 5, c)));
                Assert.Equal("running", Text(grid, 5, 6));

                // Column 7 holds each row's pause button, so clicking row 2 pauses AAPL alone.
                Click(grid, 2, 7);

                Assert.True(m_aapl.Pause);
                Assert.False(m_msft.Pause || m_ibm.Pause);
            }
        }

        [Fact]
        public void CellColoursFollowTheSignOfTheValue()
        {
            using (var ctrl = new RTProgressCtrl(Mode.RT, m_pm))
            {
                var grid = GridOf(ctrl);
                var settings = GlobalSettings.Instance.RTPerfomance_Grid;
                using (var bmp = new Bitmap(grid.ClientSize.Width, grid.ClientSize.Height))
                using (var g = Graphics.FromImage(bmp))
                {
                    // The grid is painted into a bitmap of its client size. Pixels are then
                    // sampled 2 px inside each cell's top-left corner, clear of the border.
                    Call(grid, "OnPaint", new PaintEventArgs(g, grid.ClientRectangle));
                    Func<string, int> expected = name => DrawingColorHelper.IntToColor(settings[name].Background, AlphaType.Skip).ToArgb();
                    Func<int, int, int> at = (row, col) => bmp.GetPixel(Left(grid, col) + 2, Top(grid, row) + 2).ToArgb();

                    // This guard keeps the positive and negative checks from passing when both
                    // colours are the same.
                    Assert.NotEqual(expected("PositiveOpenPL"), expected("NegativeOpenPL"));
                    Assert.Equal(expected("PositiveOpenPL"), at(2, 2));
                    Assert.Equal(expected("FlatOpenPL"), at(3, 2));
                    Assert.Equal(expected("NegativeOpenPL"), at(5, 2));
                    Assert.Equal(expected("LongPosition"), at(2, 1));
                    Assert.Equal(expected("ShortPosition"), at(5, 1));
                }
            }
        }

        [Fact]
        public void ContextMenuEnablesFollowTheRowsAndTheSelection()
        {
            using (var ctrl = new RTProgressCtrl(Mode.RT, m_pm))
            {
                var grid = GridOf(ctrl);
                var items = Open(grid);
                // Pause All, Resume All, Close All, separator, Select All: nothing selected yet.
                Assert.Equal(5, items.Length);
                // While every run is active, Pause All and Close All are enabled and Resume All is
                // not.
                Assert.Equal(new[] { true, false, true }, items.Take(3).Select(i => i.Enabled));

                // Selecting the MSFT row adds the selected-group items, which brings the menu from
                // 5 to 9 entries.
                Click(grid, 3, 0);
                items = Open(grid);
                // The selected group: Pause, Resume, Close Selected; MSFT runs and is flat.
                Assert.Equal(9, items.Length);
                Assert.Equal(new[] { true, false, false }, items.Skip(4).Take(3).Select(i => i.Enabled));

                items[4].PerformClick();
                Assert.True(m_msft.Pause);
                Assert.False(m_aapl.Pause);
                items = Open(grid);
                // Once one run is paused, both Pause All and Resume All apply. The selected group
                // flips to Resume only.
                Assert.Equal(new[] { true, true }, items.Take(2).Select(i => i.Enabled));
                Assert.Equal(new[] { false, true }, items.Skip(4).Take(2).Select(i => i.Enabled));
            }
        }

        [Fact]
        public void WidthsSavedOnHideAreLoadedByTheNextControlOfTheSameMode()
        {
            using (var first = new RTProgressCtrl(Mode.RT, m_pm))
            {
                GridOf(first).Columns.SetWidth(0, 137);
                // Hiding saves the widths. The key is per mode, so the next RT control loads 137
                // while the AT control keeps its own width.
                first.Visible = false;
            }
            using (var rt = new RTProgressCtrl(Mode.RT, m_pm))
            using (var at = new RTProgressCtrl(Mode.AT, m_pm))
            {
                Assert.Equal(137, GridOf(rt).Columns.GetWidth(0));
                Assert.NotEqual(137, GridOf(at).Columns.GetWidth(0));
            }
            var saved = RegistryUtils.LoadParam("RTColsSettings", (ColSettings)null).Cols;
            // The first column is stored as not fixed and the last as fixed.
            Assert.Equal(new[] { false, true }, new[] { saved[0].IsFixed, saved[saved.Count - 1].IsFixed });
        }

        [Fact]
        public void WidthsAreKeptWhenNoneAreStoredAtShowAndDisposeStopsTheRedraw()
        {
            using (var form = new Form())
            {
                var ctrl = new RTProgressCtrl(Mode.RT, m_pm) { Dock = DockStyle.Fill };
                form.Controls.Add(ctrl);   // hidden there: its widths are saved
                // The key is wiped after the save made while hidden, so at Show nothing is stored
                // and the current widths must stay.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryUtils.RegistryPath, false);
                form.Show();
                form.Width += 40;
                ctrl.Visible = false;
                Assert.NotNull(RegistryUtils.LoadParam("RTColsSettings", (ColSettings)null));

                // The private timer is read by reflection, because Dispose must leave it stopped.
                var timer = (Timer)typeof(RTProgressCtrl).GetField("m_redraw_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ctrl);
                ctrl.Dispose();
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void GridSettingsChangeTheGridOnApplyRevertAndAreSavedForTheNextStart()
        {
            var settings = GlobalSettings.Instance;
            var grid = settings.RTPerfomance_Grid;
            // The originals are kept so the later asserts can check what Revert restores.
            int size = grid.FontSizeData, saved = grid["LongPosition"].Background;
            try
            {
                using (var ctrl = new RTProgressCtrl(Mode.RT, m_pm))
                {
                    grid.FontSizeData = size + 5;
                    settings.Apply();
                    // Apply pushes the new data font size into a grid that is already open.
                    Assert.Equal(size + 5, ((GridControls)GridOf(ctrl)).FontData.SizeInPoints);
                }
                grid["LongPosition"].Background = Color.Gold.ToArgb();
                // Revert(true) returns both the applied font size and the unapplied colour to
                // their saved values.
                settings.Revert(true);
                Assert.Equal(new[] { size, saved }, new[] { grid.FontSizeData, grid["LongPosition"].Background });

                grid["LongPosition"].Background = Color.Gold.ToArgb();
                settings.ApplyAndSave();
                // A separate settings object reads the same registry path. Its Blue default loses
                // to the saved Gold, which shows that stored values override the defaults passed
                // to AddColumnSettings.
                var next = new SimplesNet.GridUISettings.GridSettingsRegistry(GlobalSettings.RegistryPath, "RTPerfomance", "Arial", 8, false, "Arial", 8, false);
                next.AddColumnSettings("LongPosition", Color.Blue, Color.Black);
                Assert.Equal(Color.Gold.ToArgb(), next["LongPosition"].Background);
            }
            finally
            {
                // The GlobalSettings path is separate from the per-test key, so it is deleted
                // here, and InitToDefault resets the shared in-memory object.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + GlobalSettings.RegistryPath, false);
                grid.InitToDefault(false, true);
            }
        }

        Run[] AddStrategy(string name, params string[] instruments)
        {
            return m_pm.AddStrategy(name, instruments).ToArray();
        }

        static SourceGrid.Grid GridOf(RTProgressCtrl ctrl)
        {
            return (SourceGrid.Grid)ctrl.Controls[0];
        }

        static string Text(SourceGrid.Grid grid, int row, int col)
        {
            return grid[row, col].Value.ToString();
        }

        static int Left(SourceGrid.Grid grid, int col)
        {
            // This is the sum of the widths of the earlier columns; for example, column 2 starts
            // at width(0) + width(1). Nothing is scrolled.
            return Enumerable.Range(0, col).Sum(c => grid.Columns.GetWidth(c));
        }

        static int Top(SourceGrid.Grid grid, int row)
        {
            return Enumerable.Range(0, row).Sum(r => grid.Rows[r].Height);
        }

        static void Call(object target, string method, EventArgs args)
        {
            // The handlers are protected, so they can only be reached by reflection.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { args });
        }

        // A left click in the middle of the cell, as the mouse gives it; every row fits unscrolled.
        static void Click(SourceGrid.Grid grid, int row, int col)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, Left(grid, col) + grid.Columns.GetWidth(col) / 2,
                Top(grid, row) + grid.Rows[row].Height / 2, 0);
            Call(grid, "OnMouseDown", args);
            // Both a down and an up event are sent, so the grid sees a complete click.
            Call(grid, "OnMouseUp", args);
        }

        static ToolStripItem[] Open(SourceGrid.Grid grid)
        {
            // Raising Opening lets the menu set its items for the current state before they are
            // read.
            Call(grid.ContextMenuStrip, "OnOpening", new CancelEventArgs());
            return grid.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
        }
    }
}
