/*
 * Exercises the library's WinForms helpers: the check combo box's selection and drawing, the save
 * dialog's extension handling and overwrite prompt, the modal dialog shower and the DPI image
 * cache. Each test builds its own form or dialog, and the one file written is deleted afterwards.
 * Behavior held in protected or private members is reached through a subclass or through
 * reflection. WinForms timers on the test thread answer or close modal windows while a call blocks
 * in them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PortfolioCommon.dialogs;
using PortfolioCommon.dialogs.controls;
using PortfolioCommon.Properties;
using SimplesNet;
using Xunit;

namespace PortfolioCommon.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Exposes the protected OnDrawItem, painting item index onto any Graphics in a fixed 120
        /// by 20 rectangle with no state flags.
        /// </summary>
        class DrawnCombo : CheckComboBox
        {
            public void Draw(Graphics g, int index) { OnDrawItem(new DrawItemEventArgs(g, Font, new Rectangle(0, 0, 120, 20), index, DrawItemState.None)); }
        }

        /// <summary>
        /// Adds the items, puts the combo on the form and shows the form, so the controls' windows
        /// exist before a test selects or draws.
        /// </summary>
        static DrawnCombo ShownCombo(Form form, params object[] items)
        {
            var combo = new DrawnCombo();
            combo.Items.AddRange(items);
            form.Controls.Add(combo);
            form.Show();
            return combo;
        }

        [Fact]
        public void SelectingCheckItemFlipsItAndRaisesCheckStateChanged()
        {
            using (var form = new Form())
            {
                var item = new CheckComboBoxItem("Alpha", false);
                var combo = ShownCombo(form, item);
                var senders = new List<object>();
                combo.CheckStateChanged += (s, e) => senders.Add(s);

                combo.SelectedIndex = 0;

                Assert.True(item.CheckState);
                // The event's sender is the item whose state changed, not the combo.
                Assert.Equal(new object[] { item }, senders);

                // The list opened again and the same entry picked: it unchecks.
                combo.DroppedDown = true;
                combo.SelectedIndex = 0;
                Assert.False(item.CheckState);
            }
        }

        /// <summary>
        /// A plain string in the list has no check state: selecting it must neither raise
        /// CheckStateChanged nor touch the checked item.
        /// </summary>
        [Fact]
        public void SelectingForeignItemChangesNothing()
        {
            using (var form = new Form())
            {
                var item = new CheckComboBoxItem("Alpha", false);
                var combo = ShownCombo(form, item, "foreign");
                int raised = 0;
                combo.CheckStateChanged += (s, e) => raised++;

                combo.SelectedIndex = 1;

                Assert.False(item.CheckState);
                Assert.Equal(0, raised);
            }
        }

        [Fact]
        public void CheckItemDrawsBoxThenText()
        {
            using (var form = new Form())
            using (var bmp = new Bitmap(120, 20))
            using (var g = Graphics.FromImage(bmp))
            {
                var combo = ShownCombo(form, new CheckComboBoxItem("Alpha", true));
                g.Clear(Color.Red);

                combo.Draw(g, 0);

                // Counts pixels of color c over columns from to to-1 and all 20 rows; count(0, 13,
                // White) below 260 means at least one of the 13 by 20 box pixels is not white, and
                // no red left means the whole rectangle was painted.
                Func<int, int, Color, int> count = (from, to, c) => Enumerable.Range(from, to - from)
                    .Sum(x => Enumerable.Range(0, 20).Count(y => bmp.GetPixel(x, y).ToArgb() == c.ToArgb()));
                Assert.Equal(0, count(0, 120, Color.Red));
                Assert.True(count(0, 13, Color.White) < 13 * 20, "check box");
                Assert.True(count(14, 120, Color.White) < 106 * 20, "text");
            }
        }

        /// <summary>
        /// Paths in the temp folder with a fixed prefix.
        /// </summary>
        static string TempName(string name)
        {
            return Path.Combine(Path.GetTempPath(), "SaveAsExTest_" + name);
        }

        [Fact]
        public void SaveAsAppendsExtensionForNamedFilter()
        {
            // With filter 2 tied to ".csv", choosing that filter appends the extension: "report"
            // becomes "report.csv".
            var dlg = new SaveAsEx(2, ".csv") { Filter = "Text|*.txt|CSV|*.csv", FileName = TempName("report") };
            dlg.FilterIndex = 2;
            Assert.Equal(TempName("report.csv"), dlg.FileName);
        }

        [Fact]
        public void SaveAsLeavesNameOtherwise()
        {
            var dlg = new SaveAsEx(2, ".csv") { Filter = "Text|*.txt|CSV|*.csv", FileName = TempName("report") };
            // Another filter leaves the name as typed, and a name that already ends in the
            // extension gets no second one.
            dlg.FilterIndex = 1;
            Assert.Equal(TempName("report"), dlg.FileName);
            dlg.FilterIndex = 2;
            dlg.FileName = TempName("report.csv");
            Assert.Equal(TempName("report.csv"), dlg.FileName);
        }

        [Fact]
        public void SaveAsOverExistingFileAnsweredNoKeepsDialogOpen()
        {
            string existing = TempName("exists.csv");
            File.WriteAllText(existing, "x");
            var dlg = new SaveAsEx(".csv") { Filter = "CSV|*.csv", FileName = TempName("exists") };
            var fileDlg = (FileDialog)typeof(SaveAsEx).GetField("m_save_file_dialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
            bool asked = false;
            // A WinForms timer ticks on this thread, so it can find and answer the overwrite
            // prompt while OnFileOk blocks showing it; it stops once the box titled with the
            // product name appears.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == ProductPathInfo.ProductPathInfo.ProductName);
                if (box == null)
                    return;
                timer.Stop();
                asked = true;
                box.DialogResult = DialogResult.No;
            };
            // OnFileOk sets Cancel to keep the dialog open; the test expects that after the No
            // answer.
            var ok = new CancelEventArgs();
            try
            {
                timer.Start();
                // What the dialog does when the user presses Save.
                typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fileDlg, new object[] { ok });
            }
            finally
            {
                // Runs even if the call throws, so the timer stops and the file written above is
                // removed.
                timer.Dispose();
                File.Delete(existing);
            }
            Assert.True(ok.Cancel);
            Assert.True(asked); // about the name with its extension: only that one exists
        }

        /// <summary>
        /// Shows a modal form over the owner it is given, records that owner and, 200 ms later,
        /// whether it was visible, then closes the form; ClosedInner is set only once ShowDialog
        /// returns.
        /// </summary>
        class Shower : IModalDlgActivator
        {
            public IWin32Window Owner;
            public bool OwnerVisible, ClosedInner;

            public void ShowModal(IWin32Window owner)
            {
                Owner = owner;
                using (var dlg = new Form())
                using (var timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) => { timer.Stop(); OwnerVisible = ((Form)owner).Visible; dlg.Close(); };
                    timer.Start();
                    dlg.ShowDialog(owner);
                    ClosedInner = true;
                }
            }
        }

        [Fact]
        public void ModalShowBlocksWhileActivatorDialogIsShownOverWrapper()
        {
            var act = new Shower();

            // Expected to return only after the activator's dialog closed, having passed an
            // UnmanagedModalDlgWrap as owner that was visible while the dialog was up and is
            // hidden afterwards.
            ModalDlgShower.Show(act);

            Assert.True(act.ClosedInner);
            Assert.True(act.OwnerVisible);
            Assert.IsType<UnmanagedModalDlgWrap>(act.Owner);
            Assert.False(((Form)act.Owner).Visible);
        }

        [Fact]
        public void DpiImageIsFreshCopyEachCall()
        {
            // Each read of Pause is expected to be a separate Bitmap, so disposing one copy leaves
            // the next read usable.
            Assert.NotNull(Resources.Pause100);
            Bitmap first = ResourceImagesManager.Pause;
            Bitmap second = ResourceImagesManager.Pause;
            Assert.NotSame(first, second);
            first.Dispose();
            Assert.Equal(Resources.Pause100.Size, second.Size);
            Assert.Equal(second.Size, ResourceImagesManager.Pause.Size);
        }

        [Fact]
        public void DpiWithoutImageFallsBackTo100()
        {
            var asked = new List<DisplaySetting.DPI>();
            var cache = new Dictionary<DisplaySetting.DPI, Bitmap>();
            var image = new Bitmap(3, 3);
            // No image for the screen's DPI: only the second lookup, the fallback, finds one.
            Func<DisplaySetting.DPI, Bitmap> load = dpi => { asked.Add(dpi); return asked.Count == 1 ? null : image; };

            var got = (Bitmap)typeof(ResourceImagesManager).GetMethod("GetCachedImage", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { cache, load });

            // First the screen's DPI, then 96: with DpiX 120 the loader is asked for 120, gets
            // null, then is asked for 96.
            Assert.Equal(new[] { DisplaySetting.DpiX, 96 }, asked.Select(d => (int)d));
            // Only the DPI that produced an image is cached, and the caller gets a copy of the
            // same size rather than the cached Bitmap.
            Assert.Equal(new[] { 96 }, cache.Keys.Select(d => (int)d));
            Assert.NotSame(image, got);
            Assert.Equal(image.Size, got.Size);
        }
    }
}
