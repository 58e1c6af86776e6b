using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PMAdapterInterface.commands;
using PMAdapterInterface.portfolio;
using Xunit;

namespace PortfolioCommon.Tests
{
    public class PortfolioATTests : IDisposable
    {
        readonly FakeManager m_pm = new FakeManager();

        public void Dispose()
        {
            m_pm.ATRTImpl.Dispose();
            m_pm.Dispose();
        }

        // 9. The real-time / auto-trading model

        [Fact]
        public void ChangedRunsReachTheirGroupLater()
        {
            var s1 = m_pm.AddStrategy("S1", "AAPL", "MSFT");
            m_pm.AddStrategy("S2", "IBM");
            var atrt = m_pm.ATRT;
            var got = new List<string>();
            foreach (var group in atrt)
                group.Strategies.Changed += (items, indexes) =>
                    got.Add(group.Name + ":" + string.Join(",", items.Select(r => r.Instrument)) + ":" + string.Join(",", indexes));

            s1[1].Set(1, 2, 3, 4);
            m_pm.ATRTImpl.Update();
            Assert.Empty(got);
            Pump.Messages();

            Assert.Equal(new[] { "S1:MSFT:1", "S2::" }, got);
            Assert.Equal(new[] { 2, 1 }, atrt.Select(g => g.Strategies.Count));
        }

        [Fact]
        public void OnlyAdjacentRunsOfOneStrategyShareAGroup()
        {
            var s1 = m_pm.AddStrategy("S1", "AAPL");
            m_pm.AddStrategy("S2", "IBM");
            m_pm.ATRTImpl.AddRTStrategy(new Run(s1[0].PortfolioStrategy, 1, "MSFT"));

            Assert.Equal(new[] { "S1", "S2", "S1" }, m_pm.ATRT.Select(g => g.Name));
        }

        [Fact]
        public void BarPerformanceLoadsNewBarsAndReloadsFromARestart()
        {
            var bars = m_pm.ATRT.BarPerformance;
            var day = new DateTime(2024, 1, 1);
            for (int i = 0; i < 3; i++)
                m_pm.Raw.Add(day.AddDays(i), i, 0, 0);
            Assert.Equal(0, bars.Update());
            m_pm.Raw.Add(day.AddDays(3), 3, 0, 0);
            Assert.Equal(3, bars.Update());
            Assert.Equal(4, bars.Update());   // nothing new: nothing changed before the end

            m_pm.Raw.Bars[1] = new PortfolioBarPerformance { ClosedEquity = 10 };
            m_pm.Raw.Next = 1;
            Assert.Equal(1, bars.Update());

            Assert.Equal(new[] { 0.0, 10, 2, 3 }, bars.Select(b => b.ClosedEquity));
        }

        [Fact]
        public void ClearAndDisposeEmptyAndDisposeTheGroupsOnce()
        {
            var runs = m_pm.AddStrategy("S1", "AAPL", "MSFT").Concat(m_pm.AddStrategy("S2", "IBM")).ToList();
            m_pm.Raw.Add(DateTime.Today, 1, 0, 0);
            m_pm.ATRT.BarPerformance.Update();
            var removed = new List<int>();
            m_pm.ATRTImpl.Removed += items => removed.Add(items.Length);

            m_pm.ATRTImpl.Clear();
            m_pm.ATRTImpl.Dispose();
            m_pm.ATRTImpl.Dispose();

            Assert.Equal(new[] { 2 }, removed);
            Assert.Equal(new[] { 1, 1, 1 }, runs.Select(r => r.Disposed));
            Assert.Equal(0, m_pm.ATRT.Count + m_pm.ATRT.BarPerformance.Count);
        }

        class SlowRun : Run
        {
            public Action During = () => { };
            public SlowRun(IPortfolioStrategy strat) : base(strat, 0, "AAPL") { }
            public override bool Update() { During(); return base.Update(); }
        }

        [Fact]
        public void RunAddedFromAnotherThreadWaitsForTheQueuedUpdate()
        {
            var entered = new ManualResetEventSlim();
            var added = new ManualResetEventSlim();
            var slow = new SlowRun(new FakeStrategy("S1")) { During = () => { entered.Set(); added.Wait(500); } };
            m_pm.ATRTImpl.AddRTStrategy(slow);
            var host = new Thread(() =>
            {
                entered.Wait();
                m_pm.ATRTImpl.AddRTStrategy(new Run(new FakeStrategy("S2"), 0, "IBM"));
                added.Set();
            });
            host.Start();

            m_pm.ATRTImpl.UpdateImpl();

            host.Join();
            Assert.Equal(new[] { "S1", "S2" }, m_pm.ATRT.Select(g => g.Name));
        }

        // 10. Calculation error and AT switch

        [Fact]
        public void CalcErrorAndATSwitchFinishRTLater()
        {
            m_pm.CalcError();
            Assert.Equal(0, m_pm.FinishRT.Done);
            Pump.Messages();
            Assert.Equal(1, m_pm.FinishRT.Done);

            m_pm.SwitchedAT(7);
            Pump.Messages();
            Assert.Equal(2, m_pm.FinishRT.Done);
            Assert.Equal(7, m_pm.FinishRT.LastCtx);
        }

        [Fact]
        public void QueuedCallsFinishOnlyWhileTheCommandIsEnabled()
        {
            using (var pm = new CommandManager())
            {
                pm.Command.During = () => pm.Command.Enabled = false;

                pm.CalcError();
                pm.CalcError();
                Pump.Messages();
                pm.Command.Enabled = true;
                pm.SwitchedAT(1);
                pm.SwitchedAT(2);
                Pump.Messages();

                Assert.Equal(2, pm.Command.Done);
            }
        }

        [Fact]
        public void CallsArrivingWhileFinishingAreSkipped()
        {
            using (var pm = new CommandManager())
            {
                pm.Command.During = () => { pm.CalcError(); Pump.Messages(); };
                pm.CalcError();
                Pump.Messages();
                Assert.Equal(1, pm.Command.Done);

                pm.Command.During = () => { pm.SwitchedAT(3); Pump.Messages(); };
                pm.SwitchedAT(1);
                pm.SwitchedAT(2);   // queued before, runs inside the first one's Do
                Pump.Messages();
                Assert.Equal(2, pm.Command.Done);
            }
        }

        class Command : ICommand, ICommandsCollection
        {
            public bool Enabled { get; set; } = true;
            public int Done;
            public Action During = () => { };

            public void Do() { Done++; During(); }
            public void Do(int ctx) { Done++; During(); }
            public ICommand GetCommand(CommandID id) { return this; }
        }

        class CommandManager : FakeManager
        {
            public readonly Command Command = new Command();
            public override ICommandsCollection Commands { get { return Command; } }
        }
    }
}
