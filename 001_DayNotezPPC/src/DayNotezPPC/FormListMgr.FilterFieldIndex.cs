namespace DayNotezPPC
{
	public partial class FormListMgr
	{
		/// <summary>
		/// Column positions in a Filters row, in the order of the filter SELECT list.
		/// </summary>
		public enum FilterFieldIndex
		{
			NoteText = DayNotezDb.tabNameFilters.FldSearchTextIndex,
			Category1 = DayNotezDb.tabNameFilters.FldKeywordIndex,
			Category2 = DayNotezDb.tabNameFilters.FldContactIndex,
			FollowupBmpMatch = DayNotezDb.tabNameFilters.FldFollowupIndex,
			PrivateBmpMatch = DayNotezDb.tabNameFilters.FldPrivateIndex
		}
	}
}
