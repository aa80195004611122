// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: the arguments of the CellClick/FooterClick, RowSelect and ValidateData events.
namespace Resco.Controls
{
	using System;

	/// <summary>
	/// A tapped cell. RowIndex is -1 (AdvancedList.HitTestRow.NoRow) when no data row was hit, and
	/// for footer taps. CellData is resolved here, as LinkEventArgs reads it in its constructor.
	/// </summary>
	public class CellEventArgs : EventArgs
	{
		public CellEventArgs(Row r, Cell c, int ri, int ci, int yoff)
		{
			DataRow = r;
			Cell = c;
			RowIndex = ri;
			CellIndex = ci;
			if(r != null && c != null)
				CellData = c[r, ci];
		}

		public Row DataRow { get; }
		public Cell Cell { get; }
		public object CellData { get; }
		public int RowIndex { get; }
		public int CellIndex { get; }
	}

	public class RowEventArgs : EventArgs
	{
		public RowEventArgs(Row r, int ri)
		{
			DataRow = r;
			RowIndex = ri;
		}

		public Row DataRow { get; }
		public int RowIndex { get; }
	}

	/// <summary>
	/// Raised for each row before the list inserts it. The handler may change the row's values,
	/// move InsertIndex (negative appends), or set Skip so the row is not inserted.
	/// </summary>
	public class ValidateDataArgs : EventArgs
	{
		public ValidateDataArgs(Row r, int insertIndex)
		{
			DataRow = r;
			InsertIndex = insertIndex;
		}

		public Row DataRow { get; }
		public int InsertIndex { get; set; }
		public bool Skip { get; set; }
	}
}
