/*
 * Identifies a signal by its strategy number plus an optional signal number, and wraps such
 * identifiers in change records that carry a ChangeType and, when built with one, a destination
 * identifier. Identifiers order first by strategy and then by signal number, with a missing number
 * sorting after every present one in the same strategy; equality, the operators and CompareTo all
 * follow that rule.
 */
using System;

namespace PMAdapterInterface
{
	public struct SignalIdOwned : IComparable<SignalIdOwned>, IComparable
	{
		/// <summary>
		/// Null stands for a signal with no number; equality treats two nulls as equal through
		/// Nullable.Equals.
		/// </summary>
		private readonly Int32? m_id;
		private readonly int m_StrategyID;

		public SignalIdOwned(int _StrategyID)
			: this(_StrategyID, null)
		{
		}

		public SignalIdOwned(int _StrategyID, Int32? _id)
		{
			this.m_id = _id;
			this.m_StrategyID = _StrategyID;
		}

		public Int32? Id
		{
			get { return m_id; }
		}

		public Int32 StrategyID
		{
			get { return m_StrategyID; }
		}

		public static bool operator <(SignalIdOwned left, SignalIdOwned right)
		{
			if (left.StrategyID != right.m_StrategyID)
			{
				return left.StrategyID < right.m_StrategyID;
			}

			// Reached only for the same strategy. Example: (5, null) < (5, 3) is false while (5,
			// 3) < (5, null) is true, so unnumbered signals sort last.
			if ((left.Id != right.Id || left.Id.HasValue != right.Id.HasValue))
			{
				if (!left.Id.HasValue)
				{
					return false;
				}
				else if (!right.Id.HasValue)
				{
					return true;
				}
				else
				{
					return left.Id.Value < right.Id.Value;
				}
			}

			return false;
		}

		public static bool operator >(SignalIdOwned left, SignalIdOwned right)
		{
			return ((!(left < right)) && (left != right));
		}

		public static bool operator !=(SignalIdOwned left, SignalIdOwned right)
		{
			return !(left == right);
		}

		public static bool operator ==(SignalIdOwned left, SignalIdOwned right)
		{
			return left.Equals(right);
		}

		public int CompareTo(SignalIdOwned other)
		{
			if (this == other)
				return 0;

			// Not equal and not less means greater, giving -1, 0 or 1 as IComparable expects.
			if (!(this < other))
				return 1;
			else
				return -1;
		}

		public int CompareTo(object obj)
		{
			return CompareTo((SignalIdOwned)obj);
		}

		public bool Equals(SignalIdOwned obj)
		{
			return obj.m_id.Equals(this.m_id) && (obj.m_StrategyID == this.m_StrategyID);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(SignalIdOwned))
				return false;

			return Equals((SignalIdOwned)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null id hashes like 0; the two still compare unequal, which hash codes allow.
				return ((this.m_id ?? 0) * 397) ^ this.m_StrategyID;
			}
		}
	}//struct SignalIdOwned

	public class SignalChangeInfo : IChangeInfo<SignalIdOwned>
	{
		private readonly SignalIdOwned signalId;
		private readonly ChangeType changeType;
		/// <summary>
		/// Left as default(SignalIdOwned), strategy 0 with no id, by the constructors that take no
		/// destination.
		/// </summary>
		private readonly SignalIdOwned destinition;

		public SignalChangeInfo(int _StrategyID, Int32? _id, ChangeType _changeType)
			: this(new SignalIdOwned(_StrategyID, _id), _changeType)
		{
		}

		public SignalChangeInfo(int _StrategyID, ChangeType _changeType)
			: this(new SignalIdOwned(_StrategyID), _changeType)
		{
		}

		public SignalChangeInfo(SignalIdOwned _id, ChangeType _changeType)
		{
			signalId = _id;
			changeType = _changeType;
		}

		public SignalChangeInfo(SignalIdOwned _id, ChangeType _changeType, SignalIdOwned _destinition)
		{
			signalId = _id;
			changeType = _changeType;
			destinition = _destinition;
		}

		#region IChangeInfo<T> Members

		public ChangeType ChangeType
		{
			get { return changeType; }
		}

		public SignalIdOwned First
		{
			get { return signalId; }
		}

		public int StrategyId
		{
			get { return signalId.StrategyID; }
		}

		public SignalIdOwned Second
		{
			get { return destinition; }
		}

		public SignalIdOwned LowerMoveBound
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		#endregion
	}
}
