using System;
using System.Data.SqlServerCe;
using Resco.Controls;
using Xunit;

namespace DayNotez.Tests
{
	[Collection("DayNotez")]
	public class StartupTests
	{
		readonly DayNotezApp m_App;
		public StartupTests(DayNotezApp app) { m_App = app; }

		[Fact]
		public void FirstStartCreatesTheDatabaseWithSeedRowsAndListsTheWelcomeNote()
		{
			Assert.True(System.IO.File.Exists(m_App.DbPath));
			using (var conn = new SqlCeConnection { ConnectionString = "Data Source=" + m_App.DbPath })
			{
				conn.Open();
				var cmd = new SqlCeCommand("SELECT CategoryName FROM Categories WHERE CategoryId < 3 ORDER BY CategoryId", conn);
				var names = new System.Collections.Generic.List<string>();
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read()) names.Add((string)reader[0]);
				}
				Assert.Equal(new[] { "Unfiled", "Business", "Personal" }, names);
				// The two sample categories and the welcome note are journalled for the sync partner.
				cmd.CommandText = "SELECT COUNT(*) FROM SyncObjects WHERE (Type = 1 AND TypeId IN (1, 2)) OR (Type = 3 AND TypeId = 1)";
				Assert.Equal(3, Convert.ToInt32(cmd.ExecuteScalar()));
			}
			var list = (AdvancedList)DayNotezApp.Get(m_App.Main, "advancedList1");
			bool found = false;
			foreach (Row row in list.DataRows)
			{
				if (row["NoteText"] is string text && text.StartsWith("Welcome to DayNotez")) found = true;
			}
			Assert.True(found);
			// Nothing in the header holds the focus: the list has it, and hands its keys to the form.
			Assert.Same(list, m_App.FocusedAtStart);
		}
	}
}
