using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// The forms' toolbar. On the device it lives in the menu bar, which never takes the focus, so
	/// a tap on it leaves the focus where it was; WinForms' toolbar would take it, and the keys with it.
	/// </summary>
	public class MenuBarToolBar : System.Windows.Forms.ToolBar
	{
		public MenuBarToolBar()
		{
			SetStyle(ControlStyles.Selectable, false);
		}
	}
}
