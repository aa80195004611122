// Stands in for the Compact Framework's Microsoft.WindowsCE.Forms: the window message the
// message filters read, and the soft input panel. This machine has no soft input panel, so
// InputPanel is a plain stand-in: never enabled, and EnabledChanged never fires.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
	public struct Message
	{
		public IntPtr HWnd { get; set; }
		public int Msg { get; set; }
		public IntPtr WParam { get; set; }
		public IntPtr LParam { get; set; }
		public IntPtr Result { get; set; }

		public static Message Create(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Message m = new Message();
			m.HWnd = hWnd;
			m.Msg = msg;
			m.WParam = wParam;
			m.LParam = lParam;
			return m;
		}
	}

	public class InputPanel
	{
		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return false; }
		}

		// With no panel showing, the visible desktop is the screen's whole working area.
		public Rectangle VisibleDesktop
		{
			get { return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea; }
		}
	}
}
