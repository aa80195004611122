using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using DayNotezPPC;
using Xunit;
using static DayNotez.Tests.DayNotezApp;

namespace DayNotez.Tests
{
	[Collection("DayNotez")]
	public class ToolsTests
	{
		readonly DayNotezApp m_App;
		public ToolsTests(DayNotezApp app) { m_App = app; }

		/// <summary>
		/// Runs an action that shows modal forms; each form shown gets the next step, as a user
		/// would work it: a DialogResult taps that button (message boxes), an Action&lt;Form&gt; works
		/// the program's own dialog (a dialog it leaves open takes the next step again). Gives back
		/// the texts the forms showed.
		/// </summary>
		static List<string> Drive(Action action, params object[] steps)
		{
			var texts = new List<string>();
			var done = new HashSet<Form>();
			int next = 0;
			Exception failed = null;
			DateTime end = DateTime.Now.AddSeconds(30);
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form top = null;
				foreach (Form form in Application.OpenForms)
				{
					// The program's dialogs, shown with ShowDialog, don't say Modal under Mono.
					if (!(form is FormDayNotezMain) && form.Visible && !done.Contains(form)) top = form;
				}
				if (DateTime.Now > end || failed != null)
				{
					// A step failed or the forms wait for more: close them so the test ends.
					foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
					{
						if (form is FormDayNotezMain) continue;
						failed = failed ?? new Exception("no step for: " + Text(top ?? form));
						form.DialogResult = DialogResult.Cancel;
					}
					return;
				}
				if (top == null || next >= steps.Length) return;
				done.Add(top);
				object step = steps[next++];
				texts.Add(Text(top));
				if (step is DialogResult) top.DialogResult = (DialogResult)step;
				// Run outside the tick: Mono fires no tick of a timer while its own tick runs.
				else top.BeginInvoke((Action)delegate
				{
					try { ((Action<Form>)step)(top); }
					catch (Exception ex) { failed = ex; }
					// A dialog left open takes the next step again.
					if (top.DialogResult == DialogResult.None && top.Visible) done.Remove(top);
				});
			};
			timer.Start();
			try { action(); DayNotezApp.Pump(); }
			finally { timer.Stop(); timer.Dispose(); }
			if (failed != null) throw new Exception("step failed", failed);
			Assert.Equal(steps.Length, next);
			return texts;
		}

		static string Text(Form form) { return form.Text + string.Concat(System.Linq.Enumerable.Select(StringFields(form), field => "\n" + field)); }

		int CategoryId(string name)
		{
			object id = m_App.Scalar("SELECT CategoryId FROM Categories WHERE CategoryName = @p0", name);
			return id == null ? -1 : Convert.ToInt32(id);
		}

		int AddNote(int category)
		{
			m_App.Scalar("INSERT INTO Notes (Category, Created, LastModified, NoteDate, Private, NoteText) VALUES (@p0, @p1, @p1, @p1, 0, 'x')", category, DateTime.Now);
			return Convert.ToInt32(m_App.Scalar("SELECT MAX(UniqueId) FROM Notes"));
		}

		static void Name(Form form, string name)
		{
			((TextBox)DayNotezApp.Get(form, "tboxName")).Text = name;
		}

		static void Select(Form form, string name)
		{
			var list = (ListBox)DayNotezApp.Get(form, "lboxNameList");
			list.SelectedIndex = list.FindStringExact(name);
		}

		/// <summary>Rename in a list manager: the item selected, Rename, the new name typed, the Rename button.</summary>
		static void Rename(Form form, string name, string newName)
		{
			Select(form, name);
			Click(form, "mitemRename_Click");
			Name(form, newName);
			Click(form, "cmdRename_Click");
		}

		[Fact]
		public void CategoriesNewRenameMergeAndDeleteMoveNotesAndFollowInTheHeader()
		{
			string a = "CatA" + Environment.TickCount % 100000, b = "CatB" + Environment.TickCount % 100000, c = b + "c", d = a + "d", e = a + "e";
			var main = m_App.Main;
			Drive(() => Click(main, "mitemToolsCategories_Click"),
				(Action<Form>)(f =>
				{
					foreach (string n in new[] { a, b, d, e })
					{
						Click(f, "mitemNew_Click");
						Name(f, n);
						Click(f, "cmdAdd_Click");
					}
					f.DialogResult = DialogResult.OK;
				}));
			int idA = CategoryId(a), idB = CategoryId(b);
			Assert.True(idA > 0 && idB > 0);
			var combo = (ComboBox)DayNotezApp.Get(main, "comboCategory");
			Assert.True(combo.FindStringExact(b) >= 0);
			int noteA = AddNote(idA), noteB = AddNote(idB);

			// Rename a to b: merge, after the warning; then rename b to c and delete it: its notes go to Unfiled.
			var texts = Drive(() => Click(main, "mitemToolsCategories_Click"),
				(Action<Form>)(f =>
				{
					Rename(f, a, b);
					f.DialogResult = DialogResult.OK;
				}),
				DialogResult.Yes);
			Assert.Contains(DayNotezForm.DnzGetString("CategoryMergeWarning"), texts[1]);
			Assert.Equal(-1, CategoryId(a));
			Assert.Equal(idB, Convert.ToInt32(m_App.Scalar("SELECT Category FROM Notes WHERE UniqueId = @p0", noteA)));
			Assert.True(combo.FindStringExact(a) < 0);

			texts = Drive(() => Click(main, "mitemToolsCategories_Click"),
				(Action<Form>)(f =>
				{
					Rename(f, b, c);
					Select(f, c);
					Click(f, "mitemDelete_Click");
					f.DialogResult = DialogResult.OK;
				}),
				DialogResult.Yes);
			Assert.Contains(DayNotezForm.DnzGetString("CategoryDeleteWarningWithNotes"), texts[1]);
			Assert.Equal(-1, CategoryId(b));
			Assert.Equal(-1, CategoryId(c));
			Assert.Equal(0, Convert.ToInt32(m_App.Scalar("SELECT Category FROM Notes WHERE UniqueId = @p0", noteB)));
			Assert.True(combo.FindStringExact(c) < 0);

			// An empty category with a template merged into e, then e deleted: the template goes to Unfiled.
			m_App.Scalar("INSERT INTO Templates (Category, Created, LastModified, Name) VALUES (@p0, @p1, @p1, @p2)", CategoryId(d), DateTime.Now, d);
			texts = Drive(() => Click(main, "mitemToolsCategories_Click"),
				(Action<Form>)(f =>
				{
					Rename(f, d, e);
					Select(f, e);
					Click(f, "mitemDelete_Click");
					f.DialogResult = DialogResult.OK;
				}),
				DialogResult.Yes, DialogResult.Yes);
			Assert.Contains(DayNotezForm.DnzGetString("CategoryDeleteWarningWithNotes"), texts[2]);
			Assert.Equal(0, Convert.ToInt32(m_App.Scalar("SELECT Category FROM Templates WHERE Name = @p0", d)));
		}

		[Fact]
		public void TemplatesNewWithCursorAndCurrentTimeThenRenameInOneSessionApplyInANewNoteAndDelete()
		{
			string name = "Tpl" + Environment.TickCount % 100000, renamed = name + "r";
			var main = m_App.Main;
			DateTime minDate = DateTime.Now;
			Drive(() => Click(main, "mitemToolsTemplates_Click"),
				(Action<Form>)(f =>
				{
					Click(f, "mitemNew_Click");
					Name(f, name);
					Click(f, "cmdAdd_Click");
				}),
				(Action<Form>)(editor =>
				{
					var ink = Ink(editor);
					ink.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.UText;
					ink.Text = "Hello template";
					ink.Modified = true;
					ink.Selection = new OpenNETCF.Windows.Forms.RichInk.SelectionInfo(6, 0);
					Click(editor, "mitemToolsSetCursorLoc_Click");
					minDate = ((dynamic)DayNotezApp.Get(editor, "dtpickNoteTime")).MinDate;
					// The title bar's "ok": the editor saves as its modal loop ends.
					editor.DialogResult = DialogResult.OK;
				}),
				(Action<Form>)(f =>
				{
					Rename(f, name, renamed);
					f.DialogResult = DialogResult.OK;
				}));
			object[] row;
			using (var conn = OpenDb(m_App.DbPath))
			{
				var cmd = new SqlCeCommand("SELECT CursorLocation, TemplateTime, UniqueId FROM Templates WHERE Name = @p0", conn);
				cmd.Parameters.Add(new SqlCeParameter("@p0", renamed));
				using (var reader = cmd.ExecuteReader())
				{
					Assert.True(reader.Read());
					row = new object[3];
					reader.GetValues(row);
				}
			}
			Assert.Equal(6, Convert.ToInt32(row[0]));
			// "Use current time" (the editor's default for a new template) is kept as the picker's MinDate.
			Assert.Equal(minDate, (DateTime)row[1]);

			// The template applies in a new note: its text, the caret at its cursor location.
			string text = null;
			int caret = -1;
			Drive(() => Click(main, "mitemNew_Click"),
				(Action<Form>)(editor =>
				{
					var item = new MenuItem(renamed);
					DayNotezApp.Call(editor, "mitemTemplateList_Click", item, EventArgs.Empty);
					var ink = Ink(editor);
					ink.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.UText;
					text = ink.Text;
					caret = ink.Selection.StartOffset;
					ink.Text = string.Empty;
					ink.Modified = false;
					editor.DialogResult = DialogResult.Cancel;
				}));
			Assert.StartsWith("Hello template", text);
			Assert.Equal(6, caret);

			var texts = Drive(() => Click(main, "mitemToolsTemplates_Click"),
				(Action<Form>)(f =>
				{
					Select(f, renamed);
					Click(f, "mitemDelete_Click");
					f.DialogResult = DialogResult.OK;
				}),
				DialogResult.Yes);
			Assert.Contains(DayNotezForm.DnzGetString("TemplateDeleteWarning"), texts[1]);
			Assert.Null(m_App.Scalar("SELECT Name FROM Templates WHERE UniqueId = @p0", row[2]));
		}

		[Fact]
		public void TemplatesOkOnATypedNameAddsItAndKeepsTheManagerOpen()
		{
			string name = "TplOk" + Environment.TickCount % 100000;
			Drive(() => Click(m_App.Main, "mitemToolsTemplates_Click"),
				(Action<Form>)(f =>
				{
					Click(f, "mitemNew_Click");
					Name(f, name);
					// The title bar's ok (WM_CLOSE) while the name is typed: it adds the template.
					f.Close();
				}),
				(Action<Form>)(editor =>
				{
					var ink = Ink(editor);
					ink.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.UText;
					ink.Text = "Body of " + name;
					ink.Modified = true;
					editor.Close();
				}),
				(Action<Form>)(f =>
				{
					// Back in the manager, still open, the new name listed.
					Assert.True(((ListBox)DayNotezApp.Get(f, "lboxNameList")).FindStringExact(name) >= 0);
					f.Close();
				}));
			Assert.NotNull(m_App.Scalar("SELECT UniqueId FROM Templates WHERE Name = @p0", name));
		}

		static T Ctl<T>(object form, string name) { return (T)DayNotezApp.Get(form, name); }

		[Fact]
		public void OptionsEachTabSavedAndInForcePasswordGuardsPrivateNotes()
		{
			var main = m_App.Main;
			var options = (DayNotezOptions)DayNotezApp.Get(main, "m_Options");
			var saved = new DayNotezOptions().Copy(options);
			var color = System.Drawing.Color.FromArgb(255, 10, 20, 30);
			try
			{
				bool newest = !options.ShowNewestFirst, time = !options.DisplayTime;
				var texts = Drive(() => Click(main, "mitemToolsOptions_Click"),
					(Action<Form>)(f =>
					{
						Ctl<CheckBox>(f, "chkDisplayTime").Checked = time;
						Ctl<CheckBox>(f, "chkShowNewestFirst").Checked = newest;
						Ctl<CheckBox>(f, "chkHidePrivate").Checked = true;
						Ctl<ComboBox>(f, "comboFirstDayOfWeek").SelectedIndex = 1;
						Ctl<ComboBox>(f, "comboNewRoundBy").SelectedIndex = 2;
						// The New tab shown, then General again: its read-only boxes don't keep ok from closing.
						Ctl<TabControl>(f, "tabControl1").SelectedIndex = 1;
						DayNotezApp.Pump();
						Ctl<TabControl>(f, "tabControl1").SelectedIndex = 0;
						Ctl<Resco.Controls.AdvancedList>(f, "advlistColors").Templates[2].CellTemplates[0].BackColor = color;
						Ctl<TextBox>(f, "tboxNewPasword").Text = "pw1";
						Click(f, "cmdSavePassword_Click");
					}),
					DialogResult.OK,
					(Action<Form>)(f =>
					{
						// A wrong current password changes nothing.
						Ctl<TextBox>(f, "tboxCurrentPasword").Text = "bad";
						Ctl<TextBox>(f, "tboxNewPasword").Text = "pw2";
						Click(f, "cmdSavePassword_Click");
					}),
					DialogResult.OK,
					// OK is the "ok" in the dialog's title bar.
					(Action<Form>)(f => f.Close()));
				Assert.Contains(DayNotezForm.DnzGetString("PswdChanged"), texts[1]);
				Assert.Contains(DayNotezForm.DnzGetString("ErrCurPswdMismatch"), texts[3]);
				var list = Ctl<dynamic>(main, "advancedList1");
				Assert.Equal(newest, (bool)list.ListTopDown);

				// After a restart: Options.xml and the database hold them.
				var fresh = new DayNotezOptions();
				Assert.True(fresh.Load());
				Assert.Equal(time, fresh.DisplayTime);
				Assert.Equal(newest, fresh.ShowNewestFirst);
				Assert.Equal(DayNotezOptions.PrivateModeEnum.HidePrivateEntries, fresh.PrivateMode);
				Assert.Equal(OpenNETCF.Windows.Forms.Day.Monday, fresh.DayFirstDayOfWeek);
				Assert.Equal(DayNotezOptions.RoundByEnum.HalfHour, fresh.NewNoteTimeRoundBy);
				Assert.Equal(color.ToArgb(), fresh.ListColorSelected);
				Assert.Equal("pw1", m_App.Scalar("SELECT ParameterValue FROM MiscValues WHERE ParameterName = 'HandshakeData'"));

				// Showing private notes asks for the password: a wrong one is refused, the right one shows them.
				var box = Ctl<TextEntryBox>(main, "EntryBoxPassword");
				texts = Drive(() => Click(main, "mitemToolsOptions_Click"),
					(Action<Form>)(f =>
					{
						Ctl<CheckBox>(f, "chkHidePrivate").Checked = false;
						f.DialogResult = DialogResult.OK;
					}));
				Assert.True(box.Visible);
				Assert.False((bool)list.Visible);
				box.TboxText = "bad";
				texts = Drive(() => Click(box, "cmdOK_Click"), DialogResult.OK);
				Assert.Contains(DayNotezForm.DnzGetString("ErrPswdMismatch"), texts[0]);
				Assert.True(box.Visible);
				// The password typed and Enter: the list shows, takes the focus, and opens no note.
				box.TboxText = "";
				((Resco.Controls.AdvancedList)list).ActiveRowIndex = ((Resco.Controls.AdvancedList)list).DataRows.Count - 1;
				bool editor = false;
				var watch = new Timer { Interval = 50 };
				watch.Tick += delegate { foreach (Form f in Application.OpenForms) if (f is FormEditNote && f.Visible) { editor = true; f.Close(); break; } };
				watch.Start();
				try { foreach (Keys key in new[] { Keys.P, Keys.W, Keys.D1, Keys.Enter }) DayNotezApp.PressKey(key); }
				finally { watch.Stop(); watch.Dispose(); }
				Assert.False(box.Visible);
				Assert.True((bool)list.Visible);
				Assert.False(editor, "Enter in the password box opened the selected note");
				Assert.NotNull(((Resco.Controls.AdvancedList)list).SelectedRow);
				Assert.Same(list, DayNotezApp.FocusedControl);
				var again = new DayNotezOptions();
				Assert.True(again.Load());
				Assert.Equal(DayNotezOptions.PrivateModeEnum.ShowPrivateEntries, again.PrivateMode);

				// An empty new password clears it.
				Drive(() => Click(main, "mitemToolsOptions_Click"),
					(Action<Form>)(f =>
					{
						Ctl<TextBox>(f, "tboxCurrentPasword").Text = "pw1";
						Click(f, "cmdSavePassword_Click");
					}),
					DialogResult.OK,
					(Action<Form>)(f => f.DialogResult = DialogResult.OK));
				Assert.Equal(string.Empty, options.GetUserPassword());
				Assert.Equal(string.Empty, Convert.ToString(m_App.Scalar("SELECT ParameterValue FROM MiscValues WHERE ParameterName = 'HandshakeData'")));
			}
			finally
			{
				options.Copy(saved);
				options.Save();
				DayNotezApp.Call(main, "SaveOptionUpdateUI");
			}
		}
	}
}
