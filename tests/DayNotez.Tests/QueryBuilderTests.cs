/*
 * Checks the SQL text that NotesSqlQueryBuilder builds from its date, category and added filters.
 * One check covers date bounds under several cultures. The other covers the overloads that take a
 * one-off date bound.
 */
using System;
using System.Globalization;
using System.Threading;
using DayNotezPPC;
using Xunit;

namespace DayNotez.Tests
{
	/// <summary>The rules of NotesSqlQueryBuilder's date and filter clauses.</summary>
	[Collection("DayNotez")]
	public class QueryBuilderTests
	{
		public QueryBuilderTests(DayNotezApp app) { }

		[Fact]
		public void DateRangeCoversWholeDaysInEveryCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// Finnish writes 23.59.59, Thai counts years from 543 BC: text compared with the
				// stored 2003-05-14 23:30:00 would leave notes out.
				foreach (string name in new[] { "fi-FI", "th-TH", "en-US" })
				{
					// The builder is made after the culture is switched, so any culture-dependent
					// formatting would show in its output.
					Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
					var builder = new NotesSqlQueryBuilder();
					builder.SetDateFilter(new DateTime(2003, 5, 14), new DateTime(2003, 5, 14));
					string sql = builder.BuildSqlQuery(0);
					// A one-day range on 14 May yields a lower bound of >= 00:00:00 and an upper
					// bound of < 23:59:59 on that day.
					Assert.Contains("WHERE ((Notes.NoteDate) >= '2003-05-14 00:00:00') AND ((Notes.NoteDate) < '2003-05-14 23:59:59')", sql);
				}
			}
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}

		[Fact]
		public void OneOffBoundsLeaveTheFiltersAsTheyWere()
		{
			var builder = new NotesSqlQueryBuilder();
			Assert.DoesNotContain("WHERE", builder.BuildSqlQuery(0));
			builder.CategoryFilter = "(Notes.Category='3')";
			builder.AddFilter("(Keyword = 'a')");
			builder.AddFilter("(Followup != 0)");
			// A single date gives a "before that day" bound first, then the category filter, then
			// the added filters in reverse order of AddFilter: Followup, added last, comes before
			// Keyword.
			string sql = builder.BuildSqlQuery(new DateTime(2003, 5, 14));
			Assert.Contains("WHERE ((Notes.NoteDate) < '2003-05-14 00:00:00') AND (Notes.Category='3') AND (Followup != 0) AND (Keyword = 'a') ORDER BY Notes.NoteDate DESC", sql);
			// The date-and-id overload gives ">= that day" plus a UniqueId match, and leaves out
			// the added filters.
			Assert.Contains("WHERE ((Notes.NoteDate) >= '2003-05-01 00:00:00') AND (Notes.Category='3') AND (Notes.UniqueId = 7)", builder.BuildSqlQuery(new DateTime(2003, 5, 1), 7));
			// Neither overload may leave a date filter set on the builder.
			Assert.False(builder.HasDateFilter);
			builder.ClearFilter();
			// ClearFilter leaves the category filter alone, so it is emptied separately before
			// checking there is no WHERE.
			builder.CategoryFilter = string.Empty;
			Assert.DoesNotContain("WHERE", builder.BuildSqlQuery(0));
		}
	}
}
