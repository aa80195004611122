/*
 * Stores clipboard formats and their data in two parallel lists kept at matching indexes.
 * Enumerating it yields the formats, which ClipboardEx.SetDataObject walks.
 */
using System;
using System.Collections;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// An implementation of IDataObjectEx
	/// </summary>
	public class DataObjectEx : IDataObjectEx
	{
		ArrayList m_id;
		ArrayList m_data;

		public DataObjectEx()
		{
			m_id = new ArrayList();
			m_data = new ArrayList();
		}

		public DataObjectEx(int id, object data): this()
		{
			// Kept as a format, so GetData and GetDataPresent find it.
			m_id.Add((ClipboardFormats)id);
			m_data.Add(data);
		}

		#region IDataObjectEx Members

		public object GetData(ClipboardFormats id)
		{
			int index = m_id.IndexOf(id);
			if(index == -1) return null;

			return m_data[index];
		}

		public bool GetDataPresent(ClipboardFormats id)
		{
			return m_id.Contains(id);
		}

		/// <summary>
		/// Duplicates are appended, and GetData returns the first match.
		/// </summary>
		public void SetData(ClipboardFormats id, object data)
		{
			m_id.Add(id);
			m_data.Add(data);
		}

		public ClipboardFormats this[int index]
		{
			get
			{
				ClipboardFormats retVal = ClipboardFormats.Undefined;
				// Past the end this returns Undefined; a negative index throws from the list.
				if(index < m_id.Count) retVal = (ClipboardFormats)m_id[index];

				return retVal;
			}
		}


		#endregion
		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_id.GetEnumerator();
		}

		#endregion
	}
}
