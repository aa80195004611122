/*
 * Drives the notes app's main form and note editor end to end, then checks the result in the Notes
 * and SyncObjects tables through m_App.Scalar and in the main list through m_App.RowOf. Event
 * handlers are called by name on the forms: an action opens the editor and InEditor runs a body
 * against the open FormEditNote. Each note's text ends in a GUID, so NoteId can find it by prefix
 * even though every test shares the collection fixture's database. The tests in the "DayNotez"
 * collection run one after another. Settings a test changes, such as the main category filter or
 * the default template, are put back in finally blocks so later tests start from the usual state.
 */
using System;
using System.Windows.Forms;
using DayNotezPPC;
using OpenNETCF.Windows.Forms;
using DateTimePicker = OpenNETCF.Windows.Forms.DateTimePicker;
using Resco.Controls;
using Xunit;
using static DayNotez.Tests.DayNotezApp;

namespace DayNotez.Tests
{
	[Collection("DayNotez")]
	public class NoteTests
	{
		readonly DayNotezApp m_App;
		public NoteTests(DayNotezApp app) { m_App = app; }

		/// <summary>
		/// Looks the main form's list up by its control name on every access, so it always returns
		/// the list the form currently holds.
		/// </summary>
		AdvancedList List { get { return (AdvancedList)Get(m_App.Main, "advancedList1"); } }

		/// <summary>
		/// Switching to UText first makes SelectedText insert the string as plain text at the
		/// current selection. Setting Modified marks the note as touched, the state the save paths
		/// in these tests depend on.
		/// </summary>
		static void Type(FormEditNote f, string text)
		{
			Ink(f).Format = RichInk.RichInkFormat.UText;
			Ink(f).SelectedText = text;
			Ink(f).Modified = true;
		}

		/// <summary>
		/// Sends the key combination straight to the editor's KeyUp handler. Ctrl+Return is the
		/// save-and-close key here, and Ctrl+S saves while the editor stays open.
		/// </summary>
		static void Key(FormEditNote f, Keys keys) { Call(f, "richInk1_KeyUp", f, new KeyEventArgs(keys)); }

		/// <summary>
		/// Matches by prefix with LIKE, because the saved text can grow (" more", " last") or get
		/// text put before it. Returns -1 when no note matches; Convert.ToInt32 accepts whichever
		/// integer type Scalar returns.
		/// </summary>
		int NoteId(string text)
		{
			object o = m_App.Scalar("SELECT UniqueId FROM Notes WHERE NoteText LIKE @p0", text + "%");
			return o == null ? -1 : Convert.ToInt32(o);
		}

		/// <summary>
		/// Opens a blank note from the New menu, types, and saves with Ctrl+Return. It then returns
		/// the new note's id, or -1 if nothing was saved.
		/// </summary>
		int NewNote(string text)
		{
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				Type(f, text);
				Key(f, Keys.Return | Keys.Control);
			});
			return NoteId(text);
		}

		[Fact]
		public void NewSoftKeyAndCtrlEnterSaveTheNoteWithItsSyncRowAndListIt()
		{
			// The "N" format gives 32 hex digits with no hyphens, so the text is unique and holds
			// none of LIKE's wildcard characters.
			string text = "New note " + Guid.NewGuid().ToString("N");
			int id = NewNote(text);
			Assert.True(id > 0);
			// Every new note must get exactly one SyncObjects row keyed by its id.
			Assert.Equal(1, Convert.ToInt32(m_App.Scalar("SELECT COUNT(*) FROM SyncObjects WHERE Type=3 AND TypeId=@p0", id)));
			// Only the date part is compared, because NoteDate also holds a time of day.
			Assert.Equal(DateTime.Today, ((DateTime)m_App.Scalar("SELECT NoteDate FROM Notes WHERE UniqueId=@p0", id)).Date);
			Assert.NotNull(m_App.RowOf(id));
		}

		[Fact]
		public void CtrlSAutosaveAndClosingSaveIntoTheSameNote()
		{
			string text = "Saved twice " + Guid.NewGuid().ToString("N");
			// Ctrl+N on the main form opens the same blank editor as the New menu.
			InEditor(() => Call(m_App.Main, "DayNotezMain_KeyDown", m_App.Main, new KeyEventArgs(Keys.N | Keys.Control)), f =>
			{
				Type(f, text);
				Key(f, Keys.S | Keys.Control);
				Assert.True(NoteId(text) > 0);
				Type(f, " more");
				// The autosave timer's handler is called directly with a null sender, so the test
				// need not wait for the timer.
				Call(f, "OnTimerTickAutoSave", null, EventArgs.Empty);
				Assert.StartsWith(text + " more", (string)m_App.Scalar("SELECT NoteText FROM Notes WHERE NoteText LIKE @p0", text + "%"));
				Type(f, " last");
				// The text " last" is unsaved at this point; closing the editor must save it.
				f.Close();
			});
			int id = NoteId(text);
			// A single matching row shows that Ctrl+S, autosave and close all updated the one note
			// rather than inserting new ones.
			Assert.Equal(1, Convert.ToInt32(m_App.Scalar("SELECT COUNT(*) FROM Notes WHERE NoteText LIKE @p0", text + "%")));
			Assert.StartsWith(text + " more last", (string)m_App.Scalar("SELECT NoteText FROM Notes WHERE UniqueId=@p0", id));
			Assert.NotNull(m_App.RowOf(id));
		}

		[Fact]
		public void AnUntouchedNewNoteIsNotSaved()
		{
			int before = Convert.ToInt32(m_App.Scalar("SELECT COUNT(*) FROM Notes"));
			// Closing without typing must add no row at all.
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f => f.Close());
			Assert.Equal(before, Convert.ToInt32(m_App.Scalar("SELECT COUNT(*) FROM Notes")));
		}

		[Fact]
		public void TappingTheTextEditsTheNoteAndItsRowIsReplaced()
		{
			string text = "Edit me " + Guid.NewGuid().ToString("N");
			int id = NewNote(text);
			Row row = m_App.RowOf(id);
			// A click on cell 8 of the note's row must open the editor with the ink control
			// visible.
			var cea = new CellEventArgs(row, null, List.DataRows.IndexOf(row), 8, 0);
			InEditor(() => Call(m_App.Main, "advancedList1_CellClick", List, cea), f =>
			{
				Assert.True(Ink(f).Visible);
				// An empty selection at 0 puts the caret at the start, so "Edited " is put in
				// front of the old text.
				Ink(f).Selection = new RichInk.SelectionInfo(0, 0);
				Type(f, "Edited ");
				Key(f, Keys.Return | Keys.Control);
			});
			Assert.StartsWith("Edited " + text, (string)m_App.Scalar("SELECT NoteText FROM Notes WHERE UniqueId=@p0", id));
			int count = 0;
			// The `is int` check skips rows with no integer UniqueId. Exactly one match shows the
			// old row was replaced, not duplicated.
			foreach (Row r in List.DataRows) if (r["UniqueId"] is int && (int)r["UniqueId"] == id) count++;
			Assert.Equal(1, count);
			Assert.StartsWith("Edited ", (string)m_App.RowOf(id)["NoteText"]);
		}

		[Fact]
		public void TappingAnotherCellOfTheSelectedNoteOpensItsDetailsOnly()
		{
			int id = NewNote("Details only " + Guid.NewGuid().ToString("N"));
			Row row = m_App.RowOf(id);
			// A click on cell 2 must show only the details panel, with the ink control hidden.
			InEditor(() => Call(m_App.Main, "advancedList1_CellClick", List, new CellEventArgs(row, null, List.DataRows.IndexOf(row), 2, 0)), f =>
			{
				Assert.True(((Control)Get(f, "panelDetails")).Visible);
				Assert.False(Ink(f).Visible);
				f.Close();
			});
		}

		[Fact]
		public void DelKeyDeletesTheSelectedNoteOnlyWhenConfirmed()
		{
			int id = NewNote("Delete me " + Guid.NewGuid().ToString("N"));
			// The Delete key works on the list's selected row, so the note is selected first.
			List.SelectedRow = m_App.RowOf(id);
			var del = new KeyEventArgs(Keys.Delete);
			// Cancel must leave the note in place. OK must remove the list row and the Notes row,
			// and set Deleted on the note's SyncObjects row, which stays in the table.
			Answer(DialogResult.Cancel, () => Call(m_App.Main, "DayNotezMain_KeyDown", m_App.Main, del));
			Assert.NotNull(m_App.RowOf(id));
			var texts = Answer(DialogResult.OK, () => Call(m_App.Main, "DayNotezMain_KeyDown", m_App.Main, del));
			Assert.Contains("Delete the selected note?", texts[0]);
			Assert.Null(m_App.RowOf(id));
			Assert.Null(m_App.Scalar("SELECT UniqueId FROM Notes WHERE UniqueId=@p0", id));
			Assert.Equal(true, m_App.Scalar("SELECT Deleted FROM SyncObjects WHERE Type=3 AND TypeId=@p0", id));
			// With nothing selected, the delete menu must show the localized "no note selected"
			// message instead.
			List.SelectedRow = null;
			texts = Answer(DialogResult.OK, () => Click(m_App.Main, "mitemNoteDelete_Click"));
			Assert.Contains(DayNotezForm.DnzGetString("ErrNoSelectNote"), texts[0]);
		}

		/// <summary>
		/// Scrolls the row into view and pumps messages so GetRowOffset gives the row's place after
		/// scrolling. It then takes a point 5 px in and 2 px below the row's top and stores it in
		/// the main form's private m_ContextMenuMousePos. The final assert checks that the list
		/// maps that point back to the same row.
		/// </summary>
		void TapForContextMenu(Row row)
		{
			int ix = List.DataRows.IndexOf(row);
			List.EnsureVisible(ix, true);
			Pump();
			var pt = new System.Drawing.Point(5, (int)Call(List, "GetRowOffset", ix) + 2);
			m_App.Main.GetType().GetField("m_ContextMenuMousePos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(m_App.Main, pt);
			Assert.Same(row, List.GetCellAtPoint(pt).DataRow);
		}

		[Fact]
		public void ContextMenuCopyPutsTheNoteOnTheClipboardAndTheEditorPastesIt()
		{
			string text = "Copy me " + Guid.NewGuid().ToString("N");
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				Type(f, text);
				// Its first word bold.
				Ink(f).Select(0, 4);
				Ink(f).CharacterFormat = new RichInk.RichInkCharacterFormat { FontWeight = RichInk.RichInkFontWeight.Bold, SetFontWeight = true };
				Key(f, Keys.Return | Keys.Control);
			});
			TapForContextMenu(m_App.RowOf(NoteId(text)));
			Click(m_App.Main, "mitemCMAdvancedListCopy_Click");
			// Copy must put the note's plain text on the clipboard, and must also put the stored
			// NoteRTF bytes there byte for byte under the rich ink format.
			Assert.StartsWith(text, ClipboardEx.GetClipboardText());
			// The note's RTF reads back as it was stored, no more and no less.
			Assert.Equal((byte[])m_App.Scalar("SELECT NoteRTF FROM Notes WHERE UniqueId = @p0", NoteId(text)),
				ClipboardEx.GetClipboardAsByteArray(ClipboardEx.GetClipboardFormat("Rich Ink Clipboard Format")));
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				Click(f, "mitemEditPaste_Click");
				// The note comes with its format.
				Ink(f).Select(0, 1);
				Assert.Equal(RichInk.RichInkFontWeight.Bold, Ink(f).CharacterFormat.FontWeight);
				Ink(f).Select(5, 1);
				Assert.Equal(RichInk.RichInkFontWeight.Normal, Ink(f).CharacterFormat.FontWeight);
				// Switching to UText makes Text return the plain text rather than the rich format.
				Ink(f).Format = RichInk.RichInkFormat.UText;
				Assert.Contains(text, Ink(f).Text);
				f.Close();
			});
			// The paste alone is a change: ok saves it as a second note, its word still bold.
			Assert.Equal(2, Convert.ToInt32(m_App.Scalar("SELECT COUNT(*) FROM Notes WHERE NoteText LIKE @p0", text + "%")));
			// Two notes now match. DESC puts the higher id, the pasted note, first.
			var rtf = (byte[])m_App.Scalar("SELECT NoteRTF FROM Notes WHERE NoteText LIKE @p0 ORDER BY UniqueId DESC", text + "%");
			Assert.Contains("\\b\\cf1 Copy", System.Text.Encoding.ASCII.GetString(rtf));
			// Text set in a format of its own reads back in that format.
			var format = ClipboardEx.GetClipboardFormat("DayNotez test text");
			// Registers a format of its own and checks that text set under it reads back
			// unchanged.
			ClipboardEx.SetClipboardText(text, format, true);
			Assert.Equal(text, ClipboardEx.GetClipboardText(format));
		}

		[Fact]
		public void ContextMenuNewTakesTheTappedDaysDateAndEditAndDeleteTakeTheTappedNote()
		{
			string text = "Context " + Guid.NewGuid().ToString("N");
			int id = NewNote(text);
			var day = DateTime.Today.AddDays(-3);
			// Moves the note three days back to 09:00. Its row is then removed and shown again
			// through DisplayNote, so the list holds it under that day.
			m_App.Scalar("UPDATE Notes SET NoteDate=@p0 WHERE UniqueId=@p1", day.AddHours(9), id);
			List.DataRows.Remove(m_App.RowOf(id));
			Call(m_App.Main, "DisplayNote", new System.Collections.ArrayList { id }, new System.Collections.ArrayList { day }, false);
			TapForContextMenu(m_App.RowOf(id));
			// New from the context menu must start the note on the tapped row's day, not today.
			InEditor(() => Click(m_App.Main, "mitemCMAdvancedListNew_Click"), f =>
			{
				Assert.Equal(day, ((DateTimePicker)Get(f, "dtpickNoteDate")).Value.Date);
				Type(f, "Same day " + text);
				Key(f, Keys.Return | Keys.Control);
			});
			Assert.Equal(day, ((DateTime)m_App.Scalar("SELECT NoteDate FROM Notes WHERE UniqueId=@p0", NoteId("Same day " + text))).Date);
			// The row is tapped again before each context command, and TapForContextMenu checks
			// that the stored point still lies on the note's row.
			TapForContextMenu(m_App.RowOf(id));
			InEditor(() => Click(m_App.Main, "mitemCMAdvancedListEdit_Click"), f =>
			{
				Assert.Equal(id, f.Id);
				f.Close();
			});
			TapForContextMenu(m_App.RowOf(id));
			Answer(DialogResult.OK, () => Click(m_App.Main, "mitemCMAdvancedListDelete_Click"));
			Assert.Null(m_App.RowOf(id));
		}

		[Fact]
		public void DetailsAreSavedWithTheNoteAndShownInItsRow()
		{
			string text = "Details " + Guid.NewGuid().ToString("N");
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				Type(f, text);
				((ComboBox)Get(f, "comboCategory")).SelectedValue = 1;
				var keyword = (TextBox)Get(f, "tboxKeyword");
				// "Details " is 8 characters long, so Substring(8, 6) takes the first six GUID
				// digits, giving a keyword unique to this run, e.g. "kw3f9a0c".
				keyword.Text = "kw" + text.Substring(8, 6);
				// Modified is set as typing into the box would set it.
				keyword.Modified = true;
				((CheckBox)Get(f, "chkPrivate")).Checked = true;
				((CheckBox)Get(f, "chkFollowup")).Checked = true;
				((DateTimePicker)Get(f, "dtpickNoteDate")).Value = DateTime.Today.AddDays(-1);
				Key(f, Keys.Return | Keys.Control);
			});
			int id = NoteId(text);
			Assert.Equal("kw" + text.Substring(8, 6), m_App.Scalar("SELECT Keyword FROM Notes WHERE UniqueId=@p0", id));
			Assert.Equal(1, Convert.ToInt32(m_App.Scalar("SELECT Category FROM Notes WHERE UniqueId=@p0", id)));
			Assert.Equal(true, m_App.Scalar("SELECT Private FROM Notes WHERE UniqueId=@p0", id));
			Assert.Equal(true, m_App.Scalar("SELECT Followup FROM Notes WHERE UniqueId=@p0", id));
			Assert.Equal(DateTime.Today.AddDays(-1), ((DateTime)m_App.Scalar("SELECT NoteDate FROM Notes WHERE UniqueId=@p0", id)).Date);
			Row row = m_App.RowOf(id);
			// The Followup and Private flags must show up in the row as image indices 6 and 7.
			Assert.Equal(6, row["ImageFollowup"]);
			Assert.Equal(7, row["ImagePrivate"]);
			Assert.Equal("Business", row["CategoryName"]);
			// Reopened, the editor shows them again.
			InEditor(() => Call(m_App.Main, "EditNote", row, true), f =>
			{
				Assert.Equal("kw" + text.Substring(8, 6), ((TextBox)Get(f, "tboxKeyword")).Text);
				Assert.True(((CheckBox)Get(f, "chkFollowup")).Checked);
				f.Close();
			});
		}

		[Fact]
		public void ANewNoteHiddenByTheCategoryFilterIsReported()
		{
			// The main list is filtered to category 1, and the new note keeps the editor's default
			// details. The save must then show the "added but not displayed" message, and no list
			// row may be added.
			var combo = (ComboBox)Get(m_App.Main, "comboCategory");
			combo.SelectedValue = 1;
			try
			{
				string text = "Hidden " + Guid.NewGuid().ToString("N");
				var texts = Answer(DialogResult.OK, () => NewNote(text));
				Assert.Contains(DayNotezForm.DnzGetString("NoteAddedNotDisplayed"), texts[0]);
				Assert.Null(m_App.RowOf(NoteId(text)));
			}
			finally
			{
				// Put back even if the test fails, so later tests in the shared fixture see notes
				// of every category.
				combo.SelectedValue = FormListMgr.CategoryIdAllCategories;
			}
		}

		/// <summary>
		/// Builds a separate FormEditNote, calling Initialize before NewTemplate. It types the
		/// body, sets the keyword to the name and ticks Private, then saves through SaveTemplate
		/// and reads the template's id from m_NoteId. Afterwards it calls ReloadDataTables and then
		/// Close on the main form's m_Db.
		/// </summary>
		int MakeTemplate(string name, string body)
		{
			var t = new FormEditNote();
			Call(t, "Initialize");
			t.NewTemplate(name);
			Type(t, body);
			var keyword = (TextBox)Get(t, "tboxKeyword");
			keyword.Text = name;
			keyword.Modified = true;
			((CheckBox)Get(t, "chkPrivate")).Checked = true;
			Call(t, "SaveTemplate");
			int id = (int)Get(t, "m_NoteId");
			t.Dispose();
			object db = Get(m_App.Main, "m_Db");
			Call(db, "ReloadDataTables");
			Call(db, "Close");
			return id;
		}

		[Fact]
		public void TheDefaultTemplateFillsANewNoteAndAChosenTemplateIsInsertedIntoATouchedOne()
		{
			// "T" plus 8 hex digits gives a template name unique to this run.
			string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
			int tid = MakeTemplate(name, "Template body " + name);
			// The default template applies only while this option is set; the finally block puts
			// it back to none.
			DayNotezOptions.Options.NewNoteTemplateId = tid;
			try
			{
				InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
				{
					// An untouched new note must open already filled from the template: its
					// keyword and its Private flag.
					Assert.Equal(name, ((TextBox)Get(f, "tboxKeyword")).Text);
					Assert.True(((CheckBox)Get(f, "chkPrivate")).Checked);
					// The caret is at the start, so the saved text is "Typed " followed by the
					// template body, as NoteId then looks for.
					Type(f, "Typed ");
					Key(f, Keys.Return | Keys.Control);
				});
			}
			finally
			{
				DayNotezOptions.Options.NewNoteTemplateId = FormListMgr.TemplateIdNoneSelected;
			}
			int id = NoteId("Typed Template body " + name);
			Assert.True(id > 0);
			Assert.Equal(name, m_App.Scalar("SELECT Keyword FROM Notes WHERE UniqueId=@p0", id));
			Assert.Equal(true, m_App.Scalar("SELECT Private FROM Notes WHERE UniqueId=@p0", id));

			// Once the note is touched, the chosen template's body is added after the user's own
			// text. The template's keyword is not applied, so the keyword box stays empty.
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				Type(f, "Own text " + name + " ");
				foreach (MenuItem item in ((MenuItem)Get(f, "mitemToolsTemplates")).MenuItems)
				{
					if (item.Text == name) item.PerformClick();
				}
				Assert.Equal("", ((TextBox)Get(f, "tboxKeyword")).Text);
				Key(f, Keys.Return | Keys.Control);
			});
			Assert.True(NoteId("Own text " + name + " Template body " + name) > 0);

			// Enter in another control (as in the template manager's name box) reaches the editor's
			// message filter: the untouched note stays untouched and takes the whole template.
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), f =>
			{
				// The Return key in a message sent to no window handle, passed to the editor's
				// message filter as if it came from another control.
				var enter = Microsoft.WindowsCE.Forms.Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)Keys.Return, IntPtr.Zero);
				((EditNoteWinMsgFilter)Get(f, "m_WinMsgFilter")).PreFilterMessage(ref enter);
				Assert.False(Ink(f).Modified);
				Call(f, "mitemTemplateList_Click", new MenuItem(name), EventArgs.Empty);
				Assert.Equal(name, ((TextBox)Get(f, "tboxKeyword")).Text);
				Assert.True(((CheckBox)Get(f, "chkPrivate")).Checked);
				// Modified is cleared so that closing does not save this note.
				Ink(f).Modified = false;
				f.Close();
			});
		}
	}
}
