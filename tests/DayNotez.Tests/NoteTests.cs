using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using DayNotezPPC;
using OpenNETCF.Windows.Forms;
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

		AdvancedList List { get { return (AdvancedList)Get(m_App.Main, "advancedList1"); } }

		/// <summary>Starts what opens the note editor, and acts in the editor once it shows.</summary>
		static void InEditor(Action open, Action<FormEditNote> act)
		{
			Exception error = null;
			bool done = false;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					var form = f as FormEditNote;
					if (form != null && form.Visible && !done)
					{
						done = true;
						timer.Stop();
						try { act(form); }
						catch (Exception ex) { error = ex; form.Close(); }
						break;
					}
				}
			};
			timer.Start();
			try { open(); Pump(); }
			finally { timer.Stop(); timer.Dispose(); }
			if (error != null) throw new Exception("In the editor", error);
			Assert.True(done);
		}

		static RichInk Ink(FormEditNote f) { return (RichInk)Get(f, "richInk1"); }

		static void Type(FormEditNote f, string text)
		{
			Ink(f).Format = RichInk.RichInkFormat.UText;
			Ink(f).SelectedText = text;
			Ink(f).Modified = true;
		}

		static void Key(FormEditNote f, Keys keys) { Call(f, "richInk1_KeyUp", f, new KeyEventArgs(keys)); }

		object Scalar(string sql, params object[] args)
		{
			using (var conn = new SqlCeConnection { ConnectionString = "Data Source=" + m_App.DbPath })
			{
				conn.Open();
				var cmd = new SqlCeCommand(sql, conn);
				for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqlCeParameter("@p" + i, args[i]));
				return cmd.ExecuteScalar();
			}
		}

		int NoteId(string text)
		{
			object o = Scalar("SELECT UniqueId FROM Notes WHERE NoteText LIKE @p0", text + "%");
			return o == null ? -1 : Convert.ToInt32(o);
		}

		Row RowOf(int id)
		{
			foreach (Row row in List.DataRows)
			{
				if (row["UniqueId"] is int && (int)row["UniqueId"] == id) return row;
			}
			return null;
		}

		int NewNote(string text)
		{
			InEditor(() => Call(m_App.Main, "mitemNew_Click", null, EventArgs.Empty), f =>
			{
				Type(f, text);
				Key(f, Keys.Return | Keys.Control);
			});
			return NoteId(text);
		}

		[Fact]
		public void NewSoftKeyAndCtrlEnterSaveTheNoteWithItsSyncRowAndListIt()
		{
			string text = "New note " + Guid.NewGuid().ToString("N");
			int id = NewNote(text);
			Assert.True(id > 0);
			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SyncObjects WHERE Type=3 AND TypeId=@p0", id)));
			Assert.Equal(DateTime.Today, ((DateTime)Scalar("SELECT NoteDate FROM Notes WHERE UniqueId=@p0", id)).Date);
			Assert.NotNull(RowOf(id));
		}

		[Fact]
		public void CtrlSSavesOnceAndClosingSavesTheLaterEditIntoTheSameNote()
		{
			string text = "Saved twice " + Guid.NewGuid().ToString("N");
			InEditor(() => Call(m_App.Main, "DayNotezMain_KeyDown", m_App.Main, new KeyEventArgs(Keys.N | Keys.Control)), f =>
			{
				Type(f, text);
				Key(f, Keys.S | Keys.Control);
				Assert.True(NoteId(text) > 0);
				Type(f, " more");
				f.Close();
			});
			int id = NoteId(text);
			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Notes WHERE NoteText LIKE @p0", text + "%")));
			Assert.StartsWith(text + " more", (string)Scalar("SELECT NoteText FROM Notes WHERE UniqueId=@p0", id));
			Assert.NotNull(RowOf(id));
		}

		[Fact]
		public void AnUntouchedNewNoteIsNotSaved()
		{
			int before = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Notes"));
			InEditor(() => Call(m_App.Main, "mitemNew_Click", null, EventArgs.Empty), f => f.Close());
			Assert.Equal(before, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Notes")));
		}

		[Fact]
		public void TappingTheTextEditsTheNoteAndItsRowIsReplaced()
		{
			string text = "Edit me " + Guid.NewGuid().ToString("N");
			int id = NewNote(text);
			Row row = RowOf(id);
			var cea = new CellEventArgs(row, null, List.DataRows.IndexOf(row), 8, 0);
			InEditor(() => Call(m_App.Main, "advancedList1_CellClick", List, cea), f =>
			{
				Assert.True(Ink(f).Visible);
				Ink(f).Selection = new RichInk.SelectionInfo(0, 0);
				Type(f, "Edited ");
				Key(f, Keys.Return | Keys.Control);
			});
			Assert.StartsWith("Edited " + text, (string)Scalar("SELECT NoteText FROM Notes WHERE UniqueId=@p0", id));
			int count = 0;
			foreach (Row r in List.DataRows) if (r["UniqueId"] is int && (int)r["UniqueId"] == id) count++;
			Assert.Equal(1, count);
			Assert.StartsWith("Edited ", (string)RowOf(id)["NoteText"]);
		}
	}
}
