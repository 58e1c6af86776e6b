using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PortfolioCommon.dialogs.controls;
using PortfolioCommon.Properties;
using Xunit;

namespace PortfolioCommon.Tests
{
    public class LinePropertiesTests
    {
        static readonly LinePropertiesConverter Conv = new LinePropertiesConverter();
        static string Text(LineProperties lp) { return Conv.ConvertToString(null, new CultureInfo("de-DE"), lp); }

        [Fact]
        public void EditingLineWidthInGridReplacesLineAndRaisesLineStyleChanged()
        {
            using (var form = new Form())
            {
                var ctl = new GraphPropertiesControl();
                form.Controls.Add(ctl);
                form.Show();
                ctl.ExpandAllGridItems();
                var grid = (PropertyGrid)ctl.Controls[0].Controls[0];
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null)
                    root = root.Parent;
                GridItem category = root.GridItems[0];
                Assert.Equal(Resources.PerformanceLines_NotifyPropertyChanged_Performance_Lines, category.Label);
                Assert.Equal(new[] { "Buying Power", "Equity", "Initial Capital", "Net Profit" },
                    category.GridItems.Cast<GridItem>().Select(g => g.Label).OrderBy(s => s));
                GridItem width = category.GridItems["Initial Capital"].GridItems[Resources.LineProperties_Width];
                LineProperties old = ctl.PerformanceLines.InitialCapital;
                int raised = 0;
                ctl.LineStyleChanged += (s, e) => raised++;

                grid.SelectedGridItem = width;
                // What the grid does with the value typed into the selected row.
                var args = new object[] { 3, null };
                Assert.True((bool)width.GetType().GetMethod("SetValue").Invoke(width, args), (string)args[1]);

                Assert.Equal(1, raised);
                Assert.NotSame(old, ctl.PerformanceLines.InitialCapital);
                Assert.Equal("Visible; Black; Solid; 3", Text(ctl.PerformanceLines.InitialCapital));
            }
        }

        [Fact]
        public void LineTextConvertsBothWaysAndWrongTokenCountIsRefused()
        {
            var de = new CultureInfo("de-DE");
            Assert.Equal("Hidden; Red; Dash; 4", Text((LineProperties)Conv.ConvertFrom(null, de, "Hidden; Red; Dash; 4")));
            Assert.Throws<ArgumentException>(() => Conv.ConvertFrom(null, de, "Visible; Black; Solid"));
        }

        [Fact]
        public void DesignerGetsInstanceDescriptorOfSameLine()
        {
            var lp = new LineProperties(Color.Blue, false, LineProperties.LineStyle.DashDot, 5);
            var desc = (InstanceDescriptor)Conv.ConvertTo(lp, typeof(InstanceDescriptor));
            Assert.Equal(Text(lp), Text((LineProperties)desc.Invoke()));
        }

        [Fact]
        public void GridShowsLinePartsInOrderVisibleColorStyleWidth()
        {
            var props = Conv.GetProperties(null, new LineProperties(), new Attribute[] { BrowsableAttribute.Yes });
            Assert.Equal(new[] { "Visible", "Color", "Style", "Width" }, props.Cast<PropertyDescriptor>().Select(p => p.Name));
        }
    }
}
