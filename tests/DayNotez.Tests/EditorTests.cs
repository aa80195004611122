using System;
using System.Reflection;
using System.Windows.Forms;
using DayNotezPPC;
using OpenNETCF.Windows.Forms;
using Xunit;
using static DayNotez.Tests.DayNotezApp;

namespace DayNotez.Tests
{
	/// <summary>
	/// The note editor's text, formatting and views: the editor is opened as the
	/// main form opens it (New, or a tapped row), worked while its modal loop runs, then closed.
	/// </summary>
	[Collection("DayNotez")]
	public class EditorTests
	{
		const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;
		readonly DayNotezApp m_App;
		public EditorTests(DayNotezApp app) { m_App = app; }

		// Runs the steps in the editor shown by the main form's New, closes it (which saves) and
		// gives back the new note's id.
		int InNewNote(Action<FormEditNote, RichInk> steps)
		{
			FormEditNote editor = null;
			InEditor(() => Click(m_App.Main, "mitemNew_Click"), form =>
			{
				steps(form, Ink(form));
				form.Close();
				editor = form;
			});
			// The close (the title bar's "ok") saves once the editor's modal loop has ended.
			return editor.Id;
		}

		void InEditedNote(int id, Action<FormEditNote, RichInk> steps)
		{
			InEditor(() => DayNotezApp.Call(m_App.Main, "EditNote", m_App.RowOf(id), false), form =>
			{
				steps(form, Ink(form));
				form.Close();
			});
		}

		// Answers the dialog the action shows with OK, after setting its controls.
		static void WithDialog(Form dialog, Action<Form> set, Action action)
		{
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				if (!dialog.Visible) return;
				timer.Stop();
				try { set(dialog); }
				finally { dialog.DialogResult = DialogResult.OK; }
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
		}

		// Typing as a user does: each character goes to the control as WM_CHAR.
		static void Type(RichInk ink, string text)
		{
			ink.Focus();
			foreach (char c in text) WndProc(ink, 0x102, (IntPtr)c, (IntPtr)1);
		}

		// A key as the device's message filter sees it: Ctrl down, the key down and up, Ctrl up.
		static void CtrlKey(FormEditNote form, Keys key)
		{
			var filter = (EditNoteWinMsgFilter)DayNotezApp.Get(form, "m_WinMsgFilter");
			Send(filter, WM_KEYDOWN, Keys.ControlKey);
			Send(filter, WM_KEYDOWN, key);
			Send(filter, WM_KEYUP, key);
			Send(filter, WM_KEYUP, Keys.ControlKey);
		}

		// Ctrl and a key as Mono's X11 driver gives them to the editor: Ctrl down in its keyboard state, the key's WM_KEYDOWN.
		static void CtrlKeyDown(RichInk ink, Keys key)
		{
			object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			var state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
			state[(int)Keys.ControlKey] = 0x80;
			try { WndProc(ink, WM_KEYDOWN, (IntPtr)(int)key, IntPtr.Zero); }
			finally { state[(int)Keys.ControlKey] = 0; }
		}

		// "one", a line end and "two" typed; the first line copied with its end and pasted at the end, by the keys.
		static void PasteALineWithItsEndAtTheEnd(RichInk ink)
		{
			Type(ink, "one\rtwo");
			ink.Select(0, 4);
			CtrlKeyDown(ink, Keys.C);
			ink.Select(ink.TextLength, 0);
			CtrlKeyDown(ink, Keys.V);
		}

		static void Send(EditNoteWinMsgFilter filter, int msg, Keys key)
		{
			var m = Microsoft.WindowsCE.Forms.Message.Create(IntPtr.Zero, msg, (IntPtr)(int)key, IntPtr.Zero);
			filter.PreFilterMessage(ref m);
		}

		object Column(int id, string column) { return m_App.Scalar("SELECT " + column + " FROM Notes WHERE UniqueId = " + id); }

		static string Rtf(object data)
		{
			var bytes = (byte[])data;
			var chars = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++) chars[i] = (char)bytes[i];
			return new string(chars);
		}

		// A tap on a control, through the control's own window procedure (mouse down, then up).
		static void Tap(Control c)
		{
			IntPtr at = (IntPtr)((c.Height / 2 << 16) | c.Width / 2);
			WndProc(c, 0x201, (IntPtr)1, at);
			WndProc(c, 0x202, IntPtr.Zero, at);
		}

		static void WndProc(Control c, int msg, IntPtr wParam, IntPtr lParam)
		{
			object[] args = { Message.Create(c.Handle, msg, wParam, lParam) };
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
		}

		// The control that has the keyboard focus in the form, or null.
		static Control FocusIn(Control c)
		{
			if (c.Focused) return c;
			foreach (Control child in c.Controls)
			{
				Control focused = FocusIn(child);
				if (focused != null) return focused;
			}
			return null;
		}

		int Count(string sql, params object[] args) { return Convert.ToInt32(m_App.Scalar(sql, args)); }

		[Fact]
		public void OkOnTheDetailsGoesBackToTheNoteAndTheNotesOkThenSavesIt()
		{
			string text = "Details ok " + Guid.NewGuid().ToString("N");
			InEditor(() => Click(m_App.Main, "mitemNew_Click"),
				form =>
				{
					Type(Ink(form), text);
					// A tap on the date header opens the details; the title bar's ok (WM_CLOSE).
					Tap((Control)DayNotezApp.Get(form, "labelNoteDate"));
					Assert.True(((Control)DayNotezApp.Get(form, "panelDetails")).Visible);
					form.Close();
				},
				form =>
				{
					// Still in the editor's modal loop, back on the note.
					Assert.True(Ink(form).Visible);
					Assert.False(((Control)DayNotezApp.Get(form, "panelDetails")).Visible);
					Assert.False(m_App.Main.Visible);
					form.Close();
				});
			Assert.Equal(1, Count("SELECT COUNT(*) FROM Notes WHERE NoteText = @p0", text));
			Assert.True(m_App.Main.Visible);
		}

		[Fact]
		public void APasteAloneChangesTheNoteAndOkSavesIt()
		{
			int id = InNewNote((form, ink) => Type(ink, "Paste target"));
			InEditedNote(id, (form, ink) =>
			{
				Click(form, "mitemEditSelectAll_Click");
				Click(form, "mitemEditCopy_Click");
				ink.Select(ink.TextLength, 0);
				Click(form, "mitemEditPaste_Click");
			});
			Assert.Equal("Paste targetPaste target", Column(id, "NoteText"));
		}

		[Fact]
		public void ALineCopiedWithItsEndAndPastedAtTheEndLeavesTheCaretAfterItAndOkSavesIt()
		{
			int id = InNewNote((form, ink) =>
			{
				PasteALineWithItsEndAtTheEnd(ink);
				Type(ink, "three");
				// "three" shows on a line of its own.
				Assert.Equal(2, ((RichTextBox)ink).GetLineFromCharIndex(ink.TextLength));
			});
			Assert.Equal("one\ntwoone\nthree", Column(id, "NoteText"));
		}

		[Fact]
		public void UndoTakesBackAPasteOfALineWithItsEndAndRedoPutsItBack()
		{
			int id = InNewNote((form, ink) =>
			{
				PasteALineWithItsEndAtTheEnd(ink);
				CtrlKeyDown(ink, Keys.Z);
				Assert.Equal("one\ntwo", ((RichTextBox)ink).Text);
				Assert.Equal(7, ink.SelectionStart);
				CtrlKey(form, Keys.Y);
			});
			Assert.Equal("one\ntwoone\n", Column(id, "NoteText"));
		}

		[Fact]
		public void UndoTakesBackALinkOrADateAloneAndRedoPutsItBack()
		{
			string date = DateTime.Now.ToShortDateString();
			int id = InNewNote((form, ink) =>
			{
				Type(ink, "see www.x.com");
				ink.Select(4, 9);
				Click(form, "mitemToolsInsertLink_Click");
				CtrlKeyDown(ink, Keys.Z);
				Assert.Equal("see www.x.com", ((RichTextBox)ink).Text);
				ink.Select(ink.TextLength, 0);
				CtrlKey(form, Keys.D);
				CtrlKeyDown(ink, Keys.Z);
				Assert.Equal("see www.x.com", ((RichTextBox)ink).Text);
				CtrlKey(form, Keys.Y);
			});
			Assert.Equal("see www.x.com" + date + " ", Column(id, "NoteText"));
		}

		[Fact]
		public void ANewNoteAfterOneBegunWithCtrlBTypesPlain()
		{
			int bold = InNewNote((form, ink) =>
			{
				ink.Focus();
				CtrlKey(form, Keys.B);
				Type(ink, "Bold");
			});
			int plain = InNewNote((form, ink) => Type(ink, "plain"));
			Assert.Contains("\\b\\cf1 Bold", Rtf(Column(bold, "NoteRTF")));
			Assert.DoesNotContain("\\b\\", Rtf(Column(plain, "NoteRTF")));
		}

		[Fact]
		public void SelectAllInANoteOpenedWithATrailingLineEndCopiesAllOfIt()
		{
			int id = InNewNote((form, ink) => Type(ink, "line one\r"));
			InEditedNote(id, (form, ink) =>
			{
				Click(form, "mitemEditSelectAll_Click");
				Click(form, "mitemEditCopy_Click");
			});
			Assert.Equal("line one\n", ClipboardEx.GetClipboardText());
		}

		[Fact]
		public void LettersTypedIntoTheCategoryBoxPickAnItemAndOkSavesTheNoteWithIt()
		{
			string text = "Typed category " + Guid.NewGuid().ToString("N");
			int category = -1;
			var messages = Answer(DialogResult.OK, () => InNewNote((form, ink) =>
			{
				Type(ink, text);
				var combo = (ComboBox)DayNotezApp.Get(form, "comboCategory");
				combo.Focus();
				foreach (Keys key in new[] { Keys.Z, Keys.Z, Keys.B }) PressKey(key);
				// The box holds only its items: a typed letter picks one.
				Assert.Equal(combo.GetItemText(combo.SelectedItem), combo.Text);
				category = (int)combo.SelectedValue;
			}));
			Assert.Empty(messages);
			Assert.Equal(category, Count("SELECT Category FROM Notes WHERE NoteText = @p0", text));
		}

		[Fact]
		public void CutOfAllTheTextLeavesAnEmptyWorkingEditorWhoseOkSavesNothing()
		{
			int before = Count("SELECT COUNT(*) FROM Notes");
			InEditor(() => Click(m_App.Main, "mitemNew_Click"),
				form =>
				{
					var ink = Ink(form);
					Type(ink, "cut all of me");
					Click(form, "mitemEditSelectAll_Click");
					Click(form, "mitemEditCut_Click");
					// The format toolbar reads the format at the caret, as on its timer's tick.
					if (!((Control)DayNotezApp.Get(form, "panelToolbar")).Visible) Click(form, "mitemViewToolbar_Click");
					DayNotezApp.Call(form, "OnTimerTick", null, EventArgs.Empty);
					Assert.Equal("", ((RichTextBox)ink).Text);
					Assert.Equal("cut all of me", ClipboardEx.GetClipboardText());
				},
				form =>
				{
					Assert.True(Ink(form).Visible);
					form.Close();
				});
			Assert.Equal(before, Count("SELECT COUNT(*) FROM Notes"));
			Assert.True(m_App.Main.Visible);
		}

		[Fact]
		public void TypingAfterATapOnBoldGoesIntoTheNoteInBold()
		{
			int id = InNewNote((form, ink) =>
			{
				Type(ink, "abc");
				ink.Select(0, 3);
				Tap((Control)DayNotezApp.Get(form, "icmdBold"));
				// The keys go where the focus is, as a user's do.
				Control focused = FocusIn(form);
				Assert.Same(ink, focused);
				foreach (char c in "QQ") WndProc(focused, 0x102, (IntPtr)c, (IntPtr)1);
			});
			Assert.Equal("QQ", Column(id, "NoteText"));
			Assert.Contains("\\b\\cf1 QQ", Rtf(Column(id, "NoteRTF")));
		}

		[Fact]
		public void EditMenuAndKeysEditTheText()
		{
			string date = DateTime.Now.ToShortDateString();
			int id = InNewNote((form, ink) =>
			{
				Type(ink, "see www.example.com ");
				Click(form, "mitemEditUndo_Click");
				Assert.Equal("", ((RichTextBox)ink).Text);
				Click(form, "mitemEditRedo_Click");
				ink.Select(4, 15);
				Click(form, "mitemToolsInsertLink_Click");
				ink.Select(ink.TextLength, 0);
				CtrlKey(form, Keys.D);
				Assert.Equal("see http://www.example.com " + date + " ", ((RichTextBox)ink).Text);
				// The keys and the Edit menu share one clipboard; a paste keeps the format and adds no line.
				ink.Select(0, 3);
				CtrlKeyDown(ink, Keys.C);
				ink.Select(ink.TextLength, 0);
				Click(form, "mitemEditPaste_Click");
				ink.Select(0, 4);
				Click(form, "mitemEditCut_Click");
				ink.Select(ink.TextLength - 3, 0);
				CtrlKeyDown(ink, Keys.V);
				Assert.Equal("http://www.example.com " + date + " see see", ((RichTextBox)ink).Text);
				Click(form, "mitemEditSelectAll_Click");
				Assert.Equal(ink.TextLength, ((RichTextBox)ink).SelectedText.Length);
				Click(form, "mitemViewWordWrap_Click");
				Assert.False(ink.WordWrap);
				Click(form, "mitemViewWordWrap_Click");
				Assert.True(ink.WordWrap);
			});
			Assert.Equal("http://www.example.com " + date + " see see", Column(id, "NoteText"));
			string rtf = Rtf(Column(id, "NoteRTF"));
			Assert.Contains("\\ul\\cf1 http://www.example.com", rtf);
			Assert.DoesNotContain("\\par\\pard", rtf);
		}

		[Fact]
		public void FormatShowsInTheTextAndIsKeptWhenTheNoteIsOpenedAgain()
		{
			int id = InNewNote((form, ink) =>
			{
				Type(ink, "bold italic");
				ink.Select(0, 4);
				CtrlKey(form, Keys.B);
				ink.Select(5, 6);
				WithDialog(FormCharacterFormat.Form, d => ((CheckBox)DayNotezApp.Get(d, "chkItalic")).Checked = true,
					() => Click(form, "mitemEditCharacter_Click"));
				// A format set at the caret is the one typed next.
				ink.Select(ink.TextLength, 0);
				CtrlKey(form, Keys.U);
				Type(ink, " under");
				Assert.True(ink.Modified);
				WithDialog(FormParagraphFormat.Form, d =>
				{
					((ComboBox)DayNotezApp.Get(d, "comboAlignment")).SelectedIndex = 2;
					((NumericUpDown)DayNotezApp.Get(d, "nupdownIndentLeft")).Value = 3;
				}, () => Click(form, "mitemEditParagraph_Click"));
				Tap((Control)DayNotezApp.Get(form, "icmdBullet"));
				Assert.Equal(HorizontalAlignment.Center, ink.SelectionAlignment);
			});
			string rtf = Rtf(Column(id, "NoteRTF"));
			Assert.Contains("\\b\\cf1 bold", rtf);
			Assert.Contains("\\i\\cf1 italic", rtf);
			Assert.Contains("\\ul\\cf1  under", rtf);
			InEditedNote(id, (form, ink) =>
			{
				ink.Select(0, 1);
				Assert.Equal(RichInk.RichInkFontWeight.Bold, ink.CharacterFormat.FontWeight);
				RichInk.RichInkParagraphFormat para = ink.ParagraphFormat;
				Assert.Equal(RichInk.RichInkParagraphAlignment.Center, para.Alignment);
				Assert.Equal(3m, para.IndentLeft);
				Assert.True(para.Bullet);
			});
		}

		[Fact]
		public void ViewsAreKeptInTheNoteAndTheOptions()
		{
			DayNotezOptions options = DayNotezOptions.Options;
			float size = 0;
			int id = InNewNote((form, ink) =>
			{
				Type(ink, "views");
				Click(form, "mitemViewDetails_Click");
				Assert.True(((Control)DayNotezApp.Get(form, "panelDetails")).Visible);
				Click(form, "mitemViewNote_Click");
				Assert.True(ink.Visible);
				// The zoom draws the text larger: the control holds its font at three times the size.
				ink.Select(0, 1);
				size = ((RichTextBox)ink).SelectionFont.SizeInPoints;
				Click(form, "mitemViewWriting_Click");
				Click(form, "mitemViewZoom300_Click");
				ink.Select(0, 1);
				Assert.Equal(size * 3, ((RichTextBox)ink).SelectionFont.SizeInPoints);
				Click(form, "mitemViewDrawing_Click");
				// An unfilled pen (shown Transparent) whose fill colour is Red, given Red: it fills.
				ink.PenFormat = new RichInk.RichInkPenFormat { FillColor = RichInk.RichInkFontColor.Red, Filled = 0, SetFillColor = true, SetFilled = true };
				WithDialog(FormPenFormat.Form, d => ((ComboBox)DayNotezApp.Get(d, "comboFillColor")).SelectedValue = RichInk.RichInkFontColor.Red,
					() => Click(form, "mitemEditCharacter_Click"));
				Assert.Equal(1, ink.PenFormat.Filled);
				Click(form, "mitemViewToolbar_Click");
				Assert.False(((Control)DayNotezApp.Get(form, "panelToolbar")).Visible);
			});
			// The note keeps its real size.
			Assert.Contains("\\fs" + size * 2 + "\\cf1 views", Rtf(Column(id, "NoteRTF")));
			Assert.False(options.CurrentNoteToolbarState);
			options.Save();
			string xml = System.IO.File.ReadAllText(System.IO.Path.Combine(m_App.Dir, "data", "Options.xml"));
			Assert.Contains("<CurrentNoteToolbarState>False</CurrentNoteToolbarState>", xml);
			InEditedNote(id, (form, ink) =>
			{
				Assert.Equal(RichInk.RichInkView.Drawing, ink.View);
				Assert.False(((Control)DayNotezApp.Get(form, "panelToolbar")).Visible);
				Click(form, "mitemViewToolbar_Click");
			});
			Assert.True(options.CurrentNoteToolbarState);
		}
	}
}
