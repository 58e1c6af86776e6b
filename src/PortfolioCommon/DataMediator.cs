/*
 * Sits between the environment's change notifications and the portfolio views, and owns five
 * current-selection objects: symbols, strategies, symbol list, signal list and signals. The
 * constructor creates one EventTranslator per change category, and each subscribes a DataMediator
 * handler to the environment at high priority. A handler first adjusts state, for example by
 * refreshing current strategies or reselecting after a move. It then calls CallViewsUpdate, which
 * raises the translator's subsc event to views added through Subscribe while selections are
 * locked. While locked, every public Select method changes no selection; afterwards, if a refresh
 * was flagged, the CurrentSelectionChange generator fires.
 */
using PowerLanguage;
using PMAdapterInterface;
using PMAdapterInterface.environment;
using PortfolioCommon;
using PMAdapterInterface.portfolio;
using System;
using System.Collections.Generic;

namespace PortfolioCommon {
    /// <summary>
    /// Links one change category to the environment: while alive it keeps m_handler subscribed to
    /// the environment's high-priority notifier, and it re-raises data to downstream views through
    /// subsc when Invoke is called.
    /// </summary>
    class EventTranslator : IDisposable {
        public event ChangesHandler subsc;
        public EventTranslator(Environment env, Dictionary<ChangesCategory, EventTranslator> categories
            , ChangesCategory _cat, ChangesHandler _handler) {
            // Registering before subscribing means the entry exists by the time any handler looks
            // it up; Dictionary.Add throws ArgumentException if the category is already present,
            // so each category gets exactly one translator.
            categories.Add(_cat, this);
            m_handler = _handler;
            m_cat = _cat;
            m_env = env;
            // subscribe to master event
            m_env.ChangesNotifierEx.SubscribeHighPriority(m_cat, m_handler);
        }
        /// <summary>
        /// Raises subsc synchronously; with no subscribers the data is dropped.
        /// </summary>
        public void Invoke(object data) { if (subsc != null) subsc(data); }

        public void Dispose() {
            // The delegate stored by the constructor is passed back, so the unsubscribe names the
            // same handler that was subscribed.
            m_env.ChangesNotifierEx.UnSubscribeHighPriority(m_cat, m_handler);
        }

        private Environment m_env;

        readonly ChangesHandler m_handler;
        readonly ChangesCategory m_cat;
    }

    public class DataMediator : IChangesNotifier,IDisposable {
        #region Fields
        private Environment env;

        public readonly CurrentSymbols currentSymbolsObj;
        public readonly CurrentStrategies currentStrategiesObj;
        public readonly CurrentSymbolList currentSymbolListObj;
        public readonly CurrentSignalList currentSignalListObj;
        public readonly CurrentSignals currentSignalsObj;
        /// <summary>
        /// Generator fired by NotifyUpdate, with null data, after a handler has refreshed
        /// strategies or reselected a strategy.
        /// </summary>
        protected readonly IEventGenerator curCellChange;

        /// <summary>
        /// One translator per category, filled by the EventTranslator constructors; Subscribe,
        /// UnSubscribe and CallViewsUpdate index it, so a category not registered in the
        /// constructor throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ChangesCategory, EventTranslator> categories = new Dictionary<ChangesCategory, EventTranslator>();

        /// <summary>
        /// Nesting depth of CallViewsUpdate, kept as a counter so a view notification that triggers
        /// another handler does not unlock early. Example: outer call makes it 1, nested call 2,
        /// nested finally back to 1, still locked.
        /// </summary>
        private int selectinLockCount = 0;
        /// <summary>
        /// Set by Update or by a strategy move, then consumed and cleared by NotifyUpdate.
        /// </summary>
        private bool wasUpdate = false;

        private IPortfolioManager portfolioManager;
        #endregion

        #region Constructors
        public DataMediator(Environment _env) {
            env = _env;

            currentSymbolsObj = new CurrentSymbols(env,this);
            currentStrategiesObj = new CurrentStrategies(env,this);
            currentSymbolListObj = new CurrentSymbolList(env,this);
            currentSignalListObj = new CurrentSignalList(env,this);
            currentSignalsObj = new CurrentSignals(env,this);

            // Each translator adds itself to categories in its own constructor, so the new object
            // needs no variable; the nine categories registered here are the only ones Subscribe
            // accepts.
            new EventTranslator(env,categories,ChangesCategory.CurrentSelectionChange,new ChangesHandler(OnSelectionChangeHandler));
            new EventTranslator(env,categories,ChangesCategory.GridContentChange,new ChangesHandler(GridContentChangeHandler));
            new EventTranslator(env,categories,ChangesCategory.StrategiesCollectionChange,new ChangesHandler(StrategiesCollectionChangeHandler));
            new EventTranslator(env,categories,ChangesCategory.GridErroneousRows,new ChangesHandler(GridErroneousRowsHandler));
            new EventTranslator(env,categories,ChangesCategory.StrategyNameChanged,new ChangesHandler(StrategyNameChangedHandler));
            new EventTranslator(env,categories,ChangesCategory.SignalsCollectionChange,new ChangesHandler(SignalsCollectionChangeHandler));
            // This category only forwards to views: it skips CallViewsUpdate, so selections are
            // not locked and NotifyUpdate is not run. The lambda looks the translator up at call
            // time, after the constructor has stored it.
            new EventTranslator(env,categories,ChangesCategory.ProbablySignalsInputsChanged,new ChangesHandler((data) => { categories[ChangesCategory.ProbablySignalsInputsChanged].Invoke(data); }));
            new EventTranslator(env,categories,ChangesCategory.DataRangeTypeChanged,new ChangesHandler(DataRangeTypeChangeHandler));
            new EventTranslator(env,categories,ChangesCategory.WSPCompleteLoadEvent,new ChangesHandler(WSPLoadEventHandler));

            curCellChange = env.EventsGenerators.GetGenerator(EventsID.CurrentSelectionChange);
        }

        #endregion

        public void Subscribe(ChangesCategory cat,ChangesHandler subscriber) {
            categories[cat].subsc += subscriber;
        }
        public void UnSubscribe(ChangesCategory cat,ChangesHandler subscriber) {
            categories[cat].subsc -= subscriber;
        }
        #region Helpers
        private void LockSelections() { selectinLockCount++; }
        private void UnlockSelections() { selectinLockCount--; }
        /// <summary>
        /// True while any CallViewsUpdate is in progress.
        /// </summary>
        public bool AreSelectionsLocked { get { return selectinLockCount != 0; } }

        protected void NotifyUpdate() {
            // Fires only if something set wasUpdate since the last notification, then clears it so
            // the next handler starts fresh.
            if(wasUpdate) curCellChange.Generate(null);
            wasUpdate = false;
        }

        protected void Update() {
            currentStrategiesObj.Update();
            wasUpdate = true;
        }

        /// <summary>
        /// Locks selections for the whole view dispatch so a view reacting to the change cannot
        /// start a new selection; the finally block unlocks and notifies even when a view throws,
        /// and the exception still propagates afterwards.
        /// </summary>
        protected void CallViewsUpdate(ChangesCategory _cat,object data) {
            LockSelections();
            try {
                categories[_cat].Invoke(data);
            }
            finally {
                UnlockSelections();
                NotifyUpdate();
            }
        }
        #endregion

        #region ChangesHandlers
        protected void OnSelectionChangeHandler(object data) {
            categories[ChangesCategory.CurrentSelectionChange].Invoke(data);
        }

        private void GridContentChangeHandler(object data) {
            // A null payload casts to null without error; any object that is not a
            // GridRangeOwnedChanging throws InvalidCastException here.
            GridRangeOwnedChanging _data = (GridRangeOwnedChanging)data;
            if (_data == null || _data.ChangeType != ChangeType.Change) {
                Update();
            }
            else {
                Update();
            }
            CallViewsUpdate(ChangesCategory.GridContentChange,data);
        }

        private void DataRangeTypeChangeHandler(object data) {
            CallViewsUpdate(ChangesCategory.DataRangeTypeChanged,data);
        }

        private void WSPLoadEventHandler(object data) {
            CallViewsUpdate(ChangesCategory.WSPCompleteLoadEvent,data);
        }

        private void StrategiesCollectionChangeHandler(object data) {
            StrategyChangeInfo _data = (StrategyChangeInfo)data;
            // With no payload the strategies are refreshed; a Move reselects the strategy given by
            // Second and flags wasUpdate without refreshing; a Change only notifies views; Insert
            // and Delete refresh.
            if (data == null) {
                Update();
            }
            else {
                if (_data.ChangeType == ChangeType.Move) {
                    // Runs before CallViewsUpdate, so selections are unlocked here unless this
                    // handler is nested inside another dispatch, in which case SelectStrategy
                    // returns early.
                    SelectStrategy(_data.Second);
                    // Marks the selection as updated so NotifyUpdate fires the selection event
                    // after the views run, even though Update was not called.
                    wasUpdate = true;
                }
                else if (_data.ChangeType != ChangeType.Change) {
                    Update();
                }
            }
            CallViewsUpdate(ChangesCategory.StrategiesCollectionChange,data);
        }

        private void SignalsCollectionChangeHandler(object data) {
            SignalChangeInfo _data = (SignalChangeInfo)data;
            if (data == null) {
                // Calls currentStrategiesObj.Update directly rather than Update, so wasUpdate
                // stays unset and no selection event is generated for signal changes.
                currentStrategiesObj.Update();
            }
            else {
                if (_data.ChangeType == ChangeType.Move) {
                    // After a signal move, the signal list of the strategy that owns Second is
                    // selected.
                    SelectSignalList(_data.Second.StrategyID);
                }
                else if (_data.ChangeType != ChangeType.Change) {
                    currentStrategiesObj.Update();
                }

            }
            CallViewsUpdate(ChangesCategory.SignalsCollectionChange,data);
        }

        private void GridErroneousRowsHandler(object data) {
            CallViewsUpdate(ChangesCategory.GridErroneousRows,data);
        }
        private void StrategyNameChangedHandler(object data) {
            CallViewsUpdate(ChangesCategory.StrategyNameChanged,data);
        }

        #endregion

        #region Public methods
        public IPortfolioManager PortfolioManager {
            // Write-only; pushes the manager to all five selection objects. SelectColumn and the
            // row, cell and strategy selection methods dereference it, so it must be set before
            // they are called.
            set { portfolioManager = value; currentSymbolsObj.PortfolioManager = value; currentStrategiesObj.PortfolioManager = value; currentSymbolListObj.PortfolioManager = value; currentSignalListObj.PortfolioManager = value; currentSignalsObj.PortfolioManager = value; }
        }

        /// <summary>
        /// The single-target Select methods share one pattern: reset the inner state of the other
        /// selection objects, then change the outer context of the target, so only one kind of
        /// selection is active.
        /// </summary>
        public void SelectSymbolList(int index) {
            if (AreSelectionsLocked) return;

            currentStrategiesObj.ResetInner();
            currentSymbolsObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ResetInner();
            currentSymbolListObj.ChangeOuter(new CurrentSymbolListContext(index));
        }

        /// <summary>
        /// Like SelectSymbolList, but it also selects symbols afterwards, using the list index as
        /// the owning strategy index. Example: index 2 gives one GridRangeOwned(2,
        /// GridRange.Start).
        /// </summary>
        public void SelectSymbolListWithSymbols(int index) {
            if (AreSelectionsLocked) return;

            currentStrategiesObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ResetInner();
            currentSymbolsObj.ResetInner();
            currentSymbolListObj.ChangeOuter(new CurrentSymbolListContext(index));
            SelectionRangeStrategySymbol(new int[] { index });
        }

        /// <summary>
        /// Builds one range per index, each starting at GridRange.Start and owned by that index;
        /// null or no indexes still set an empty symbols context. It has no lock check of its own
        /// and relies on its callers.
        /// </summary>
        private void SelectionRangeStrategySymbol(params int[] indexes) {
            GridRange first = GridRange.Start;
            List<GridRangeOwned> rg = new List<GridRangeOwned>();
            if (indexes != null && indexes.Length > 0) {
                foreach (int i in indexes) {
                    rg.Add(new GridRangeOwned(i, first));
                }
            }
            currentSymbolsObj.ChangeOuter(new CurrentSymbolsContext(rg));
        }

        public void SelectStrategy(int index) {
            if (AreSelectionsLocked) return;

            currentSymbolsObj.ResetInner();
            currentSymbolListObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ResetInner();

            currentStrategiesObj.ChangeOuter(new CurrentStrategyContext(index));
        }

        /// <summary>
        /// The strategies and symbols objects are not reset because both receive new contexts here;
        /// with no indexes the strategy context is kept and the symbols get an empty context.
        /// </summary>
        public void SelectStrategyWithSymbols(params int[] indexes) {
            if (AreSelectionsLocked) return;

            currentSymbolListObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ResetInner();
            if (indexes != null && indexes.Length > 0)
                currentStrategiesObj.ChangeOuter(new CurrentStrategyContext(new List<int>(indexes)));
            SelectionRangeStrategySymbol(indexes);
        }

        /// <summary>
        /// Spans the whole column in every strategy grid, rows 0 to RowCount-1. Example: two
        /// strategies with 5 and 3 rows and columnID 1 give (0,1)-(4,1) owned by 0 and (0,1)-(2,1)
        /// owned by 1. The lock is checked in SelectSymbols.
        /// </summary>
        public void SelectColumn(int columnID) {
            List<GridRangeOwned> rg = new List<GridRangeOwned>();
            for (int i = 0; i < portfolioManager.Strategies.Count; i++) {
                GridRange first = new GridRange(new GridRC(0, columnID), new GridRC(portfolioManager.Strategies[i].Grid.RowCount - 1, columnID));
                rg.Add(new GridRangeOwned(i, first));
            }
            SelectSymbols(rg);
        }

        public void SelectTrSymbol(int strategy, int index) {
            if (AreSelectionsLocked) return;
            // Row index across all columns. Example: index 3 in a 4-column grid gives (3,0)-(3,3).
            GridRange first = new GridRange(new GridRC(index, 0), new GridRC(index, portfolioManager.Strategies[strategy].Grid.ColumnCount - 1));
            List<GridRangeOwned> rg = new List<GridRangeOwned>();
            rg.Add(new GridRangeOwned(strategy, first));
            SelectSymbols(rg);
        }

        public void SelectTrSymbols(List<GridRangeOwned> _list) {
            if (AreSelectionsLocked) return;

            List<GridRangeOwned> _result = new List<GridRangeOwned>();
            // Keeps only the row span of each input range and widens it to every column of its
            // strategy's grid. Example: rows 2-4 in a 6-column grid become (2,0)-(4,5).
            foreach (GridRangeOwned _range in _list) {
                int _r_last = portfolioManager.Strategies[_range.ID].Grid.ColumnCount - 1;
                GridRange _subrange = new GridRange(new GridRC(_range.Range.From.Row, 0), new GridRC(_range.Range.To.Row, _r_last));
                _result.Add(new GridRangeOwned(_range.ID, _subrange));
            }
            SelectSymbols(_result);
        }

        public bool SelectNextNonEmptyTrSymbol(int strategy, int index) {
            if (AreSelectionsLocked) return false;

            // Scans column 0 from row index downward and selects the first cell with text.
            // Example: index 2, with rows 2 and 3 empty and row 4 filled, selects (4,0). Returns
            // false, with no selection change, when locked or when no later row has text.
            for (int i = index; portfolioManager.Strategies[strategy].Grid.RowCount > i; i++) {
                if (portfolioManager.Strategies[strategy].Grid.Strings[i, 0].Length != 0) {
                    GridRange first = new GridRange(new GridRC(i, 0), new GridRC(i, 0));
                    List<GridRangeOwned> rg = new List<GridRangeOwned>();
                    rg.Add(new GridRangeOwned(strategy, first));
                    SelectSymbols(rg);
                    return true;
                }
            }
            return false;
        }

        public void SelectInfSymbol(int strategy, int r, int c) {
            if (AreSelectionsLocked) return;
            GridRange first = new GridRange(new GridRC(r, c), new GridRC(r, c));
            List<GridRangeOwned> rg = new List<GridRangeOwned>();
            rg.Add(new GridRangeOwned(strategy, first));
            SelectSymbols(rg);
        }

        public bool SelectNextNonEmptyInfSymbol(int strategy, int r, int c) {
            if (AreSelectionsLocked) return false;
            // Same search along row r, moving right from column c.
            for (int i = c; portfolioManager.Strategies[strategy].Grid.ColumnCount > i; i++) {
                if (portfolioManager.Strategies[strategy].Grid.Strings[r, i].Length != 0) {
                    GridRange first = new GridRange(new GridRC(r, i), new GridRC(r, i));
                    List<GridRangeOwned> rg = new List<GridRangeOwned>();
                    rg.Add(new GridRangeOwned(strategy, first));
                    SelectSymbols(rg);
                    return true;
                }
            }
            return false;
        }

        public void SelectStrategySymbols(int strategy) {
            if (AreSelectionsLocked) return;
            // The whole grid of the strategy, from GridRC.Start to its last row and column.
            GridRange first = new GridRange(GridRC.Start, new GridRC(portfolioManager.Strategies[strategy].Grid.RowCount - 1, portfolioManager.Strategies[strategy].Grid.ColumnCount - 1));
            List<GridRangeOwned> rg = new List<GridRangeOwned>();
            rg.Add(new GridRangeOwned(strategy, first));
            SelectSymbols(rg);
        }

        public void SelectSymbol(GridRangeOwned _item) {
            List<GridRangeOwned> list = new List<GridRangeOwned>(1);
            list.Add(_item);
            SelectSymbols(list);
        }

        /// <summary>
        /// Every symbol selection passes through here, so this is where their lock check happens.
        /// </summary>
        public void SelectSymbols(List<GridRangeOwned> _list) {
            if (AreSelectionsLocked) return;
            currentStrategiesObj.ResetInner();
            currentSymbolListObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ResetInner();
            currentSymbolsObj.ChangeOuter(new CurrentSymbolsContext(_list));
        }

        public void SelectSignalList(int index) {
            if (AreSelectionsLocked) return;
            currentStrategiesObj.ResetInner();
            currentSymbolListObj.ResetInner();
            currentSymbolsObj.ResetInner();
            currentSignalsObj.ResetInner();
            currentSignalListObj.ChangeOuter(new CurrentSignalListContext(index));
        }

        public void SelectSignal(SignalIdOwned _signal) {
            List<SignalIdOwned> list = new List<SignalIdOwned>();
            list.Add(_signal);
            SelectSignals(list);
        }
        public void SelectSignals(List<SignalIdOwned> _signals) {
            if (AreSelectionsLocked) return;
            currentStrategiesObj.ResetInner();
            currentSymbolListObj.ResetInner();
            currentSymbolsObj.ResetInner();
            currentSignalListObj.ResetInner();
            currentSignalsObj.ChangeOuter(new CurrentSignalsContext(_signals));
        }

        public void Dispose() {
            // Unsubscribes each translator from the environment; after Clear, Subscribe and
            // UnSubscribe throw KeyNotFoundException.
            foreach (var item in categories.Values) {
                item.Dispose();
            }
            categories.Clear();
        }
        #endregion
    }
}
