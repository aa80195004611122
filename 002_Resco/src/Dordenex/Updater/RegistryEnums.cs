using System;
using Microsoft.Win32;

namespace Dordenex.Updater
{
    /// <summary>
    /// The well-known Win32 predefined key handles HKEY_CLASSES_ROOT through HKEY_USERS.
    /// </summary>
    internal enum RootKeys : uint
    {
		ClassesRoot=0x80000000,
		CurrentUser=0x80000001,
		LocalMachine=0x80000002,
		Users=0x80000003
    }

	/// <summary>
	/// Specifies the data type that is used in an item of registry data. When you pass
	/// a value to the <c>Value</c> parameter of the <see cref="Microsoft.Win32.RegistryKey.SetValue(string, object, Microsoft.Win32.RegistryValueKind)"/>
	/// method, you associate that value with one of these registry data types.
	/// </summary>
	/// <remarks>
	/// <para>For a description of the different value types, see RegistryValueKind Enumeration.</para>
	/// </remarks>
	public enum RegistryValueKind
	{
		/// <summary>
		/// An unsupported registry data type.
		/// </summary>
		Unknown			= 0,		// REG_NONE
		/// <summary>
		/// A null-terminated string.
		/// </summary>
		String			= 1,		// REG_SZ
		/// <summary>
		/// A null-terminated string that contains unexpanded references to environment variables.
		/// This value is REG_EXPAND_SZ in the Win32 header files.
		/// </summary>
		ExpandString	= 2,		// REG_EXPAND_SZ
		/// <summary>
		/// An array of 8-bit bytes.
		/// </summary>
		Binary			= 3,		// REG_BINARY
		/// <summary>
		/// An array of null-terminated strings.
		/// </summary>
		MultiString		= 7,		// REG_MULTI_SZ
		/// <summary>
		/// A 32-bit number.
		/// </summary>
		DWord			= 4			// REG_DWORD
	}

}
