/*
 * Declares the event plumbing of the environment: generators that raise changes for one EventsID
 * each, a factory that hands them out, and notifiers where subscribers register a handler for one
 * ChangesCategory. The two enums are separate lists that share many names but not all: ModeChanged
 * beside CurrentModeChanged, WSPLoadEvent beside WSPCompleteLoadEvent, and
 * CalculationExecutionChange has no EventsID of that name.
 */
namespace PMAdapterInterface.environment
{
	/// <summary>
	/// Every change carries a single untyped payload, so a handler must know what to cast it to for
	/// its category.
	/// </summary>
	public delegate void ChangesHandler( object data );

	/// <summary>
	/// Sources of change events; EventsGeneratorsFactoryBase makes one generator for each value.
	/// </summary>
	public enum EventsID
	{
		NoCategory,
		StrategiesCollectionChange,
		StrategyChange,
		StrategyNameChanged,
		SignalsCollectionChange,
		PMMSignalChanged,
		ModeChanged,
		CalculationResultsChange,
		CurrentSelectionChange,
		GridContentChange,
		DataRangeTypeChanged,
		GridErroneousRows,
		StartTest,
		StopTest,
		DefaultSymbolInfoChange,
		WorkspaceChange,
		WorkspaceNameChange,
		ClipBoardContentChange,
		StartRTCalc,
		StopRTCalc,
		ProbablySignalsInputsChanged,
		WSPLoadEvent
	}

	/// <summary>
	/// What a subscriber listens to; EventsMediator feeds each category from one or more EventsID.
	/// </summary>
	public enum ChangesCategory
	{
		NoCategory,
		CalculationExecutionChange,
		CalculationResultsChange,
		CurrentSelectionChange,
		GridContentChange,
		StrategiesCollectionChange,
		DataRangeTypeChanged,
		GridErroneousRows,
		StrategyNameChanged,
		DefaultSymbolInfoChange,
		WorkspaceChange,
		WorkspaceNameChange,
		ClipBoardContentChange,
		SignalsCollectionChange,
		StartRTCalc,
		StopRTCalc,
		PMMSignalChanged,
		CurrentModeChanged,
		ProbablySignalsInputsChanged,
		WSPCompleteLoadEvent
	}

	/// <summary>
	/// The example host picks AT when "--at" is given and RT otherwise; it never picks Original.
	/// </summary>
	public enum Mode
	{
		Original,
		RT,
		AT
	}

	public interface IEventGenerator
	{
		/// <summary>
		/// Handlers attached here receive the data passed to Generate or GenerateAsync.
		/// </summary>
		event ChangesHandler Changes;

		void Generate( object data );

		void GenerateAsync( object data );
	}

	public interface IEventsGeneratorsFactory
	{
		IEventGenerator GetGenerator( EventsID ID );
	}

	public interface IChangesNotifier
	{
		/// <summary>
		/// A handler is registered for one category; to stop it, UnSubscribe must be given the same
		/// category and the same handler.
		/// </summary>
		void Subscribe( ChangesCategory cat, ChangesHandler subscriber );

		void UnSubscribe( ChangesCategory cat, ChangesHandler subscriber );
	}

	public interface IChangesNotifierHighPriority
	{
		/// <summary>
		/// Separate from IChangesNotifier, so a source can offer both a normal and a high-priority
		/// set of subscribers.
		/// </summary>
		void SubscribeHighPriority( ChangesCategory cat, ChangesHandler subscriber );

		void UnSubscribeHighPriority( ChangesCategory cat, ChangesHandler subscriber );
	}

	public interface IEnvironment
	{
		IEventsGeneratorsFactory EventsGenerators { get; }
	}
}
