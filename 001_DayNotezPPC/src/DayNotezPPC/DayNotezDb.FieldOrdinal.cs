namespace DayNotezPPC
{
	public partial class DayNotezDb
	{
		public partial struct tabNameNotes
		{
			/// <summary>
			/// Positions in Fields, Types and Sizes, by column name.
			/// </summary>
			public enum FieldOrdinal
			{
				Keyword = FldKeywordIndex,
				ContactName = FldContactIndex
			}
		}
	}
}
