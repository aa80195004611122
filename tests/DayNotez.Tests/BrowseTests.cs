using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using DayNotezPPC;
using Resco.Controls;
using Xunit;
using static DayNotez.Tests.DayNotezApp;

namespace DayNotez.Tests
{
	/// <summary>
	/// Browsing the list: notes of their own category, on days of their own, so
	/// the category filter keeps other tests' notes out of the way.
	/// </summary>
	[Collection("DayNotez")]
	public class BrowseTests : IDisposable
	{
		readonly FormDayNotezMain m_Main;
		readonly int m_Category;

		public BrowseTests(DayNotezApp app)
		{
			m_Main = app.Main;
			m_Category = 1100 + new Random().Next(100000);
			SqlCeCommand cmd = Db.Command("INSERT INTO Categories (CategoryId, CategoryName, Created, LastModified) VALUES (?, ?, ?, ?)");
			AddParams(cmd, m_Category, "Browse" + m_Category, DateTime.Now, DateTime.Now);
			cmd.ExecuteNonQuery();
			Db.ReloadDataTables();
			Db.Close();
		}

		public void Dispose()
		{
			Menu("mitemViewFiltersNoFilter");
			Menu("mitemViewFiltersByTimeShowAll");
			Menu("mitemViewExpandAll");
			Combo.SelectedValue = FormListMgr.CategoryIdAllCategories;
			SqlCeCommand cmd = Db.Command("DELETE FROM Notes WHERE Category = ?");
			AddParams(cmd, m_Category);
			cmd.ExecuteNonQuery();
			Db.DtabCategories.Rows.Find(m_Category).Delete();
			Db.UpdateCategories();
			foreach (DataRow row in Db.DtabFilters.Select("Name = 'F" + m_Category + "'")) row.Delete();
			Db.UpdateFilters();
			Db.Close();
			Call("UpdateFilterMenus");
		}

		DayNotezDb Db { get { return (DayNotezDb)DayNotezApp.Get(m_Main, "m_Db"); } }
		AdvancedList List { get { return (AdvancedList)DayNotezApp.Get(m_Main, "advancedList1"); } }
		ComboBox Combo { get { return (ComboBox)DayNotezApp.Get(m_Main, "comboCategory"); } }
		MenuItem Item(string name) { return (MenuItem)DayNotezApp.Get(m_Main, name); }
		void Menu(string name) { Item(name).PerformClick(); DayNotezApp.Pump(); }
		object Call(string method, params object[] args) { return DayNotezApp.Call(m_Main, method, args); }

		static void AddParams(SqlCeCommand cmd, params object[] values)
		{
			foreach (object v in values) cmd.Parameters.Add(new SqlCeParameter { Value = v });
		}

		void AddNote(DateTime date, string text, string keyword = "", string contact = "", bool followup = false, bool priv = false)
		{
			SqlCeCommand cmd = Db.Command("INSERT INTO Notes (Created, LastModified, NoteDate, NoteText, Category, Keyword, ContactName, Followup, Private) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)");
			AddParams(cmd, date, date, date, text, m_Category, keyword, contact, followup, priv);
			cmd.ExecuteNonQuery();
			Db.Close();
		}

		/// <summary>Shows only this test's category (the header's category list).</summary>
		void ShowMyCategory()
		{
			Combo.SelectedValue = m_Category;
			DayNotezApp.Pump();
		}

		/// <summary>The note texts in the list, from top to bottom, also those in collapsed days.</summary>
		List<string> Texts()
		{
			var texts = new List<string>();
			foreach (Row row in List.DataRows)
			{
				if (row["NoteText"] is string text) texts.Add(text);
				if (row is SeparatorRow sr) foreach (Row child in sr.ChildRows) texts.Add((string)child["NoteText"]);
			}
			return texts;
		}

		/// <summary>
		/// Runs an action that shows modal forms; each form shown is handed, in turn, to the next
		/// of the given handlers (a user's taps); message boxes are answered OK and their texts kept.
		/// </summary>
		static List<string> Modal(Action action, params Action<Form>[] handlers)
		{
			var texts = new List<string>();
			var queue = new Queue<Action<Form>>(handlers);
			Form last = null;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				if (last != null && !last.Visible) last = null;
				foreach (Form form in Application.OpenForms)
				{
					if (form is FormDayNotezMain || !form.Visible || form == last) continue;
					if (form.GetType().Namespace == "DayNotezPPC" && queue.Count > 0)
					{
						last = form;
						queue.Dequeue()(form);
					}
					else if (form.GetType().Namespace != "DayNotezPPC")
					{
						form.DialogResult = DialogResult.OK;
						texts.AddRange(StringFields(form));
					}
					break;
				}
			};
			timer.Start();
			try { action(); DayNotezApp.Pump(); }
			finally { timer.Stop(); timer.Dispose(); }
			return texts;
		}

		static void Set(Form form, string control, string text) { ((Control)DayNotezApp.Get(form, control)).Text = text; }

		void Key(Keys key)
		{
			Call("DayNotezMain_KeyDown", m_Main, new KeyEventArgs(key));
			Call("DayNotezMain_KeyUp", m_Main, new KeyEventArgs(key));
		}

		static readonly DateTime Day = new DateTime(2003, 5, 14, 10, 0, 0);	// a Wednesday

		/// <summary>Three notes: Wed 14 and Tue 13 May, and Tue 6 May (the week before).</summary>
		void AddThreeNotes()
		{
			AddNote(Day, "alpha one", "kw1", "Ann");
			AddNote(Day.AddDays(-1), "beta two", "kw2", "Bob", followup: true);
			AddNote(Day.AddDays(-8), "gamma three", "", "", priv: true);
			ShowMyCategory();
		}

		DateTime CalendarDate { get { return ((OpenNETCF.Windows.Forms.MonthCalendar)DayNotezApp.Get(m_Main, "monthCalendar1")).SelectionStart.Date; } }

		/// <summary>Where date's day shows in the calendar (its client coordinates).</summary>
		static System.Drawing.Point DatePoint(System.Windows.Forms.MonthCalendar calendar, DateTime date)
		{
			for (int y = 0; y < calendar.Height; y += 2)
			{
				for (int x = 0; x < calendar.Width; x += 2)
				{
					var hit = calendar.HitTest(x, y);
					if (hit.HitArea == System.Windows.Forms.MonthCalendar.HitArea.Date && hit.Time.Date == date) return new System.Drawing.Point(x + 2, y + 2);
				}
			}
			throw new Exception(date.ToShortDateString() + " is not shown in the calendar");
		}

		[Fact]
		public void NavigateByDateWithTheCalendarTheArrowKeysAndTheSeparators()
		{
			AddThreeNotes();
			var calendar = (OpenNETCF.Windows.Forms.MonthCalendar)DayNotezApp.Get(m_Main, "monthCalendar1");
			var label = (Label)DayNotezApp.Get(m_Main, "labelDateDisplay");
			// Tapping the header's date shows the calendar; tapping it again hides it.
			calendar.SetDate(Day.Date);
			TapAt(label, new System.Drawing.Point(2, 2));
			Assert.True(calendar.Visible);
			TapAt(label, new System.Drawing.Point(2, 2));
			Assert.False(calendar.Visible);
			// A date tapped in the calendar moves the header and the list there and hides it.
			TapAt(label, new System.Drawing.Point(2, 2));
			Assert.True(calendar.Visible);
			TapAt(calendar, DatePoint(calendar, Day.Date.AddDays(-1)));
			Assert.False(calendar.Visible);
			Assert.Equal(Day.Date.AddDays(-1), CalendarDate);
			Assert.Equal(Day.Date.AddDays(-1), ((SeparatorRow)List.SelectedRow).SeparatorDate);
			Assert.Equal(Regional.FormatDate(Day.Date.AddDays(-1), Regional.MediumShortDatePattern), label.Text);

			// The form holds the focus now; the arrows reach it, once each.
			PressKey(Keys.Right);
			Assert.Equal(Day.Date, CalendarDate);
			PressKey(Keys.Left);
			Assert.Equal(Day.Date.AddDays(-1), CalendarDate);
			Key(Keys.Right);
			Assert.Equal(Day.Date, CalendarDate);
			// A day without notes moves on to the next day that has some.
			Key(Keys.Left);
			Key(Keys.Left);
			Assert.Equal(Day.Date.AddDays(-8), CalendarDate);
			Key(Keys.Right);
			Assert.Equal(Day.Date.AddDays(-1), CalendarDate);

			// Under a week filter the arrows move a week (Sunday to Saturday by default).
			Menu("mitemViewFiltersByTimeWeek");
			Assert.Equal(new[] { "beta two", "alpha one" }, Texts());
			Key(Keys.Left);
			Assert.Equal(new[] { "gamma three" }, Texts());
			Key(Keys.Right);
			Assert.Equal(new[] { "beta two", "alpha one" }, Texts());
			Menu("mitemViewFiltersByTimeShowAll");

			// Tapping a day's separator sets the date.
			int sep = List.DataRows.IndexOf(List.DataRows[0]);
			Call("advancedList1_CellClick", List, new CellEventArgs(List.DataRows[sep], null, sep, 1, 0));
			Assert.Equal(Day.Date.AddDays(-8), CalendarDate);
		}

		/// <summary>A tap on a row of the list, on its left part.</summary>
		void TapRow(Row row)
		{
			int ix = List.DataRows.IndexOf(row);
			List.EnsureVisible(ix, true);
			DayNotezApp.Pump();
			TapAt(List, new System.Drawing.Point(5, ((DordenexAdvancedList)List).GetRowOffset(ix) + 2));
		}

		/// <summary>Runs an action and counts the note editors it opens, closing each.</summary>
		static int EditorsOpened(Action action)
		{
			int count = 0;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is FormEditNote && form.Visible) { count++; form.Close(); break; }
				}
			};
			timer.Start();
			try { action(); DayNotezApp.Pump(); }
			finally { timer.Stop(); timer.Dispose(); }
			return count;
		}

		Row NoteRow(string text)
		{
			foreach (Row row in List.DataRows) if (text.Equals(row["NoteText"])) return row;
			return null;
		}

		[Fact]
		public void TheListsKeysReachTheFormOnceAndTheCategoryBoxKeepsItsOwn()
		{
			AddThreeNotes();
			var calendar = (OpenNETCF.Windows.Forms.MonthCalendar)DayNotezApp.Get(m_Main, "monthCalendar1");

			// The category box is the device's drop-down list: keys typed there stay there.
			string category = Combo.Text;
			Combo.Focus();
			DayNotezApp.Pump();
			Assert.Same(Combo, FocusedControl);
			Assert.Empty(DayNotezApp.Answer(DialogResult.Cancel, () => PressKey(Keys.Delete)));
			PressKey(Keys.Z);
			Assert.Equal(category, Combo.Text);
			Assert.Equal(m_Category, Combo.SelectedValue);
			Assert.Equal(ComboBoxStyle.DropDownList, Combo.DropDownStyle);

			// A tap on a note gives the list the focus; the list hands its keys on to the form.
			TapRow(NoteRow("alpha one"));
			Assert.Same(List, FocusedControl);
			Assert.Equal("alpha one", List.SelectedRow["NoteText"]);
			calendar.SetDate(Day.Date);
			// A tap on the toolbar's bare part, in the device's menu bar, leaves the keys with the list.
			var toolBar = (Control)DayNotezApp.Get(m_Main, "toolBar1");
			TapAt(toolBar, new System.Drawing.Point(toolBar.Width - 5, toolBar.Height / 2));
			PressKey(Keys.Left);
			Assert.Equal(Day.Date.AddDays(-1), CalendarDate);
			PressKey(Keys.Right);
			Assert.Equal(Day.Date, CalendarDate);
			TapRow(NoteRow("alpha one"));
			PressKey(Keys.Up);
			Assert.Equal("beta two", List.SelectedRow["NoteText"]);
			PressKey(Keys.Down);
			Assert.Equal("alpha one", List.SelectedRow["NoteText"]);
			Assert.Equal(1, EditorsOpened(() => PressKey(Keys.Enter)));
			var texts = DayNotezApp.Answer(DialogResult.Cancel, () => PressKey(Keys.Delete));
			Assert.Contains("Delete the selected note?", Assert.Single(texts));
			Assert.NotNull(NoteRow("alpha one"));
		}

		[Fact]
		public void ArrowKeysMoveTheSelectionOverTheSeparators()
		{
			AddThreeNotes();
			List.ActiveRowIndex = 1;
			Assert.Equal("gamma three", List.SelectedRow["NoteText"]);
			Key(Keys.Down);
			Assert.Equal("beta two", List.SelectedRow["NoteText"]);
			Key(Keys.Down);
			Assert.Equal("alpha one", List.SelectedRow["NoteText"]);
			Key(Keys.Up);
			Key(Keys.Up);
			Assert.Equal("gamma three", List.SelectedRow["NoteText"]);
			Key(Keys.End);
			Key(Keys.PageDown);
			Key(Keys.PageUp);
			Key(Keys.Home);
			Assert.Equal("gamma three", List.SelectedRow["NoteText"]);
		}

		[Fact]
		public void CollapseAndExpandDaysAreKeptInTheOptions()
		{
			AddThreeNotes();
			var options = (DayNotezOptions)DayNotezApp.Get(m_Main, "m_Options");
			Menu("mitemViewCollapseAll");
			Assert.True(options.CurrentCollapseAllSetting);
			Assert.Equal(3, List.DataRows.Count);	// only the three days' separators
			// Enter on a separator opens that day: an exception to "collapse all".
			List.ActiveRowIndex = 2;
			Key(Keys.Enter);
			Assert.Equal(4, List.DataRows.Count);
			Assert.Equal("alpha one", List.DataRows[3]["NoteText"]);
			Assert.Equal(new object[] { Day.Date.Ticks }, options.CurrentCollapseExceptionsArray.ToArray());
			// The separator's icon closes it again.
			Call("advancedList1_CellClick", List, new CellEventArgs(List.DataRows[2], null, 2, 0, 0));
			Assert.Equal(3, List.DataRows.Count);
			Assert.Empty(options.CurrentCollapseExceptionsArray);
			// A reload keeps the days collapsed.
			Call("advancedList1_Reload");
			Db.Close();
			Assert.Equal(3, List.DataRows.Count);
			Menu("mitemViewExpandAll");
			Assert.False(options.CurrentCollapseAllSetting);
			Assert.Equal(6, List.DataRows.Count);
		}

		[Fact]
		public void DetailedViewAndZoomChangeTheRows()
		{
			AddThreeNotes();
			var options = (DayNotezOptions)DayNotezApp.Get(m_Main, "m_Options");
			bool detailed = Item("mitemViewDetailedView").Checked;
			Menu("mitemViewDetailedView");
			Assert.Equal(!detailed, options.CurrentDetailsMode);
			Assert.Equal(detailed ? 0 : 1, List.DataRows[1].TemplateIndex);
			Menu("mitemViewDetailedView");
			Assert.Equal(detailed ? 1 : 0, List.DataRows[1].TemplateIndex);

			int height = List.Templates[0].Height;
			Menu("mitemViewZoom150");
			Assert.Equal(1.5f, options.CurrentZoom);
			Assert.True(Item("mitemViewZoom150").Checked);
			Assert.True(List.Templates[0].Height > height);
			Menu("mitemViewZoom100");
			Assert.Equal(height, List.Templates[0].Height);
		}

		[Fact]
		public void CategoryAndDateFiltersShowTheirNotes()
		{
			AddThreeNotes();
			Assert.DoesNotContain(Texts(), t => t.StartsWith("Welcome"));
			var options = (DayNotezOptions)DayNotezApp.Get(m_Main, "m_Options");
			Assert.Equal(m_Category, options.CurrentCategoryFilter);
			var calendar = (OpenNETCF.Windows.Forms.MonthCalendar)DayNotezApp.Get(m_Main, "monthCalendar1");
			calendar.SetDate(Day.Date.AddDays(-1));
			Menu("mitemViewFiltersByTimeDay");
			Assert.Equal(new[] { "beta two" }, Texts());
			DayOfWeek first = options.DateTimeFirstDayOfWeek;
			try
			{
				// Monday 12 to Sunday 18 May, or Sunday 11 to Saturday 17.
				Menu("mitemViewFiltersByTimeWeek");
				Assert.Equal(new[] { "beta two", "alpha one" }, Texts());
				AddNote(Day.AddDays(4), "delta four");	// Sunday 18
				options.DateTimeFirstDayOfWeek = DayOfWeek.Sunday;
				Menu("mitemViewFiltersByTimeWeek");
				Assert.Equal(new[] { "beta two", "alpha one" }, Texts());
				options.DateTimeFirstDayOfWeek = DayOfWeek.Monday;
				Menu("mitemViewFiltersByTimeWeek");
				Assert.Equal(new[] { "beta two", "alpha one", "delta four" }, Texts());
			}
			finally { options.DateTimeFirstDayOfWeek = first; }
			Menu("mitemViewFiltersByTimeMonth");
			Assert.Equal(4, Texts().Count);
			Menu("mitemViewFiltersByTimeYear");
			Assert.Equal(4, Texts().Count);
			Menu("mitemViewFiltersByTimeShowAll");
			Assert.Equal(4, Texts().Count);
		}

		/// <summary>A saved filter, added as Manage > New adds one.</summary>
		DataRow AddFilter(string name, string text = "", string keyword = "", string contact = "", int followup = 0, int priv = 0)
		{
			DataRow row = Db.DtabFilters.NewRow();
			row["Name"] = name;
			row["SearchText"] = text;
			row["Keyword"] = keyword;
			row["ContactName"] = contact;
			row["Followup"] = followup;
			row["Private"] = priv;
			Db.DtabFilters.Rows.Add(row);
			Db.UpdateFilters();
			Db.Close();
			Call("UpdateFilterMenus");
			return row;
		}

		MenuItem FilterItem(string menu, string name)
		{
			foreach (MenuItem mi in ((Menu)DayNotezApp.Get(m_Main, menu)).MenuItems) if (mi.Text == name) return mi;
			return null;
		}

		[Fact]
		public void SavedFilterFromTheMenusAndTheFooter()
		{
			AddThreeNotes();
			string name = "F" + m_Category;
			AddFilter(name, keyword: "kw2");
			FilterItem("mitemViewFilters", name).PerformClick();
			Assert.Equal(new[] { "beta two" }, Texts());
			Assert.True(List.ShowFooter);
			Assert.Equal(name, List.FooterRow[0]);
			Assert.True(FilterItem("cmFilter", name).Checked);
			Menu("mitemViewFiltersByTimeMonth");
			Assert.StartsWith(name + "; ", (string)List.FooterRow[0]);
			// The footer's x clears both the filter and the date range.
			Call("advancedList1_FooterClick", List, new CellEventArgs(null, null, -1, 1, 0));
			Assert.Equal(3, Texts().Count);
			Assert.False(List.ShowFooter);
			FilterItem("cmFilter", name).PerformClick();
			Assert.Equal(new[] { "beta two" }, Texts());
			Menu("mitemCMFilterNoFilter");
			Assert.Equal(3, Texts().Count);
		}

		[Fact]
		public void ManageFiltersNewUseAndAnExistingName()
		{
			AddThreeNotes();
			string name = "F" + m_Category;
			var warnings = new List<string>();
			Modal(() => Menu("mitemViewFiltersManage"), mgr =>
			{
				Click(mgr, "mitemNew_Click");
				Set(mgr, "tboxName", name);
				Modal(() => Click(mgr, "cmdAdd_Click"), edit => { Set(edit, "tboxKeyword", "kw1"); edit.DialogResult = DialogResult.OK; });
				Click(mgr, "mitemNew_Click");
				Set(mgr, "tboxName", name);
				warnings = DayNotezApp.Answer(DialogResult.OK, () => Click(mgr, "cmdAdd_Click"));
				Click(mgr, "mitemCancel_Click");
				var names = (ListBox)DayNotezApp.Get(mgr, "lboxNameList");
				names.SelectedIndex = names.FindStringExact(name);
				Click(mgr, "mitemUse_Click");
			});
			Assert.Contains(warnings, t => t.Contains(DayNotezForm.DnzGetString("FilterExist")));
			Assert.Equal(new[] { "alpha one" }, Texts());
			Assert.Equal(name, List.FooterRow[0]);
		}

		[Fact]
		public void EditingOneFilterLeavesTheOtherFiltersAsTheyWere()
		{
			AddThreeNotes();
			string name = "F" + m_Category;
			AddFilter(name, keyword: "kw2");
			// A quick filter saved under another name takes on the menu's, which sorts it after this filter.
			Db.DtabFilters.Rows.Find(FormListMgr.FilterIdQuickFilter)["Name"] = "A quick";
			Db.UpdateFilters();
			Db.Close();
			// The user types into a box and leaves it, which validates the box's bindings.
			Action<Form> type(string box, string text) => f =>
			{
				Set(f, box, text);
				DayNotezApp.Call(DayNotezApp.Get(f, box), "OnValidating", new System.ComponentModel.CancelEventArgs());
			};
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { type("tboxContact", "Ann")(f); f.DialogResult = DialogResult.OK; });
			Modal(() => Menu("mitemViewFiltersManage"), mgr =>
			{
				var names = (ListBox)DayNotezApp.Get(mgr, "lboxNameList");
				names.SelectedIndex = names.FindStringExact(name);
				Modal(() => Click(mgr, "mitemEdit_Click"), edit => { type("tboxMatchText", "xyz")(edit); Click(edit, "cmdCancel_Click"); });
				mgr.DialogResult = DialogResult.OK;
			});
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { type("tboxKeyword", "kw1")(f); f.DialogResult = DialogResult.OK; });
			DataRow quick = Db.DtabFilters.Rows.Find(FormListMgr.FilterIdQuickFilter), saved = Db.DtabFilters.Select("Name = '" + name + "'")[0];
			Assert.Equal(new object[] { "", "kw1", "Ann" }, new[] { quick["SearchText"], quick["Keyword"], quick["ContactName"] });
			Assert.Equal(new object[] { "", "kw2", "" }, new[] { saved["SearchText"], saved["Keyword"], saved["ContactName"] });
			Assert.Equal(new[] { "alpha one" }, Texts());
			FilterItem("mitemViewFilters", name).PerformClick();
			Assert.Equal(new[] { "beta two" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); f.DialogResult = DialogResult.OK; });
		}

		[Fact]
		public void QuickFilterTextKeywordContactFollowupAndPrivate()
		{
			AddThreeNotes();
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Set(f, "tboxMatchText", "TWO"); f.DialogResult = DialogResult.OK; });
			Assert.Equal(new[] { "beta two" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); Set(f, "tboxContact", "Ann"); f.DialogResult = DialogResult.OK; });
			Assert.Equal(new[] { "alpha one" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); ((ComboBox)DayNotezApp.Get(f, "comboFollowup")).SelectedIndex = 2; ((ComboBox)DayNotezApp.Get(f, "comboPrivate")).SelectedIndex = 2; f.DialogResult = DialogResult.OK; });
			Assert.Equal(new[] { "alpha one" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); ((ComboBox)DayNotezApp.Get(f, "comboPrivate")).SelectedIndex = 1; f.DialogResult = DialogResult.OK; });
			Assert.Equal(new[] { "gamma three" }, Texts());
			// Cancel leaves the filter as it was.
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Set(f, "tboxKeyword", "kw1"); Click(f, "cmdCancel_Click"); });
			Assert.Equal(new[] { "gamma three" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); Set(f, "tboxKeyword", "kw1"); f.DialogResult = DialogResult.OK; });
			Assert.Equal(new[] { "alpha one" }, Texts());
			Modal(() => Menu("mitemViewFiltersQuickFilter"), f => { Click(f, "cmdClearFilter_Click"); f.DialogResult = DialogResult.OK; });
			Assert.Equal(3, Texts().Count);
		}

		[Fact]
		public void FindWrapsAroundOpensCollapsedDaysAndReportsNothingFound()
		{
			AddThreeNotes();
			Menu("mitemViewCollapseAll");
			Action<Form> find(string text) => f => { Set(f, "tboxFindText", text); Click(f, "cmdOk_Click"); };
			List.ActiveRowIndex = 1;	// 13 May, collapsed
			Assert.Empty(Modal(() => Menu("mitemToolsFind"), find("O")));
			Assert.Equal("beta two", List.SelectedRow["NoteText"]);
			// Upward to older notes, then round from the end of the list into the closed 14 May.
			Assert.Empty(Modal(() => Key(Keys.F3)));
			Assert.Equal("alpha one", List.SelectedRow["NoteText"]);
			Assert.Contains(DayNotezForm.DnzGetString("FindStringNotFound"), Modal(() => Menu("mitemToolsFindNext")));
			var empty = new List<string>();
			Modal(() => Key(Keys.F | Keys.Control), f => { Set(f, "tboxFindText", "");
				// Enter in the empty box doesn't close the dialog; OK says why.
				DayNotezApp.Call(f, "tboxFindText_KeyUp", f, new KeyEventArgs(Keys.Enter));
				Assert.Equal(DialogResult.None, f.DialogResult);
				empty = DayNotezApp.Answer(DialogResult.OK, () => Click(f, "cmdOk_Click")); Click(f, "cmdCancel_Click"); });
			Assert.Contains(empty, t => t.Contains(DayNotezForm.DnzGetString("ErrEmptyFindString")));
			Assert.Contains(DayNotezForm.DnzGetString("FindStringNotFound"), Modal(() => Menu("mitemToolsFind"), find("nowhere")));
			Assert.Equal(3, List.DataRows.Count);	// the days opened by the search are closed again
		}

	}
}
