using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PortfolioCommon.dialogs.controls;
using Xunit;
using ZedGraph;
using PV = PortfolioCommon.dialogs.controls.PerformanceLines.PerformanceValue;

namespace PortfolioCommon.Tests
{
    public class GraphPanelTests
    {
        static readonly DateTime T0 = new DateTime(2024, 1, 2, 9, 30, 0);

        static FakeManager Manager(double initial, params double[][] bars)
        {
            var pm = new FakeManager();
            pm.Properties.InitialCapital = initial;
            pm.AddStrategy("S", "MSFT");
            foreach (var b in bars)
                pm.Raw.Add(T0.AddHours(pm.Raw.Bars.Count), b[0], b[1], b[2]);
            return pm;
        }

        static GraphPane Pane(GraphPanel panel)
        {
            var zg = typeof(GraphPanel).GetField("zg1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            return ((ZedGraphControl)zg).GraphPane;
        }

        static IPointList Curve(GraphPane pane, PV value)
        {
            return pane.CurveList[PerformanceLines.PerformanceValue2string(value) + "($)"].Points;
        }

        static void Mouse(GraphPanel panel, string handler, int x, int y, int delta)
        {
            var zg = (Control)typeof(GraphPanel).GetField("zg1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(zg, new object[] { new MouseEventArgs(MouseButtons.Left, 2, x, y, delta) });
        }

        static GraphPanel Started(Form form, FakeManager pm)
        {
            var panel = new GraphPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            form.Show();
            panel.StartRT(pm, new PerformanceLines(), "$");
            return panel;
        }

        [Fact]
        public void StartRTDrawsSumsFitsYAndTimerAddsNewBars()
        {
            var pm = Manager(10000, new[] { 0, 10, 500.0 }, new[] { 100, -20, 400.0 }, new[] { 50, 40, 600.0 }, new[] { 300, 0, 300.0 });
            using (var form = new Form { Width = 600, Height = 400 })
            {
                var panel = Started(form, pm);
                var pane = Pane(panel);

                Assert.Equal(new[] { 10000.0, 10000, 10000, 10000 }, Enumerable.Range(0, 4).Select(i => Curve(pane, PV.InitialCapital)[i].Y));
                Assert.Equal(new[] { 10000.0, 10100, 10050, 10300 }, Enumerable.Range(0, 4).Select(i => Curve(pane, PV.NetProfit)[i].Y));
                Assert.Equal(new[] { 10010.0, 10080, 10090, 10300 }, Enumerable.Range(0, 4).Select(i => Curve(pane, PV.Equity)[i].Y));
                Assert.Equal(new[] { 9510.0, 9680, 9490, 10000 }, Enumerable.Range(0, 4).Select(i => Curve(pane, PV.BuyingPower)[i].Y));
                Assert.Equal(T0.AddHours(3).ToOADate(), Curve(pane, PV.Equity)[3].X);
                Assert.False(pane.CurveList[PerformanceLines.PerformanceValue2string(PV.BuyingPower) + "($)"].IsVisible);
                // X shows indices 1..3; Y spans the visible lines there (10000..10300) plus 5% each side.
                Assert.Equal(1, pane.XAxis.Scale.Min);
                Assert.Equal(9985, pane.YAxis.Scale.Min, 6);
                Assert.Equal(10315, pane.YAxis.Scale.Max, 6);

                pm.Raw.Add(T0.AddHours(4), 250, 30, 200);
                pm.ATRTImpl.UpdateImpl();
                Assert.True(Pump.Until(() => Curve(pane, PV.Equity).Count == 5, 3000));
                Assert.Equal(10250, Curve(pane, PV.NetProfit)[4].Y);
                Assert.Equal(10280, Curve(pane, PV.Equity)[4].Y);
                Assert.Equal(10080, Curve(pane, PV.BuyingPower)[4].Y);

                panel.StopRT();
                Assert.Equal(0, pane.CurveList.Count);
                panel.StartRT(pm, new PerformanceLines(), "$");
                Assert.Equal(4, pane.CurveList.Count);
                Assert.Equal(5, Curve(pane, PV.NetProfit).Count);
                panel.StopRT();
            }
        }

        [Fact]
        public void WheelZoomRefitsYToVisibleBarsAndDoubleClickShowsAllAgain()
        {
            // Net profit and equity rise by 100 a bar from 10000; the flat initial capital is the low.
            var pm = Manager(10000, Enumerable.Range(0, 40).Select(i => new[] { 100.0 * i, 0, 0 }).ToArray());
            using (var form = new Form { Width = 600, Height = 400 })
            {
                var panel = Started(form, pm);
                Pump.Messages();
                var x = Pane(panel).XAxis.Scale;
                var y = Pane(panel).YAxis.Scale;
                Assert.Equal(new[] { 1, 48.5 }, new[] { x.Min, x.Max });

                Mouse(panel, "OnMouseWheel", 300, 150, 360);

                Assert.True(x.Max - x.Min < 47.5 * 0.8);
                double top = 10000 + 100 * Math.Min(39, (int)x.Max);
                Assert.Equal(10000 - (top - 10000) * 0.05, y.Min, 6);
                Assert.Equal(top + (top - 10000) * 0.05, y.Max, 6);

                Mouse(panel, "OnMouseDoubleClick", 300, 150, 0);

                Assert.Equal(new[] { 1, 48.5 }, new[] { x.Min, x.Max });
                Assert.Equal(13900 + 195, y.Max, 6);
                panel.StopRT();
            }
        }

        [Fact]
        public void ManyBarsShowTheLast500Positions()
        {
            var pm = Manager(10000, Enumerable.Range(0, 600).Select(i => new[] { 10.0 * i, 0, 0 }).ToArray());
            using (var form = new Form { Width = 600, Height = 400 })
            {
                var panel = Started(form, pm);
                var x = Pane(panel).XAxis.Scale;

                Assert.Equal(new[] { x.MaxLimit - 500, x.MaxLimit }, new[] { x.Min, x.Max });
                panel.StopRT();
            }
        }

        [Fact]
        public void ContainerStartedBeforeAnyBarTakesTheFirstBarsLater()
        {
            var pm = Manager(1000);
            var container = new LinesContainer();
            container.Initialize(pm, new PerformanceLines());
            Assert.Equal(0, container.MinTime);

            pm.Raw.Add(T0, 10, 0, 0);
            Assert.True(container.UpdateLines());
            Assert.Equal(T0.ToOADate(), container.MaxTime);
        }

        static LinesContainer Container(FakeManager pm, PerformanceLines style)
        {
            var container = new LinesContainer();
            container.Initialize(pm, style);
            Assert.True(container.UpdateLines());
            return container;
        }

        [Fact]
        public void MinMaxCoversVisibleLinesInsideTheClampedWindow()
        {
            // Net profit 700 1050 980 1080 1200, equity 700 1050 970 1085 1200, buying power 500 lower.
            var pm = Manager(1000, new[] { -300, 0, 500.0 }, new[] { 50, 0, 500.0 }, new[] { -20, -10, 500.0 },
                new[] { 80, 5, 500.0 }, new[] { 200, 0, 500.0 });
            var style = new PerformanceLines();
            var container = Container(pm, style);
            double min, max;

            container.OnRescleIndexes(2, 3);
            container.UpdateViewPortion();
            container.CalcMinMax(out min, out max);
            Assert.Equal(new[] { 970.0, 1085 }, new[] { min, max });

            style.BuyingPower = new LineProperties { Visible = true };
            container.CalcMinMax(out min, out max);
            Assert.Equal(new[] { 470.0, 1085 }, new[] { min, max });

            container.OnRescleIndexes(-3, 10);
            container.UpdateViewPortion();
            container.CalcMinMax(out min, out max);
            Assert.Equal(new[] { 200.0, 1200 }, new[] { min, max });
        }

        [Fact]
        public void UpdateLinesRewritesRebuiltBarsAndAppendsNewOnes()
        {
            var pm = Manager(1000, new[] { 0, 0, 0.0 }, new[] { 10, 0, 0.0 }, new[] { 20, 0, 0.0 });
            var container = Container(pm, new PerformanceLines());
            var net = container.AllLines[PV.NetProfit];

            Assert.False(container.UpdateLines());
            pm.Raw.Next = 1;
            Assert.False(container.UpdateLines());

            var bar = pm.Raw.Bars[1];
            bar.ClosedEquity = 15;
            pm.Raw.Bars[1] = bar;
            pm.Raw.Add(T0.AddHours(3), 30, 0, 0);
            pm.Raw.Next = 1;
            Assert.True(container.UpdateLines());
            Assert.Equal(new[] { 1000.0, 1015, 1020, 1030 }, Enumerable.Range(0, net.Count).Select(i => net[i].Y));
            Assert.Equal(4, container.TimeLine.Count);
        }
    }
}
