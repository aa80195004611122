// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: the cell base class, where a cell takes its value from, and the plain text,
// separator and link cells.
namespace Resco.Controls
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	/// <summary>
	/// Where a cell takes its value from: a column by name, a column by index, or a constant.
	/// Setting one of them switches SourceType. Until something is set, the cell reads the field
	/// at its own position in the template.
	/// </summary>
	public class CellSource
	{
		CellSourceType m_SourceType = CellSourceType.ColumnIndex;
		int m_iColumnIndex = -1;
		string m_sColumnName;
		object m_oConstantData;

		public CellSource()
		{
		}

		internal CellSource(CellSource cs)
		{
			m_SourceType = cs.m_SourceType;
			m_iColumnIndex = cs.m_iColumnIndex;
			m_sColumnName = cs.m_sColumnName;
			m_oConstantData = cs.m_oConstantData;
		}

		public CellSourceType SourceType
		{
			get { return m_SourceType; }
			set { m_SourceType = value; }
		}

		public int ColumnIndex
		{
			get { return m_iColumnIndex; }
			set
			{
				m_iColumnIndex = value;
				m_SourceType = CellSourceType.ColumnIndex;
			}
		}

		public string ColumnName
		{
			get { return m_sColumnName; }
			set
			{
				m_sColumnName = value;
				m_SourceType = CellSourceType.ColumnName;
			}
		}

		public object ConstantData
		{
			get { return m_oConstantData; }
			set
			{
				m_oConstantData = value;
				m_SourceType = CellSourceType.Constant;
			}
		}

		internal object GetData(Row r, int index)
		{
			switch(m_SourceType)
			{
				case CellSourceType.Constant:
					return m_oConstantData;
				case CellSourceType.ColumnName:
					return r[m_sColumnName];
				default:
					return r[m_iColumnIndex >= 0 ? m_iColumnIndex : index];
			}
		}
	}

	/// <summary>
	/// A cell template: its place in the row (a Width of -1 stretches to the grid's right edge),
	/// colours, border and value source. This base draws only its background and border.
	/// </summary>
	public class Cell
	{
		Rectangle m_Bounds = new Rectangle(0, 0, -1, 16);
		bool m_bAutoHeight;
		Color m_BackColor = Color.Transparent;
		Color m_ForeColor = Color.Transparent;
		BorderType m_Border = BorderType.None;
		CellSource m_CellSource = new CellSource();
		internal RowTemplate m_Owner;

		public Cell()
		{
		}

		public Cell(Cell c)
		{
			m_Bounds = c.m_Bounds;
			Name = c.Name;
			m_bAutoHeight = c.m_bAutoHeight;
			m_BackColor = c.m_BackColor;
			m_ForeColor = c.m_ForeColor;
			m_Border = c.m_Border;
			m_CellSource = new CellSource(c.m_CellSource);
		}

		public virtual Cell Clone()
		{
			return new Cell(this);
		}

		public virtual Rectangle Bounds
		{
			get { return m_Bounds; }
			set
			{
				m_Bounds = value;
				OnChanged();
			}
		}

		public bool AutoHeight
		{
			get { return m_bAutoHeight; }
			set
			{
				m_bAutoHeight = value;
				OnChanged();
			}
		}

		public string Name { get; set; } = "";

		public CellSource CellSource
		{
			get { return m_CellSource; }
		}

		/// <summary>
		/// Cell background; transparent leaves the row's background.
		/// </summary>
		public Color BackColor
		{
			get { return m_BackColor; }
			set
			{
				m_BackColor = value;
				OnRepaint();
			}
		}

		/// <summary>
		/// Text colour; transparent means the template's ForeColor.
		/// </summary>
		public Color ForeColor
		{
			get { return m_ForeColor; }
			set
			{
				m_ForeColor = value;
				OnRepaint();
			}
		}

		public BorderType Border
		{
			get { return m_Border; }
			set
			{
				m_Border = value;
				OnRepaint();
			}
		}

		/// <summary>
		/// The value this cell shows for row r, index being the cell's position in its template.
		/// </summary>
		public object this[Row r, int index]
		{
			get { return m_CellSource.GetData(r, index); }
		}

		public AdvancedList Parent
		{
			get { return m_Owner != null ? m_Owner.Parent : null; }
		}

		protected internal RowTemplate Owner
		{
			get { return m_Owner; }
		}

		/// <summary>
		/// The list's measuring graphics, or null outside a list.
		/// </summary>
		protected internal Graphics Graphics
		{
			get
			{
				AdvancedList list = Parent;
				return list != null ? list.m_grMeasure : null;
			}
		}

		public virtual int GetAutoHeight(Row r, int index)
		{
			return Bounds.Height;
		}

		/// <summary>
		/// Draws the cell of a row whose top left corner is at (xOffset, yOffset).
		/// </summary>
		protected internal virtual void Draw(Graphics gr, int xOffset, int yOffset, int rowHeight, int gridWidth, object data)
		{
			Rectangle rect = GetCellRect(xOffset, yOffset, rowHeight, gridWidth);
			if(rect.Width <= 0 || rect.Height <= 0)
				return;
			if(m_BackColor.A != 0)
				gr.FillRectangle(AdvancedList.GetBrush(m_BackColor), rect);

			Region clip = gr.Clip;
			gr.SetClip(rect, CombineMode.Intersect);
			DrawContent(gr, rect, data);
			gr.Clip = clip;
			clip.Dispose();

			DrawBorder(gr, rect);
		}

		protected virtual void DrawContent(Graphics gr, Rectangle drawbounds, object data)
		{
		}

		void DrawBorder(Graphics gr, Rectangle rect)
		{
			if(m_Border == BorderType.Flat)
				ControlPaint.DrawBorder(gr, rect, GetColor(ColorCategory.BorderFlat), ButtonBorderStyle.Solid);
			else if(m_Border != BorderType.None)
				ControlPaint.DrawBorder3D(gr, rect, m_Border == BorderType.Inset ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedOuter);
		}

		/// <summary>
		/// The colour to use, falling back to the template's colours where the cell's own is
		/// transparent.
		/// </summary>
		protected virtual Color GetColor(ColorCategory c)
		{
			switch(c)
			{
				case ColorCategory.Background:
					if(m_BackColor.A != 0 || m_Owner == null)
						return m_BackColor;
					return m_Owner.GetBackColor();
				case ColorCategory.Foreground:
					if(m_ForeColor.A != 0)
						return m_ForeColor;
					return m_Owner != null ? m_Owner.ForeColor : Color.Black;
				default:
					return c == ColorCategory.BorderFlat ? Color.Black : Color.Gray;
			}
		}

		/// <summary>
		/// The cell's rectangle in a row at (xOffset, yOffset): a Width of -1 stretches to the
		/// grid's right edge, and no cell reaches past it.
		/// </summary>
		protected Rectangle CalculateBounds(int xOffset, int yOffset, int rowHeight, int gridWidth)
		{
			Rectangle rect = Bounds;
			if(rect.Width < 0 || rect.Right > gridWidth)
				rect.Width = gridWidth - rect.X;
			if(rect.Height < 0)
				rect.Height = rowHeight - rect.Y;
			rect.Offset(xOffset, yOffset);
			return rect;
		}

		/// <summary>
		/// CalculateBounds, except that an AutoHeight cell reaches down to the row's bottom border.
		/// </summary>
		internal Rectangle GetCellRect(int xOffset, int yOffset, int rowHeight, int gridWidth)
		{
			Rectangle rect = CalculateBounds(xOffset, yOffset, rowHeight, gridWidth);
			if(m_bAutoHeight)
				rect.Height = Math.Max(rect.Height, rowHeight - Bounds.Y - (m_Owner != null ? m_Owner.HeightBottomBorder : 0));
			return rect;
		}

		/// <summary>
		/// Reports a change that may alter row heights.
		/// </summary>
		protected void OnChanged()
		{
			RowTemplate.s_iLayoutVersion++;
			Notify(GridEventArgsType.Refresh);
		}

		void OnRepaint()
		{
			Notify(GridEventArgsType.Repaint);
		}

		void Notify(GridEventArgsType e)
		{
			AdvancedList list = Parent;
			if(list != null)
				list.OnChange(this, e, null);
		}
	}

	/// <summary>
	/// A cell that shows its value as text, formatted with FormatString, aligned and wrapped in
	/// its bounds.
	/// </summary>
	public class TextCell : Cell
	{
		Alignment m_Alignment = Alignment.TopLeft;
		Font m_Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
		string m_sFormat;

		public TextCell()
		{
		}

		public TextCell(TextCell c)
			: base(c)
		{
			m_Alignment = c.m_Alignment;
			m_Font = c.m_Font;
			m_sFormat = c.m_sFormat;
		}

		public override Cell Clone()
		{
			return new TextCell(this);
		}

		public Alignment Alignment
		{
			get { return m_Alignment; }
			set
			{
				m_Alignment = value;
				OnChanged();
			}
		}

		public Font TextFont
		{
			get { return m_Font; }
			set
			{
				m_Font = value;
				OnChanged();
			}
		}

		public string FormatString
		{
			get { return m_sFormat != null ? m_sFormat : "{0}"; }
			set
			{
				m_sFormat = value;
				OnChanged();
			}
		}

		public override int GetAutoHeight(Row r, int index)
		{
			if(!AutoHeight)
				return Bounds.Height;
			Graphics gr = Graphics;
			string text = GetText(this[r, index]);
			if(gr == null || text.Length == 0)
				return 0;
			int width = CalculateBounds(0, 0, 0, Parent.GridWidth).Width - 2;
			if(width <= 0)
				return 0;
			return (int)Math.Ceiling(gr.MeasureString(text, m_Font, width).Height) + 2;
		}

		protected override void DrawContent(Graphics gr, Rectangle drawbounds, object data)
		{
			string text = GetText(data);
			if(text.Length == 0)
				return;
			using(StringFormat sf = new StringFormat())
			{
				int a = (int)m_Alignment;
				sf.Alignment = (a & 2) != 0 ? StringAlignment.Near : (a & 1) != 0 ? StringAlignment.Far : StringAlignment.Center;
				sf.LineAlignment = (a & 8) != 0 ? StringAlignment.Near : (a & 4) != 0 ? StringAlignment.Far : StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				Rectangle rect = drawbounds;
				rect.Inflate(-1, 0);
				gr.DrawString(text, m_Font, AdvancedList.GetBrush(GetColor(ColorCategory.Foreground)), rect, sf);
			}
		}

		string GetText(object data)
		{
			if(data == null || data is DBNull)
				return "";
			if(m_sFormat == null)
				return data.ToString();
			return String.Format(m_sFormat, data);
		}
	}

	/// <summary>
	/// A line along the long side of the bounds (SeparatorType.Empty draws nothing).
	/// </summary>
	public class SeparatorCell : Cell
	{
		SeparatorType m_SeparatorType = SeparatorType.Horizontal;

		public SeparatorCell()
		{
		}

		public SeparatorCell(SeparatorCell c)
			: base(c)
		{
			m_SeparatorType = c.m_SeparatorType;
		}

		public override Cell Clone()
		{
			return new SeparatorCell(this);
		}

		public SeparatorType SeparatorType
		{
			get { return m_SeparatorType; }
			set
			{
				m_SeparatorType = value;
				OnChanged();
			}
		}

		protected internal override void Draw(Graphics gr, int xOffset, int yOffset, int rowHeight, int gridWidth, object data)
		{
			if(m_SeparatorType == SeparatorType.Empty)
				return;
			Rectangle rect = CalculateBounds(xOffset, yOffset, rowHeight, gridWidth);
			using(Pen pen = new Pen(GetColor(ColorCategory.BorderShadow)))
			{
				if(rect.Width >= rect.Height)
					gr.DrawLine(pen, rect.Left, rect.Top, rect.Right - 1, rect.Top);
				else
					gr.DrawLine(pen, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
			}
		}
	}

	/// <summary>
	/// A cell whose value is a link target. Only LinkEventArgs uses it here.
	/// </summary>
	public class LinkCell : Cell
	{
		public string GetLink(object data)
		{
			return (data == null || data is DBNull) ? null : data.ToString();
		}
	}
}
