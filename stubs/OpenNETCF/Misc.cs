// Stands in for OpenNETCF's EnvironmentEx (Windows CE's folders and the device owner),
// OpenNETCF.Threading (named events, in-process only: one program here uses them) and
// OpenNETCF.Runtime.InteropServices.MarshalEx (on System.Runtime.InteropServices.Marshal, and
// the device's LocalAlloc in stubs/coredll).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenNETCF
{
	public static class EnvironmentEx
	{
		// Numbered as Windows CE's CSIDL values.
		public enum SpecialFolder
		{
			Personal = 0x05,
			Windows = 0x24,
			ProgramFiles = 0x26
		}

		// The device's folders; with MONO_IOMAP=all they lie under this machine's root.
		public static string GetFolderPath(SpecialFolder folder)
		{
			switch (folder)
			{
				case SpecialFolder.Personal:
					return "\\My Documents";
				case SpecialFolder.ProgramFiles:
					return "\\Program Files";
				default:
					return "\\Windows";
			}
		}

		// The device owner's name; here the user running the program.
		public static string UserName
		{
			get { return Environment.UserName; }
		}

		public static string SystemDirectory
		{
			get { return "\\Windows"; }
		}
	}
}

namespace OpenNETCF.Threading
{
	public enum EventResetMode
	{
		AutoReset = 0
	}

	/// <summary>
	/// A named event shared by name within this process. Like a kernel object, it lives while
	/// any instance holds it open; the last Close destroys it.
	/// </summary>
	public class EventWaitHandle
	{
		private class Shared
		{
			public System.Threading.EventWaitHandle Handle;
			public int Count;
		}

		private static readonly Dictionary<string, Shared> s_Named = new Dictionary<string, Shared>();
		private Shared m_Shared;
		private string m_Name;

		public EventWaitHandle(bool initialState, EventResetMode mode, string name, out bool createdNew)
		{
			lock (s_Named)
			{
				createdNew = (name == null) || !s_Named.TryGetValue(name, out m_Shared);
				if (createdNew)
				{
					m_Shared = new Shared();
					m_Shared.Handle = new System.Threading.EventWaitHandle(initialState, (System.Threading.EventResetMode)mode);
					if (name != null)
					{
						s_Named[name] = m_Shared;
					}
				}
				m_Shared.Count++;
				m_Name = name;
			}
		}

		public bool WaitOne(int millisecondsTimeout, bool exitContext)
		{
			return m_Shared.Handle.WaitOne(millisecondsTimeout, exitContext);
		}

		public bool Set()
		{
			return m_Shared.Handle.Set();
		}

		public void Close()
		{
			lock (s_Named)
			{
				if (m_Shared != null && --m_Shared.Count == 0)
				{
					if (m_Name != null)
					{
						s_Named.Remove(m_Name);
					}
					m_Shared.Handle.Close();
				}
				m_Shared = null;
			}
		}
	}

	public static class ThreadEx
	{
		public static void Sleep(int millisecondsTimeout)
		{
			System.Threading.Thread.Sleep(millisecondsTimeout);
		}
	}
}

namespace OpenNETCF.Windows.Threading
{
	// Holds the namespace, which the callers import without using a type from it.
	internal static class NamespaceHolder
	{
	}
}

namespace OpenNETCF.Runtime.InteropServices
{
	/// <summary>
	/// Local memory and strings are the process heap here, freed with Marshal.FreeHGlobal.
	/// Global memory, which the programs hand to the clipboard, comes from the device's LocalAlloc
	/// as on the device, so LocalSize tells its size; the clipboard frees it.
	/// </summary>
	public static class MarshalEx
	{
		[DllImport("coredll")]
		private static extern IntPtr LocalAlloc(int uFlags, int uBytes);

		public static IntPtr AllocHLocal(int cb)
		{
			return Marshal.AllocHGlobal(cb);
		}

		public static IntPtr AllocHGlobal(int cb)
		{
			return LocalAlloc(0, cb);
		}

		public static void FreeHGlobal(IntPtr hglobal)
		{
			Marshal.FreeHGlobal(hglobal);
		}

		public static IntPtr StringToHGlobalUni(string s)
		{
			return Marshal.StringToHGlobalUni(s);
		}

		public static void WriteIntPtr(IntPtr ptr, int ofs, IntPtr val)
		{
			Marshal.WriteIntPtr(ptr, ofs, val);
		}

		public static void WriteByteArray(IntPtr ptr, int ofs, byte[] val)
		{
			Marshal.Copy(val, 0, new IntPtr(ptr.ToInt64() + ofs), val.Length);
		}

		public static byte[] ReadByteArray(IntPtr ptr, int ofs, int length)
		{
			byte[] bytes = new byte[length];
			Marshal.Copy(new IntPtr(ptr.ToInt64() + ofs), bytes, 0, length);
			return bytes;
		}
	}
}
