// Stand-in for OpenNETCF's RichInk control (OpenNETCF.Windows.Forms.RichInk), the Pocket PC
// rich-ink note editor, built on the WinForms RichTextBox. Text, selection, RTF in and out,
// character and paragraph format, undo (an insert or a replaced selection is taken back and put back here), clipboard (the device's one in stubs/coredll, as ClipboardEx uses), word wrap and zoom do the real work.
// The ink part (writing and drawing views, pen format, handwriting recognition, the voice bar
// and recording) needs a pen and a microphone this machine lacks: it is a plain stand-in that
// keeps what the callers set and reads it back.
// Paragraph format (alignment, bullet, indents, in tenths of an inch) is kept per paragraph by
// this class, because Mono's RichTextBox keeps only the alignment; it is written into and read
// back from the RTF. PocketWordInk data is the RTF plus the view, so it gives the same note back.
// The selection's RTF (and so the clipboard's) is written by this class too.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public class RichInk : RichTextBox
	{
		#region Nested types

		public enum RichInkFormat { RTF, UText, PocketWordInk }
		public enum RichInkView { Typing = 0, Writing = 2, Drawing = 3 }
		public enum RichInkInkLayer { SmartInk, DrawingInk }
		public enum RichInkPageStyle { None, RuledLines }
		public enum RichInkPenMode { Pen, Select }
		public enum RichInkZoomPercent { ZoomPercent75 = 75, ZoomPercent100 = 100, ZoomPercent150 = 150, ZoomPercent200 = 200, ZoomPercent300 = 300 }
		public enum RichInkWrapMode { None, WrapToWindow, WrapToPage }
		public enum RichInkVoiceBarPos { Bottom }
		public enum RichInkFontWeight { Normal = 400, Bold = 700 }
		public enum RichInkParagraphAlignment { Left = 0, Right = 1, Center = 2 }
		public enum RichInkFontColor { Black, Maroon, Green, Olive, Navy, Purple, Teal, Gray, Silver, Red, Lime, Yellow, Blue, Fuchsia, Aqua, White, Transparent }
		public enum RichInkPenWeight { Fine = 2, Normal = 4, Bold = 6, Heavy = 8 }

		public class SelectionInfo
		{
			public SelectionInfo(int startOffset, int length)
			{
				StartOffset = startOffset;
				Length = length;
			}

			public int StartOffset { get; }
			public int Length { get; }
		}

		/// <summary>Character format of the selection. Only the values whose Set flag is raised are applied.</summary>
		public class RichInkCharacterFormat
		{
			public int Selection { get; internal set; }
			public string FontName { get; set; }
			public int FontSize { get; set; }
			public RichInkFontWeight FontWeight { get; set; } = RichInkFontWeight.Normal;
			public bool Italic { get; set; }
			public bool Underline { get; set; }
			public RichInkFontColor Color { get; set; }
			public bool SetFontName { get; set; }
			public bool SetFontSize { get; set; }
			public bool SetFontWeight { get; set; }
			public bool SetItalic { get; set; }
			public bool SetUnderline { get; set; }
			public bool SetColor { get; set; }
		}

		/// <summary>Paragraph format of the selection; indents are in tenths of an inch, a negative first line is hanging.</summary>
		public class RichInkParagraphFormat
		{
			public RichInkParagraphAlignment Alignment { get; set; }
			public bool MultipleAlignment { get; internal set; }
			public bool Bullet { get; set; }
			public bool MixedBullet { get; internal set; }
			public decimal IndentLeft { get; set; }
			public decimal IndentRight { get; set; }
			public decimal IndentFirstLine { get; set; }
			public bool SetAlignment { get; set; }
			public bool SetBullet { get; set; }
			public bool SetIndentLeft { get; set; }
			public bool SetIndentRight { get; set; }
			public bool SetIndentFirstLine { get; set; }
		}

		/// <summary>Pen format for ink (plain stand-in: kept and read back).</summary>
		public class RichInkPenFormat
		{
			public RichInkFontColor Color { get; set; }
			public bool MultipleColor { get { return false; } }
			public RichInkFontColor FillColor { get; set; } = RichInkFontColor.Transparent;
			public bool MultipleFillColor { get { return false; } }
			public short Filled { get; set; }
			public RichInkPenWeight Weight { get; set; } = RichInkPenWeight.Normal;
			public bool MultipleWeight { get { return false; } }
			public bool SetColor { get; set; }
			public bool SetFillColor { get; set; }
			public bool SetFilled { get; set; }
			public bool SetWeight { get; set; }
		}

		// One paragraph's format; indents in twips (144 twips = a tenth of an inch).
		private class Para
		{
			public RichInkParagraphAlignment Align;
			public bool Bullet;
			public int Left, Right, First;

			public Para Clone()
			{
				return (Para)MemberwiseClone();
			}
		}

		// An edit kept for undo: the note's RTF before and after it, the selection it replaced and the caret after it.
		private class Insert
		{
			public string Before, After;
			public int Start, Length, End;
		}

		#endregion

		private const decimal TwipsPerUnit = 144m;
		private static readonly string[] s_Destinations = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "pntext", "header", "footer", "listtable", "listoverridetable" };

		private RichInkZoomPercent m_Zoom = RichInkZoomPercent.ZoomPercent100;
		private RichInkWrapMode m_WrapMode = RichInkWrapMode.WrapToWindow;
		private RichInkPenFormat m_PenFormat = new RichInkPenFormat();
		private bool m_Wrap;
		private List<Para> m_Paras = new List<Para>();
		private string[] m_ParaTexts;
		private Stack<Insert> m_Inserts = new Stack<Insert>(), m_UndoneInserts = new Stack<Insert>();
		private const string InsertAction = "Insert";

		public RichInk()
		{
			ResetParas();
		}

		/// <summary>Applies the settings once the control has its parent (or stands alone as a converter).</summary>
		public void Initialize()
		{
			WordWrap = m_WrapMode == RichInkWrapMode.WrapToWindow;
			ZoomFactor = (int)m_Zoom / 100f;
			ResetParas();
		}

		#region Format, data and text

		public RichInkFormat Format { get; set; }

		/// <summary>RTF and PocketWordInk: RTF bytes (PocketWordInk adds the view); UText: UTF-16 text bytes.</summary>
		public object Data
		{
			get
			{
				if (Format == RichInkFormat.UText)
					return Encoding.Unicode.GetBytes(base.Text);
				return ToBytes(BuildRtf(Format == RichInkFormat.PocketWordInk, 0, TextLength));
			}
			set
			{
				if (Format == RichInkFormat.UText)
					Text = value as string ?? Encoding.Unicode.GetString((byte[])value);
				else
					SetRtf(value as string ?? FromBytes((byte[])value));
			}
		}

		public int DataLength
		{
			get { return Format == RichInkFormat.UText ? TextLength : ((byte[])Data).Length; }
		}

		public object SelectedData
		{
			get
			{
				if (Format == RichInkFormat.UText)
					return Encoding.Unicode.GetBytes(base.SelectedText);
				return ToBytes(SelectedRtf);
			}
			set
			{
				if (Format == RichInkFormat.UText)
					SelectedText = value as string ?? Encoding.Unicode.GetString((byte[])value);
				else
					SetSelectedRtf(value as string ?? FromBytes((byte[])value));
			}
		}

		#region Clipboard: the device's one (stubs/coredll), which ClipboardEx also uses

		[System.Runtime.InteropServices.DllImport("coredll")] private static extern bool OpenClipboard(IntPtr hWnd);
		[System.Runtime.InteropServices.DllImport("coredll")] private static extern bool CloseClipboard();
		[System.Runtime.InteropServices.DllImport("coredll")] private static extern bool EmptyClipboard();
		[System.Runtime.InteropServices.DllImport("coredll")] private static extern IntPtr SetClipboardData(uint format, IntPtr mem);
		[System.Runtime.InteropServices.DllImport("coredll")] private static extern IntPtr GetClipboardData(uint format);
		[System.Runtime.InteropServices.DllImport("coredll")] private static extern uint RegisterClipboardFormat(IntPtr name);
		private const uint CF_UNICODETEXT = 13;

		private static uint ClipFormat(string formatName)
		{
			IntPtr name = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(formatName);
			uint format = RegisterClipboardFormat(name);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(name);
			return format;
		}

		// The list's Copy puts a note's RTF there as 8-bit bytes with no end mark: they end where the outer group closes.
		private static string RichInkRtf(IntPtr data)
		{
			StringBuilder rtf = new StringBuilder();
			bool escaped = false;
			for (int i = 0, depth = 0; ; i++)
			{
				char c = (char)System.Runtime.InteropServices.Marshal.ReadByte(data, i);
				if (c == 0) break;
				rtf.Append(c);
				if (escaped) escaped = false;
				else if (c == '\\') escaped = true;
				else if (c == '{') depth++;
				else if (c == '}' && --depth <= 0) break;
			}
			return rtf.ToString();
		}

		/// <summary>The clipboard takes the selection as RTF written here and as text.</summary>
		public new void Copy()
		{
			if (SelLength > 0 && OpenClipboard(IntPtr.Zero))
			{
				EmptyClipboard();
				SetClipboardData(ClipFormat(DataFormats.Rtf), System.Runtime.InteropServices.Marshal.StringToHGlobalUni(SelectedRtf));
				SetClipboardData(CF_UNICODETEXT, System.Runtime.InteropServices.Marshal.StringToHGlobalUni(base.SelectedText));
				CloseClipboard();
			}
		}

		public new void Cut()
		{
			Copy();
			ReplaceSelection(string.Empty);
		}

		public new void Paste()
		{
			if (OpenClipboard(IntPtr.Zero))
			{
				IntPtr rtf = GetClipboardData(ClipFormat(DataFormats.Rtf));
				IntPtr ink = GetClipboardData(ClipFormat("Rich Ink Clipboard Format"));
				IntPtr text = GetClipboardData(CF_UNICODETEXT);
				if (rtf != IntPtr.Zero || ink != IntPtr.Zero)
				{
					// The caret goes after the pasted text.
					int start = SelectionStart, rest = TextLength - SelLength;
					SetSelectedRtf(rtf != IntPtr.Zero ? System.Runtime.InteropServices.Marshal.PtrToStringUni(rtf) : RichInkRtf(ink));
					Select(start + TextLength - rest, 0);
				}
				else if (text != IntPtr.Zero)
					ReplaceSelection(System.Runtime.InteropServices.Marshal.PtrToStringUni(text));
				CloseClipboard();
			}
		}

		#endregion

		public new string Text
		{
			get { return Format == RichInkFormat.UText ? base.Text : BuildRtf(Format == RichInkFormat.PocketWordInk, 0, TextLength); }
			set
			{
				if (Format == RichInkFormat.UText)
				{
					base.Text = value.Replace("\r\n", "\n");
					ResetParas();
				}
				else
				{
					SetRtf(value);
				}
			}
		}

		public new string SelectedText
		{
			get { return Format == RichInkFormat.UText ? base.SelectedText : SelectedRtf; }
			set
			{
				if (Format == RichInkFormat.UText)
					ReplaceSelection(value);
				else
					SetSelectedRtf(value);
			}
		}

		public new string SelectedRtf
		{
			get { return BuildRtf(false, SelectionStart, SelectionStart + SelLength); }
			set { SetSelectedRtf(value); }
		}

		// The keyboard's cut, copy and paste go the same way; handled, they are not Mono's own (on the X clipboard).
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled) return;
			switch (e.KeyData)
			{
				case Keys.Control | Keys.C: Copy(); break;
				case Keys.Control | Keys.X: Cut(); break;
				case Keys.Control | Keys.V: Paste(); break;
				case Keys.Control | Keys.Z: Undo(); break;
				case Keys.Control | Keys.A: SelectAll(); break;
				default: return;
			}
			e.Handled = true;
		}

		public SelectionInfo Selection
		{
			get { return new SelectionInfo(SelectionStart, SelLength); }
			set
			{
				int start = Math.Max(0, Math.Min(value.StartOffset, TextLength));
				Select(start, Math.Max(0, Math.Min(value.Length, TextLength - start)));
			}
		}

		/// <summary>Deletes the selection (Edit > Clear); ClearAll empties the note.</summary>
		public new void Clear()
		{
			ReplaceSelection("");
		}

		public void ClearAll()
		{
			// An empty note's format is the control's own (see CharacterFormat): it starts plain.
			Font = new Font(FontName(Font), Font.SizeInPoints);
			ForeColor = SystemColors.WindowText;
			base.Clear();
			ResetParas();
		}

		/// <summary>Mono's SelectAll selects nothing while the caret is at the start of an empty last line, so it starts from the top.</summary>
		public new void SelectAll()
		{
			Select(0, 0);
			base.SelectAll();
		}

		#region Undo

		// Mono records no undo step for RTF it inserts, and its undo of a replaced selection takes
		// the typing before it too: each such edit is kept here (see AsOneUndoStep).
		public new void Undo()
		{
			bool can = CanUndo;
			base.Undo();
			if (can && RedoActionName == InsertAction)
			{
				Insert insert = m_Inserts.Pop();
				insert.After = BuildRtf(false, 0, TextLength);
				SetRtf(insert.Before);
				Select(insert.Start, insert.Length);
				m_UndoneInserts.Push(insert);
			}
		}

		public new void Redo()
		{
			bool can = CanRedo;
			base.Redo();
			if (can && UndoActionName == InsertAction)
			{
				Insert insert = m_UndoneInserts.Pop();
				SetRtf(insert.After);
				Select(insert.End, 0);
				Modified = true;
				m_Inserts.Push(insert);
			}
		}

		public new void ClearUndo()
		{
			base.ClearUndo();
			m_Inserts.Clear();
			m_UndoneInserts.Clear();
		}

		// An edit as one undo step: the note before it is kept here, Mono's undo manager records none of
		// its own steps and marks it by an empty user action, which its Undo and Redo pass as one step.
		// An edit that joins the step just marked (a link in place of the selection cleared) keeps that one.
		private void AsOneUndoStep(bool join, Action edit)
		{
			bool joined = join && UndoActionName == InsertAction;
			Insert insert = joined ? m_Inserts.Peek() : new Insert { Before = BuildRtf(false, 0, TextLength), Start = SelectionStart, Length = SelLength };
			object undo = LockMonoUndo(true);
			try
			{
				edit();
			}
			finally
			{
				LockMonoUndo(false);
			}
			if (!joined)
			{
				undo.GetType().GetMethod("BeginUserAction").Invoke(undo, new object[] { InsertAction });
				undo.GetType().GetMethod("EndUserAction").Invoke(undo, null);
				m_Inserts.Push(insert);
			}
			insert.End = SelectionStart;
			m_UndoneInserts.Clear();
		}

		// Mono's own SelectedText, as one undo step when it changes the note.
		private void ReplaceSelection(string text)
		{
			if (text.Length > 0 || SelLength > 0) AsOneUndoStep(false, () => base.SelectedText = text);
		}

		// Locks or unlocks Mono's undo manager (internal), which records nothing while locked, and gives it back.
		private object LockMonoUndo(bool locked)
		{
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			object document = typeof(TextBoxBase).GetField("document", flags).GetValue(this);
			object undo = document.GetType().GetField("undo", flags).GetValue(document);
			undo.GetType().GetField("locked", flags).SetValue(undo, locked);
			return undo;
		}

		#endregion

		/// <summary>Inserts the text at the selection and shows it as a link (blue, underlined).</summary>
		public void InsertLinks(string text)
		{
			AsOneUndoStep(true, () =>
			{
				int start = SelectionStart;
				base.SelectedText = text;
				BeginCharWork();
				Select(start, text.Length);
				Font f = SelectionFont ?? Font;
				SelectionFont = new Font(FontName(f), f.SizeInPoints, f.Style | FontStyle.Underline);
				SelectionColor = System.Drawing.Color.Blue;
				EndCharWork(start + text.Length, 0);
			});
		}

		#endregion

		#region Character and paragraph format

		public RichInkCharacterFormat CharacterFormat
		{
			get
			{
				RichInkCharacterFormat format = new RichInkCharacterFormat();
				// An empty note's format is the control's own, as the setter keeps it; Mono's
				// RichTextBox has none there (its SelectionFont throws).
				bool empty = TextLength == 0;
				Font f = empty ? Font : SelectionFont;
				Color color = empty ? ForeColor : SelectionColor;
				if (f == null || color.IsEmpty)
				{
					// Mixed selection: the first character speaks for it.
					int start = SelectionStart, length = SelLength;
					BeginCharWork();
					Select(start, 1);
					f = f ?? SelectionFont;
					color = color.IsEmpty ? SelectionColor : color;
					EndCharWork(start, length);
				}
				f = f ?? Font;
				format.Selection = PenMode == RichInkPenMode.Pen ? 0 : 1;
				format.FontName = FontName(f);
				format.FontSize = (int)Math.Round(f.SizeInPoints);
				format.FontWeight = f.Bold ? RichInkFontWeight.Bold : RichInkFontWeight.Normal;
				format.Italic = f.Italic;
				format.Underline = f.Underline;
				format.Color = ToFontColor(color.IsEmpty ? ForeColor : color);
				return format;
			}
			set
			{
				bool setFont = value.SetFontName || value.SetFontSize || value.SetFontWeight || value.SetItalic || value.SetUnderline;
				if (TextLength == 0)
				{
					// An empty note takes the format as the control's own, so typing uses it.
					if (setFont) Font = MakeFont(Font, value);
					if (value.SetColor) ForeColor = ToColor(value.Color);
					return;
				}
				int start = SelectionStart, end = start + SelLength;
				if (start == end)
				{
					// At the caret the format is for what is typed next; Mono forgets it on a later
					// Select or word wrap change, so it is set last.
					if (setFont) SelectionFont = MakeFont(SelectionFont ?? Font, value);
					if (value.SetColor) SelectionColor = ToColor(value.Color);
					return;
				}
				BeginCharWork();
				// Each run of one font keeps its other attributes.
				for (int i = start; setFont && i < end; )
				{
					Select(i, 1);
					Font f = SelectionFont ?? Font;
					int j = i + 1;
					for (; j < end; j++)
					{
						Select(j, 1);
						if (!f.Equals(SelectionFont)) break;
					}
					Select(i, j - i);
					SelectionFont = MakeFont(f, value);
					i = j;
				}
				Select(start, end - start);
				if (value.SetColor) SelectionColor = ToColor(value.Color);
				EndCharWork(start, end - start);
				if (start != end) Modified = true;
			}
		}

		public RichInkParagraphFormat ParagraphFormat
		{
			get
			{
				int first, last;
				ParaRange(out first, out last);
				Para p = m_Paras[first];
				RichInkParagraphFormat format = new RichInkParagraphFormat();
				format.Alignment = p.Align;
				format.Bullet = p.Bullet;
				format.IndentLeft = p.Left / TwipsPerUnit;
				format.IndentRight = p.Right / TwipsPerUnit;
				format.IndentFirstLine = p.First / TwipsPerUnit;
				for (int i = first + 1; i <= last; i++)
				{
					if (m_Paras[i].Align != p.Align) format.MultipleAlignment = true;
					if (m_Paras[i].Bullet != p.Bullet) format.MixedBullet = true;
				}
				return format;
			}
			set
			{
				int first, last;
				ParaRange(out first, out last);
				// The note is changed only by a format that differs from what the paragraph has.
				bool modified = Modified;
				for (int i = first; i <= last; i++)
				{
					Para p = m_Paras[i], was = p.Clone();
					if (value.SetAlignment) p.Align = value.Alignment;
					if (value.SetBullet) p.Bullet = value.Bullet;
					if (value.SetIndentLeft) p.Left = (int)Math.Round(value.IndentLeft * TwipsPerUnit);
					if (value.SetIndentRight) p.Right = (int)Math.Round(value.IndentRight * TwipsPerUnit);
					if (value.SetIndentFirstLine) p.First = (int)Math.Round(value.IndentFirstLine * TwipsPerUnit);
					modified |= p.Align != was.Align || p.Bullet != was.Bullet || p.Left != was.Left || p.Right != was.Right || p.First != was.First;
				}
				if (value.SetAlignment)
				{
					int start = SelectionStart, length = SelLength;
					BeginCharWork();
					SelectionAlignment = value.Alignment == RichInkParagraphAlignment.Center ? HorizontalAlignment.Center
						: value.Alignment == RichInkParagraphAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
					EndCharWork(start, length);
				}
				Modified = modified;
			}
		}

		// Mono's SelectionLength miscounts across line ends; the selected text does not.
		private int SelLength
		{
			get { return base.SelectedText.Length; }
		}

		// Mono's RichTextBox loses its place in wrapped lines after a format change, so work
		// character by character runs with word wrap off.
		private void BeginCharWork()
		{
			m_Wrap = WordWrap;
			WordWrap = false;
		}

		private void EndCharWork(int start, int length)
		{
			WordWrap = m_Wrap;
			Select(start, length);
		}

		private static Font MakeFont(Font f, RichInkCharacterFormat format)
		{
			FontStyle style = f.Style;
			if (format.SetFontWeight) style = format.FontWeight > RichInkFontWeight.Normal ? style | FontStyle.Bold : style & ~FontStyle.Bold;
			if (format.SetItalic) style = format.Italic ? style | FontStyle.Italic : style & ~FontStyle.Italic;
			if (format.SetUnderline) style = format.Underline ? style | FontStyle.Underline : style & ~FontStyle.Underline;
			return new Font(format.SetFontName ? format.FontName : FontName(f),
				format.SetFontSize ? format.FontSize : f.SizeInPoints, style);
		}

		// The name the font was asked for (Mono substitutes missing fonts).
		private static string FontName(Font f)
		{
			return string.IsNullOrEmpty(f.OriginalFontName) ? f.Name : f.OriginalFontName;
		}

		private static Color ToColor(RichInkFontColor color)
		{
			return System.Drawing.Color.FromName(color.ToString());
		}

		private static RichInkFontColor ToFontColor(Color color)
		{
			foreach (RichInkFontColor c in Enum.GetValues(typeof(RichInkFontColor)))
			{
				if (ToColor(c).ToArgb() == color.ToArgb()) return c;
			}
			return RichInkFontColor.Black;
		}

		#endregion

		#region Paragraph bookkeeping

		private void ResetParas()
		{
			m_ParaTexts = base.Text.Split('\n');
			m_Paras.Clear();
			foreach (string s in m_ParaTexts) m_Paras.Add(new Para());
		}

		// Follows edits: unchanged paragraphs at both ends keep their format, new ones take
		// the format of the first changed paragraph.
		private void SyncParas()
		{
			string[] now = base.Text.Split('\n');
			string[] old = m_ParaTexts;
			int head = 0, tail = 0;
			while (head < now.Length && head < old.Length && now[head] == old[head]) head++;
			while (tail < now.Length - head && tail < old.Length - head
				&& now[now.Length - 1 - tail] == old[old.Length - 1 - tail]) tail++;
			Para fill = m_Paras[Math.Min(head, m_Paras.Count - 1)];
			List<Para> paras = m_Paras.GetRange(0, head);
			for (int i = head; i < now.Length - tail; i++) paras.Add(fill.Clone());
			paras.AddRange(m_Paras.GetRange(old.Length - tail, tail));
			m_Paras = paras;
			m_ParaTexts = now;
		}

		private void ParaRange(out int first, out int last)
		{
			SyncParas();
			string text = base.Text;
			int start = Math.Min(SelectionStart, text.Length), end = Math.Min(start + SelLength, text.Length);
			first = last = 0;
			for (int i = 0; i < end; i++)
			{
				if (text[i] != '\n') continue;
				if (i < start) first++;
				last++;
			}
		}

		private void SetRtf(string rtf)
		{
			base.Rtf = ZoomedRtf(rtf);
			int view;
			List<Para> paras = ParseParas(rtf, out view);
			ResetParas();
			for (int i = 0; i < m_Paras.Count && i < paras.Count; i++) m_Paras[i] = paras[i];
			if (view >= 0 && Format == RichInkFormat.PocketWordInk) View = (RichInkView)view;
		}

		// Paragraphs ended by \par in the inserted RTF take their format from it.
		private void SetSelectedRtf(string rtf)
		{
			int first, last, view;
			List<Para> paras = ParseParas(rtf, out view);
			ParaRange(out first, out last);
			int start = SelectionStart, after = TextLength - start - SelectionLength;
			AsOneUndoStep(false, () =>
			{
				if (paras.Count > 1)
				{
					// Mono puts the second paragraph at the start of the next line, so split the line first;
					// at the end a space keeps that line from being empty, where Mono fails to place the caret.
					base.SelectedText = after > 0 ? "\n" : "\n ";
					Select(start, 0);
				}
				base.SelectedRtf = ZoomedRtf(rtf);
				if (paras.Count > 1 && after == 0)
				{
					Select(TextLength - 1, 1);
					base.SelectedText = "";
				}
				// The caret goes after the inserted text; Mono's falls one short at the end.
				Select(TextLength - after, 0);
			});
			SyncParas();
			for (int i = 0; i < paras.Count - 1 && first + i < m_Paras.Count; i++) m_Paras[first + i] = paras[i];
			// What replaces the selection changes the note, as typing does; Mono's SelectedRtf leaves Modified as it was.
			Modified = true;
		}

		// Reads the paragraph format of each paragraph, and the view PocketWordInk data carries.
		private static List<Para> ParseParas(string rtf, out int view)
		{
			List<Para> paras = new List<Para>();
			Stack<Para> saved = new Stack<Para>();
			Stack<bool> savedSkip = new Stack<bool>();
			Para cur = new Para();
			bool skip = false, groupStart = false;
			view = -1;
			for (int i = 0; i < rtf.Length; i++)
			{
				char c = rtf[i];
				if (c == '{')
				{
					saved.Push(cur.Clone());
					savedSkip.Push(skip);
					groupStart = true;
					continue;
				}
				// The outermost group is left open, so the last paragraph keeps its format.
				if (c == '}' && saved.Count > 1)
				{
					cur = saved.Pop();
					skip = savedSkip.Pop();
				}
				if (c != '\\' || ++i >= rtf.Length)
				{
					groupStart &= char.IsWhiteSpace(c);
					continue;
				}
				if (!IsLetter(rtf[i]))
				{
					if (rtf[i] == '*') skip = true;
					if (rtf[i] == '\'') i += 2;
					groupStart = false;
					continue;
				}
				int s = i;
				while (i < rtf.Length && IsLetter(rtf[i])) i++;
				string word = rtf.Substring(s, i - s);
				int n = i;
				if (i < rtf.Length && rtf[i] == '-') i++;
				while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
				int num;
				int.TryParse(rtf.Substring(n, i - n), out num);
				if (i >= rtf.Length || rtf[i] != ' ') i--;
				if (groupStart && Array.IndexOf(s_Destinations, word) >= 0) skip = true;
				groupStart = false;
				switch (word)
				{
					case "pard": cur = new Para(); break;
					case "ql": case "qj": cur.Align = RichInkParagraphAlignment.Left; break;
					case "qr": cur.Align = RichInkParagraphAlignment.Right; break;
					case "qc": cur.Align = RichInkParagraphAlignment.Center; break;
					case "li": cur.Left = num; break;
					case "ri": cur.Right = num; break;
					case "fi": cur.First = num; break;
					case "inkview": view = num; break;
					case "pnlvlblt":
						// Set inside the {\*\pn ...} group, so the paragraph outside it gets it too.
						cur.Bullet = true;
						if (saved.Count > 0) saved.Peek().Bullet = true;
						break;
					case "par":
						if (!skip) paras.Add(cur.Clone());
						break;
				}
			}
			paras.Add(cur);
			return paras;
		}

		private static bool IsLetter(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
		}

		#endregion

		#region RTF writer

		// Mono's RTF writer drops paragraph format, adds a paragraph on each round trip and
		// garbles characters above 255, so the RTF (of the text from one offset to another) is
		// written here, character by character.
		private string BuildRtf(bool withView, int from, int to)
		{
			SyncParas();
			string text = base.Text;
			int selStart = SelectionStart, selLength = SelLength;
			BeginCharWork();
			List<string> fonts = new List<string>();
			List<int> colors = new List<int>();
			int para = text.Substring(0, from).Split('\n').Length - 1;
			StringBuilder body = new StringBuilder(ParaRtf(m_Paras[para]));
			string lastRun = null;
			for (int i = from; i < to; )
			{
				if (text[i] == '\n')
				{
					para = Math.Min(para + 1, m_Paras.Count - 1);
					body.Append("\\par").Append(ParaRtf(m_Paras[para]));
					i++;
					continue;
				}
				// A run of one format: grow the selection while the font and colour stay single.
				int end = text.IndexOf('\n', i);
				end = end < 0 || end > to ? to : end;
				Select(i, 1);
				Font f = SelectionFont ?? Font;
				Color color = SelectionColor.IsEmpty ? ForeColor : SelectionColor;
				int n = 1;
				for (int step = 1; i + n < end; step *= 2)
				{
					int m = Math.Min(n + step, end - i);
					Select(i, m);
					if (SelectionFont == null || SelectionColor.IsEmpty) break;
					n = m;
				}
				string name = FontName(f);
				if (!fonts.Contains(name)) fonts.Add(name);
				if (!colors.Contains(color.ToArgb())) colors.Add(color.ToArgb());
				string run = "\\plain\\f" + fonts.IndexOf(name) + "\\fs" + (int)Math.Round(f.SizeInPoints * 2)
					+ (f.Bold ? "\\b" : "") + (f.Italic ? "\\i" : "") + (f.Underline ? "\\ul" : "")
					+ "\\cf" + (colors.IndexOf(color.ToArgb()) + 1) + " ";
				if (run != lastRun) body.Append(run);
				lastRun = run;
				for (; n > 0; n--, i++)
				{
					char c = text[i];
					if (c == '\\' || c == '{' || c == '}') body.Append('\\').Append(c);
					else if (c == '\t') body.Append("\\tab ");
					else if (c > 127) body.Append("\\u").Append((short)c).Append('?');
					else if (c != '\r') body.Append(c);
				}
			}
			if (fonts.Count == 0) fonts.Add(FontName(Font));
			EndCharWork(selStart, selLength);

			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0");
			if (withView) rtf.Append("{\\*\\inkview").Append((int)View).Append('}');
			rtf.Append("{\\fonttbl");
			for (int i = 0; i < fonts.Count; i++) rtf.Append("{\\f").Append(i).Append("\\fnil ").Append(fonts[i]).Append(";}");
			rtf.Append("}{\\colortbl;");
			foreach (int argb in colors)
			{
				Color color = System.Drawing.Color.FromArgb(argb);
				rtf.Append("\\red").Append(color.R).Append("\\green").Append(color.G).Append("\\blue").Append(color.B).Append(';');
			}
			return rtf.Append('}').Append(body).Append('}').ToString();
		}

		private static string ParaRtf(Para p)
		{
			StringBuilder s = new StringBuilder("\\pard");
			if (p.Bullet) s.Append("{\\*\\pn\\pnlvlblt\\pnindent0{\\pntxtb\\'b7}}");
			s.Append(p.Align == RichInkParagraphAlignment.Center ? "\\qc" : p.Align == RichInkParagraphAlignment.Right ? "\\qr" : "\\ql");
			if (p.Left != 0) s.Append("\\li").Append(p.Left);
			if (p.Right != 0) s.Append("\\ri").Append(p.Right);
			if (p.First != 0) s.Append("\\fi").Append(p.First);
			return s.Append(' ').ToString();
		}

		// RTF is 8-bit: each byte is one character.
		private static byte[] ToBytes(string s)
		{
			byte[] bytes = new byte[s.Length];
			for (int i = 0; i < s.Length; i++) bytes[i] = (byte)s[i];
			return bytes;
		}

		private static string FromBytes(byte[] bytes)
		{
			char[] chars = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++) chars[i] = (char)bytes[i];
			return new string(chars);
		}

		#endregion

		#region View, wrap and zoom

		public RichInkView View { get; set; }
		public RichInkInkLayer InkLayer { get; set; }
		public RichInkPageStyle PageStyle { get; set; }
		public RichInkPenMode PenMode { get; set; } = RichInkPenMode.Select;

		// Mono keeps ZoomFactor but draws at 100 %, so the control holds the fonts at their sizes
		// times the zoom; this class reads and writes them (and so the RTF) at their real sizes.
		public RichInkZoomPercent ZoomPercent
		{
			get { return m_Zoom; }
			set
			{
				if (value == m_Zoom) return;
				string rtf = BuildRtf(false, 0, TextLength);
				Font font = Font;
				int start = SelectionStart, length = SelLength;
				bool modified = Modified;
				m_Zoom = value;
				ZoomFactor = (int)value / 100f;
				Font = font;
				if (TextLength > 0) SetRtf(rtf);
				Select(start, length);
				Modified = modified;
			}
		}

		private new Font Font
		{
			get { return Zoomed(base.Font, (int)m_Zoom, 100); }
			set { base.Font = Zoomed(value, 100, (int)m_Zoom); }
		}

		private new Font SelectionFont
		{
			get { return Zoomed(base.SelectionFont, (int)m_Zoom, 100); }
			set { base.SelectionFont = Zoomed(value, 100, (int)m_Zoom); }
		}

		private static Font Zoomed(Font f, float from, float to)
		{
			return f == null || from == to ? f : new Font(FontName(f), f.SizeInPoints * to / from, f.Style);
		}

		// RTF going into the control: its font sizes (\fs, not an escaped \\fs) at the zoom.
		private string ZoomedRtf(string rtf)
		{
			return m_Zoom == RichInkZoomPercent.ZoomPercent100 ? rtf : System.Text.RegularExpressions.Regex.Replace(rtf, @"(?<!\\)((?:\\\\)*\\fs)(\d+)",
				m => m.Groups[1].Value + Math.Round(int.Parse(m.Groups[2].Value) * (int)m_Zoom / 100.0));
		}

		// Only WrapToWindow wraps at the window; WrapToPage (the page is wider) lets lines run on.
		public RichInkWrapMode WrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				WordWrap = value == RichInkWrapMode.WrapToWindow;
			}
		}

		#endregion

		#region Ink and voice (plain stand-in)

		public RichInkPenFormat PenFormat
		{
			get
			{
				RichInkPenFormat format = new RichInkPenFormat();
				format.Color = m_PenFormat.Color;
				format.FillColor = m_PenFormat.FillColor;
				format.Filled = m_PenFormat.Filled;
				format.Weight = m_PenFormat.Weight;
				return format;
			}
			set
			{
				if (value.SetColor) m_PenFormat.Color = value.Color;
				if (value.SetFillColor) m_PenFormat.FillColor = value.FillColor;
				if (value.SetFilled) m_PenFormat.Filled = value.Filled;
				if (value.SetWeight) m_PenFormat.Weight = value.Weight;
			}
		}

		/// <summary>Handwriting recognition: there is no ink to recognize here.</summary>
		public void Recognize()
		{
		}

		public bool VoiceBarEnable { get; set; }
		public RichInkVoiceBarPos VoiceBarPosition { get; set; }

		/// <summary>No microphone: recording records nothing, so a note never has voice.</summary>
		public void Record()
		{
			IsRecording = true;
		}

		public void Stop()
		{
			IsRecording = false;
		}

		public bool IsRecording { get; private set; }

		public bool HasVoice
		{
			get { return false; }
		}

		#endregion
	}
}
