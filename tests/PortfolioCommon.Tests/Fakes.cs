/*
 * Test doubles for what the host hands the library: a portfolio manager over a list of strategies,
 * symbol grids, live runs with settable performance, a bar source and a command set, plus a helper
 * that pumps the thread's window messages. FakeManager.AddStrategy adds a strategy and registers
 * one Run per instrument with the AT/RT object built over the manager's BarSource, so tests drive
 * updates through Run.Set or BarSource.Add and then pump. The assembly attribute runs test
 * collections one at a time, so tests sharing the context singleton or the message queue do not
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PMAdapterInterface.commands;
using PMAdapterInterface.portfolio;
using PortfolioCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortfolioCommon.Tests
{
    // What the host program hands the library: a portfolio manager with its strategies, symbol
    // grids, live runs, bar source and commands.

    class FakeGrid : ISymbolsGrid, ISymbolsGridSymbols
    {
        /// <summary>
        /// Row by column cells; the size is fixed at construction and the indexer reads and writes
        /// them directly.
        /// </summary>
        readonly Instrument[,] m_cells;

        public FakeGrid(int rows, int cols)
        {
            m_cells = new Instrument[rows, cols];
        }

        public int RowCount { get { return m_cells.GetLength(0); } }
        public int ColumnCount { get { return m_cells.GetLength(1); } }
        public ISymbolsGridSymbols Symbols { get { return this; } }

        public string[,] Strings
        {
            get
            {
                // A new array on each read, with a null name shown as an empty string.
                var s = new string[RowCount, ColumnCount];
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        s[r, c] = m_cells[r, c].Name ?? "";
                return s;
            }
        }

        public Instrument this[int row, int col]
        {
            get { return m_cells[row, col]; }
            set { m_cells[row, col] = value; }
        }
    }

    class FakeStrategy : IPortfolioStrategy
    {
        public FakeStrategy(string name, int rows = 3, int cols = 2)
        {
            Name = name;
            Grid = new FakeGrid(rows, cols);
        }

        public string Name { get; private set; }
        public ISymbolsGrid Grid { get; private set; }
    }

    class FakeStrategies : List<IPortfolioStrategy>, IPortfolioStrategies
    {
    }

    class FakeCommand : ICommand
    {
        public bool Enabled { get; set; }
        public int Done;
        public int LastCtx = -1;

        public void Do() { Done++; }
        public void Do(int ctx) { Done++; LastCtx = ctx; }
    }

    class BarSource : IPortfolioBarPerformanceRaw
    {
        public readonly List<PortfolioBarPerformance> Bars = new List<PortfolioBarPerformance>();
        public int Next;

        public void Add(DateTime time, double closed, double open, double risk)
        {
            Bars.Add(new PortfolioBarPerformance { TimeInTicks = time.Ticks, ClosedEquity = closed, OpenProfit = open, RiskCapital = risk });
        }

        /// <summary>
        /// Reports the bars added since the previous call and marks them read: with 3 bars the
        /// first call gives 0 to 2, and a second call with none added gives 3 to 2, an empty range.
        /// </summary>
        public void Update(out int from, out int to)
        {
            from = Next;
            to = Bars.Count - 1;
            Next = Bars.Count;
        }

        public PortfolioBarPerformance[] Get(int from, int count)
        {
            // Skip and Take stop at the end of the list, so a count past it returns fewer bars.
            return Bars.Skip(from).Take(count).ToArray();
        }
    }

    class Run : StrategyAT
    {
        /// <summary>
        /// Set raises it and Update clears it, so each Set is reported by exactly one Update.
        /// </summary>
        bool m_changed;
        public int Disposed;

        public Run(IPortfolioStrategy strat, int index, string instrument) : base(strat, index)
        {
            Instrument = instrument;
            Profile = "Profile";
            Account = "Account";
            Status = "running";
            // The trader id is the run's index within its strategy.
            ELTraderID = index;
        }

        public void Set(int position, double openPL, double netProfit, double risk)
        {
            m_bt_perf = new StrategyATPerformance { Position = position, OpenPL = openPL, NetProfit = netProfit, Risk = risk };
            m_changed = true;
        }

        public override string SerializedInstrumentChartContent { get { return Instrument; } }
        public override bool Pause { get; set; }

        public override void ClosePosition()
        {
            // Closing realizes the open profit: net 100 with open 25 becomes net 125, and
            // position, open profit and risk drop to 0.
            Set(0, 0, m_bt_perf.NetProfit + m_bt_perf.OpenPL, 0);
        }

        /// <summary>
        /// Counts calls instead of releasing anything.
        /// </summary>
        public override void Dispose() { Disposed++; }

        public override bool Update()
        {
            bool changed = m_changed;
            m_changed = false;
            return changed;
        }
    }

    class FakeManager : PortfolioManagerImpl
    {
        public readonly FakeStrategies StrategiesList = new FakeStrategies();
        public readonly FakeCommand FinishRT = new FakeCommand { Enabled = true };
        public readonly PortfolioProperties Properties = new PortfolioProperties();
        public readonly BarSource Raw = new BarSource();
        readonly PortfolioATRTImpl m_atrt;

        public FakeManager()
        {
            m_atrt = new PortfolioATRTImpl(Raw);
        }

        public PortfolioATRTImpl ATRTImpl { get { return m_atrt; } }
        /// <summary>
        /// A new wrapper on each read; every command id returns the same FinishRT command, enabled
        /// from the start.
        /// </summary>
        public override ICommandsCollection Commands { get { return new CommandsImpl(this); } }
        public override IPortfolioStrategies Strategies { get { return StrategiesList; } }
        public override ISymbolsProperties SymbolsCommonSettings { get { return null; } }
        public override IPortfolioProperties PortfolioProperties { get { return Properties; } }
        public override IDefaultSymbolsInfo DefaultSymbolInfo { get { return null; } }
        public override IPortfolioAT ATRT { get { return m_atrt; } }
        public override string PMMSignal { get { return ""; } }
        public override bool Apply_data_server_mode(DataServerMode new_mode) { return true; }

        /// <summary>
        /// Expose the manager's protected raisers to tests.
        /// </summary>
        public void CalcError() { OnCalcError(); }
        public void SwitchedAT(int ctx) { OnSwitchedAT(ctx); }

        /// <summary>Adds a strategy with one live run per instrument.</summary>
        public List<Run> AddStrategy(string name, params string[] instruments)
        {
            var strat = new FakeStrategy(name);
            StrategiesList.Add(strat);
            // Runs are numbered 0 upward in instrument order; with no instruments only the
            // strategy is added.
            var runs = instruments.Select((ins, i) => new Run(strat, i, ins)).ToList();
            foreach (var run in runs)
                m_atrt.AddRTStrategy(run);
            return runs;
        }

        class CommandsImpl : ICommandsCollection
        {
            readonly FakeManager m_pm;
            public CommandsImpl(FakeManager pm) { m_pm = pm; }
            public ICommand GetCommand(CommandID id) { return m_pm.FinishRT; }
        }
    }

    static class Pump
    {
        /// <summary>Runs the thread's window messages, as a program's message loop would.</summary>
        public static void Messages(int times = 5)
        {
            for (int i = 0; i < times; i++)
            {
                // DoEvents handles the queued messages, including WinForms timer ticks and work
                // posted to this thread.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Pumps until the condition holds or the time runs out.</summary>
        public static bool Until(Func<bool> condition, int ms = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // The condition is tested once more after the loop, so the result reflects the state
            // at the deadline, 3000 ms by default.
            while (!condition() && DateTime.Now < end)
                Messages(1);
            return condition();
        }
    }
}
