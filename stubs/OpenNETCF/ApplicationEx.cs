// Stands in for OpenNETCF.Windows.Forms.ApplicationEx and its message filters, on WinForms'
// own message loop: a filter sees every message WinForms dispatches, converted to a
// Microsoft.WindowsCE.Forms.Message.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
	}

	/// <summary>
	/// The windows of the thread a modal loop runs over; here it only holds the modal window.
	/// </summary>
	public class ThreadWindows
	{
		private IntPtr m_hWnd;

		public ThreadWindows(IntPtr hWnd)
		{
			m_hWnd = hWnd;
		}
	}

	public static class ApplicationEx
	{
		private static ApplicationContext s_Context;
		private static bool s_Exiting;
		private static readonly List<Form> s_ClosedModals = new List<Form>();
		private static readonly Dictionary<IMessageFilter, FilterAdapter> s_Filters = new Dictionary<IMessageFilter, FilterAdapter>();

		/// <summary>
		/// Raised with the main form as sender when the message loop of Run ends normally.
		/// </summary>
		public static event EventHandler ThreadExit;

		/// <summary>
		/// Runs the message loop until the main form closes or Exit is called. An exception that
		/// WinForms catches in an event handler (Load included) ends the loop and is thrown from
		/// here, as on the device.
		/// </summary>
		public static void Run(Form mainForm)
		{
			Exception error = null;
			ThreadExceptionEventHandler onError = delegate(object sender, ThreadExceptionEventArgs e)
			{
				error = e.Exception;
				Exit();
			};
			s_Context = new ApplicationContext(mainForm);
			s_Exiting = false;
			Application.ThreadException += onError;
			try
			{
				Application.Run(s_Context);
			}
			finally
			{
				Application.ThreadException -= onError;
				s_Context = null;
			}
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
			if (ThreadExit != null)
			{
				ThreadExit(mainForm, EventArgs.Empty);
			}
		}

		public static void DoEvents()
		{
			Application.DoEvents();
		}

		/// <summary>
		/// Ends the message loop of Run, and any modal loop, without closing the forms.
		/// </summary>
		public static void Exit()
		{
			s_Exiting = true;
			if (s_Context != null)
			{
				s_Context.ExitThread();
			}
			else
			{
				Application.ExitThread();
			}
		}

		public static void ExitApp()
		{
			Exit();
		}

		public static void AddMessageFilter(IMessageFilter value)
		{
			FilterAdapter adapter = new FilterAdapter(value);
			s_Filters[value] = adapter;
			Application.AddMessageFilter(adapter);
		}

		public static void RemoveMessageFilter(IMessageFilter value)
		{
			FilterAdapter adapter;
			if (s_Filters.TryGetValue(value, out adapter))
			{
				s_Filters.Remove(value);
				Application.RemoveMessageFilter(adapter);
			}
		}

		/// <summary>
		/// Pumps messages while form is shown modally: until ModalForm_Closed is called for it,
		/// its DialogResult is set, it is disposed or hidden, or the application exits. The last
		/// argument is not used here.
		/// </summary>
		public static void DoModalMessageLoop(Form form, ThreadWindows tw, bool b)
		{
			// A close that was cancelled leaves the dialog open with no result, as in WinForms.
			form.DialogResult = DialogResult.None;
			s_ClosedModals.Remove(form);
			// The title bar's close button is the device's "ok" button: it ends the loop and
			// leaves the form to its owner, instead of closing and disposing it. A close that the
			// form's Closing handler cancelled (Mono raises Closing first and hands its Cancel on
			// here) leaves the form open and the loop running, as on the device.
			FormClosingEventHandler ok = delegate(object sender, FormClosingEventArgs e)
			{
				if (!e.Cancel)
				{
					ModalForm_Closed(form, e);
				}
				e.Cancel = true;
			};
			form.FormClosing += ok;
			try
			{
				while (!s_Exiting && !s_ClosedModals.Contains(form) && !form.IsDisposed && form.Visible
					&& form.DialogResult == DialogResult.None)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
			}
			finally
			{
				form.FormClosing -= ok;
				s_ClosedModals.Remove(form);
			}
		}

		public static void ModalForm_Closed(object sender, EventArgs e)
		{
			Form form = sender as Form;
			if (form != null && !s_ClosedModals.Contains(form))
			{
				s_ClosedModals.Add(form);
			}
		}

		/// <summary>
		/// Hands a WinForms message to a filter as a Microsoft.WindowsCE.Forms.Message.
		/// </summary>
		private class FilterAdapter : System.Windows.Forms.IMessageFilter
		{
			private IMessageFilter m_Filter;

			public FilterAdapter(IMessageFilter filter)
			{
				m_Filter = filter;
			}

			public bool PreFilterMessage(ref Message m)
			{
				// Mono's toolkit posts its own messages at WM_USER+1 (mouse enter) and WM_USER+3
				// (async calls); on the device these numbers are the programs' own, so they stay here.
				if (m.Msg == 0x401 || m.Msg == 0x403)
				{
					return false;
				}
				Microsoft.WindowsCE.Forms.Message ceMsg = Microsoft.WindowsCE.Forms.Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
				bool filtered = m_Filter.PreFilterMessage(ref ceMsg);
				m.Result = ceMsg.Result;
				return filtered;
			}
		}
	}
}
