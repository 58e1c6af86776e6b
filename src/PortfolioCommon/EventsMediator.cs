/*
 * Maps each ChangesCategory to a ConcreteCategory that listens to one or more EventsID generators
 * from the inherited factory, so a subscriber names a category and hears about any of its events.
 * The constructor builds the whole table once; Subscribe, SubscribeHighPriority and their
 * UnSubscribe counterparts only add or remove handlers on an existing category. One EventsID can
 * feed several categories, so a single change may reach many subscribers: StrategyChange reaches
 * CalculationExecutionChange, CalculationResultsChange, StrategyNameChanged and WorkspaceChange.
 */
using System.Collections.Generic;
using PMAdapterInterface.environment;
using TSSupport.ActiveObject;
using System.Windows.Forms;

namespace PortfolioCommon
{
    class EventsMediator : EventsGeneratorsFactoryBase, IChangesNotifier, IChangesNotifierHighPriority
    {
        private readonly Dictionary<ChangesCategory,ConcreteCategory> categories = new Dictionary<ChangesCategory,ConcreteCategory>();

        public EventsMediator()
        {
            // Shared list for the two categories that react to any portfolio change; each adds one
            // more ID of its own through the array overload of CreateCategory.
            EventsID[] portfolioEvents = new EventsID[] {EventsID.NoCategory,
                                            EventsID.StrategiesCollectionChange,
                                            EventsID.StrategyChange,
                                            EventsID.StrategyNameChanged,
                                            EventsID.SignalsCollectionChange,
                                            EventsID.PMMSignalChanged };
            CreateCategory(ChangesCategory.NoCategory, EventsID.NoCategory);
            // Resolves to the array overload, so this category hears the six portfolio events plus
            // ModeChanged.
            CreateCategory(ChangesCategory.CalculationExecutionChange, portfolioEvents,EventsID.ModeChanged);
            CreateCategory(ChangesCategory.CalculationResultsChange, 
                           EventsID.CalculationResultsChange, EventsID.StrategyChange, EventsID.StrategiesCollectionChange, 
                           EventsID.SignalsCollectionChange, EventsID.PMMSignalChanged, EventsID.ModeChanged);
            CreateCategory(ChangesCategory.CurrentSelectionChange, EventsID.CurrentSelectionChange);
            CreateCategory(ChangesCategory.GridContentChange, EventsID.GridContentChange);
            CreateCategory(ChangesCategory.StrategiesCollectionChange, EventsID.StrategiesCollectionChange);
            CreateCategory(ChangesCategory.DataRangeTypeChanged, EventsID.DataRangeTypeChanged);
            CreateCategory(ChangesCategory.GridErroneousRows, EventsID.GridErroneousRows, EventsID.StartTest, EventsID.StopTest);
            CreateCategory(ChangesCategory.StrategyNameChanged, EventsID.StrategyNameChanged, EventsID.StrategyChange);
            CreateCategory(ChangesCategory.DefaultSymbolInfoChange,EventsID.DefaultSymbolInfoChange);
            CreateCategory(ChangesCategory.WorkspaceChange, portfolioEvents, EventsID.WorkspaceChange);
            CreateCategory(ChangesCategory.WorkspaceNameChange, EventsID.WorkspaceNameChange);
            CreateCategory(ChangesCategory.ClipBoardContentChange, EventsID.ClipBoardContentChange);
            CreateCategory(ChangesCategory.SignalsCollectionChange, EventsID.SignalsCollectionChange);
            CreateCategory(ChangesCategory.StartRTCalc, EventsID.StartRTCalc);
            CreateCategory(ChangesCategory.StopRTCalc, EventsID.StopRTCalc);
            CreateCategory(ChangesCategory.PMMSignalChanged, EventsID.PMMSignalChanged);
            CreateCategory(ChangesCategory.CurrentModeChanged, EventsID.ModeChanged);
            CreateCategory(ChangesCategory.ProbablySignalsInputsChanged, EventsID.ProbablySignalsInputsChanged);
            CreateCategory(ChangesCategory.WSPCompleteLoadEvent, EventsID.WSPLoadEvent);
        }

        /// <summary>
        /// A method can have only one params array, so the shared array is registered first through
        /// the constructor and the extra IDs then go onto the same ConcreteCategory. Adding a
        /// category key twice would throw ArgumentException.
        /// </summary>
        private void CreateCategory(ChangesCategory _cat, EventsID[] ids, params EventsID[] extraIds)
        {
            ConcreteCategory cat = new ConcreteCategory(this, ids);
            cat.Register(this, extraIds);
            categories.Add(_cat, cat);
        }

        private void CreateCategory(ChangesCategory _cat, params EventsID[] arg)
        {
            categories.Add(_cat, new ConcreteCategory(this, arg));
        }

        #region IChangesNotifier Members

        public void Subscribe(ChangesCategory cat, ChangesHandler subscriber)
        {
            verify(subscriber);
            // A category missing from the table throws KeyNotFoundException, so any category a
            // caller uses must be created in the constructor.
            categories[cat].subsc += subscriber;
        }

        #endregion

        #region IChangesNotifierHighPriority Members

        public void SubscribeHighPriority(ChangesCategory cat, ChangesHandler subscriber)
        {
          verify(subscriber);
          // For each event, a category's high-priority handlers run before its ordinary ones,
          // because ConcreteCategory.on_event calls them in that order.
          categories[cat].subsc_high_priority += subscriber;
        }

        private static void verify(ChangesHandler subscriber)
        {
        }

        #endregion

        #region IChangesNotifierHighPriority Members


        public void UnSubscribeHighPriority(ChangesCategory cat, ChangesHandler subscriber)
        {
            // Removing a handler that was never added leaves the event unchanged, as with any
            // delegate removal.
            categories[cat].subsc_high_priority -= subscriber;
        }

        #endregion

        #region IChangesNotifier Members


        public void UnSubscribe(ChangesCategory cat, ChangesHandler subscriber)
        {
            categories[cat].subsc -= subscriber;
        }

        #endregion
    }
}
