/*
 * Tracks whether the Control key is down and passes key-up and left-button-up window messages to
 * optional handlers before normal dispatch. Initialize seeds the Control state from the live
 * keyboard, so a key already held when the filter starts still counts. After that, the Control
 * key's own down and up messages keep the state current. Messages are never consumed.
 */
using System;
using OpenNETCF.Windows.Forms;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DayNotezPPC
{
	public class EditNoteWinMsgFilter : OpenNETCF.Windows.Forms.IMessageFilter
	{
		private const Keys VK_CONTROL	= Keys.ControlKey;
		private const int WM_KEYDOWN	= 0x0100;
		private const int WM_KEYUP		= 0x0101;
		private const int WM_LBUTTONUP	= 0x0202;
		private bool m_bCtrlPressed		= false;
		public EventHandler DnzMouseUp		= null;
		public KeyEventHandler DnzKeyUp		= null;

		#region PInvoke Declarations
		[DllImport("coredll.dll", CharSet=CharSet.Unicode)]
		public static extern short GetAsyncKeyState(Keys vKey);
		#endregion

        public void Initialize()
        {
            // GetAsyncKeyState returns a negative short (high bit set) while the key is held.
            m_bCtrlPressed = GetAsyncKeyState(VK_CONTROL) < 0;
        }

		#region IMessageFilter Members
		public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
		{
			bool bFiltered = false;
			
			switch (m.Msg)
			{
				case WM_KEYDOWN:
					if (m.WParam.ToInt32() == (int)VK_CONTROL)
						m_bCtrlPressed = true; 
					break;
				case WM_KEYUP:
					// The flag is cleared before the event is built, so releasing Control itself
					// reports plain ControlKey without the Control modifier.
					if (m.WParam.ToInt32() == (int)VK_CONTROL)
						m_bCtrlPressed = false; 
					if (DnzKeyUp != null)
					{
						Keys keyPressed = (Keys)m.WParam.ToInt32();
						// For example, releasing F while Control is held gives Keys.F |
						// Keys.Control.
						if (m_bCtrlPressed)
							keyPressed |= Keys.Control;
	
                        KeyEventArgs kea = new KeyEventArgs(keyPressed);
                            
						DnzKeyUp(this, kea); 
					}
					break;
				case WM_LBUTTONUP:
					if (DnzMouseUp != null)
						DnzMouseUp(this, EventArgs.Empty);
					break;
			}

			// Always false, so every message continues to normal dispatch after the handlers run.
			return bFiltered;
		}
		#endregion
	}
}
