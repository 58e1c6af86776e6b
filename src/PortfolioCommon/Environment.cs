/*
 * Holds the shared state of a portfolio session: one events mediator behind every event and
 * notifier interface, one data mediator behind every current-selection property, and the current
 * calculation mode. Setting the portfolio manager passes it on to the data mediator. Changing the
 * mode to a new value raises ModeChanged asynchronously. Dispose releases the mediators and the
 * async helper once.
 */
using System;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PortfolioCommon
{

	public class Environment : IEnvironment
	{
		private readonly EventsMediator eventsMediator;
		readonly TSSupport.ActiveObject.ActiveObject m_async_helper = new TSSupport.ActiveObject.ActiveObjectOnWindowMessages( true );

		public TSSupport.ActiveObject.ActiveObject AsyncHelper
		{
			get
			{
				return m_async_helper;
			}
		}

		/// <summary>
		/// The data mediator is given this environment during construction, and the mode starts as
		/// Original without raising any event.
		/// </summary>
		public Environment()
		{
			eventsMediator = new EventsMediator();
			dataMediator = new DataMediator( this );
			m_mode = Mode.Original;
		}

		private IPortfolioManager portfolioManager;
		/// <summary>
		/// Write-only. Each assignment is also pushed into the data mediator so both hold the same
		/// manager.
		/// </summary>
		public IPortfolioManager PortfolioManager
		{
			set
			{
				portfolioManager = value;
				dataMediator.PortfolioManager = portfolioManager;
			}
		}

		private readonly DataMediator dataMediator;

		public DataMediator DataMediator
		{
			get
			{
				return dataMediator;
			}
		}

		/// <summary>
		/// This property and CurrentSymbolsObj return the same object, one typed as the interface
		/// and one as the concrete class. The strategies and symbol-list pairs work the same way.
		/// </summary>
		public ICurrentSymbolsEx CurrentSymbols
		{
			get { return dataMediator.currentSymbolsObj; }
		}

		public CurrentSymbols CurrentSymbolsObj
		{
			get { return dataMediator.currentSymbolsObj; }
		}

		public ICurrentStrategiesEx CurrentStrategies
		{
			get { return dataMediator.currentStrategiesObj; }
		}

		public CurrentStrategies CurrentStrategiesObj
		{
			get { return dataMediator.currentStrategiesObj; }
		}

		public ICurrentSymbolListEx CurrentSymbolList
		{
			get { return dataMediator.currentSymbolListObj; }
		}

		public CurrentSymbolList CurrentSymbolListObj
		{
			get { return dataMediator.currentSymbolListObj; }
		}

		/// <summary>
		/// EventsGenerators, ChangesNotifier and ChangesNotifierEx all return the one events
		/// mediator.
		/// </summary>
		public IEventsGeneratorsFactory EventsGenerators
		{
			get { return eventsMediator; }
		}

		public IChangesNotifier ChangesNotifier
		{
			get { return eventsMediator; }
		}

		/// <summary>
		/// Always throws unless a subclass overrides it.
		/// </summary>
		public virtual IntPtr MainHwnd
		{
			get { throw new Exception( "The method or operation is not implemented." ); }
		}

		private Mode m_mode;


		public Mode CurrentMode
		{
			get { return m_mode; }
			// A value outside Original, RT and AT throws before any state changes. The field is
			// updated before the event is queued. Assigning the current mode again raises nothing.
			set
			{
				switch( value ) {
				case Mode.Original:
				case Mode.RT:
				case Mode.AT:
					break;
				default:
					throw new ArgumentOutOfRangeException( "Invalid mode value" );
				}
				bool fire = ( m_mode != value );

				m_mode = value;

				if( fire ) {
					EventsGenerators.GetGenerator( EventsID.ModeChanged ).GenerateAsync( null );
				}
			}
		}

		public bool IsCurrentModeATorRT
		{
			get { return ( Mode.AT == CurrentMode || Mode.RT == CurrentMode ); }
		}


		public String WspName
		{
			get;
			set;
		}

		#region IEnvironment Members

		public ICurrentSignalsEx CurrentSignals
		{
			get
			{
				return dataMediator.currentSignalsObj;
			}
		}

		public ICurrentSignalListEx CurrentSignalList
		{
			get { return dataMediator.currentSignalListObj; }
		}

		public IChangesNotifierHighPriority ChangesNotifierEx
		{
			get { return eventsMediator; }
		}

		#endregion



		/// <summary>
		/// Disposes the events mediator, then the async helper, then the data mediator. A second
		/// call returns at once.
		/// </summary>
		public void Dispose()
		{
			if( disposed ) {
				return;
			}
			disposed = true;
			eventsMediator.Dispose();
			m_async_helper.Dispose();
			dataMediator.Dispose();
		}

		private volatile bool disposed;
	}

}
