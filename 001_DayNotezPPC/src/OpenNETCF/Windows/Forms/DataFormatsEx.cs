/*
 * Exposes the ClipboardFormats member names as static read-only strings, filled once by the static
 * constructor. It also maps a format id or name to a Format that pairs the two. The id lookup
 * returns null on failure, while the name lookup resolves the enum member by reflection and throws
 * on failure.
 */
using System;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Lists the Clipboard format specifiers contained in the ClipboardFormats enumeration
	/// </summary>
	public class DataFormatsEx
	{
		static DataFormatsEx()
		{
			DataFormatsEx.Bitmap = ClipboardFormats.Bitmap.ToString();
			DataFormatsEx.Dib = ClipboardFormats.Dib.ToString();
			DataFormatsEx.Dif = ClipboardFormats.Dif.ToString();
			DataFormatsEx.OemText = ClipboardFormats.OemText.ToString();
			DataFormatsEx.Palette = ClipboardFormats.Palette.ToString();
			DataFormatsEx.PenData = ClipboardFormats.PenData.ToString();
			DataFormatsEx.Riff = ClipboardFormats.Riff.ToString();
			DataFormatsEx.SymbolicLink = ClipboardFormats.SymbolicLink.ToString();
			DataFormatsEx.Text = ClipboardFormats.Text.ToString();
			DataFormatsEx.Tiff = ClipboardFormats.Tiff.ToString();
			DataFormatsEx.UnicodeText = ClipboardFormats.UnicodeText.ToString();
			DataFormatsEx.WaveAudio = ClipboardFormats.WaveAudio.ToString();
		}

		/// <summary>
		/// Gets a Format instance by id
		/// </summary>
		/// <param name="id">The format id</param>
		/// <returns>A Format instance</returns>
		public static Format GetFormat(int id)
		{
			try
			{
				// Enum ToString gives the member name, or the number as text when no member has
				// that value.
				return new Format(((ClipboardFormats)id).ToString(), id );
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets a Format instance by name
		/// </summary>
		/// <param name="format">The format name</param>
		/// <returns>A Format instance</returns>
		public static Format GetFormat(string format)
		{
			try
			{
				ClipboardFormats cbf = 0;
				// Looks up a public static field of the enum type by its exact name; an unknown
				// name gives a null field, whose GetValue call throws and reaches the catch below.
				return new Format(format, (int)cbf.GetType().GetField(format, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).GetValue(cbf));
			}
			catch
			{
				throw new Exception("Resolving Clipboard typue failed");
			}
		}

		/// <summary>
		/// An immutable pairing of a format name and its numeric id.
		/// </summary>
		public class Format
		{
			private int m_id;
			private string m_name;

			public Format(string name, int id)
			{
				m_name = name;
				m_id = id;
			}

			public string Name { get { return m_name; } }
			public int Id { get { return m_id; } }
		}

		public static readonly string Bitmap;
		public static readonly string Dib;
		public static readonly string Dif;
		public static readonly string OemText;
		public static readonly string Palette;
		public static readonly string PenData;
		public static readonly string Riff;
		public static readonly string SymbolicLink;
		public static readonly string Text;
		public static readonly string Tiff;
		public static readonly string UnicodeText;
		public static readonly string WaveAudio;
	}
}
