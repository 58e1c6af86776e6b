/*
 * Tests the Environment's selection state, change notifications and strategy-context singleton
 * against a FakeManager holding three strategies, S0 to S2, with no live runs. xUnit builds a new
 * instance per test, so each test gets a fresh Environment and manager, and Dispose releases both
 * afterwards. Events are injected through the environment's event generators, and the
 * DataMediator's CurrentSelectionChange notifications are recorded in m_selections. Queued work is
 * delivered only when a test pumps window messages.
 */
using System;
using System.Collections.Generic;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using Xunit;
using StrategyContext = PMAdapterInterface.CurrentStrategyContext;

namespace PortfolioCommon.Tests
{
    public class EnvironmentTests : IDisposable
    {
        readonly Environment m_env = new Environment();
        readonly FakeManager m_pm = new FakeManager();
        readonly List<object> m_selections = new List<object>();

        public EnvironmentTests()
        {
            m_pm.AddStrategy("S0");
            m_pm.AddStrategy("S1");
            m_pm.AddStrategy("S2");
            m_env.PortfolioManager = m_pm;
            m_env.DataMediator.Subscribe(ChangesCategory.CurrentSelectionChange, m_selections.Add);
        }

        public void Dispose()
        {
            m_env.Dispose();
            m_pm.Dispose();
        }

        /// <summary>
        /// Feeds an event into the environment through the generator registered for its id.
        /// </summary>
        void Raise(EventsID id, object data)
        {
            m_env.EventsGenerators.GetGenerator(id).Generate(data);
        }

        /// <summary>
        /// One selection call gives one notification and a selection of just that index.
        /// </summary>
        [Fact]
        public void SelectedStrategyReachesSelectionSubscriber()
        {
            m_env.DataMediator.SelectStrategy(1);

            Assert.Single(m_selections);
            Assert.Equal(1, m_env.CurrentStrategies.Count);
            Assert.Equal(1, m_env.CurrentStrategies[0]);
        }

        /// <summary>
        /// Each of the five selection kinds is made twice; counts is in the same order as selects,
        /// so for i = 1 (symbols) it must read 0, 1, 0, 0, 0: a selection clears the other kinds,
        /// and repeating it raises nothing.
        /// </summary>
        [Fact]
        public void EachSelectionKindResetsTheOthersAndRaisesOnce()
        {
            var dm = m_env.DataMediator;
            var symbols = new List<GridRangeOwned> { new GridRangeOwned(0, GridRange.Start) };
            var signals = new List<SignalIdOwned> { new SignalIdOwned(1) };
            Action[] selects =
            {
                () => dm.SelectStrategy(2), () => dm.SelectSymbols(symbols), () => dm.SelectSymbolList(1),
                () => dm.SelectSignalList(0), () => dm.SelectSignals(signals),
            };
            ICurrentSelection<int>[] ints = { m_env.CurrentStrategies, m_env.CurrentSymbolList, m_env.CurrentSignalList };
            for (int i = 0; i < selects.Length; i++)
            {
                m_selections.Clear();
                selects[i]();
                selects[i]();   // the same selection again changes nothing
                Assert.Single(m_selections);
                int[] counts = { m_env.CurrentStrategies.Count, m_env.CurrentSymbols.Count, m_env.CurrentSymbolList.Count,
                                 m_env.CurrentSignalList.Count, m_env.CurrentSignals.Count };
                for (int k = 0; k < counts.Length; k++)
                    Assert.Equal(k == i ? 1 : 0, counts[k]);
            }
        }

        /// <summary>
        /// A strategy change is expected to reach both the results and strategy-name categories:
        /// the high-priority results subscriber first, then the ordinary one, and the
        /// DataMediator's name subscriber before the ChangesNotifier's. A workspace-name event
        /// reaches only its own category.
        /// </summary>
        [Fact]
        public void CategorySubscribersGetTheirEventsHighPriorityFirst()
        {
            var got = new List<string>();
            m_env.ChangesNotifier.Subscribe(ChangesCategory.CalculationResultsChange, d => got.Add("results"));
            m_env.ChangesNotifierEx.SubscribeHighPriority(ChangesCategory.CalculationResultsChange, d => got.Add("high"));
            m_env.ChangesNotifier.Subscribe(ChangesCategory.StrategyNameChanged, d => got.Add("name"));
            m_env.ChangesNotifier.Subscribe(ChangesCategory.WorkspaceNameChange, d => got.Add("wsp"));
            m_env.DataMediator.Subscribe(ChangesCategory.StrategyNameChanged, d => got.Add("dm name"));

            Raise(EventsID.StrategyChange, new StrategyChangeInfo(0, ChangeType.Change));
            Assert.Equal(new[] { "high", "results", "dm name", "name" }, got);

            got.Clear();
            Raise(EventsID.WorkspaceNameChange, null);
            Assert.Equal(new[] { "wsp" }, got);
        }

        /// <summary>
        /// SelectAsync only queues the request; nothing is selected until messages are pumped.
        /// </summary>
        [Fact]
        public void AsyncSelectionReachesTheMediatorThroughTheQueue()
        {
            m_env.CurrentStrategies.SelectAsync(new List<int> { 0, 2 });
            Assert.Equal(0, m_env.CurrentStrategies.Count);

            Assert.True(Pump.Until(() => m_env.CurrentStrategies.Count == 2));
            Assert.Equal(2, m_env.CurrentStrategies[1]);
            Assert.Equal(2, m_env.CurrentSymbols.Count);   // SelectStrategyWithSymbols: the strategies' symbols too
        }

        /// <summary>
        /// A selection made by a subscriber while a grid-rows event is being delivered is expected
        /// to be dropped, with no notification.
        /// </summary>
        [Fact]
        public void SelectionsFromAViewUpdateAreIgnored()
        {
            m_env.DataMediator.Subscribe(ChangesCategory.GridErroneousRows, d => m_env.DataMediator.SelectStrategy(1));

            Raise(EventsID.GridErroneousRows, null);

            Assert.Equal(0, m_env.CurrentStrategies.Count);
            Assert.Empty(m_selections);
        }

        /// <summary>
        /// A moved strategy keeps its selection at its new index, here 0 to 2. The list is edited
        /// before the Delete event is raised, and deleting the selected strategy empties the
        /// selection with one notification.
        /// </summary>
        [Fact]
        public void StrategiesCollectionChangeKeepsTheMovedStrategyAndDropsRemovedOnes()
        {
            m_env.DataMediator.SelectStrategy(0);
            Raise(EventsID.StrategiesCollectionChange, new StrategyChangeInfo(0, ChangeType.Move, 2));
            Assert.Equal(2, m_env.CurrentStrategies[0]);

            m_pm.StrategiesList.RemoveAt(2);
            m_selections.Clear();
            Raise(EventsID.StrategiesCollectionChange, new StrategyChangeInfo(2, ChangeType.Delete));
            Assert.Equal(0, m_env.CurrentStrategies.Count);
            Assert.Single(m_selections);
        }

        /// <summary>
        /// Mode-change notifications are queued: none arrives during the two assignments and one
        /// after pumping. An undefined Mode value throws and leaves RT in place.
        /// </summary>
        [Fact]
        public void CurrentModeRaisesOnlyOnARealChangeAndRefusesUnknownValues()
        {
            int changes = 0;
            m_env.ChangesNotifier.Subscribe(ChangesCategory.CurrentModeChanged, d => changes++);

            m_env.CurrentMode = Mode.Original;
            m_env.CurrentMode = Mode.RT;
            Assert.Equal(0, changes);
            Pump.Messages();
            Assert.Equal(1, changes);
            Assert.True(m_env.IsCurrentModeATorRT);

            Assert.Throws<ArgumentOutOfRangeException>(() => m_env.CurrentMode = (Mode)7);
            Assert.Equal(Mode.RT, m_env.CurrentMode);
        }

        /// <summary>
        /// FireChangeForAll queues one results change per strategy, delivered after pumping in
        /// index order.
        /// </summary>
        [Fact]
        public void FireChangeForAllQueuesOneStrategyChangePerStrategy()
        {
            var got = new List<int>();
            m_env.ChangesNotifier.Subscribe(ChangesCategory.CalculationResultsChange, d => got.Add(((StrategyChangeInfo)d).StrategyId));

            m_pm.Strategies.FireChangeForAll(m_env);
            Assert.Empty(got);
            Pump.Messages();

            Assert.Equal(new[] { 0, 1, 2 }, got);
        }

        // 5. The current strategy context

        [Fact]
        public void StrategyContextRaisesOncePerDistinctStrategyWhileListenedTo()
        {
            // StrategyContext.Instance is process-wide and outlives this test, so it is cleared
            // first: SetCurrent(null) with the handler attached, then the handler removed and what
            // it caught discarded.
            var strat = new FakeStrategy("S");
            var runs = new[] { new Run(strat, 0, "AAPL"), new Run(strat, 1, "MSFT") };
            var ctx = StrategyContext.Instance;
            var got = new List<StrategyContext.StrategyCtx>();
            StrategyContext.Changed handler = got.Add;
            ctx.EChanged += handler;
            ctx.SetCurrent(null);
            ctx.EChanged -= handler;
            got.Clear();
            ctx.SetCurrent(runs[0]);   // nobody listens: not remembered either
            ctx.EChanged += handler;
            try
            {
                // Expected events: runs[0] once and runs[1] once; the repeat of runs[0] and the
                // other strategy's run with runs[1]'s id, symbol and profile raise nothing.
                ctx.SetCurrent(runs[0]);
                ctx.SetCurrent(runs[0]);
                ctx.SetCurrent(runs[1]);
                ctx.SetCurrent(new Run(new FakeStrategy("T"), 1, "MSFT"));   // same id, symbol and profile
            }
            finally
            {
                // Removes the handler even on failure, so the singleton does not keep adding to
                // this test's list.
                ctx.EChanged -= handler;
            }

            Assert.Equal(new[] { "AAPL", "MSFT" }, got.ConvertAll(c => c.SerializedSymbol));
            Assert.Equal(new[] { 0, 1 }, got.ConvertAll(c => c.id));
        }
    }
}
