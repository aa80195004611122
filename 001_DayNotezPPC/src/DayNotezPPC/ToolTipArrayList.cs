using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DayNotezPPC
{
	/// <summary>
	/// Holds the LocalAlloc'd tooltip string blocks that DayNotezForm.AddToolTips hands to the
	/// menu bar, which keeps using them; Dispose frees them all.
	/// </summary>
	public class ToolTipArrayList : ArrayList, IDisposable
	{
		public void Dispose()
		{
			foreach (IntPtr block in this)
			{
				// LocalFree, the counterpart of MarshalEx.AllocHLocal.
				Marshal.FreeHGlobal(block);
			}
			Clear();
		}
	}
}
