// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: data rows, the footer row, the row collection and the column-name mapping.
namespace Resco.Controls
{
	using System;
	using System.Collections;

	/// <summary>
	/// Column names of a row's fields, in field order. Names are looked up without regard to case.
	/// </summary>
	public class Mapping
	{
		string[] m_Names;
		Hashtable m_htIndex;

		public Mapping(string[] names)
		{
			m_Names = names != null ? names : new string[0];
		}

		public string this[int index]
		{
			get { return (index >= 0 && index < m_Names.Length) ? m_Names[index] : null; }
		}

		public int FieldCount
		{
			get { return m_Names.Length; }
		}

		internal int IndexOf(string name)
		{
			if(name == null)
				return -1;
			if(m_htIndex == null)
			{
				m_htIndex = new Hashtable(StringComparer.OrdinalIgnoreCase);
				for(int i = m_Names.Length - 1; i >= 0; i--)
				{
					if(m_Names[i] != null)
						m_htIndex[m_Names[i]] = i;
				}
			}
			object o = m_htIndex[name];
			return o != null ? (int)o : -1;
		}
	}

	/// <summary>
	/// One row of data: a writable copy of its field values, the templates it is drawn with
	/// (TemplateIndex normally, SelectedTemplateIndex while selected) and the mapping that names
	/// its fields. Reading a missing field gives null; writing one is ignored.
	/// </summary>
	public class Row
	{
		object[] m_Data;
		Mapping m_Mapping;
		int m_iTemplateIndex;
		int m_iSelectedTemplateIndex;
		internal bool m_bSelected;
		internal RowCollection m_Parent;

		RowTemplate m_CachedTemplate;
		int m_iCachedHeight;
		int m_iCachedVersion = -1;

		public Row(int templateIndex, int selectedTemplateIndex, ICollection data, Mapping mapping)
		{
			m_iTemplateIndex = templateIndex;
			m_iSelectedTemplateIndex = selectedTemplateIndex;
			m_Data = new object[data != null ? data.Count : 0];
			if(data != null)
				data.CopyTo(m_Data, 0);
			m_Mapping = mapping;
		}

		public Row(int templateIndex, int selectedTemplateIndex, ICollection data)
			: this(templateIndex, selectedTemplateIndex, data, null)
		{
		}

		public Row(int templateIndex, int selectedTemplateIndex, int fieldCount)
		{
			m_iTemplateIndex = templateIndex;
			m_iSelectedTemplateIndex = selectedTemplateIndex;
			m_Data = new object[fieldCount];
		}

		public object this[int index]
		{
			get { return (index >= 0 && index < m_Data.Length) ? m_Data[index] : null; }
			set
			{
				if(index >= 0 && index < m_Data.Length)
				{
					m_Data[index] = value;
					OnChanged();
				}
			}
		}

		public object this[string name]
		{
			get { return this[m_Mapping != null ? m_Mapping.IndexOf(name) : -1]; }
			set { this[m_Mapping != null ? m_Mapping.IndexOf(name) : -1] = value; }
		}

		public int TemplateIndex
		{
			get { return m_iTemplateIndex; }
			set
			{
				m_iTemplateIndex = value;
				OnChanged();
			}
		}

		public int SelectedTemplateIndex
		{
			get { return m_iSelectedTemplateIndex; }
			set
			{
				m_iSelectedTemplateIndex = value;
				OnChanged();
			}
		}

		public int CurrentTemplateIndex
		{
			get { return m_bSelected ? m_iSelectedTemplateIndex : m_iTemplateIndex; }
		}

		/// <summary>
		/// Setting true makes this row the list's only selected row.
		/// </summary>
		public bool Selected
		{
			get { return m_bSelected; }
			set
			{
				AdvancedList list = m_Parent != null ? m_Parent.Parent : null;
				if(list == null)
					m_bSelected = value;
				else if(value)
					list.SelectedRow = this;
				else if(list.SelectedRow == this)
					list.SelectedRow = null;
			}
		}

		/// <summary>
		/// The template the row is currently drawn with in its list, or null outside a list.
		/// </summary>
		public RowTemplate Template
		{
			get
			{
				AdvancedList list = m_Parent != null ? m_Parent.Parent : null;
				return list != null ? GetTemplate(list.Templates) : null;
			}
		}

		public RowCollection Parent
		{
			get { return m_Parent; }
		}

		public Mapping FieldNames
		{
			get { return m_Mapping; }
		}

		public string[] StringData
		{
			get
			{
				string[] s = new string[m_Data.Length];
				for(int i = 0; i < s.Length; i++)
					s[i] = (m_Data[i] == null || m_Data[i] is DBNull) ? "" : m_Data[i].ToString();
				return s;
			}
		}

		/// <summary>
		/// The current template in ts; an empty template of height 0 when the index is not valid.
		/// </summary>
		internal RowTemplate GetTemplate(TemplateSet ts)
		{
			return ts.Get(CurrentTemplateIndex);
		}

		/// <summary>
		/// Height without the grid line. Cached until the row, its template or the layout changes.
		/// </summary>
		internal int GetHeight(TemplateSet ts)
		{
			RowTemplate rt = GetTemplate(ts);
			if(rt != m_CachedTemplate || m_iCachedVersion != RowTemplate.s_iLayoutVersion)
			{
				m_iCachedHeight = rt.GetHeight(this);
				m_CachedTemplate = rt;
				m_iCachedVersion = rt.Parent != null ? RowTemplate.s_iLayoutVersion : -1;
			}
			return m_iCachedHeight;
		}

		void OnChanged()
		{
			m_iCachedVersion = -1;
			AdvancedList list = m_Parent != null ? m_Parent.Parent : null;
			if(list != null)
				list.OnChange(this, GridEventArgsType.Refresh, null);
		}
	}

	/// <summary>
	/// A row drawn with the same template whether selected or not; the list uses it as its footer.
	/// </summary>
	public class HeaderRow : Row
	{
		public HeaderRow(int templateIndex, ICollection data)
			: base(templateIndex, templateIndex, data)
		{
		}
	}

	/// <summary>
	/// Rows of a list (DataRows), or a detached set of rows when made with a null parent. Adding and
	/// inserting report the row to the list through OnRowAdded.
	/// </summary>
	public class RowCollection : IEnumerable
	{
		ArrayList m_alRows = new ArrayList();
		AdvancedList m_Parent;
		internal bool m_bDrawGrid = true;
		int m_iLastDrawnRow = -1;

		public RowCollection(AdvancedList parent)
		{
			m_Parent = parent;
		}

		public AdvancedList Parent
		{
			get { return m_Parent; }
		}

		public int Count
		{
			get { return m_alRows.Count; }
		}

		public Row this[int index]
		{
			get { return (Row)m_alRows[index]; }
		}

		public int Add(Row row)
		{
			int index = m_alRows.Add(row);
			row.m_Parent = this;
			if(m_Parent != null)
				m_Parent.OnRowAdded(row, index);
			return index;
		}

		public void Insert(int index, Row row)
		{
			m_alRows.Insert(index, row);
			row.m_Parent = this;
			if(m_Parent != null)
				m_Parent.OnRowAdded(row, index);
		}

		public int IndexOf(Row row)
		{
			return m_alRows.IndexOf(row);
		}

		public void RemoveAt(int index)
		{
			Row row = this[index];
			m_alRows.RemoveAt(index);
			if(row.m_Parent == this)
				row.m_Parent = null;
			if(m_Parent != null)
				m_Parent.OnRowRemoved(row, index);
		}

		public void Remove(Row row)
		{
			int index = IndexOf(row);
			if(index >= 0)
				RemoveAt(index);
		}

		public void Clear()
		{
			foreach(Row row in m_alRows)
			{
				if(row.m_Parent == this)
					row.m_Parent = null;
			}
			m_alRows.Clear();
			if(m_Parent != null)
				m_Parent.OnRowsCleared();
		}

		/// <summary>
		/// The row's current template in the parent list, or null.
		/// </summary>
		public RowTemplate GetTemplate(Row row)
		{
			if(m_Parent == null || row == null)
				return null;
			int index = row.CurrentTemplateIndex;
			return (index >= 0 && index < m_Parent.Templates.Count) ? m_Parent.Templates[index] : null;
		}

		public IEnumerator GetEnumerator()
		{
			return m_alRows.GetEnumerator();
		}

		/// <summary>
		/// The room row ix takes in the list: its height plus the grid line, if drawn.
		/// </summary>
		internal int GetHeight(int ix, TemplateSet ts)
		{
			int height = this[ix].GetHeight(ts);
			return (height > 0 && m_bDrawGrid) ? height + 1 : height;
		}

		internal int LastDrawnRow
		{
			get { return m_iLastDrawnRow; }
			set { m_iLastDrawnRow = value; }
		}
	}
}
