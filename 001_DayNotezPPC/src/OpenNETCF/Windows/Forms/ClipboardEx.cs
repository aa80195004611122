using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using OpenNETCF.Win32;
using OpenNETCF.Runtime.InteropServices;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Provides methods for working with the Clipboard
	/// </summary>
	public sealed class ClipboardEx
	{
		/// <summary>
		/// Names of registered formats. Pass them to GetClipboardFormat to obtain their ids.
		/// </summary>
		public const string RichInkClipboardFormat = "Rich Ink Clipboard Format";
		public const string RichTextClipboardFormat = "Rich Text Format";

		#region Interop
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool CloseClipboard();

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool EmptyClipboard();

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool IsClipboardFormatAvailable(ClipboardFormats uFormat);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr GetClipboardData(ClipboardFormats uFormat);
  
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr GetClipboardDataAlloc(ClipboardFormats uFormat);
  
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr SetClipboardData(ClipboardFormats uFormat, IntPtr hMem);
  
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int CountClipboardFormats();
  
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern ClipboardFormats EnumClipboardFormats(ClipboardFormats uFormat);
 
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern ClipboardFormats RegisterClipboardFormat(IntPtr lpszFormatName);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int GetClipboardFormatName(ClipboardFormats uFormat, IntPtr lpszFormatName, int cchMaxCount);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int LocalSize(IntPtr hMem);
		#endregion //Interop

		/// <summary>
		/// Only static members exist, so instances are never created.
		/// </summary>
		private ClipboardEx()
		{
		}

		/// <summary>
		/// Sets a System.String as the text of the Clipboard
		/// </summary>
		/// <param name="text">A System.String to set as the Clipboard text</param>
		/// <param name="bEmptyClipboard">Empties the Clipboard prior to setting data</param>
		public static void SetClipboardText(string text, bool bEmptyClipboard)
		{
			SetClipboardText(text, ClipboardFormats.UnicodeText, bEmptyClipboard);
		}

		/// <summary>
		/// Sets a System.String as the text of the Clipboard
		/// </summary>
		/// <param name="text">A System.String to set as the Clipboard text</param>
		/// <param name="format">The Clipboard format specifier</param>
		/// <param name="bEmptyClipboard">Empties the Clipboard prior to setting data</param>
		public static void SetClipboardText(string text, ClipboardFormats format, bool bEmptyClipboard)
		{
			IntPtr handle = IntPtr.Zero;

			// Opens the clipboard with no owning window.
			if(!OpenClipboard(IntPtr.Zero))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to open Clipboard");
			}

			// Copies the text as UTF-16 with a terminating null. Once SetClipboardData succeeds,
			// the system owns this memory.
			handle = MarshalEx.StringToHGlobalUni(text);

			// The clipboard must be emptied while it is open and before the new data is set, or
			// the new data would be cleared.
			if(bEmptyClipboard)
			{
				if(!EmptyClipboard())
				{
					throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to empty Clipboard");
				}
			}

			if(SetClipboardData(format, handle) == IntPtr.Zero)
			{
				throw new WinAPIException("Unable to set Clipboard data");
			}

			if(!CloseClipboard())
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to close Clipboard");
			}
		}

		/// <summary>
		/// Get the contents of the Clipboard as text
		/// </summary>
		/// <returns>A string containing the clipboard text contents</returns>
		/// <remarks>If any error occurs, nothing is returned</remarks>
		public static string GetClipboardText()
		{
			// Returns an empty string on any failure, including when no text is on the clipboard.
			string retVal = string.Empty;
			try
			{
				retVal = GetClipboardText(ClipboardFormats.UnicodeText);
			}
			catch(Exception){}
			return retVal;
		}

		/// <summary>
		/// Get the contents of the Clipboard as text
		/// </summary>
		/// <param name="format">The format specifier</param>
		/// <returns>A string containing the clipboard text contents</returns>
		public static string GetClipboardText(ClipboardFormats format)
		{
			if(!IsClipboardFormatAvailable(format))
			{
				throw new WinAPIException("Specified Clipboard format not available");
			}

			if(!OpenClipboard(IntPtr.Zero))
			{
				throw new WinAPIException("Unable to open Clipboard");
			}

			IntPtr handle;
			if((handle = GetClipboardData(format)) == IntPtr.Zero)
			{
				CloseClipboard();
				throw new WinAPIException("Unable to get Clipboard data");
			}

			// Reads up to the first null character.
			string retVal = Marshal.PtrToStringUni(handle);

			if(!CloseClipboard())
			{
				throw new WinAPIException("Unable to close Clipboard");
			}

			return retVal;
		}

		/// <summary>
		/// Sets the contents of the Clipboard from a byte array
		/// </summary>
		/// <param name="text">The byte array to set into the Clipboard</param>
		/// <param name="format">The format specifier</param>
		/// <param name="bEmptyClipboard">Empties the Clipboard prior to setting data</param>
		public static void SetClipboardAsByteArray(byte[] text, ClipboardFormats format, bool bEmptyClipboard)
		{
			IntPtr handle = IntPtr.Zero;

			if(!OpenClipboard(IntPtr.Zero))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to open Clipboard");
			}

			// The bytes are copied exactly as given, with no terminator added.
			handle = MarshalEx.AllocHGlobal(text.Length);
			MarshalEx.WriteByteArray(handle, 0, text);

			if(bEmptyClipboard)
			{
				if(!EmptyClipboard())
				{
					throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to empty Clipboard");
				}
			}

			if(SetClipboardData(format, handle) == IntPtr.Zero)
			{
				throw new WinAPIException("Unable to set Clipboard data");
			}

			if(!CloseClipboard())
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to close Clipboard");
			}
		}

		/// <summary>
		/// Gets the contents of the Clipboard as a byte array
		/// </summary>
		/// <param name="format">The format specifier</param>
		/// <returns>A byte array of the Clipboard contents</returns>
		public static byte[] GetClipboardAsByteArray(ClipboardFormats format)
		{
			if(!IsClipboardFormatAvailable(format))
			{
				throw new WinAPIException("Specified Clipboard format not available");
			}

			if(!OpenClipboard(IntPtr.Zero))
			{
				throw new WinAPIException("Unable to open Clipboard");
			}

			IntPtr handle;
			if((handle = GetClipboardData(format)) == IntPtr.Zero)
			{
				CloseClipboard();
				throw new WinAPIException("Unable to get Clipboard data");
			}

			// The length is the size of the data's memory block, so data with zero bytes, or with
			// no terminator (as SetClipboardAsByteArray stores it), reads back whole.
			int size = LocalSize(handle);
			byte[] retVal = MarshalEx.ReadByteArray(handle, 0, size);

			if(!CloseClipboard())
			{
				throw new WinAPIException("Unable to close Clipboard");
			}

			return retVal;
		}

		/// <summary>
		/// Sets the contents of the Clipboard using an IDataObjectEx interface
		/// </summary>
		/// <param name="data">An IDataObjectEx interface</param>
		public static void SetDataObject(IDataObjectEx data)
		{
			// Replaces the whole clipboard: it is emptied before every format is written.
			if(data == null) throw new ArgumentNullException("The value of data is null");

			if(!OpenClipboard(IntPtr.Zero)) throw new ExternalException("Could not open Clipboard");
			if(!EmptyClipboard()) throw new ExternalException("Unable to empty Clipboard");

			foreach(ClipboardFormats format in data)
			{
				// Each format's data must be a boxed IntPtr handle, otherwise the cast throws.
				SetClipboardData(format, (IntPtr)data.GetData(format));
			}
			
			if(!CloseClipboard()) throw new ExternalException("Could not close Clipboard");
		}

		/// <summary>
		/// Returns an IDataObjectEx containing all objects on the Clipboard
		/// </summary>
		/// <returns>IDataObjectEx containing all objects on the Clipboard</returns>
		public static IDataObjectEx GetDataObject()
		{
			DataObjectEx retVal = new DataObjectEx();

			if(!OpenClipboard(IntPtr.Zero)) throw new ExternalException("Could not open Clipboard");

			// Enumeration starts from format 0. Each call takes the previous format and returns
			// the next one, formatCount times in all.
			int formatCount = CountClipboardFormats();

			if(formatCount > 0)
			{
				ClipboardFormats cbf = ClipboardFormats.Undefined;
				for(int i = 0; i < formatCount; i++)
				{
					cbf = EnumClipboardFormats(cbf);
					retVal.SetData(
						cbf,
						GetClipboardDataAlloc(cbf)
						);
				}
			}

			if(!CloseClipboard()) throw new ExternalException("Could not close Clipboard");

			return retVal;
		}

		/// <summary>
		/// Registers a format name with the system
		/// </summary>
		/// <param name="formatName">The name of the format to register</param>
		/// <returns>The registered format</returns>
		public static ClipboardFormats GetClipboardFormat(string formatName)
		{
			// The name is marshalled as UTF-16 and freed after registration. Registering a name
			// that is already registered returns the same id.
			IntPtr formatPtr = MarshalEx.StringToHGlobalUni(formatName);
			ClipboardFormats retVal = RegisterClipboardFormat(formatPtr);
			MarshalEx.FreeHGlobal(formatPtr);

			return retVal;
		}
	}
}
