// Stands in for OpenNETCF's controls: MonthCalendar, DateTimePicker and ColorDialog are the
// WinForms controls of those names, adding what the callers use that WinForms names
// differently. Also the clipboard format ids, and InputPanelEx2, which is a plain stand-in:
// this machine has no soft input panel, so it never opens and its bounds are empty.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	// Numbered as WinForms' Day, which MonthCalendar takes.
	public enum Day
	{
		Monday = 0,
		Sunday = 6,
		Default = 7
	}

	public class DateRangeEventArgs : EventArgs
	{
		private DateTime m_Start;

		public DateRangeEventArgs(DateTime start)
		{
			m_Start = start;
		}

		public DateTime Start
		{
			get { return m_Start; }
		}
	}

	public delegate void DateRangeEventHandler(object sender, DateRangeEventArgs e);

	// HitTest, HitArea and HitTestInfo are WinForms' own.
	public class MonthCalendar : System.Windows.Forms.MonthCalendar
	{
		public new event DateRangeEventHandler DateChanged;

		public new Day FirstDayOfWeek
		{
			get { return (Day)base.FirstDayOfWeek; }
			set { base.FirstDayOfWeek = (System.Windows.Forms.Day)value; }
		}

		private DateTime m_LastStart;

		// Mono's calendar reports every SetDate, also of the date it already shows; the device's
		// reports a changed date only (else SetDate in a DateChanged handler never ends).
		protected override void OnDateChanged(System.Windows.Forms.DateRangeEventArgs drevent)
		{
			base.OnDateChanged(drevent);
			if (DateChanged != null && drevent.Start != m_LastStart)
			{
				m_LastStart = drevent.Start;
				DateChanged(this, new DateRangeEventArgs(drevent.Start));
			}
		}
	}

	// Numbered as WinForms' DateTimePickerFormat.
	public enum DateTimePickerFormat
	{
		Short = 2,
		Custom = 8
	}

	public class DateTimePicker : System.Windows.Forms.DateTimePicker
	{
		public new DateTimePickerFormat Format
		{
			get { return (DateTimePickerFormat)base.Format; }
			set { base.Format = (System.Windows.Forms.DateTimePickerFormat)value; }
		}

		// Kept only: WinForms draws the picker's border itself.
		public BorderStyle BorderStyle { get; set; }

		// The designer code sets the control's name as its text; a text that is no date is ignored.
		public override string Text
		{
			get { return base.Text; }
			set { DateTime date; if (DateTime.TryParse(value, out date)) base.Text = value; }
		}
	}

	public class ColorDialog : System.Windows.Forms.ColorDialog
	{
	}

	// Windows' standard clipboard format ids (CF_*).
	public enum ClipboardFormats : uint
	{
		Undefined = 0,
		Text = 1,
		Bitmap = 2,
		SymbolicLink = 4,
		Dif = 5,
		Tiff = 6,
		OemText = 7,
		Dib = 8,
		Palette = 9,
		PenData = 10,
		Riff = 11,
		WaveAudio = 12,
		UnicodeText = 13
	}
}

namespace OpenNETCF.WindowsCE.Forms
{
	/// <summary>
	/// The soft input panel: plain stand-in. It stays closed, with empty bounds. A request to
	/// open it is still answered with EnabledChanged, so the callers lay out their controls as
	/// they do once the panel has changed.
	/// </summary>
	public class InputPanelEx2
	{
		private static readonly InputPanelEx2 s_Panel = new InputPanelEx2();

		public event EventHandler EnabledChanged;
		public event EventHandler InputMethodChanged;

		public static InputPanelEx2 GetPanel
		{
			get { return s_Panel; }
		}

		public bool Enabled
		{
			get { return false; }
			set
			{
				if (value && EnabledChanged != null)
				{
					EnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		public Rectangle Bounds
		{
			get { return Rectangle.Empty; }
		}

		public void OnInputMethodChanged()
		{
			if (InputMethodChanged != null)
			{
				InputMethodChanged(this, EventArgs.Empty);
			}
		}
	}
}
