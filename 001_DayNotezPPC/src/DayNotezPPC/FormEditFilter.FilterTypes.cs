namespace DayNotezPPC
{
	public partial class FormEditFilter
	{
		/// <summary>
		/// The filter's tri-state Followup and Private values: the index of the combo entry
		/// (0 is &lt;Any&gt;, 1 is On, 2 is Off) that BindControls stores in the row.
		/// </summary>
		public enum FilterTypes
		{
			Any = 0,
			True = 1,
			False = 2
		}
	}
}
