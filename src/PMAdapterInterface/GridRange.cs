using System;

namespace PMAdapterInterface
{
	/// <summary>
	/// Rectangular range of cells. A corner at -1 means the range runs to the end of that row or
	/// column.
	/// </summary>
	public struct GridRange
	{
		public static readonly GridRange Full = new GridRange(GridRC.Start, GridRC.End);
		public static readonly GridRange Start = new GridRange(GridRC.Start, GridRC.Start);

		private GridRC from;
		private GridRC to;

		public GridRange(GridRC _from, GridRC _to)
		{
			from = _from;
			to = _to;
			verify();
		}

		private void verify()
		{
		}

		public GridRange(GridRC _from)
			: this(_from, GridRC.End)
		{
		}

		public GridRC From
		{
			get { return from; }
			set { from = value; }
		}

		public GridRC To
		{
			get { return to; }
			set { to = value; }
		}

		/// <summary> Возвращает количество колонок в этом диапазоне.</summary>
		public int ColumnsCount
		{
			get
			{
				verify();
				// Counts are inclusive. With To at End the result is not a real count; Full gives
				// -1 - 0 + 1 = 0.
				return To.Column - From.Column + 1;
			}
		}

		/// <summary> Возвращает количество строк в этом диапазоне.</summary>
		public int RowsCount
		{
			get
			{
				verify();
				return To.Row - From.Row + 1;
			}
		}

		/// <summary> Возвращает True, если конечная строка и колонка диапазона задействуют -1, как
		/// индикатор полной строки/колонки.</summary>        
		public bool IsSemiOpen
		{
			get { return to.RowIsEnd || to.ColumnIsEnd; }
		}

		/// <summary> Возвращает True если диапазон состоит из одной ячейки, но явно объявлен как диапазон.</summary>
		public bool IsSingleCell
		{
			get
			{
				verify();
				// A range from End to End is not counted as a single cell.
				return from == to && from != GridRC.End;
			}
		}

		#region Operators and Equals

		/// <summary> Operator ==</summary>
		public static bool operator ==(GridRange left, GridRange right)
		{
			if (left.from != right.from)
			{
				return false;
			}
			if (left.to != right.to)
			{
				return false;
			}
			return true;
		}

		/// <summary> Operator !=</summary>
		public static bool operator !=(GridRange left, GridRange right)
		{
			return !(left == right);
		}

		/// <summary> Operator Equals</summary>
		public bool Equals(GridRange obj)
		{
			return obj.from == from && obj.to == to;
		}

		/// <summary> Operator Equals</summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(GridRange))
				return false;

			return Equals((GridRange)obj);
		}

		/// <summary> Operator GetHashCode</summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (from.GetHashCode() * 397) ^ to.GetHashCode();
			}
		}

		#endregion
	}

	/// <summary> Represents Row and Column position.</summary>
	public struct GridRC
	{
		/// <summary>
		/// End uses -1 for both row and column as the open-end marker.
		/// </summary>
		public static readonly GridRC End = new GridRC(EndVal, EndVal);
		public static readonly GridRC Start = new GridRC(0, 0);

		private const int EndVal = -1;
		private int row;
		private int column;

		public GridRC(int _row, int _column)
		{
			row = _row;
			column = _column;
		}

		/// <summary>
		/// The high 32 bits hold the row, the low 32 bits the column; this is the inverse of
		/// ToUInt64.
		/// </summary>
		public GridRC(ulong _val)
		{
			column = (int)(_val);
			row = (int)(_val >> 32);
		}

		/// <summary> The row position (zero based)</summary>
		public int Row
		{
			get { return row; }
			set { row = value; }
		}

		public uint RowU
		{
			get { return (uint)row; }
		}

		public uint ColumnU
		{
			get { return (uint)column; }
		}

		/// <summary> The column position (zero based).</summary>
		public int Column
		{
			get { return column; }
			set { column = value; }
		}

		/// <summary>
		/// Packs the row into the high half and the column into the low half. Example: row 2,
		/// column 5 gives 0x0000000200000005; the end marker -1 gives 0xFFFFFFFF in its half.
		/// </summary>
		public ulong ToUInt64()
		{
			ulong res = (ulong)row;
			res <<= 32;
			res += ColumnU;
			return res;
		}

		/// <summary> Returns true if the row is End</summary>
		public bool RowIsEnd
		{
			get { return EndVal == Row; }
		}
		/// <summary>Returns true if the column is End</summary>
		public bool ColumnIsEnd
		{
			get { return EndVal == Column; }
		}

		#region Operators and Equals

		/// <summary> Operator ==</summary>
		public static bool operator ==(GridRC left, GridRC right)
		{
			if (left.row != right.row)
			{
				return false;
			}
			if (left.column != right.column)
			{
				return false;
			}
			return true;
		}

		/// <summary> Operator !=</summary>
		public static bool operator !=(GridRC left, GridRC right)
		{
			return !(left == right);
		}

		/// <summary> Operator Comparer</summary>
		public static bool operator <(GridRC left, GridRC right)
		{
			if (left.RowU != right.RowU)
			{
				return left.RowU < right.RowU;
			}
			else
			{
				return left.ColumnU < right.ColumnU;
			}
		}

		/// <summary> Operator Comparer</summary>
		public static bool operator >(GridRC left, GridRC right)
		{
			return ((!(left < right)) && (left != right));
		}

		/// <summary> Operator Equals</summary>
		public bool Equals(GridRC obj)
		{
			return obj.row == row && obj.column == column;
		}

		/// <summary> Operator Equals</summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(GridRC))
				return false;

			return Equals((GridRC)obj);
		}

		/// <summary> Operator GetHashCode</summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (row * 397) ^ column;
			}
		}

		#endregion
	}


	/// <summary>Identifies range on grid belongs to strategy.</summary>    
	public class GridRangeOwned : IComparable<GridRangeOwned>, IComparable
	{
		private GridRange range;
		private int StrategyID;

		public GridRangeOwned(int _StrategyID, GridRange _range)
		{
			range = _range;
			StrategyID = _StrategyID;
		}

		public GridRange Range
		{
			get { return range; }
			set { range = value; }
		}

		public int ID
		{
			get { return StrategyID; }
			set { StrategyID = value; }
		}

		public static bool operator !=(GridRangeOwned left, GridRangeOwned right)
		{
			return !(left == right);
		}

		public static bool operator ==(GridRangeOwned left, GridRangeOwned right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}

			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
			{
				return false;
			}

			if (left.StrategyID != right.StrategyID)
			{
				return false;
			}

			if (left.range != right.range)
			{
				return false;
			}

			return true;
		}

		public bool Equals(GridRangeOwned obj)
		{
			return this == obj;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;

			if (obj.GetType() != typeof(GridRangeOwned))
				return false;

			return Equals((GridRangeOwned)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (range.GetHashCode() * 397) ^ StrategyID;
			}
		}

		/// <summary>
		/// Ordered by strategy, then by the range's first corner, then by its last one, as GridRC's
		/// operator &lt; orders them.
		/// </summary>
		public int CompareTo(GridRangeOwned other)
		{
			if (this == other)
				return 0;
			if (ReferenceEquals(other, null))
				return 1;
			if (StrategyID != other.StrategyID)
				return StrategyID < other.StrategyID ? -1 : 1;
			if (range.From != other.range.From)
				return range.From < other.range.From ? -1 : 1;

			return range.To < other.range.To ? -1 : 1;
		}

		public int CompareTo(object obj)
		{
			return CompareTo((GridRangeOwned)obj);
		}
	}//class GridRangeOwned

	public class GridRangeOwnedChanging : IChangeInfo<GridRangeOwned>
	{
		private ChangeType changeType;
		private readonly GridRangeOwned range;
		private readonly GridRangeOwned destinition;

		public GridRangeOwnedChanging(int _StrategyID, GridRange _range, ChangeType _changeType)
		{
			changeType = _changeType;
			range = new GridRangeOwned(_StrategyID, _range);
		}

		public GridRangeOwnedChanging(int _StrategyID, GridRange _range, ChangeType _changeType, GridRangeOwned _destinition)
			: this(_StrategyID, _range, _changeType)
		{
			destinition = _destinition;
		}

		#region IChangeInfo<T> Members

		public ChangeType ChangeType
		{
			get { return changeType; }
			set { this.changeType = value; }
		}

		public int StrategyId
		{
			get { return range.ID; }
		}

		public GridRangeOwned First
		{
			get { return range; }
		}

		public GridRangeOwned Second
		{
			get { return destinition; }
		}

		public GridRangeOwned LowerMoveBound
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		#endregion
	}
}
