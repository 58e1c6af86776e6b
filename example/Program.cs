// A short example host program: it does the host's part (portfolio manager, strategies, live runs,
// bars) over a CSV file and shows the library's progress grid, performance graph and line editor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PMAdapterInterface.commands;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;
using PortfolioCommon;
using PortfolioCommon.dialogs;
using PortfolioCommon.dialogs.controls;

namespace Example
{
    /// <summary>
    /// One line of the input: the values of one instrument at one time.
    /// </summary>
    class Step
    {
        /// <summary>
        /// Read to the minute only, so every line with the same minute falls into the same time
        /// group in MainForm.
        /// </summary>
        public DateTime Time;
        public string Strategy;
        public string Instrument;
        public int Position;
        public double OpenPL;
        public double NetProfit;
        public double Risk;
        public string Status;

        /// <summary>
        /// time;strategy;instrument;position;openpl;netprofit;risk;status
        /// </summary>
        public static Step Parse(string _line)
        {
            // A field that itself holds a ';' shifts the count, and a trailing ';' makes 9 fields,
            // so either line is rejected.
            string[] fields = _line.Split(';');
            if (fields.Length != 8)
                throw new FormatException("expected 8 fields, found " + fields.Length);
            // Invariant culture makes "12.5" parse with a dot whatever the machine's locale.
            CultureInfo inv = CultureInfo.InvariantCulture;
            return new Step
            {
                Time = DateTime.ParseExact(fields[0].Trim(), "yyyy-MM-dd HH:mm", inv),
                Strategy = fields[1].Trim(),
                Instrument = fields[2].Trim(),
                Position = int.Parse(fields[3], inv),
                OpenPL = double.Parse(fields[4], inv),
                NetProfit = double.Parse(fields[5], inv),
                Risk = double.Parse(fields[6], inv),
                Status = fields[7].Trim()
            };
        }
    }

    /// <summary>
    /// Acts as its own grid and its own symbol accessor: one column, one row for each instrument
    /// added.
    /// </summary>
    class Strategy : IPortfolioStrategy, ISymbolsGrid, ISymbolsGridSymbols
    {
        /// <summary>
        /// The order of adding fixes each instrument's row, which InstrumentRun takes as its index.
        /// </summary>
        private readonly List<Instrument> m_symbols = new List<Instrument>();

        public Strategy(string _name)
        {
            Name = _name;
        }

        public string Name { get; private set; }
        public ISymbolsGrid Grid { get { return this; } }
        public int RowCount { get { return m_symbols.Count; } }
        public int ColumnCount { get { return 1; } }
        public ISymbolsGridSymbols Symbols { get { return this; } }

        public string[,] Strings
        {
            get
            {
                // A fresh array is built on every read, so a caller's changes to it are not kept.
                string[,] strings = new string[RowCount, 1];
                for (int i = 0; i < RowCount; i++)
                    strings[i, 0] = m_symbols[i].Name;
                return strings;
            }
        }

        public Instrument this[int row, int col]
        {
            // The column is ignored, since there is only column 0.
            get { return m_symbols[row]; }
            set { m_symbols[row] = value; }
        }

        public void AddSymbol(string _name)
        {
            m_symbols.Add(new Instrument(_name, "Example"));
        }
    }

    /// <summary>
    /// List&lt;T&gt; already supplies the Count and indexer that IPortfolioStrategies asks for.
    /// </summary>
    class Strategies : List<IPortfolioStrategy>, IPortfolioStrategies
    {
    }

    /// <summary>
    /// The live run of a strategy on one instrument; its values come from the input's steps.
    /// </summary>
    class InstrumentRun : StrategyAT
    {
        /// <summary>
        /// Set by Apply and Set, cleared by Update, so each change is reported once.
        /// </summary>
        private bool m_changed;
        /// <summary>
        /// While paused, Apply drops incoming steps; ClosePosition still works, because it calls
        /// Set directly.
        /// </summary>
        private bool m_pause;

        public InstrumentRun(Strategy _strategy, int _index, string _instrument)
            : base(_strategy, _index)
        {
            Instrument = _instrument;
            Profile = "Example";
            Account = "Demo";
            Status = "";
            ATMode = ATMode.Synchronous;
            ELTraderID = _index;
        }

        /// <summary>
        /// Takes the step's values, unless paused.
        /// </summary>
        public void Apply(Step _step)
        {
            if (m_pause)
                return;
            // Values and status are compared separately, so a status change alone also marks the
            // run as changed.
            Set(_step.Position, _step.OpenPL, _step.NetProfit, _step.Risk);
            if (Status != _step.Status)
            {
                Status = _step.Status;
                m_changed = true;
            }
        }

        private void Set(int _position, double _open_pl, double _net_profit, double _risk)
        {
            StrategyATPerformance perf = new StrategyATPerformance { Position = _position, OpenPL = _open_pl, NetProfit = _net_profit, Risk = _risk };
            // Struct equality compares all four values exactly; a repeated step leaves the flag
            // untouched.
            if (!perf.Equals(m_bt_perf))
            {
                m_bt_perf = perf;
                // Back-test and live values are kept identical here.
                m_at_perf = perf;
                m_changed = true;
            }
        }

        public override string SerializedInstrumentChartContent { get { return Instrument; } }

        public override bool Pause
        {
            get { return m_pause; }
            set { m_pause = value; }
        }

        public override void ClosePosition()
        {
            // Position and open profit go to zero while net profit and risk stay: position 2, open
            // 150, net 300 becomes 0, 0, 300.
            Set(0, 0, m_bt_perf.NetProfit, m_bt_perf.Risk);
        }

        public override void Dispose()
        {
        }

        public override bool Update()
        {
            // A second call with no new step between returns false.
            bool changed = m_changed;
            m_changed = false;
            return changed;
        }
    }

    /// <summary>
    /// The bars the example has made so far.
    /// </summary>
    class BarSource : IPortfolioBarPerformanceRaw
    {
        /// <summary>
        /// Append only; bars are never rebuilt.
        /// </summary>
        private readonly List<PortfolioBarPerformance> m_bars = new List<PortfolioBarPerformance>();
        /// <summary>
        /// Index of the first bar not yet reported by Update.
        /// </summary>
        private int m_next;

        public void Add(PortfolioBarPerformance _bar)
        {
            m_bars.Add(_bar);
        }

        public void Update(out int from, out int to)
        {
            from = m_next;
            // With nothing new, to is from minus one: for 3 bars all reported, from is 3 and to is
            // 2, an empty range.
            to = m_bars.Count - 1;
            m_next = m_bars.Count;
        }

        public PortfolioBarPerformance[] Get(int from, int count)
        {
            // Skip and Take cut an out-of-range request down to a shorter array instead of
            // throwing.
            return m_bars.Skip(from).Take(count).ToArray();
        }
    }

    /// <summary>
    /// The collection and its single command are one object: every CommandID returns it, and it is
    /// disabled and does nothing.
    /// </summary>
    class FinishCommand : ICommand, ICommandsCollection
    {
        public bool Enabled { get { return false; } }
        public void Do() { }
        public void Do(int ctx) { }
        public ICommand GetCommand(CommandID id) { return this; }
    }

    class PortfolioManager : PortfolioManagerImpl
    {
        private readonly Strategies m_strategies = new Strategies();
        private readonly PortfolioProperties m_properties = new PortfolioProperties();
        private readonly DefaultSymbolInfo m_default_symbol;
        private readonly PortfolioATRTImpl m_atrt;
        private readonly FinishCommand m_commands = new FinishCommand();

        public PortfolioManager(IEnvironment _environment, IPortfolioBarPerformanceRaw _bars)
        {
            m_default_symbol = new DefaultSymbolInfo(_environment, "Example");
            // The live-run set reads the bars through this source.
            m_atrt = new PortfolioATRTImpl(_bars);
            // The graph later takes this currency's sign for its values.
            m_properties.Currency.Value = "USD";
        }

        /// <summary>
        /// Typed views that let the example add strategies and runs, while the overrides below
        /// expose only the interfaces.
        /// </summary>
        public Strategies StrategiesList { get { return m_strategies; } }
        public PortfolioATRTImpl ATRTImpl { get { return m_atrt; } }
        public override ICommandsCollection Commands { get { return m_commands; } }
        public override IPortfolioStrategies Strategies { get { return m_strategies; } }
        public override ISymbolsProperties SymbolsCommonSettings { get { return null; } }
        public override IPortfolioProperties PortfolioProperties { get { return m_properties; } }
        public override IDefaultSymbolsInfo DefaultSymbolInfo { get { return m_default_symbol; } }
        public override IPortfolioAT ATRT { get { return m_atrt; } }
        public override string PMMSignal { get { return ""; } }
        /// <summary>
        /// Any data server mode is refused.
        /// </summary>
        public override bool Apply_data_server_mode(DataServerMode new_mode) { return false; }
    }

    class MainForm : Form
    {
        /// <summary>
        /// Steps grouped by time, oldest first; each inner list is one timer tick.
        /// </summary>
        private readonly List<List<Step>> m_steps;
        /// <summary>
        /// Keyed "strategy/instrument", the same key ApplyStep builds from each step.
        /// </summary>
        private readonly Dictionary<string, InstrumentRun> m_runs;
        private readonly BarSource m_bars;
        private readonly PortfolioManager m_pm;
        private readonly GraphPanel m_graph = new GraphPanel();
        private readonly Timer m_timer = new Timer();
        /// <summary>
        /// Index into m_steps of the next group to apply.
        /// </summary>
        private int m_next_step;
        private const int FirstSteps = 8;

        public MainForm(Mode _mode, List<Step> _steps)
        {
            Text = "Portfolio example";
            Size = new System.Drawing.Size(1000, 720);

            PortfolioCommon.Environment environment = new PortfolioCommon.Environment();
            m_bars = new BarSource();
            m_pm = new PortfolioManager(environment, m_bars);
            environment.PortfolioManager = m_pm;
            environment.CurrentMode = _mode;

            // Instruments grouped under their strategy, in file order.
            m_runs = new Dictionary<string, InstrumentRun>();
            // GroupBy keeps the order in which each strategy first appears in the file.
            foreach (IGrouping<string, Step> group in _steps.GroupBy(s => s.Strategy))
            {
                Strategy strategy = new Strategy(group.Key);
                m_pm.StrategiesList.Add(strategy);
                foreach (string instrument in group.Select(s => s.Instrument).Distinct())
                {
                    // RowCount is read before AddSymbol, so the run's index equals the row its
                    // instrument gets.
                    InstrumentRun run = new InstrumentRun(strategy, strategy.RowCount, instrument);
                    strategy.AddSymbol(instrument);
                    m_runs.Add(group.Key + "/" + instrument, run);
                    m_pm.ATRTImpl.AddRTStrategy(run);
                }
            }
            // Grouping is by the exact time value, so lines of different strategies at the same
            // minute land in one step.
            m_steps = _steps.GroupBy(s => s.Time).OrderBy(g => g.Key).Select(g => g.ToList()).ToList();
            // The graph follows new bars once it shows a few: the first steps are there at start.
            while (m_next_step < Math.Min(FirstSteps, m_steps.Count))
                ApplyStep();

            RTProgressCtrl grid = new RTProgressCtrl(_mode, m_pm) { Dock = DockStyle.Fill };
            GraphPropertiesControl editor = new GraphPropertiesControl { Dock = DockStyle.Right, Width = 260 };
            m_graph.Dock = DockStyle.Fill;
            // Each change in the line editor redraws the graph with the editor's current lines.
            editor.LineStyleChanged += (s, e) => m_graph.OnLinesChanged(editor.PerformanceLines);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 260 };
            split.Panel1.Controls.Add(grid);
            split.Panel2.Controls.Add(m_graph);
            split.Panel2.Controls.Add(editor);
            Controls.Add(split);

            // Started after the first bars exist and the controls are placed.
            m_graph.StartRT(m_pm, editor.PerformanceLines, m_pm.PortfolioProperties.Currency.ValueSign);

            // One time group is applied every 700 ms.
            m_timer.Interval = 700;
            m_timer.Tick += (s, e) => ApplyStep();
            m_timer.Start();
        }

        /// <summary>
        /// Sets the values of the instruments named at the next time, adds one bar with the sums
        /// over all instruments, then lets the runs report their changes.
        /// </summary>
        private void ApplyStep()
        {
            // Once every group is applied the timer stops, and further calls do nothing.
            if (m_next_step >= m_steps.Count)
            {
                m_timer.Stop();
                return;
            }
            // All steps of a group share one time, so the first gives the bar's time.
            List<Step> step = m_steps[m_next_step++];
            foreach (Step values in step)
                m_runs[values.Strategy + "/" + values.Instrument].Apply(values);
            // Sums run over every run, including those absent from this group, which keep their
            // last values: A/ES net 100 and B/NQ net -40 give ClosedEquity 60.
            m_bars.Add(new PortfolioBarPerformance
            {
                TimeInTicks = step[0].Time.Ticks,
                ClosedEquity = m_runs.Values.Sum(r => r.BackTestPerformance.NetProfit),
                OpenProfit = m_runs.Values.Sum(r => r.BackTestPerformance.OpenPL),
                RiskCapital = m_runs.Values.Sum(r => r.BackTestPerformance.Risk)
            });
            // The bar is added first, so the update already sees it.
            m_pm.ATRTImpl.Update();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is stopped before the graph so no tick adds a bar once live drawing has
            // ended.
            m_timer.Stop();
            m_graph.StopRT();
            base.OnFormClosed(e);
        }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The first argument not starting with "--" is the file; all others are flags.
            string file = args.FirstOrDefault(a => !a.StartsWith("--"));
            if (file == null)
            {
                Console.Error.WriteLine("usage: Example.exe FILE.csv [--at]");
                // Exit code 2 for missing usage, 1 for a file without valid lines, 0 after the
                // window closes.
                return 2;
            }
            List<Step> steps = new List<Step>();
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                // Blank lines are skipped without a message.
                if (lines[i].Trim().Length == 0)
                    continue;
                try
                {
                    steps.Add(Step.Parse(lines[i]));
                }
                catch (Exception e)
                {
                    // A bad line is reported with its 1-based line number and skipped; the others
                    // are kept.
                    Console.Error.WriteLine("{0}:{1}: skipped: {2}", file, i + 1, e.Message);
                }
            }
            if (steps.Count == 0)
            {
                Console.Error.WriteLine("{0}: no steps", file);
                return 1;
            }
            Application.EnableVisualStyles();
            // "--at" in any position selects AT mode; otherwise RT.
            Application.Run(new MainForm(args.Contains("--at") ? Mode.AT : Mode.RT, steps));
            return 0;
        }
    }
}
