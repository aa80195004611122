// Stands in for OpenNETCF's IDataObjectEx, the interface the copies of DataObjectEx and
// ClipboardEx beside it use.
using System;
using System.Collections;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Clipboard data keyed by format, as DataObjectEx implements it. Enumerating it yields the
	/// formats it holds.
	/// </summary>
	public interface IDataObjectEx : IEnumerable
	{
		object GetData(ClipboardFormats id);

		bool GetDataPresent(ClipboardFormats id);

		void SetData(ClipboardFormats id, object data);

		ClipboardFormats this[int index] { get; }
	}
}
