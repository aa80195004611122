/*
 * Intercepts window messages before they are dispatched. It records left-button state and position
 * on the main form, exits on a Ctrl+Q character, passes input-panel setting changes on, and turns
 * custom sync messages into an event or item-modification calls. Sync messages are acted on only
 * when their target window has no parent. Only the in-progress message is claimed by returning
 * true; every other message continues to its usual handler. SyncModification holds the same four
 * values that are passed to OnNotifySyncItemModified.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Windows.Threading;
using OpenNETCF.Threading;
using OpenNETCF.WindowsCE.Forms;
using OpenNETCF.Win32;

namespace DayNotezPPC
{
    public class WinMsgFilter : OpenNETCF.Windows.Forms.IMessageFilter
    {
        /// <summary>
        /// Custom message ids above WM_USER (0x400). 0x402 is not listed, so it matches no case and
        /// passes through unhandled.
        /// </summary>
        public enum WinUserMsg
        {
            WM_USER = 0x400,
            WM_SYNC_IN_PROGRESS = 0x401,
            WM_SYNC_ITEM_ADDED = 0x403,
            WM_SYNC_ITEM_CHANGED = 0x404,
            WM_SYNC_ITEM_DELETED = 0x405
        };

        public event EventHandler DnzSyncing;
        /// <summary>
        /// WParam value of a WM_SETTINGCHANGE that reports a change to the input panel.
        /// </summary>
        public const int SPI_SETSIPINFO = 224;

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            // This stays false unless the sync-in-progress case claims the message.
            bool bRet = false;

            switch (m.Msg)
            {
                case 0x102: // WM_CHAR
                    {
                        // Ctrl+Q
                        if (m.WParam.ToInt32() == 17)
                        {
                            OpenNETCF.Windows.Forms.ApplicationEx.ExitApp();
                        }
                        break;
                    }
                case 0x201: // WM_LBUTTONDOWN
                    {
                        FormDayNotezMain.DayNotezMain.IsMouseDown = true;
                        // LParam packs the coordinates with x in the low 16 bits and y in the high
                        // 16 bits. For example, 0x00500020 gives (32, 80).
                        FormDayNotezMain.DayNotezMain.MousePos = new Point((int)m.LParam & 0xFFFF, (int)m.LParam >> 16);
                        break;
                    }
                case 0x202: // WM_LBUTTONUP
                    {
                        FormDayNotezMain.DayNotezMain.IsMouseDown = false;
                        break;
                    }
                case 0x1A: // WM_SETTINGCHANGE
                    {
                        if (m.WParam.ToInt32() == SPI_SETSIPINFO)
                        {
                            InputPanelEx2.GetPanel.OnInputMethodChanged();
                        }
                        break;
                    }
                case (int)WinUserMsg.WM_SYNC_IN_PROGRESS:
                    {
                        // Only a window without a parent raises the event. The other sync cases
                        // use the same check.
                        if (Win32Window.GetParent(m.HWnd) == IntPtr.Zero)
                        {
                            if (DnzSyncing != null)
                            {
                                DnzSyncing(this, EventArgs.Empty);
                            }
                            bRet = true;
                        }
                        break;
                    }
                case (int)WinUserMsg.WM_SYNC_ITEM_ADDED:
                case (int)WinUserMsg.WM_SYNC_ITEM_CHANGED:
                    {
                        if (Win32Window.GetParent(m.HWnd) == IntPtr.Zero)
                        {
                            // WParam carries the object type and LParam its ID. Added and changed
                            // items share this call and are told apart by comparing Msg with the
                            // added id.
                            FormDayNotezMain.DayNotezMain.OnNotifySyncItemModified((DayNotezDb.SyncObjectTypes)m.WParam.ToInt32(), //type
                                                    m.LParam.ToInt32(), //ID
                                                    m.Msg == (int)WinUserMsg.WM_SYNC_ITEM_ADDED,//bool isNew
                                                    false);//bool isDeleted
                        }
                        break;
                    }
                case (int)WinUserMsg.WM_SYNC_ITEM_DELETED:
                    {
                        if (Win32Window.GetParent(m.HWnd) == IntPtr.Zero)
                        {
                            FormDayNotezMain.DayNotezMain.OnNotifySyncItemModified((DayNotezDb.SyncObjectTypes)m.WParam.ToInt32(), //type
                                                    m.LParam.ToInt32(), //ID
                                                    false,//bool isNew
                                                    true);//bool isDeleted
                        }
                        break;
                    }
            };

            return bRet;
        }

        #endregion

    }

    /// <summary>
    /// Holds one sync notification's type, ID and new/deleted flags as public fields set by the
    /// constructor.
    /// </summary>
    public class SyncModification
    {
        public DayNotezDb.SyncObjectTypes m_Type;
        public int m_Id;
        public bool m_bIsNew;
        public bool m_bIsDeleted;

        public SyncModification(DayNotezDb.SyncObjectTypes type, int id, bool isNew, bool isDeleted)
        {
            m_Type = type;
            m_Id = id;
            m_bIsNew = isNew;
            m_bIsDeleted = isDeleted;
        }
    }
}
