/*
 * Drives the running DayNotez main form through the shared DayNotezApp fixture, which calls
 * private handlers by name (Call, Click), reads private fields (Get) and dismisses dialogs
 * (Answer, InModalForm). The tests share that form, the registry, the options file and the
 * database, and they run in the "DayNotez" collection, which keeps them off each other. So each
 * test puts back in a finally block what it changes. The areas covered are the trial value kept
 * under EvalKey, registration, About, update check, the CreateEmptyDb argument, saving the view
 * options, scheduled compaction, and the sync partner's window messages.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DayNotezPPC;
using Resco.Controls;
using Xunit;
using static DayNotez.Tests.DayNotezApp;

namespace DayNotez.Tests
{
	/// <summary>
	/// Licence and trial, About, Check for Update, command line, exit, compaction and the sync
	/// partner's messages.
	/// </summary>
	[Collection("DayNotez")]
	public class LifecycleTests
	{
		const string EvalKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion";
		const string InsertNoteSql = "INSERT INTO Notes (Created, LastModified, NoteDate, NoteText, Category, Private, Followup) VALUES (?, ?, ?, ?, 0, 0, 0)";
		readonly DayNotezApp m_App;
		public LifecycleTests(DayNotezApp app) { m_App = app; }

		/// <summary>
		/// The getter returns the raw registry value, which the tests save and restore as it is.
		/// The setter turns a DateTime into whole seconds since 1970-01-01, so 1970-01-02 is stored
		/// as 86400. Setting null deletes the value, and any other value is written unchanged.
		/// </summary>
		static object Size9
		{
			get { using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EvalKey)) return key.GetValue("Size9"); }
			set
			{
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EvalKey, true))
				{
					if (value is DateTime) key.SetValue("Size9", (int)((DateTime)value - new DateTime(1970, 1, 1)).TotalSeconds);
					else if (value == null) key.DeleteValue("Size9", false);
					else key.SetValue("Size9", value);
				}
			}
		}

		/// <summary>
		/// Joins with newlines whatever DayNotezApp.Answer returns for the action, answering OK.
		/// The tests match message text against the result, and an empty string means nothing was
		/// reported.
		/// </summary>
		static string Shown(Action action)
		{
			return string.Join("\n", DayNotezApp.Answer(DialogResult.OK, action));
		}

		[Fact]
		public void TrialNagsBelowFifteenDaysAndAtItsEndCancellingTheRegistrationClosesDayNotez()
		{
			object saved = Size9;
			var box = (TextEntryBox)DayNotezApp.Get(m_App.Main, "EntryBoxRegCode");
			bool closing = false;
			FormClosingEventHandler keepOpen = delegate(object s, FormClosingEventArgs e) { closing = true; e.Cancel = true; };
			try
			{
				// A fresh device has started a 30-day trial, which passes without a word.
				int daysLeft = (int)(new DateTime(1970, 1, 1).AddSeconds((int)saved) - DateTime.Today).TotalDays;
				Assert.Equal(30, daysLeft);
				// With 30 days left, LicensedToUse(15) returns true silently. With 10 left,
				// checked next, it warns.
				Assert.Equal("", Shown(() => Assert.True(FormDayNotezMain.LicensedToUse(15))));

				Size9 = DateTime.Today.AddDays(10).AddHours(12);
				Assert.Contains("10 days are left in the trial period.", Shown(() => Assert.True(FormDayNotezMain.LicensedToUse(15))));

				// A clock set back (more days left than the trial has) starts the 30 days anew.
				Size9 = DateTime.Today.AddDays(90);
				Assert.Equal("", Shown(() => FormDayNotezMain.LicensedToUse(15)));
				// These two ranges together require the reset to have stored now plus 30 days,
				// within 60 seconds either way.
				Assert.InRange((int)Size9, (int)(DateTime.Now.AddDays(30) - new DateTime(1970, 1, 1)).TotalSeconds - 60, int.MaxValue);
				Assert.InRange((int)Size9, 0, (int)(DateTime.Now.AddDays(30) - new DateTime(1970, 1, 1)).TotalSeconds + 60);

				Size9 = DateTime.Today.AddDays(-1);
				string expired = Shown(() => Assert.False(FormDayNotezMain.LicensedToUse(15)));
				Assert.Contains("The trial period has expired.", expired);
				Assert.Contains("No registration code has been entered.", expired);

				// Start-up then shows the registration box; Cancel closes the program.
				DayNotezApp.Call(m_App.Main, "DisplayRegitrationDialog");
				Assert.True(box.Visible);
				// The footer link carries the days left, and yesterday gives -1.
				Assert.EndsWith("&Days=-1", box.FooterHotLinkText);
				// The box holds the menu bar: New, Note, View and Tools run nothing.
				Assert.All(m_App.Main.Menu.MenuItems.Cast<MenuItem>(), item => Assert.False(item.Enabled));
				// keepOpen cancels the close so the shared main form survives for later tests. The
				// closing flag still records that Cancel tried to close it.
				m_App.Main.FormClosing += keepOpen;
				DayNotezApp.Call(box, "cmdCancel_Click", box, EventArgs.Empty);
				Assert.True(closing);
				Assert.False(box.Visible);
			}
			finally
			{
				m_App.Main.FormClosing -= keepOpen;
				// The saved trial value is restored before the second half, which depends on being
				// inside the trial.
				Size9 = saved;
			}
			// Within the trial, Cancel only hides the box.
			closing = false;
			DayNotezApp.Call(m_App.Main, "DisplayRegitrationDialog");
			DayNotezApp.Call(box, "cmdCancel_Click", box, EventArgs.Empty);
			Assert.False(closing);
			Assert.False(box.Visible);
			Assert.True(((Control)DayNotezApp.Get(m_App.Main, "advancedList1")).Visible);
			Assert.All(m_App.Main.Menu.MenuItems.Cast<MenuItem>(), item => Assert.True(item.Enabled));
		}

		[Fact]
		public void RegisterShowsTheEntryBoxAndRejectsWrongCodesWithoutTouchingTheTrial()
		{
			object trial = Size9;
			Click(m_App.Main, "mitemToolsRegister_Click");
			var box = (TextEntryBox)DayNotezApp.Get(m_App.Main, "EntryBoxRegCode");
			try
			{
				Assert.True(box.Visible);
				Assert.Equal("Register DayNotez", box.HeaderText);
				Assert.StartsWith(DayNotezOptions.Options.PurchaseLink + "&Version=", box.FooterHotLinkText);
				// Each key is typed into the box and OK is tapped. The reported message must
				// contain the value, and the box must stay up.
				var wrong = new Dictionary<string, string>
				{
					{ "", "Please enter a registration code." },
					{ "056ABCDEFGHIJKLMNOPQRSTU", "The registration code is not valid." },
					{ "0543S74619AW28F5MPK3S7", "This registration code is for a Palm OS product" },
				};
				foreach (var code in wrong)
				{
					box.TboxText = code.Key;
					Assert.Contains(code.Value, Shown(() => DayNotezApp.Call(box, "cmdOK_Click", box, EventArgs.Empty)));
					Assert.True(box.Visible);
				}
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dordenex Software\DayNotez"))
				{
					// Rejected codes must not write a Registration value.
					Assert.Null(key.GetValue("Registration"));
				}
				Assert.Equal(trial, Size9);
			}
			finally
			{
				// Cancel runs even after a failed assertion, so the box is not left over the main
				// form for later tests.
				DayNotezApp.Call(box, "cmdCancel_Click", box, EventArgs.Empty);
			}
			Assert.False(box.Visible);
		}

		[Fact]
		public void AboutShowsVersionAndTrialAndItsLinksOpenTheBrowser()
		{
			string log = Path.Combine(m_App.Dir, "iexplore.log");
			// The log path is passed through this environment variable. The test then expects one
			// line in the log for each link tapped.
			Environment.SetEnvironmentVariable("DNZ_IEXPLORE_LOG", log);
			string shown = null;
			InModalForm<FormSplashScreen>(() => Click(m_App.Main, "mitemToolsAbout_Click"), form =>
			{
				var panel = (Control)DayNotezApp.Get(form, "panelMain");
				shown = "";
				foreach (Control c in panel.Controls) shown += c.Text + "\n";
				// The user taps each link.
				foreach (string link in new[] { "labelDordenexWebSite", "labelSupportEmail" })
				{
					// OnMouseUp is called directly with a left click at (5, 5), standing in for
					// the user's tap.
					DayNotezApp.Call(DayNotezApp.Get(form, link), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				}
				// Setting DialogResult closes the modal form, which lets InModalForm return.
				form.DialogResult = DialogResult.OK;
			});

			Assert.Contains("Version " + typeof(FormDayNotezMain).Assembly.GetName().Version, shown);
			Assert.Contains("Evaluation will expire in", shown);
			// Polls for up to 100 × 50 ms = 5 s until the log holds two lines.
			for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllLines(log).Length == 2); i++)
			{
				System.Threading.Thread.Sleep(50);
			}
			// Two browser processes: either may write first.
			var opened = File.ReadAllLines(log);
			// Ordinal order puts "MailTo:" ('M' = 0x4D) before "http" ('h' = 0x68), which matches
			// the expected array whichever process wrote first.
			Array.Sort(opened, StringComparer.Ordinal);
			Assert.Equal(new[] { "MailTo:support@dordenex.example", "http://www.dordenex.example" }, opened);
		}

		[Fact]
		public void CheckForUpdateReportsAMissingUpdater()
		{
			// Only where no updater is installed: the test must not start a real one.
			if (File.Exists("/Program Files/Dordenex/UpdaterPPC.exe"))
			{
				// Returns without asserting, so on a device with the updater installed the test
				// passes without checking anything.
				return;
			}
			Assert.Contains(@"Could not start the updater: \Program Files\Dordenex\UpdaterPPC.exe",
				Shown(() => Click(m_App.Main, "mitemToolsCheckForUpdate_Click")));
		}

		[Fact]
		public void CreateEmptyDbArgumentMakesADatabaseWithoutTheSampleCategoriesAndNote()
		{
			string path = Path.Combine(m_App.Dir, "empty", "DayNotezDb.sdf");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string[] args = m_App.Main.CmdLineArgs;
			DateTime nextCompact = DayNotezOptions.Options.NextDbCompact;
			var db = new DayNotezDb();
			try
			{
				// The shared database is closed before the new file is created.
				DayNotezDb.Db.Close();
				m_App.Main.CmdLineArgs = new[] { "CreateEmptyDb" };
				Assert.True(db.CreateNotezDatabase(path, false));
			}
			finally
			{
				db.Close();
				m_App.Main.CmdLineArgs = args;
				// The next compaction date is put back after creating the database, so this test
				// does not shift the schedule that later tests rely on.
				DayNotezOptions.Options.NextDbCompact = nextCompact;
			}
			using (var conn = OpenDb(path))
			{
				// The empty database must hold only category 0, no notes and no sync journal rows.
				Assert.Equal(1, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM Categories WHERE CategoryId = 0")));
				Assert.Equal(1, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM Categories")));
				Assert.Equal(0, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM Notes")));
				Assert.Equal(0, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM SyncObjects")));
			}
		}

		[Fact]
		public void TheTimerAndClosingSaveTheViewToOptionsXmlForTheNextStart()
		{
			var options = DayNotezOptions.Options;
			try
			{
				// View > Zoom > 150 %, then the timer's autosave.
				Click(m_App.Main, "mitemViewZoom150_Click");
				options.CurrentCollapseExceptions.Add(DateTime.Today.Ticks);
				// -7 and today's ticks cannot come from the view's normal state, so finding them
				// in the reloaded options proves the autosave wrote them.
				options.CurrentSelectedNoteId = -7;
				// The timer tick is called with a null sender to trigger the autosave.
				DayNotezApp.Call(m_App.Main, "OnTimerTick", null, EventArgs.Empty);
				// A new DayNotezOptions reads the options file afresh, so nothing is carried over
				// in memory.
				var next = new DayNotezOptions();
				Assert.True(next.Load());
				Assert.Equal(1.5f, next.CurrentZoom);
				Assert.Equal(-7, next.CurrentSelectedNoteId);
				Assert.Contains(DateTime.Today.Ticks, next.CurrentCollapseExceptionsArray.ToArray());

				// Closing saves the list position and the calendar date (FormDayNotezMain_Closed).
				DayNotezApp.Call(m_App.Main, "advancedList1_SaveListPosition");
				options.Save();
				next = new DayNotezOptions();
				Assert.True(next.Load());
				Assert.Equal(options.CurrentSelectedNoteId, next.CurrentSelectedNoteId);
				Assert.Equal(options.CurrentViewedNoteId, next.CurrentViewedNoteId);
				Assert.Equal(options.CurrentViewedDate, next.CurrentViewedDate);
				Assert.Equal(((MonthCalendar)DayNotezApp.Get(m_App.Main, "monthCalendar1")).SelectionStart, next.CurrentCalendarDate);
			}
			finally
			{
				// The test's collapse exception and zoom are undone so that later tests start from
				// the normal view.
				options.CurrentCollapseExceptionsArray.Remove(DateTime.Today.Ticks);
				Click(m_App.Main, "mitemViewZoom100_Click");
			}
		}

		[Fact]
		public void DatabaseIsCompactedOnOpenWhenDueAndNextIn14Days()
		{
			// A large note, deleted, leaves free pages in the file.
			using (var conn = OpenDb(m_App.DbPath))
			{
				// Inserting a note of 400000 characters and then deleting it leaves free pages.
				// The compaction must shrink the file by more than 200000 bytes.
				Scalar(conn, InsertNoteSql, DateTime.Now, DateTime.Now, DateTime.Now, new string('x', 400000));
				new SqlCeCommand("DELETE FROM Notes WHERE LENGTH(NoteText) = 400000", conn).ExecuteNonQuery();
			}
			long before = new FileInfo(m_App.DbPath).Length;
			DayNotezDb db = DayNotezDb.Db;
			db.Close();
			// Compaction is due a minute ago, so the next use of the closed database
			// (ExecuteScalar) compacts it. Afterwards the next compaction date must fall within
			// the minute before now plus 14 days.
			DayNotezOptions.Options.NextDbCompact = DateTime.Now.AddMinutes(-1);
			int categories = Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM Categories"));
			db.Close();
			Assert.True(new FileInfo(m_App.DbPath).Length < before - 200000);
			Assert.InRange(DayNotezOptions.Options.NextDbCompact, DateTime.Now.AddDays(14).AddMinutes(-1), DateTime.Now.AddDays(14));
			Assert.True(categories >= 1);
		}

		[Fact]
		public void SyncPartnersNewNoteReachesTheListAndTheUsersDeleteIsJournalled()
		{
			string text = "Synced note " + Guid.NewGuid().ToString("N");
			int id;
			using (var conn = OpenDb(m_App.DbPath))
			{
				Scalar(conn, InsertNoteSql, DateTime.Now, DateTime.Now, DateTime.Now, text);
				// The new note's id is read back as the largest UniqueId.
				id = Convert.ToInt32(Scalar(conn, "SELECT MAX(UniqueId) FROM Notes"));
				new SqlCeCommand("INSERT INTO SyncObjects (Type, TypeId, Deleted, ModBitPartner1, ModBitPartner2, ModBitInSync) VALUES (3, " + id + ", 0, 0, 0, 1)", conn).ExecuteNonQuery();
			}
			// The partner's "item added" message, as Mono's own WM_USER+3 keeps it from arriving
			// through the message loop here.
			var filter = (WinMsgFilter)DayNotezApp.Get(m_App.Main, "m_WinMsgFilter");
			var msg = Microsoft.WindowsCE.Forms.Message.Create(m_App.Main.Handle, (int)WinMsgFilter.WinUserMsg.WM_SYNC_ITEM_ADDED,
				(IntPtr)(int)DayNotezDb.SyncObjectTypes.Note, (IntPtr)id);
			// The item-added message must return false, letting it pass on, and must leave the
			// timer running.
			Assert.False(filter.PreFilterMessage(ref msg));
			var timer = (Timer)DayNotezApp.Get(m_App.Main, "m_Timer");
			Assert.True(timer.Enabled);
			// The reload waits 5 s for further changes; the test moves that time into the past.
			typeof(FormDayNotezMain).GetField("m_NextOnTimerListRefresh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(m_App.Main, DateTime.Now.AddSeconds(-1));
			DayNotezApp.Call(m_App.Main, "OnTimerTick", timer, EventArgs.Empty);
			var list = (AdvancedList)DayNotezApp.Get(m_App.Main, "advancedList1");
			Row row = m_App.RowOf(id);
			Assert.NotNull(row);
			Assert.Equal(text, row["NoteText"]);

			// Deleting it in DayNotez journals the delete for the partner.
			Shown(() => DayNotezApp.Call(m_App.Main, "DeleteNote", row));
			Assert.Equal(-1, list.DataRows.IndexOf(row));
			using (var conn = OpenDb(m_App.DbPath))
			{
				// The delete must leave one journal row for the note, marked Deleted, with the
				// first partner's bit set and the in-sync bit cleared.
				Assert.Equal(1, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM SyncObjects WHERE Type = 3 AND Deleted = 1 AND ModBitPartner1 = 1 AND ModBitInSync = 0 AND TypeId = " + id)));
				// The journal row is removed so that later tests start from the same sync state.
				new SqlCeCommand("DELETE FROM SyncObjects WHERE Type = 3 AND TypeId = " + id, conn).ExecuteNonQuery();
			}

			// "Sync in progress" closes the database so the partner can open the file.
			DayNotezDb.Db.ExecuteScalar("SELECT COUNT(*) FROM Notes");
			msg = Microsoft.WindowsCE.Forms.Message.Create(m_App.Main.Handle, (int)WinMsgFilter.WinUserMsg.WM_SYNC_IN_PROGRESS, IntPtr.Zero, IntPtr.Zero);
			// Unlike the item-added message, sync in progress makes PreFilterMessage return true.
			Assert.True(filter.PreFilterMessage(ref msg));
			Assert.Equal(System.Data.ConnectionState.Closed, ((SqlCeConnection)DayNotezApp.Get(DayNotezDb.Db, "m_DbConn")).State);
		}
	}
}
