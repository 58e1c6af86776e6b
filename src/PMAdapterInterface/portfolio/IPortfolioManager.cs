/*
 * Defines the portfolio manager contract and the small value types and helpers that travel with
 * it. Callers reach commands, strategies, symbol settings and portfolio properties through
 * IPortfolioManager. PortfolioManagerImpl leaves all of those to subclasses and owns an active
 * object that queues the FinishRT command after a calculation error or an AT switch, with a busy
 * flag per handler. The interval structs copy settings from each other, and an anchor flag decides
 * whether the date bound is copied too. SymbolInfo and its nested Resolution are obsolete value
 * types kept for backward compatibility, with field-wise equality and 397-based hash mixing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PMAdapterInterface.commands;
using PMAdapterInterface.environment;
using System.Diagnostics;
using PortfolioCommon.grid;

namespace PMAdapterInterface.portfolio
{
	/// <summary>
	/// Disposable, so the active object held by PortfolioManagerImpl is released through Dispose.
	/// </summary>
	public interface IPortfolioManager : IDisposable
	{
		/// <summary>
		///   Команды и состояния портфолио-менеджера
		/// </summary>
		ICommandsCollection Commands { get; }

		IPortfolioStrategies Strategies { get; }

		ISymbolsProperties SymbolsCommonSettings { get; }

		IPortfolioProperties PortfolioProperties { get; }

		IDefaultSymbolsInfo DefaultSymbolInfo { get; }

		IPortfolioAT ATRT { get; }

		[SuppressMessage( "Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Windows.Forms.DataGridViewAutoSizeColumnsMode" )]
		bool Apply_data_server_mode( DataServerMode new_mode );

		string PMMSignal { get; }
	}

	public static class _PortfolioExt
	{
		/// <summary>
		/// Joins the signal name and its inputs text with one space, so a name "X" with inputs
		/// "(1,2)" gives "X (1,2)".
		/// </summary>
		public static string ReadeableName( this ISignal signal )
		{
			return string.Format( "{0} {1}", signal.Name, signal.InputsStr );
		}

		public static string ReadeableName( this IPortfolioStrategy strat )
		{
			return strat.Name;
		}

		/// <summary>
		/// Announces a change for every strategy index without saying what changed.
		/// </summary>
		public static void FireChangeForAll( this IPortfolioStrategies _coll, IEnvironment _env )
		{
			// One generator is fetched and reused for the whole loop. Each index from 0 to Count-1
			// gets one asynchronous StrategyChangeInfo marked as Change, so an empty collection
			// raises nothing.
			IEventGenerator generator = _env.EventsGenerators.GetGenerator( EventsID.StrategyChange );
			for( int c = 0; c < _coll.Count; c++ ) {
				generator.GenerateAsync( new StrategyChangeInfo( c, ChangeType.Change ) );
			}
		}
	}

	/// <summary>
	/// A pair of dates with no check that From comes before To.
	/// </summary>
	[Serializable]
	public struct SDateInterval
	{
		public DateTime From;
		public DateTime To;

		public SDateInterval( DateTime _from, DateTime _to )
		{
			From = _from;
			To = _to;
		}

		//making symbol DateInterval from Strategy Date interval without changing To property for symbol Part
		public void Assign( SDateInterval _other )
		{
			Assign( _other, false );
		}

		/// <summary>
		/// From is always copied, but To only when anchor_to_date is true. Assigning {Jan 5, Feb 1}
		/// into {Jan 1, Mar 1} without the flag gives {Jan 5, Mar 1}, and with it gives {Jan 5, Feb
		/// 1}.
		/// </summary>
		public void Assign( SDateInterval _other, bool anchor_to_date )
		{
			From = _other.From;
			if( anchor_to_date ) {
				To = _other.To;
			}
		}
	}

	/// <summary>
	///   DT_BACK_INTERVAL
	/// </summary>

	[Serializable]
	public struct SBackInterval : IEquatable<SBackInterval>
	{
		/// <summary>
		/// The members carry explicit values 2 and 3, which is where the cast in GetHashCode starts
		/// the hash.
		/// </summary>
		public enum BackType
		{
			BarsBack = 2,
			DaysBack = 3 
		}

		public BackType BT;

		public DateTime From;

		public int Count;

		public SBackInterval( BackType _BT, DateTime _From, int _Count )
		{
			BT = _BT;
			From = _From;
			Count = _Count;
		}

		public void Assign( SBackInterval _other )
		{
			Assign( _other, false );
		}

		/// <summary>
		/// BT and Count are always copied, but From only when anchor_from_date is true. The
		/// one-argument overload passes false, so it keeps this instance's own start date.
		/// </summary>
		public void Assign( SBackInterval _other, bool anchor_from_date )
		{
			BT = _other.BT;
			Count = _other.Count;
			if( anchor_from_date ) {
				From = _other.From;
			}
		}

		public static bool operator ==( SBackInterval _left, SBackInterval _right )
		{
			return _left.Equals( _right );
		}

		public static bool operator !=( SBackInterval _left, SBackInterval _right )
		{
			return !( _left == _right );
		}

		#region IEquatable<SBackInterval> Members

		/// <summary>
		/// Two intervals are equal only when kind, start date and count all match. The == and !=
		/// operators route through this method.
		/// </summary>
		public bool Equals( SBackInterval obj )
		{
			return ( obj.BT == BT ) && ( obj.From.Equals( From ) && obj.Count == Count );
		}

		#endregion

		/// <summary>
		/// The exact-type test means a boxed value of any other type compares unequal.
		/// </summary>
		public override bool Equals( object obj )
		{
			if( obj.GetType() != typeof( SBackInterval ) ) {
				return false;
			}
			return Equals( (SBackInterval) obj );
		}

		public override int GetHashCode()
		{
			// Unchecked lets the multiply by 397 wrap on overflow instead of throwing. Each field
			// is folded into the running value in turn, so the same fields give the same hash.
			unchecked {
				int hash = (int) BT;
				hash = ( hash * 397 ) ^ From.GetHashCode();
				hash = ( hash * 397 ) ^ Count;
				return hash;
			}
		}

	}

	public static class IPrefCurrencyExt
	{
		/// <summary>
		/// Forwards the value string unchanged to PrefCurrency.GetValueSign and returns its result.
		/// </summary>
		public static string ValueSign( string _value )
		{
			return PortfolioCommon.PrefCurrency.GetValueSign( _value );
		}
	}

	/// <summary>
	/// Holds one double per EPotLossPerCntrctMode member, plus which mode is current.
	/// </summary>
	[Serializable]
	public class PotentialLossRules
	{
		public enum EPotLossPerCntrctMode
		{
			Absolute,
			Relative
		}

		public EPotLossPerCntrctMode Current;

		/// <summary>
		/// The mode's integer value is the array index: Absolute reads slot 0 and Relative reads
		/// slot 1. A cast value outside the enum throws IndexOutOfRangeException.
		/// </summary>
		public double GetValue(EPotLossPerCntrctMode _mode ) {
			return Values[(int) _mode];
		}

		public void SetValue(EPotLossPerCntrctMode _mode, double _value ) {
			Values[ (int)_mode ] = _value;
		}

		/// <summary>
		/// Copies each stored value element by element into this instance's own array and then
		/// copies Current. Afterwards the two objects share no array, so later SetValue calls on
		/// either side stay separate.
		/// </summary>
		public void Assign( PotentialLossRules _other ) {
			for( int i = 0; i < Values.Length; i++ ) {
				Values[ i ] = _other.Values[i];
			}
			Current = _other.Current;
		}

		/// <summary>
		/// Sized from the enum's member count, currently two, so adding a mode adds a slot without
		/// other changes.
		/// </summary>
		private readonly double[] Values = new double[Enum.GetValues(typeof(EPotLossPerCntrctMode)).Length];  
	}


	/// <summary>
	/// Subclasses supply every member of the interface. This base adds one-shot disposal and two
	/// protected handlers that run FinishRT through m_events instead of on the caller's thread.
	/// </summary>
	public abstract class PortfolioManagerImpl : IPortfolioManager
	{
		/// <summary>
		/// The queue that OnCalcError and OnSwitchedAT post their work to. Dispose releases it.
		/// </summary>
		readonly TSSupport.ActiveObject.ActiveObject m_events = new TSSupport.ActiveObject.ActiveObjectOnWindowMessages( true );

		#region IPortfolioManager Members

		public abstract ICommandsCollection Commands
		{
			get;
		}

		public abstract IPortfolioStrategies Strategies
		{
			get;
		}

		public abstract ISymbolsProperties SymbolsCommonSettings
		{
			get;
		}

		public abstract IPortfolioProperties PortfolioProperties
		{
			get;
		}

		public abstract IDefaultSymbolsInfo DefaultSymbolInfo
		{
			get;
		}

		public abstract IPortfolioAT ATRT
		{
			get;
		}

		public abstract bool Apply_data_server_mode( DataServerMode new_mode );

		#endregion

		public abstract string PMMSignal
		{
			get;
		}

		/// <summary>
		/// The disposed flag makes a second call return at once, so m_events is disposed only once.
		/// An override should call this base method so the queue is released.
		/// </summary>
		public virtual void Dispose()
		{
			if( disposed ) {
				return;
			}
			disposed = true;
			m_events.Dispose();
		}

		protected volatile bool disposed = false;

		/// <summary>
		/// Set only while a queued OnCalcError action is running. A new OnCalcError call seen
		/// during that time is dropped rather than queued.
		/// </summary>
		private bool m_on_calc_error_executing;

		private bool m_switching_AT_executing;


		/// <summary>
		/// Skips with a trace message while its own action is running. Otherwise it queues an
		/// action that sets the flag, runs FinishRT if that command is enabled, and clears the flag
		/// in finally, so an exception from Do cannot leave the flag stuck.
		/// </summary>
		protected void OnCalcError()
		{
			if( m_on_calc_error_executing ) {
				System.Diagnostics.Trace.TraceInformation( "!!!OnCalcError m_on_calc_error_executing = true RETURN" );
				return;
			}
			System.Diagnostics.Trace.TraceInformation( "OnCalcError" );
			m_events.DoAsync( new TSSupport.ActiveObject.TVoidFunc(
				() => {
					m_on_calc_error_executing = true;
					try {
						ICommand cmd = Commands.GetCommand( CommandID.FinishRT );
						if( cmd.Enabled ) {
							System.Diagnostics.Trace.TraceInformation( "CommandID.FinishRT Do" );
							cmd.Do();
						}
					} finally {
						m_on_calc_error_executing = false;
					}
			} ) );
		}

		/// <summary>
		/// Works like OnCalcError but has its own flag, and passes ctx to FinishRT.
		/// </summary>
		protected void OnSwitchedAT( int ctx )
		{
			if( m_switching_AT_executing ) {
				System.Diagnostics.Trace.TraceInformation( "!!!OnSwitchedAT m_switching_AT_executing = true RETURN" );
				return;
			}
			System.Diagnostics.Trace.TraceInformation( "OnSwitchedAT" );
			m_events.DoAsync( new TSSupport.ActiveObject.TVoidFunc( 
				() => {
					// The flag is checked again inside the queued action, because another
					// OnSwitchedAT action may have been queued before the first one started
					// running.
					if( m_switching_AT_executing ) {
						return;
					}
					m_switching_AT_executing = true;
						try {
							ICommand cmd = Commands.GetCommand( CommandID.FinishRT );
							if( cmd.Enabled ) {
								System.Diagnostics.Trace.TraceInformation( "CommandID.FinishRT Do" );
								// This overload of Do receives the caller's ctx, whereas
								// OnCalcError calls Do with no arguments.
								cmd.Do(ctx);
							}
						} finally {
							m_switching_AT_executing = false;
						}
			} ) );
		}
	}


	/// <summary>
	/// Marked obsolete and kept only for backward compatibility. It describes a data series by
	/// name, feed, exchange, resolution, session and chart settings.
	/// </summary>
	[Serializable]
	[Obsolete( "Оставлено тока для обратной совместимости по всп" )]
	public struct SymbolInfo : IEquatable<SymbolInfo>
	{
		[Serializable]
		[Obsolete( "Оставлено тока для обратной совместимости по всп" )]
		public struct Resolution : IEquatable<Resolution>
		{
			public int Type_;
			public int Size_;

			public Resolution( int _Type, int _Size )
			{
				Type_ = _Type;
				Size_ = _Size;
			}

			
			#region IEquatable<Resolution> Members
			/// <summary>
			/// A resolution equals another only when both Type_ and Size_ match.
			/// </summary>
			public bool Equals( Resolution obj )
			{
				return ( obj.Type_ == Type_ && obj.Size_ == Size_ );
			}

			#endregion
			public static bool operator ==( Resolution first, Resolution second )
			{
				return first.Equals( second );
			}

			public static bool operator !=( Resolution first, Resolution second )
			{
				return !( first == second );
			}

			public override bool Equals( object obj )
			{
				if( obj.GetType() != typeof( Resolution ) ) {
					return false;
				}
				return Equals( (Resolution) obj );
			}

			/// <summary>
			/// For Resolution(4, 1) the hash is (4*397)^1 = 1588^1 = 1589.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked {
					return ( Type_ * 397 ) ^ Size_;
				}
			}
		}


		#region DataSignaturesProvision
		public string Name_;

		public string DataFeed_;

		public string Exchange_;

		public int Category_;

		public Resolution Resolution_;

		public int FieldType_;

		public int SessionType_;

		public int VolumeType_;

		public string SessionName_;

		public bool BuildDayFromMinutes_;

		public bool BreakOnSession_;

		public int ChartType_;

		public string PluginInfo_;

		public string PluginParams_;

		/// <summary>
		/// Each shorter constructor fills the next parameter with a fixed default and forwards.
		/// SymbolInfo("X") ends with a fixed feed name, exchange "", category 254, Resolution(4,1),
		/// field type 201, session type 0, session name "", volume type 0, both flags false, chart
		/// type 0 and null plugin strings.
		/// </summary>
		public SymbolInfo( string _Name )
			: this( _Name, "Interactive Brokers" )
		{
		}

		public SymbolInfo( string _Name, string _DataFeed )
			: this( _Name, _DataFeed, "" )
		{
		}

		public SymbolInfo( string _Name, string _DataFeed, string _Exchange )
			: this( _Name, _DataFeed, _Exchange, 254 )
		{
		}

		public SymbolInfo( string _Name, string _DataFeed, string _Exchange, int _Category )
			: this( _Name, _DataFeed, _Exchange, _Category, new Resolution( 4, 1 ) )
		{
		}

		public SymbolInfo( string _Name, string _DataFeed, string _Exchange, int _Category, Resolution _Resolution )
			: this( _Name, _DataFeed, _Exchange, _Category, _Resolution, 201 )
		{
		}

		public SymbolInfo( string _Name,
			               string _DataFeed,
			               string _Exchange,
			               int _Category,
			               Resolution _Resolution,
			               int _FieldType )
			: this( _Name, _DataFeed, _Exchange, _Category, _Resolution, _FieldType, 0, "" )
		{
		}

		public SymbolInfo( string _Name,
			               string _DataFeed,
			               string _Exchange,
			               int _Category,
			               Resolution _Resolution,
			               int _FieldType,
			               int _SessionType,
			               string _SessionName )
			: this( _Name, _DataFeed, _Exchange, _Category, _Resolution, _FieldType, _SessionType, _SessionName, 0, false, false, 0, null, null )
		{
		}

		/// <summary>
		/// The only constructor that assigns fields; all the shorter overloads end up here.
		/// </summary>
		public SymbolInfo( string _Name,
			               string _DataFeed,
			               string _Exchange,
			               int _Category,
			               Resolution _Resolution,
			               int _FieldType,
			               int _SessionType,
			               string _SessionName,
			               int _VolumeType,
			               bool buildDayFromMinutes,
			               bool breakOnSession,
			               int chartType,
			               string pluginInfo,
			               string pluginParams )
		{
			Name_ = _Name;
			DataFeed_ = _DataFeed;
			Exchange_ = _Exchange;
			Category_ = _Category;
			Resolution_ = _Resolution;
			FieldType_ = _FieldType;
			SessionType_ = _SessionType;
			SessionName_ = _SessionName;
			VolumeType_ = _VolumeType;
			BuildDayFromMinutes_ = buildDayFromMinutes;
			BreakOnSession_ = breakOnSession;
			ChartType_ = chartType;
			PluginInfo_ = pluginInfo;
			PluginParams_ = pluginParams;
		}

		#endregion

		/// <summary>
		/// Needs both a name and a feed: a null or empty value in either one makes the value empty.
		/// </summary>
		public bool Empty
		{
			get { return String.IsNullOrEmpty( Name_ ) || String.IsNullOrEmpty( DataFeed_ ); }
		}

		public static bool operator ==( SymbolInfo first, SymbolInfo second )
		{
			return first.Equals( second );
		}

		public static bool operator !=( SymbolInfo first, SymbolInfo second )
		{
			return !( first == second );
		}

		#region IEquatable<SymbolInfo> Members

		/// <summary>
		/// Compares every field except PluginInfo_ and PluginParams_, so two values that differ
		/// only in plugin strings are equal. Strings go through static object.Equals, so two null
		/// strings match.
		/// </summary>
		public bool Equals( SymbolInfo obj )
		{
			return ( Equals( obj.Name_, Name_ )
			         && Equals( obj.DataFeed_, DataFeed_ )
			         && Equals( obj.Exchange_, Exchange_ )
			         && obj.Category_ == Category_
			         && obj.Resolution_.Equals( Resolution_ )
			         && obj.FieldType_ == FieldType_
			         && obj.SessionType_ == SessionType_
			         && Equals( obj.SessionName_, SessionName_ )
			         && obj.VolumeType_ == VolumeType_
			         && obj.BuildDayFromMinutes_ == BuildDayFromMinutes_
			         && obj.BreakOnSession_ == BreakOnSession_
			         && obj.ChartType_ == ChartType_ );
		}

		#endregion

		/// <summary>
		///   Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
		/// </summary>
		/// <returns> true if the specified object  is equal to the current object; otherwise, false. </returns>
		/// <param name="obj"> The <see cref="T:System.Object" /> to compare with the current <see cref="T:System.Object" /> . </param>
		/// <exception cref="T:System.NullReferenceException">The <paramref name="obj" /> parameter is null.</exception>
		/// <filterpriority>2</filterpriority>
		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		public override bool Equals( object obj )
		{
			if( obj.GetType() != typeof( SymbolInfo ) ) {
				return false;
			}
			return Equals( (SymbolInfo) obj );
		}

		/// <summary>
		///   Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns> A hash code for the current <see cref="T:System.Object" /> . </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			// Null strings add 0, and the other fields are mixed with the same wrapping 397
			// multiply. Only fields that Equals also compares take part, so equal values always
			// hash alike.
			unchecked {
				int hashCode = ( Name_ != null ? Name_.GetHashCode() : 0 );
				hashCode = ( hashCode * 397 ) ^ ( DataFeed_ != null ? DataFeed_.GetHashCode() : 0 );
				hashCode = ( hashCode * 397 ) ^ ( Exchange_ != null ? Exchange_.GetHashCode() : 0 );
				hashCode = ( hashCode * 397 ) ^ Category_;
				hashCode = ( hashCode * 397 ) ^ Resolution_.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ FieldType_;
				hashCode = ( hashCode * 397 ) ^ SessionType_;
				hashCode = ( hashCode * 397 ) ^ ( SessionName_ != null ? SessionName_.GetHashCode() : 0 );
				hashCode = ( hashCode * 397 ) ^ VolumeType_;
				hashCode = ( hashCode * 397 ) ^ BreakOnSession_.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ ChartType_.GetHashCode();
				return hashCode;
			}
		}

	}


	/// <summary>
	/// Three independent flags for a symbol: enabled, valid, and incompatible data range.
	/// </summary>
	public struct SymbolAttributes
	{
		public bool Enabled;
		public bool Valid;
		public bool IncompatibleDataRange;

		public SymbolAttributes( bool enabled, bool valid, bool incompatibleDataRange )
		{
			Enabled = enabled;
			Valid = valid;
			IncompatibleDataRange = incompatibleDataRange;
		}
	}
}
