/*
 * Describes a change to a strategy identified by its index, with an optional destination index for
 * moves.
 */
using System;

namespace PMAdapterInterface
{
	public class StrategyChangeInfo : IChangeInfo<int>
	{
		private readonly ChangeType type;
		private readonly int index;
		private readonly Int32? moveDestinitionIndex;

		public StrategyChangeInfo(int _index, ChangeType _type)
		{
			type = _type;
			index = _index;
		}

		public StrategyChangeInfo(int _index, ChangeType _type, Int32? _moveDestinitionIndex)
		{
			type = _type;
			index = _index;
			moveDestinitionIndex = _moveDestinitionIndex;
		}

		#region IChangeInfo<Int32> Members

		public ChangeType ChangeType
		{
			get { return type; }
		}

		public int StrategyId
		{
			get { return index; }
		}

		public Int32 First
		{
			get { return index; }
		}

		public Int32 Second
		{
			// Needs a destination index; built without one, .Value throws
			// InvalidOperationException.
			get { return moveDestinitionIndex.Value; }
		}

		public Int32 LowerMoveBound
		{
			// The smaller of the two indexes, e.g. index 7 moved to 3 gives 3.
			get { return index > moveDestinitionIndex.Value ? (moveDestinitionIndex.Value) : (index); }
		}

		#endregion
	}
}
