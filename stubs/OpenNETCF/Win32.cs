// Stands in for OpenNETCF.Win32: the registry (handed on to Mono's Microsoft.Win32.Registry,
// which keeps keys in files; MONO_REGISTRY_PATH sets where), window functions answered from
// WinForms' own windows, the performance counter (Stopwatch) and WinAPIException.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenNETCF.Win32
{
	public static class Registry
	{
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
		public static readonly RegistryKey CurrentUser = new RegistryKey(Microsoft.Win32.Registry.CurrentUser);

		// A Windows CE device's registry always holds the shell's own keys; a new file registry
		// here starts empty, so the one the programs open without creating is made at first use.
		static Registry()
		{
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion").Close();
		}
	}

	public class RegistryKey
	{
		private Microsoft.Win32.RegistryKey m_Key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			m_Key = key;
		}

		private static RegistryKey Wrap(Microsoft.Win32.RegistryKey key)
		{
			return (key == null) ? null : new RegistryKey(key);
		}

		public RegistryKey OpenSubKey(string name)
		{
			return Wrap(m_Key.OpenSubKey(name));
		}

		public RegistryKey OpenSubKey(string name, bool writable)
		{
			return Wrap(m_Key.OpenSubKey(name, writable));
		}

		public RegistryKey CreateSubKey(string subkey)
		{
			return Wrap(m_Key.CreateSubKey(subkey));
		}

		public object GetValue(string name)
		{
			return m_Key.GetValue(name);
		}

		// As on the device, a uint is stored as a DWORD and so reads back as an int.
		public void SetValue(string name, object value)
		{
			if (value is uint)
			{
				m_Key.SetValue(name, unchecked((int)(uint)value), Microsoft.Win32.RegistryValueKind.DWord);
			}
			else
			{
				m_Key.SetValue(name, value);
			}
		}

		public void DeleteValue(string name)
		{
			m_Key.DeleteValue(name);
		}

		public void DeleteValue(string name, bool throwOnMissingValue)
		{
			m_Key.DeleteValue(name, throwOnMissingValue);
		}

		public void Close()
		{
			m_Key.Close();
		}
	}

	/// <summary>
	/// Window functions on WinForms' windows: a handle is a Control's Handle.
	/// </summary>
	public static class Win32Window
	{
		// The window holding mouse capture, searched among the open forms and their controls.
		public static IntPtr GetCapture()
		{
			foreach (Form form in Application.OpenForms)
			{
				Control c = FindCapture(form);
				if (c != null)
				{
					return c.Handle;
				}
			}
			return IntPtr.Zero;
		}

		private static Control FindCapture(Control c)
		{
			if (c.Capture)
			{
				return c;
			}
			foreach (Control child in c.Controls)
			{
				Control found = FindCapture(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static bool SetForegroundWindow(IntPtr hWnd)
		{
			Control c = Control.FromHandle(hWnd);
			Form form = (c == null) ? null : c.FindForm();
			if (form == null)
			{
				return false;
			}
			form.Activate();
			return true;
		}

		public static IntPtr GetActiveWindow()
		{
			Form form = Form.ActiveForm;
			return (form == null) ? IntPtr.Zero : form.Handle;
		}

		public static IntPtr GetParent(IntPtr hWnd)
		{
			Control c = Control.FromHandle(hWnd);
			return (c == null || c.Parent == null) ? IntPtr.Zero : c.Parent.Handle;
		}

		public static IntPtr FromControl(Control c)
		{
			return c.Handle;
		}

		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			return SendMessage(hWnd, msg, wParam, new IntPtr(lParam));
		}

		// Delivers the message to the WinForms control's window procedure; a handle that is no
		// control gets nothing and returns zero.
		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
		{
			Control c = Control.FromHandle(hWnd);
			if (c == null)
			{
				return IntPtr.Zero;
			}
			object[] args = { Message.Create(hWnd, msg, new IntPtr(wParam), lParam) };
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
			return ((Message)args[0]).Result;
		}
	}

	public static class Core
	{
		public static long QueryPerformanceCounter()
		{
			return Stopwatch.GetTimestamp();
		}

		public static long QueryPerformanceFrequency()
		{
			return Stopwatch.Frequency;
		}
	}

	public class WinAPIException : System.ComponentModel.Win32Exception
	{
		public WinAPIException(string message) : base(Marshal.GetLastWin32Error(), message)
		{
		}
	}
}
