// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository (DordenexAdvancedList and the Dordenex cells, DayNotez's note and colour lists, the
// updater list). The list control: it draws its rows through their row templates into a back
// buffer (DordenexAdvancedList.OnPaint shows it), scrolls with a vertical scroll bar, turns taps
// into rows and cells, keeps the selected and top rows and loads rows from its connector.
namespace Resco.Controls
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;

	public class AdvancedList : Control
	{
		/// <summary>
		/// RowIndex values of GetCellAtPoint that name no data row.
		/// </summary>
		public enum HitTestRow
		{
			NoRow = -1,
			ColumnHeader = -2,
		}

		#region Statics

		internal static int ScrollSmallChange = 17;
		internal static int ScrollBottomOffset = 32;
		internal static int TooltipWidth = 8;
		/// <summary>
		/// Corners of the "text truncated" triangle, relative to a cell's bottom right corner.
		/// </summary>
		internal static Point point1, point2, point3;
		internal static Color TransparentColor = Color.Transparent;
		static Hashtable s_htBrushes = new Hashtable();
		static Pen s_GridPen = new Pen(Color.Silver);

		internal static Brush GetBrush(Color c)
		{
			int key = c.ToArgb();
			Brush brush = (Brush)s_htBrushes[key];
			if(brush == null)
			{
				brush = new SolidBrush(c);
				s_htBrushes[key] = brush;
			}
			return brush;
		}

		#endregion

		#region Events

		public event CellEventHandler CellClick;
		public event CellEventHandler FooterClick;
		public event RowEventHandler RowSelect;
		public event ValidateDataEventHandler ValidateData;
		public event EventHandler Scroll;

		#endregion

		#region State used by DordenexAdvancedList

		internal ScrollBarEx m_vScroll;
		/// <summary>
		/// The top row and its y position in the view (0 or less).
		/// </summary>
		protected int m_iActualRow;
		protected int m_iActualRowOffset;
		protected RowCollection m_rcRows;
		protected TemplateSet m_tsCurrent;
		protected int m_iVScrollPrevValue;
		protected IDataConnector m_connector;
		protected bool m_bIsInit;
		protected int m_iNoRedraw;
		protected Mapping m_mapLast;
		protected int m_iInsertIndex;
		protected bool m_bIsChange = true;
		protected Image m_BackBuffer_Image;
		internal Graphics m_grMeasure;

		#endregion

		DbConnector m_DbConnector;
		Row m_SelectedRow;
		HeaderRow m_FooterRow;
		bool m_bShowFooter;
		bool m_bBorder = true;
		bool m_bScrollbarVisible;
		bool m_bLayoutDirty = true;
		bool m_bInLayout;
		bool m_bUpdatingScroll;
		int m_iScrollbarWidth;
		ArrayList m_alTooltips = new ArrayList();
		ToolTip m_ToolTip = new ToolTip();
		Bitmap m_MeasureBitmap = new Bitmap(1, 1);

		public AdvancedList()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.Selectable, true);
			BackColor = Color.White;
			m_rcRows = new RowCollection(this);
			m_tsCurrent = new TemplateSet(this);
			m_DbConnector = new DbConnector();
			m_connector = m_DbConnector;
			m_iScrollbarWidth = SystemInformation.VerticalScrollBarWidth;
			m_BackBuffer_Image = new Bitmap(1, 1);
			m_grMeasure = Graphics.FromImage(m_MeasureBitmap);
			m_vScroll = new ScrollBarEx(this);
			m_vScroll.Visible = false;
			m_vScroll.ValueChanged += new EventHandler(OnScrollBarValueChanged);
			Controls.Add(m_vScroll);
		}

		#region Properties

		public RowCollection DataRows
		{
			get { return m_rcRows; }
		}

		public TemplateSet Templates
		{
			get { return m_tsCurrent; }
		}

		/// <summary>
		/// Template of rows loaded from the connector or the data source.
		/// </summary>
		public int TemplateIndex { get; set; }

		public int SelectedTemplateIndex { get; set; }

		/// <summary>
		/// The one selected row, or null. Programmatic selection works in every SelectionMode.
		/// </summary>
		public Row SelectedRow
		{
			get { return m_SelectedRow; }
			set
			{
				if(value == m_SelectedRow)
					return;
				if(m_SelectedRow != null)
					m_SelectedRow.m_bSelected = false;
				m_SelectedRow = value;
				if(value != null)
					value.m_bSelected = true;
				OnChange(this, GridEventArgsType.RowChange, null);
			}
		}

		/// <summary>
		/// Index of the selected row in DataRows, -1 for none.
		/// </summary>
		public virtual int ActiveRowIndex
		{
			get { return m_SelectedRow != null ? m_rcRows.IndexOf(m_SelectedRow) : -1; }
			set { SelectedRow = (value >= 0 && value < m_rcRows.Count) ? m_rcRows[value] : null; }
		}

		/// <summary>
		/// No header row is shown.
		/// </summary>
		public int HeaderHeight
		{
			get { return 0; }
		}

		public int FooterHeight
		{
			get { return (m_bShowFooter && m_FooterRow != null) ? m_FooterRow.GetHeight(m_tsCurrent) : 0; }
		}

		public bool ScrollbarVisible
		{
			get { return m_bScrollbarVisible; }
		}

		public int ScrollbarWidth
		{
			get { return m_iScrollbarWidth; }
			set
			{
				m_iScrollbarWidth = value;
				RowTemplate.s_iLayoutVersion++;
				OnChange(this, GridEventArgsType.Resize, null);
			}
		}

		public bool DelayLoad { get; set; }

		public IDataConnector DataConnector
		{
			get { return m_connector; }
		}

		public DbConnector DbConnector
		{
			get { return m_DbConnector; }
		}

		/// <summary>
		/// Setting a DataView replaces the rows with its rows (fields mapped by column name), each
		/// passed through ValidateData.
		/// </summary>
		public object DataSource
		{
			set
			{
				bool bInit = m_bIsInit;
				BeginInit();
				m_rcRows.Clear();
				DataView dv = value as DataView;
				if(dv != null)
				{
					string[] names = new string[dv.Table.Columns.Count];
					for(int i = 0; i < names.Length; i++)
						names[i] = dv.Table.Columns[i].ColumnName;
					Mapping map = new Mapping(names);
					int index = -1;
					foreach(DataRowView drv in dv)
						index = InsertRow(new Row(TemplateIndex, SelectedTemplateIndex, drv.Row.ItemArray, map), index);
				}
				if(!bInit)
					EndInit();
			}
		}

		public int TopRowIndex
		{
			get { return m_iActualRow; }
		}

		public int TopRowOffset
		{
			get { return m_iActualRowOffset; }
		}

		public HeaderRow FooterRow
		{
			get { return m_FooterRow; }
			set
			{
				m_FooterRow = value;
				OnChange(this, GridEventArgsType.Resize, null);
			}
		}

		public bool ShowFooter
		{
			get { return m_bShowFooter; }
			set
			{
				m_bShowFooter = value;
				OnChange(this, GridEventArgsType.Resize, null);
			}
		}

		/// <summary>
		/// How taps select: NoSelect turns every tap on a cell into CellClick; otherwise a tap on
		/// an unselected row selects it (RowSelect) and a tap on the selected row is a CellClick.
		/// </summary>
		public SelectionMode SelectionMode { get; set; } = SelectionMode.SelectOnly;

		public bool Border
		{
			get { return m_bBorder; }
			set
			{
				m_bBorder = value;
				OnChange(this, GridEventArgsType.Repaint, null);
			}
		}

		public bool GridLines
		{
			get { return m_rcRows.m_bDrawGrid; }
			set
			{
				m_rcRows.m_bDrawGrid = value;
				OnChange(this, GridEventArgsType.Resize, null);
			}
		}

		internal int GridWidth
		{
			get { return Width - (m_bScrollbarVisible ? m_iScrollbarWidth : 0); }
		}

		int ViewHeight
		{
			get { return Height - HeaderHeight - FooterHeight; }
		}

		#endregion

		#region Loading

		public Mapping LoadData()
		{
			return LoadData(-1);
		}

		/// <summary>
		/// Reads the connector's records into rows inserted from iInsertIndex on (-1 appends).
		/// </summary>
		public virtual Mapping LoadData(int iInsertIndex)
		{
			if(m_connector == null || !m_connector.Open())
				return null;
			m_mapLast = m_connector.Mapping;
			BeginInit();
			m_iInsertIndex = iInsertIndex;
			try
			{
				if(LoadDataChunk(false))
					CloseConnector();
			}
			finally
			{
				EndInit();
			}
			return m_mapLast;
		}

		/// <summary>
		/// Reads records until the connector runs out; true when it did.
		/// </summary>
		protected virtual bool LoadDataChunk(bool bDelay)
		{
			while(m_connector.MoveNext())
				m_iInsertIndex = InsertRow(new Row(TemplateIndex, SelectedTemplateIndex, m_connector.Current, m_mapLast), m_iInsertIndex);
			return true;
		}

		/// <summary>
		/// Loads the rest of a delay-loaded query.
		/// </summary>
		public virtual void DoDelayLoad()
		{
			if(m_connector == null || !m_connector.IsOpen)
				return;
			BeginInit();
			try
			{
				if(LoadDataChunk(true))
					CloseConnector();
			}
			finally
			{
				EndInit();
			}
		}

		public virtual void CloseConnector()
		{
			if(m_connector != null)
				m_connector.Close();
		}

		public void Reload()
		{
			m_rcRows.Clear();
			LoadData();
		}

		/// <summary>
		/// Passes the row through ValidateData and inserts it where the handler left InsertIndex
		/// (negative or past the end appends), unless it set Skip. Returns the next insert index.
		/// </summary>
		protected int InsertRow(Row r, int index)
		{
			ValidateDataArgs e = new ValidateDataArgs(r, index);
			if(ValidateData != null)
				ValidateData(this, e);
			if(e.Skip)
				return e.InsertIndex;
			if(e.InsertIndex < 0 || e.InsertIndex >= m_rcRows.Count)
			{
				m_rcRows.Add(r);
				return -1;
			}
			m_rcRows.Insert(e.InsertIndex, r);
			return e.InsertIndex + 1;
		}

		#endregion

		#region Init and redraw

		/// <summary>
		/// Stops painting until EndInit. Not counted: one EndInit ends any number of BeginInit.
		/// </summary>
		public void BeginInit()
		{
			m_bIsInit = true;
		}

		public void EndInit()
		{
			m_bIsInit = false;
			UpdateLayout();
			m_bIsChange = true;
			if(m_iNoRedraw <= 0)
				Invalidate();
		}

		public void SuspendRedraw()
		{
			m_iNoRedraw++;
		}

		public void ResumeRedraw()
		{
			if(m_iNoRedraw > 0)
				m_iNoRedraw--;
			if(m_iNoRedraw == 0 && !m_bIsInit)
			{
				m_bIsChange = true;
				Invalidate();
			}
		}

		/// <summary>
		/// Notes a change: the layout (row heights, scroll range) is recomputed when next needed,
		/// the view scrolls for VScroll (oParam = pixels, positive moves the rows down), and the list
		/// is repainted unless painting is held off.
		/// </summary>
		protected internal void OnChange(object sender, GridEventArgsType e, object oParam)
		{
			if(e == GridEventArgsType.VScroll)
			{
				ScrollBy((int)oParam);
				m_iVScrollPrevValue = m_vScroll.Value;
			}
			else if(e != GridEventArgsType.Repaint)
				m_bLayoutDirty = true;
			m_bIsChange = true;
			if(!m_bIsInit && m_iNoRedraw <= 0)
				Invalidate();
		}

		protected void OnScroll()
		{
			if(Scroll != null)
				Scroll(this, EventArgs.Empty);
		}

		internal virtual void OnRowAdded(Row row, int index)
		{
			if(index < m_iActualRow)
				m_iActualRow++;
			OnChange(index, GridEventArgsType.Resize, null);
		}

		internal void OnRowRemoved(Row row, int index)
		{
			if(row == m_SelectedRow)
			{
				m_SelectedRow = null;
				row.m_bSelected = false;
			}
			if(index < m_iActualRow || (m_iActualRow > 0 && m_iActualRow >= m_rcRows.Count))
				m_iActualRow--;
			OnChange(index, GridEventArgsType.Resize, null);
		}

		internal void OnRowsCleared()
		{
			if(m_SelectedRow != null)
				m_SelectedRow.m_bSelected = false;
			m_SelectedRow = null;
			m_iActualRow = 0;
			m_iActualRowOffset = 0;
			OnChange(this, GridEventArgsType.Resize, null);
		}

		/// <summary>
		/// Draws the visible rows, grid lines, footer and border into m_BackBuffer_Image. Returns
		/// false when the rows end above the bottom of the view.
		/// </summary>
		protected bool RedrawBackBuffer()
		{
			CheckLayout();
			int width = Math.Max(1, Width), height = Math.Max(1, Height);
			if(m_BackBuffer_Image.Width != width || m_BackBuffer_Image.Height != height)
			{
				m_BackBuffer_Image.Dispose();
				m_BackBuffer_Image = new Bitmap(width, height);
			}
			point1 = new Point(-TooltipWidth, 0);
			point2 = new Point(0, -TooltipWidth);
			point3 = new Point(0, 0);
			m_alTooltips.Clear();

			int gridWidth = GridWidth;
			int viewBottom = Height - FooterHeight;
			int y = HeaderHeight + m_iActualRowOffset;
			int i = m_iActualRow;
			using(Graphics gr = Graphics.FromImage(m_BackBuffer_Image))
			{
				gr.Clear(BackColor);
				gr.SetClip(new Rectangle(0, HeaderHeight, gridWidth, Math.Max(0, viewBottom - HeaderHeight)));
				for(; i < m_rcRows.Count && y < viewBottom; i++)
				{
					Row r = m_rcRows[i];
					int rowHeight = r.GetHeight(m_tsCurrent);
					if(rowHeight <= 0)
						continue;
					r.GetTemplate(m_tsCurrent).Draw(gr, r, y, rowHeight, gridWidth);
					y += rowHeight;
					if(m_rcRows.m_bDrawGrid)
					{
						gr.DrawLine(s_GridPen, 0, y, gridWidth - 1, y);
						y++;
					}
				}
				m_rcRows.LastDrawnRow = i - 1;
				gr.ResetClip();

				int footerHeight = FooterHeight;
				if(footerHeight > 0)
					m_FooterRow.GetTemplate(m_tsCurrent).Draw(gr, m_FooterRow, viewBottom, footerHeight, Width);
				if(m_bBorder)
					gr.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
			}
			m_bIsChange = false;
			return y >= viewBottom;
		}

		/// <summary>
		/// Registers a tap area that shows the full text of a truncated cell.
		/// </summary>
		internal void AddTooltipArea(Rectangle bounds, string text)
		{
			m_alTooltips.Add(new DictionaryEntry(bounds, text));
		}

		#endregion

		#region Layout and scrolling

		internal void CheckLayout()
		{
			if(m_bLayoutDirty && !m_bInLayout)
				UpdateLayout();
		}

		/// <summary>
		/// Sets the scroll bar from the row heights and the top row, showing it only when the rows
		/// are taller than the view.
		/// </summary>
		void UpdateLayout()
		{
			m_bInLayout = true;
			try
			{
				m_bLayoutDirty = false;
				int view = ViewHeight;
				int total = RowStart(m_rcRows.Count);
				bool visible = view > 0 && total > view;
				if(visible != m_bScrollbarVisible)
				{
					// the grid width changes, and with it the height of wrapped text
					m_bScrollbarVisible = visible;
					RowTemplate.s_iLayoutVersion++;
					total = RowStart(m_rcRows.Count);
				}
				if(m_iActualRow >= m_rcRows.Count)
				{
					// a top row past the end (rows appended to an empty bottom-up list) starts over
					m_iActualRow = 0;
					m_iActualRowOffset = 0;
				}
				int limit = visible ? Math.Max(0, total + ScrollBottomOffset - view) : 0;
				int value = RowStart(m_iActualRow) - m_iActualRowOffset;
				if(value < 0 || value > limit)
				{
					value = Math.Max(0, Math.Min(value, limit));
					SetTopFromValue(value);
				}

				m_bUpdatingScroll = true;
				try
				{
					m_vScroll.Bounds = new Rectangle(Width - m_iScrollbarWidth, HeaderHeight, m_iScrollbarWidth, Math.Max(0, view));
					m_vScroll.SetRange(visible ? total + ScrollBottomOffset : 0, Math.Max(1, view), value);
					m_vScroll.Visible = visible;
				}
				finally
				{
					m_bUpdatingScroll = false;
				}
				m_iVScrollPrevValue = value;
			}
			finally
			{
				m_bInLayout = false;
			}
		}

		/// <summary>
		/// Content y of row ix: the room taken by the rows above it.
		/// </summary>
		int RowStart(int ix)
		{
			int y = 0;
			for(int i = 0; i < ix; i++)
				y += m_rcRows.GetHeight(i, m_tsCurrent);
			return y;
		}

		void SetTopFromValue(int value)
		{
			int y = 0;
			for(int i = 0; i < m_rcRows.Count; i++)
			{
				int h = m_rcRows.GetHeight(i, m_tsCurrent);
				if(y + h > value || i == m_rcRows.Count - 1)
				{
					m_iActualRow = i;
					m_iActualRowOffset = y - value;
					return;
				}
				y += h;
			}
			m_iActualRow = 0;
			m_iActualRowOffset = 0;
		}

		/// <summary>
		/// Moves the rows down by delta pixels (up when negative), keeping m_iActualRow the first
		/// row that reaches into the view.
		/// </summary>
		void ScrollBy(int delta)
		{
			m_iActualRowOffset += delta;
			while(m_iActualRowOffset > 0 && m_iActualRow > 0)
			{
				m_iActualRow--;
				m_iActualRowOffset -= m_rcRows.GetHeight(m_iActualRow, m_tsCurrent);
			}
			if(m_iActualRow <= 0 && m_iActualRowOffset > 0)
				m_iActualRowOffset = 0;
			while(m_iActualRow < m_rcRows.Count - 1 && m_iActualRowOffset + m_rcRows.GetHeight(m_iActualRow, m_tsCurrent) <= 0)
			{
				m_iActualRowOffset += m_rcRows.GetHeight(m_iActualRow, m_tsCurrent);
				m_iActualRow++;
			}
		}

		/// <summary>
		/// View y of row ix, counted from the top row.
		/// </summary>
		int GetRowY(int ix)
		{
			int y = m_iActualRowOffset;
			for(int i = m_iActualRow; i < ix; i++)
				y += m_rcRows.GetHeight(i, m_tsCurrent);
			for(int i = ix; i < m_iActualRow; i++)
				y -= m_rcRows.GetHeight(i, m_tsCurrent);
			return y;
		}

		protected bool IsVisible(int ix)
		{
			if(ix < m_iActualRow || ix >= m_rcRows.Count)
				return false;
			return HeaderHeight + GetRowY(ix) < Height - FooterHeight;
		}

		/// <summary>
		/// Scrolls so that row ix starts offset pixels below the top of the view.
		/// </summary>
		public virtual int SetScrollPos(int ix, int offset)
		{
			m_iActualRow = Math.Max(0, Math.Min(ix, m_rcRows.Count - 1));
			m_iActualRowOffset = offset;
			ScrollBy(0);
			UpdateLayout();
			OnChange(this, GridEventArgsType.Empty, null);
			return HeaderHeight + GetRowY(ix);
		}

		public int EnsureVisible(int ix)
		{
			return EnsureVisible(ix, false);
		}

		public int EnsureVisible(Row r)
		{
			int ix = m_rcRows.IndexOf(r);
			return ix >= 0 ? EnsureVisible(ix) : 0;
		}

		/// <summary>
		/// Scrolls row ix into view: to the top when bTop, or when it lies above the view or is
		/// taller than it; to the bottom when it lies below. A row in full view stays put.
		/// </summary>
		public virtual int EnsureVisible(int ix, bool bTop)
		{
			if(ix < 0 || ix >= m_rcRows.Count)
				return 0;
			CheckLayout();
			int view = ViewHeight;
			int h = m_rcRows.GetHeight(ix, m_tsCurrent);
			int y = GetRowY(ix);
			if(!bTop && y >= 0 && y + h <= view)
				return HeaderHeight + y;
			return SetScrollPos(ix, (bTop || y < 0 || h >= view) ? 0 : view - h);
		}

		protected virtual void m_vScroll_ValueChanged(object sender, EventArgs e)
		{
			OnChange(this, GridEventArgsType.VScroll, m_iVScrollPrevValue - m_vScroll.Value);
			OnScroll();
		}

		void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			if(!m_bUpdatingScroll)
				m_vScroll_ValueChanged(sender, e);
		}

		#endregion

		#region Hit testing and input

		/// <summary>
		/// The data row and cell at pt (client coordinates). RowIndex is HitTestRow.NoRow when no
		/// data row is there; Cell is null and CellIndex -1 when no cell is.
		/// </summary>
		public CellEventArgs GetCellAtPoint(Point pt)
		{
			int bottom = Height - FooterHeight;
			if(pt.X >= 0 && pt.X < GridWidth && pt.Y >= HeaderHeight && pt.Y < bottom)
			{
				int y = HeaderHeight + m_iActualRowOffset;
				for(int i = m_iActualRow; i < m_rcRows.Count && y < bottom; i++)
				{
					int h = m_rcRows.GetHeight(i, m_tsCurrent);
					if(pt.Y < y + h)
					{
						Row r = m_rcRows[i];
						RowTemplate rt = r.GetTemplate(m_tsCurrent);
						int ci = rt.GetCellClick(pt.X, pt.Y - y, r);
						return new CellEventArgs(r, ci >= 0 ? rt.CellTemplates[ci] : null, i, ci, y);
					}
					y += h;
				}
			}
			return new CellEventArgs(null, null, (int)HitTestRow.NoRow, -1, 0);
		}

		void OnTap(Point pt)
		{
			foreach(DictionaryEntry de in m_alTooltips)
			{
				if(((Rectangle)de.Key).Contains(pt))
				{
					m_ToolTip.Show((string)de.Value, this, 0, pt.Y + 16, 5000);
					return;
				}
			}

			int footerTop = Height - FooterHeight;
			if(pt.Y >= footerTop)
			{
				if(FooterHeight > 0 && FooterClick != null)
				{
					RowTemplate ft = m_FooterRow.GetTemplate(m_tsCurrent);
					int ci = ft.GetCellClick(pt.X, pt.Y - footerTop, m_FooterRow);
					FooterClick(this, new CellEventArgs(m_FooterRow, ci >= 0 ? ft.CellTemplates[ci] : null, (int)HitTestRow.NoRow, ci, footerTop));
				}
				return;
			}

			CellEventArgs e = GetCellAtPoint(pt);
			if(e.RowIndex < 0)
				return;
			if(SelectionMode != SelectionMode.NoSelect && e.DataRow != m_SelectedRow)
			{
				SelectedRow = e.DataRow;
				if(RowSelect != null)
					RowSelect(this, new RowEventArgs(e.DataRow, e.RowIndex));
			}
			else if(e.Cell != null && CellClick != null)
				CellClick(this, e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(CanFocus)
				Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
				OnTap(new Point(e.X, e.Y));
			base.OnMouseUp(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if(m_bScrollbarVisible)
				m_vScroll.Value = m_vScroll.Value - e.Delta / 40 * ScrollSmallChange;
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// The list's keys are its own: WinForms does not spend them on moving the focus (arrows)
		/// or on the form's default button (Enter).
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch(keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
				case Keys.Enter:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		// Key events of the list that nobody handles on the list itself go on to its form, as
		// the device's list hands them: DayNotez's main form acts on the list's keys in its own
		// KeyDown and KeyUp. A list with handlers of its own (the updater's, the options' colour
		// lists) keeps its keys. A key released here that was pressed elsewhere (Enter in an
		// entry box that closes on it) is not the list's and goes nowhere.
		KeyEventHandler m_KeyDown, m_KeyUp;
		ArrayList m_alKeysPressed = new ArrayList();

		public new event KeyEventHandler KeyDown
		{
			add { m_KeyDown += value; base.KeyDown += value; }
			remove { m_KeyDown -= value; base.KeyDown -= value; }
		}

		public new event KeyEventHandler KeyUp
		{
			add { m_KeyUp += value; base.KeyUp += value; }
			remove { m_KeyUp -= value; base.KeyUp -= value; }
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(!m_alKeysPressed.Contains(e.KeyCode))
				m_alKeysPressed.Add(e.KeyCode);
			base.OnKeyDown(e);
			if(m_KeyDown == null && !e.Handled)
				HandOnToForm("OnKeyDown", e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			bool bPressedHere = m_alKeysPressed.Contains(e.KeyCode);
			m_alKeysPressed.Remove(e.KeyCode);
			base.OnKeyUp(e);
			if(m_KeyUp == null && !e.Handled && bPressedHere)
				HandOnToForm("OnKeyUp", e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			m_alKeysPressed.Clear();
			base.OnLostFocus(e);
		}

		void HandOnToForm(string method, KeyEventArgs e)
		{
			Form form = FindForm();
			if(form == null || !form.Enabled)
				return;
			// Form.OnKeyDown/OnKeyUp raise the form's KeyDown/KeyUp as for a key of its own.
			System.Reflection.MethodInfo mi = typeof(Control).GetMethod(method,
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
				null, new Type[] { typeof(KeyEventArgs) }, null);
			mi.Invoke(form, new object[] { e });
		}

		#endregion

		#region Control overrides

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if(m_rcRows == null)
				return;
			RowTemplate.s_iLayoutVersion++;
			OnChange(this, GridEventArgsType.Resize, null);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				m_DbConnector.Close();
				m_ToolTip.Dispose();
				m_grMeasure.Dispose();
				m_MeasureBitmap.Dispose();
				m_BackBuffer_Image.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// The vertical scroll bar: Value is kept in range, and Maximum is brought up to date
		/// before it is read.
		/// </summary>
		internal sealed class ScrollBarEx : VScrollBar
		{
			AdvancedList m_List;

			internal ScrollBarEx(AdvancedList list)
			{
				m_List = list;
			}

			public new int Maximum
			{
				get
				{
					m_List.CheckLayout();
					return base.Maximum;
				}
			}

			public new int Value
			{
				get { return base.Value; }
				set { base.Value = Math.Max(0, Math.Min(value, base.Maximum - LargeChange + 1)); }
			}

			internal void SetRange(int maximum, int largeChange, int value)
			{
				base.Value = 0;
				base.Maximum = maximum;
				LargeChange = largeChange;
				SmallChange = ScrollSmallChange;
				base.Value = Math.Max(0, Math.Min(value, maximum));
			}
		}
	}
}
