// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: row templates (a set of cell templates laid out in a row) and their collections.
namespace Resco.Controls
{
	using System;
	using System.Collections;
	using System.Drawing;

	/// <summary>
	/// How a row looks: its height, colours and cells. The height grows to fit cells with
	/// AutoHeight (unless AutoHeight is turned off here); Height 0 hides the row.
	/// </summary>
	public class RowTemplate
	{
		/// <summary>
		/// Raised whenever something that row heights depend on changes; rows compare it with the
		/// value their cached height was computed under.
		/// </summary>
		internal static int s_iLayoutVersion;

		CellCollection m_Cells;
		int m_iHeight = 16;
		int m_iHeightBottomBorder;
		bool m_bAutoHeight = true;
		Color m_BackColor = Color.Transparent;
		Color m_ForeColor = Color.Black;
		internal AdvancedList m_Parent;

		public RowTemplate()
		{
			m_Cells = new CellCollection(this);
		}

		public CellCollection CellTemplates
		{
			get { return m_Cells; }
		}

		public int Height
		{
			get { return m_iHeight; }
			set
			{
				m_iHeight = value;
				OnChanged(true);
			}
		}

		/// <summary>
		/// Blank space added below the cells.
		/// </summary>
		public int HeightBottomBorder
		{
			get { return m_iHeightBottomBorder; }
			set
			{
				m_iHeightBottomBorder = value;
				OnChanged(true);
			}
		}

		public bool AutoHeight
		{
			get { return m_bAutoHeight; }
			set
			{
				m_bAutoHeight = value;
				OnChanged(true);
			}
		}

		public string Name { get; set; }

		/// <summary>
		/// Row background; transparent means the list's BackColor.
		/// </summary>
		public Color BackColor
		{
			get { return m_BackColor; }
			set
			{
				m_BackColor = value;
				OnChanged(false);
			}
		}

		public Color ForeColor
		{
			get { return m_ForeColor; }
			set
			{
				m_ForeColor = value;
				OnChanged(false);
			}
		}

		/// <summary>
		/// A copy with copies of all cells (made by Cell.Clone), not yet in any list.
		/// </summary>
		public RowTemplate Clone()
		{
			RowTemplate rt = (RowTemplate)MemberwiseClone();
			rt.m_Parent = null;
			rt.m_Cells = new CellCollection(rt);
			foreach(Cell c in m_Cells)
				rt.m_Cells.Add(c.Clone());
			return rt;
		}

		/// <summary>
		/// Index of the topmost cell at (x, y) relative to the row, or -1.
		/// </summary>
		public int GetCellClick(int x, int y, Row r)
		{
			int rowHeight = GetHeight(r);
			int gridWidth = m_Parent != null ? m_Parent.GridWidth : int.MaxValue / 2;
			for(int i = m_Cells.Count - 1; i >= 0; i--)
			{
				if(m_Cells[i].GetCellRect(0, 0, rowHeight, gridWidth).Contains(x, y))
					return i;
			}
			return -1;
		}

		internal AdvancedList Parent
		{
			get { return m_Parent; }
		}

		internal int GetHeight(Row r)
		{
			if(m_iHeight == 0)
				return 0;
			int height = m_iHeight;
			if(m_bAutoHeight)
			{
				for(int i = 0; i < m_Cells.Count; i++)
				{
					Cell c = m_Cells[i];
					if(c.AutoHeight)
					{
						int h = c.GetAutoHeight(r, i);
						if(h > 0)
							height = Math.Max(height, c.Bounds.Y + h);
					}
				}
			}
			return height + m_iHeightBottomBorder;
		}

		internal Color GetBackColor()
		{
			if(m_BackColor.A != 0 || m_Parent == null)
				return m_BackColor;
			return m_Parent.BackColor;
		}

		/// <summary>
		/// Fills the row's background and draws its cells at y.
		/// </summary>
		internal void Draw(Graphics gr, Row r, int y, int rowHeight, int gridWidth)
		{
			Color back = GetBackColor();
			if(back.A != 0)
				gr.FillRectangle(AdvancedList.GetBrush(back), 0, y, gridWidth, rowHeight);
			for(int i = 0; i < m_Cells.Count; i++)
			{
				Cell c = m_Cells[i];
				c.Draw(gr, 0, y, rowHeight, gridWidth, c[r, i]);
			}
		}

		internal void OnChanged(bool layout)
		{
			if(layout)
				s_iLayoutVersion++;
			if(m_Parent != null)
				m_Parent.OnChange(this, layout ? GridEventArgsType.Refresh : GridEventArgsType.Repaint, null);
		}
	}

	/// <summary>
	/// The templates of a list (AdvancedList.Templates), addressed by the index Add returns.
	/// </summary>
	public class TemplateSet : IEnumerable
	{
		internal static readonly RowTemplate Empty = new RowTemplate();

		ArrayList m_alTemplates = new ArrayList();
		AdvancedList m_Parent;

		static TemplateSet()
		{
			Empty.Height = 0;
		}

		internal TemplateSet(AdvancedList parent)
		{
			m_Parent = parent;
		}

		public int Add(RowTemplate rt)
		{
			rt.m_Parent = m_Parent;
			int index = m_alTemplates.Add(rt);
			rt.OnChanged(true);
			return index;
		}

		public RowTemplate this[int index]
		{
			get { return (RowTemplate)m_alTemplates[index]; }
		}

		public int Count
		{
			get { return m_alTemplates.Count; }
		}

		public void Clear()
		{
			m_alTemplates.Clear();
			m_Parent.OnChange(this, GridEventArgsType.Refresh, null);
		}

		public IEnumerator GetEnumerator()
		{
			return m_alTemplates.GetEnumerator();
		}

		internal RowTemplate Get(int index)
		{
			return (index >= 0 && index < m_alTemplates.Count) ? (RowTemplate)m_alTemplates[index] : Empty;
		}
	}

	/// <summary>
	/// The cells of a row template (RowTemplate.CellTemplates), in drawing order.
	/// </summary>
	public class CellCollection : IEnumerable
	{
		ArrayList m_alCells = new ArrayList();
		RowTemplate m_Owner;

		internal CellCollection(RowTemplate owner)
		{
			m_Owner = owner;
		}

		public int Add(Cell c)
		{
			c.m_Owner = m_Owner;
			int index = m_alCells.Add(c);
			m_Owner.OnChanged(true);
			return index;
		}

		public Cell this[int index]
		{
			get { return (Cell)m_alCells[index]; }
		}

		public int Count
		{
			get { return m_alCells.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_alCells.GetEnumerator();
		}
	}
}
