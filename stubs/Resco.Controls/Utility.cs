// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: the text-wrap helpers that TextCellEx and DordenexTextCell use to break cell text
// into lines that fit a width.
namespace Resco.Controls
{
	using System;
	using System.Collections;
	using System.Drawing;

	/// <summary>
	/// One wrapped line: where it starts in the text, how long it is, how much of it fits beside
	/// the "text truncated" marker, and its width in pixels.
	/// </summary>
	public class DrawLineData
	{
		public int Index;
		public int Length;
		public int CutLength;
		public int Width;
	}

	/// <summary>
	/// Result of Utility.WrapText: the lines, the height of one line and of all of them.
	/// </summary>
	public class WrapTextData
	{
		public DrawLineData[] Lines;
		public int LineHeight;
		public int Height;
	}

	public class Utility
	{
		/// <summary>
		/// Breaks the text into lines no wider than width: at line breaks, and otherwise at the last
		/// blank that fits (a word longer than the width is cut). Returns null when gr is null.
		/// </summary>
		public static WrapTextData WrapText(Graphics gr, string text, Font font, int width)
		{
			if(gr == null || text == null || font == null)
				return null;

			WrapTextData wtd = new WrapTextData();
			wtd.LineHeight = Math.Max(1, (int)Math.Ceiling(font.GetHeight(gr)));
			ArrayList lines = new ArrayList();
			int start = 0;
			while(true)
			{
				int end = text.IndexOf('\n', start);
				if(end < 0)
					end = text.Length;
				int stop = end;
				if(stop > start && text[stop - 1] == '\r')
					stop--;
				WrapParagraph(gr, text, font, width, start, stop, lines);
				if(end >= text.Length)
					break;
				start = end + 1;
			}
			wtd.Lines = (DrawLineData[])lines.ToArray(typeof(DrawLineData));
			wtd.Height = wtd.Lines.Length * wtd.LineHeight;
			return wtd;
		}

		static void WrapParagraph(Graphics gr, string text, Font font, int width, int start, int stop, ArrayList lines)
		{
			while(true)
			{
				DrawLineData ld = new DrawLineData();
				ld.Index = start;
				int len = stop - start;
				int w = Measure(gr, text, start, len, font);
				if(w <= width || len <= 1)
				{
					ld.Length = len;
				}
				else
				{
					// the longest prefix that fits, then back to the last blank inside it
					int lo = 1, hi = len - 1;
					while(lo < hi)
					{
						int mid = (lo + hi + 1) / 2;
						if(Measure(gr, text, start, mid, font) <= width)
							lo = mid;
						else
							hi = mid - 1;
					}
					ld.Length = lo;
					for(int i = start + lo; i > start; i--)
					{
						if(Char.IsWhiteSpace(text[i]))
						{
							ld.Length = i - start;
							break;
						}
					}
					w = Measure(gr, text, start, ld.Length, font);
				}
				ld.Width = w;
				// room for the truncation marker, estimated from the average character width
				int room = width - AdvancedList.TooltipWidth - 2;
				ld.CutLength = (w <= room || w == 0) ? ld.Length : Math.Max(0, ld.Length * room / w);
				lines.Add(ld);

				start += ld.Length;
				while(start < stop && text[start] == ' ')
					start++;
				if(start >= stop)
					break;
			}
		}

		static int Measure(Graphics gr, string text, int start, int length, Font font)
		{
			if(length <= 0)
				return 0;
			return (int)Math.Ceiling(gr.MeasureString(text.Substring(start, length), font).Width);
		}
	}
}
