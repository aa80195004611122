/*
 * Builds the SELECT text for notes joined to their categories from settings kept in fields: a
 * fixed column list, optional begin and end dates, a category filter, extra WHERE terms and ORDER
 * BY terms. BuildSqlQuery(int) assembles the text in a reused StringBuilder and drives AddItem
 * through three phases whose prefix and separator fields decide how items are joined. The DateTime
 * overloads set one date bound for a single build and restore the saved settings afterwards.
 */
using System;
using System.Collections;
using System.Text;

namespace DayNotezPPC
{
	/// <summary>
	/// NotesSqlQueryBuilder - used to build an Sql Query string that will retrieve
	/// the notes from a DayNotez SqlCe Database.
	/// </summary>

	public class NotesSqlQueryBuilder
	{
		public NotesSqlQueryBuilder()
		{
			m_OrderByFields = new ArrayList();
			m_Fields = new ArrayList();
			m_FilterFields = new ArrayList();
			m_HasBeginDateFilter = false;
			m_HasEndDateFilter = false;
			m_QueryString = new StringBuilder();
			m_CategoryFilter = string.Empty;

			// These columns open the SELECT list in this order, each prefixed with 'Notes.'.
			m_Fields.Add("UniqueId");
			m_Fields.Add("NoteText");
			m_Fields.Add("NoteDate");
			m_Fields.Add("Keyword");
			m_Fields.Add("Category");
			m_Fields.Add("ContactName");
			m_Fields.Add("Followup");
			m_Fields.Add("Private");
			m_Fields.Add("HasVoiceMemo");
		}

		/// <summary>
		/// The end bound is exclusive (NoteDate &lt; endingDate), and note id 0 adds no id filter.
		/// </summary>
		public string BuildSqlQuery(DateTime endingDate)
		{
			// Save current date range filters.
			DateTime saveEndDateFilter = m_EndDateFilter;
			bool hasSaveEndDateFilter = m_HasEndDateFilter;

			// Set ending date range filter.
			m_HasEndDateFilter = true;
			m_EndDateFilter = endingDate;
			string sqlQuery = BuildSqlQuery(0);

			// Restore date range filters.
			m_EndDateFilter = saveEndDateFilter;
			m_HasEndDateFilter = hasSaveEndDateFilter;
			return sqlQuery;
		}

		/// <summary>
		/// Sets an inclusive begin bound for this build only; a noteId other than 0 also limits the
		/// result to that note.
		/// </summary>
		public string BuildSqlQuery(DateTime beginningDate, int noteId)
		{
			// Save current date range filter.
			DateTime saveBeginningDateFilter = m_BeginDateFilter;
			bool hasSaveBeginDateFilter = m_HasBeginDateFilter;

			// Set beginning date range filter.
			m_HasBeginDateFilter = true;
			m_BeginDateFilter = beginningDate;

			string sqlQuery = this.BuildSqlQuery(noteId);

			// Restore date range filter.
			m_BeginDateFilter = saveBeginningDateFilter;
			m_HasBeginDateFilter = hasSaveBeginDateFilter;

			return sqlQuery;
		}

		public string BuildSqlQuery(int noteId)
		{
			// Resetting the length clears the text of the previous build.
			m_QueryString.Length = 0;
			m_QueryString.Append("SELECT ");
			m_IsFirstItem = true;
			m_ItemListPrefix = string.Empty;
			m_ItemSeparator = ", ";		
		
			foreach(string field in m_Fields)
			{
				this.AddItem("Notes." + field);
			}

			this.AddItem("Categories.CategoryName");
			this.AddItem("Categories.CategoryColor");
			// Constant -1 columns with fixed aliases are added to every row.
			this.AddItem("-1 As ImageFollowup");
			this.AddItem("-1 As ImagePrivate");
			this.AddItem("-1 As ImageImageVoice");

			m_QueryString.Append(" FROM Notes ");
			m_QueryString.Append("INNER JOIN Categories ON Notes.Category = Categories.CategoryId ");

			// WHERE is written only before the first non-empty term, so with no filters the clause
			// is left out.
			m_IsFirstItem = true;
			m_ItemListPrefix = "WHERE ";
			m_ItemSeparator = " AND ";
			if(m_HasBeginDateFilter == true)
			{
			// The invariant culture gives the same date text whatever the device's culture
			// setting.
			string dateStart = m_BeginDateFilter.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			this.AddItem("((Notes.NoteDate) >= '" + dateStart + "')");
			}
			if(m_HasEndDateFilter == true)
			{
			string dateEnd = m_EndDateFilter.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			this.AddItem("((Notes.NoteDate) < '" + dateEnd + "')");
			}
			// An empty category filter is skipped by AddItem.
			this.AddItem(m_CategoryFilter);
			if(noteId != 0)
			{
				this.AddItem("(Notes.UniqueId = " + noteId.ToString() +") ");
			}
			if(DayNotezOptions.Options.PrivateMode == DayNotezOptions.PrivateModeEnum.PrivateModeHide)
			{
				this.AddItem("(Notes.Private = 0) ");
			}

			foreach(string filter in m_FilterFields)
			{
				this.AddItem(filter);
			}

			m_IsFirstItem = true;
			m_ItemListPrefix = " ORDER BY ";
			m_ItemSeparator = ", ";
			foreach(string orderBy in m_OrderByFields)
			{
				this.AddItem(orderBy);
			}
			// Always appended last, so every query has an ORDER BY; with no other terms it ends in
			// ' ORDER BY Notes.NoteDate DESC'.
			this.AddItem("Notes.NoteDate DESC");

			return m_QueryString.ToString();
		}

		/// <summary>
		///   Add an SQL Where Clause to a Sql Query.
		/// </summary>
		/// <param name="filter">
		///   The filter to be added to the where clause.
		/// </param>
		public void AddFilter(string filter)
		{
			// Inserted at the front, so the most recently added filter comes first in the WHERE
			// clause.
			m_FilterFields.Insert(0, filter);
		}

		/// <summary>
		/// Empty items are dropped. The first kept item is preceded by the phase prefix and each
		/// later one by the separator, so two filters a and b give 'WHERE a AND b'.
		/// </summary>
		private void AddItem(string item)
		{
			if(item != string.Empty)
			{
				if(m_IsFirstItem == true)
				{
					m_QueryString.Append(m_ItemListPrefix);
					m_IsFirstItem = false;
				}
				else
				{
					m_QueryString.Append(m_ItemSeparator);
				}
				m_QueryString.Append(item);
			}
		}

		/// <summary>
		/// Leaves the date and category filters in place.
		/// </summary>
		public void ClearFilter()
		{
			m_FilterFields.Clear();
		}

		public void ClearDateFilter()
		{
			// Only the flags are cleared; the date getters still return the old values.
			m_HasBeginDateFilter = false;
			m_HasEndDateFilter = false;
		}

		public DateTime BeginDateFilter
		{
			get{ return m_BeginDateFilter; }
		}

		public DateTime EndDateFilter
		{
			get{ return m_EndDateFilter; }
		}

		public void SetDateFilter(DateTime begin, DateTime end)
		{
			m_BeginDateFilter = begin;
			// Moves the end to 23:59:59 on that day, so a midnight end date covers the day up to
			// that second.
			m_EndDateFilter = end.AddHours(23).AddMinutes(59).AddSeconds(59);
			m_HasBeginDateFilter = true;
			m_HasEndDateFilter = true;
		}

		public bool HasDateFilter
		{
			get {return m_HasBeginDateFilter || m_HasEndDateFilter; }
		}

		public bool IsDateInFilterRange(DateTime date)
		{
			bool retVal = false;
			// Returns false unless both bounds are set; here both ends are inclusive.
			if(m_HasBeginDateFilter == true && m_HasEndDateFilter == true )
			{
				if((date >= m_BeginDateFilter) && (date <= m_EndDateFilter))
				{
					retVal = true;
				}
			}
			return retVal;
		}

		public string CategoryFilter
		{
			get { return m_CategoryFilter;  }
			set { m_CategoryFilter = value; }
		}

		private ArrayList m_OrderByFields;
		private ArrayList m_Fields;
		private ArrayList m_FilterFields;

		private string	 m_CategoryFilter;

		private DateTime m_BeginDateFilter;
		private DateTime m_EndDateFilter;
		private bool	 m_HasBeginDateFilter;
		private bool	 m_HasEndDateFilter;

		private StringBuilder m_QueryString;

		/// <summary>
		/// State shared by BuildSqlQuery and AddItem for the phase being written.
		/// </summary>
		private bool   m_IsFirstItem;
		private string m_ItemListPrefix;
		private string m_ItemSeparator;
	}
}
