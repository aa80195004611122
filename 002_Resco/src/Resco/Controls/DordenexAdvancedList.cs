/*
 * Adds incremental loading of rows from the list's connector, scroll positioning, paging and
 * scaling to the list control. LoadData opens the connector and reads up to two chunks. Each chunk
 * inserts rows until their height exceeds the control and more than 25 rows were read, then raises
 * LoadingDataChunk. Later chunks come from DoDelayLoad: when the scrollbar nears the end (the top
 * for bottom-up lists), when painting finds no visible scrollbar, or when ActiveRowIndex asks for
 * a row not yet loaded. OnRowAdded feeds the per-chunk height total that LoadDataChunk checks.
 */
namespace Resco.Controls
{
	using System;
    using System.Drawing;
    using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// adds some Dordenex Specific Methods and allows user to configure size at startup
	/// </summary>
	public class DordenexAdvancedList : AdvancedList
	{
		public event EventHandler DelayLoading;
		public event EventHandler DelayLoaded;
        public event EventHandler PreLoadingDataChunk;
		public event System.ComponentModel.CancelEventHandler LoadingDataChunk;
        public event EventHandler LoadedDataChunk;

		/// <summary>
		/// Last size read or written through Size; the setter calls base.Size only when the value
		/// differs from it.
		/// </summary>
		Size m_CachedSize;
		
		public new Size Size
		{
			get 
			{ 
				m_CachedSize = base.Size;
				return m_CachedSize; 
			}
			set
			{
				if(value != m_CachedSize)
					base.Size = m_CachedSize = value;
			}
		}

		public void Scale(float ratio, Font font)
		{
			// Only DordenexRowTemplate templates are scaled; other templates are skipped.
			foreach(RowTemplate row in this.Templates)
			{
				DordenexRowTemplate temp = row as DordenexRowTemplate;
				if(temp == null)
					continue;
				temp.Scale(ratio, font);
			}
		}

		static bool m_bIsHiRes = false;
		
		/// <summary>
		/// Sets shared scroll and tooltip metrics for all lists; for example, ratio 2.0 gives
		/// ScrollSmallChange 33, ScrollBottomOffset 64, TooltipWidth 16 and IsHiRes true.
		/// </summary>
		public static void ScaleForScreenRes(double ratio)
		{
			AdvancedList.ScrollSmallChange = (int)(ratio*0x10 + 1.5);
			AdvancedList.ScrollBottomOffset = (int)(ratio*0x20 + 0.5);
			AdvancedList.TooltipWidth       = (int)(ratio*0x8 + 0.5);
			m_bIsHiRes = ratio > 1.75 ? true : false; // wvga x-scale ratio == 2.0
		}
		public static bool IsHiRes { get { return m_bIsHiRes; } }

		public override int SetScrollPos(int ix, int offset) 
		{
			// Without a vertical scrollbar the view stays at row 0 and the result is the height of
			// the rows above ix; row heights 20 and 30 with ix 2 give 50.
			if (m_vScroll == null)
			{
				offset = 0;
				m_iActualRow = 0;
                m_iActualRowOffset = 0;
				for (int k = 0; k < ix; k++)
				{
					offset += m_rcRows.GetHeight(k,this.m_tsCurrent);
				}
				return offset;
			}
			int  ret = this.HeaderHeight;
			// Walks back from ix, using up the requested offset on earlier rows; a non-positive
			// final offset means that row starts above the top. With ix 5, offset 25 and rows 4
			// and 3 of height 20, this ends at ix 3, offset -15.
			while (ix > 0 && offset > 0)
			{
				ix --;
				offset -= m_rcRows.GetHeight(ix, m_tsCurrent);
			}
			// Row 0 has nothing above it, so leftover offset is dropped.
			if (ix == 0 && offset > 0) 
				offset =0;
            m_iActualRow = ix;
            m_iActualRowOffset = offset;
            
            int iLast = 0;
            // Largest scrollbar value that still fills the area between header and footer, never
            // below 0.
            int iLimit = m_vScroll.Maximum - (Height - HeaderHeight - FooterHeight);
            if( iLimit < 0 )
                iLimit = 0;
			
			int i;
			// Sums the heights above the first visible row. If the sum passes iLimit, the first
			// row moves back to the row crossing the limit, ret grows by the rows pulled into
			// view, and the scrollbar is clamped.
			for (i = 0; i < m_iActualRow; i++ )
			{
                int height = m_rcRows.GetHeight(i, this.m_tsCurrent);
				int iNext = iLast + height;
                if (iNext > iLimit)
                {
                    m_iActualRow = i;
                    for (int j = m_iActualRow; j < ix ; j++)
                        ret += m_rcRows.GetHeight(j, this.m_tsCurrent);

                    // Equals the height above this row minus iLimit, so between -height and 0;
                    // with 90 above, height 20 and iLimit 100, the row starts 10 pixels above the
                    // top.
                    m_iActualRowOffset = iLimit > 0 ? iNext - iLimit - height : 0;
                    iLast = iLimit;
                    ret += m_iActualRowOffset;
                    break;
                }

                iLast = iNext;
			}
			// If no clamp happened, subtracting the non-positive offset gives the scrollbar value,
			// capped at iLimit: 60 with offset -15 gives 75.
			if (i == ix)
            {
                if (iLast - offset > iLimit)
                {
                    m_iActualRowOffset = iLast - iLimit;
                    iLast = iLimit;
                }
                else
                    iLast -= offset;
            }

            // Setting the previous value first makes the ValueChanged handler report a zero scroll
            // delta for this jump.
            m_iVScrollPrevValue = iLast;
            m_vScroll.Value = iLast;

			OnChange(this, GridEventArgsType.Empty, null);
			
			return ret;		
		}

		/// <summary>
		/// Nothing happens while the scrollbar is hidden or absent.
		/// </summary>
		public void PageUp()
		{
			if(ScrollbarVisible && m_vScroll != null)
				m_vScroll.Value = m_vScroll.Value - m_vScroll.LargeChange;
		}
		
		public void PageDown()
		{
			if(ScrollbarVisible && m_vScroll != null)
				m_vScroll.Value = m_vScroll.Value + m_vScroll.LargeChange;
		}
		
		
		/// <summary>
		/// Screen position of the last mouse press on any instance, shared across all lists.
		/// </summary>
		public static Point s_CMMousePosition = new Point();
		protected override void OnMouseDown(MouseEventArgs e)
		{
			s_CMMousePosition = base.PointToScreen(new Point(e.X, e.Y));
			base.PointToClient(s_CMMousePosition);
			base.OnMouseDown(e);
		}

		public override void CloseConnector()
		{
			// Clears the flag that LoadDataChunk sets.
			m_bLoadingData = false;
			
			base.CloseConnector();
		}

		public static Point CMMousePosition
		{
			get {return s_CMMousePosition;}
		}

		public override void DoDelayLoad()
		{
			DoDelayLoad(1);
		}

		public void DoDelayLoad(System.ComponentModel.CancelEventHandler handler)
		{
			// The handler takes part in this single chunk only.
			LoadingDataChunk += handler;
			DoDelayLoad(1);
			LoadingDataChunk -= handler;
		}

		/// <summary>
		/// Returns true when the data ran out or loading threw, and false when a chunk stopped
		/// early. It also returns true when the connector is not open.
		/// </summary>
		public bool DoDelayLoad(int chunkCount)
		{
			bool bRet = true;
			if(DelayLoading != null)
				DelayLoading(this, EventArgs.Empty);
			if(m_connector.IsOpen)
			{			
				// Pairs BeginInit/EndInit only when not already inside one, so calls made during
				// LoadData leave the outer init running.
				bool endInit = !m_bIsInit;
				if(endInit)
					this.BeginInit();
				
				try
				{
					bRet = false;
					for(; chunkCount > 0 && !bRet; chunkCount--)
					{
						bRet = LoadDataChunk(true);
						if(bRet)
							this.CloseConnector();
					}
				}
				catch
				{
					// Any exception closes the connector, is swallowed and counts as end of data.
					this.CloseConnector();
					bRet = true;
				}

				if(endInit)
					EndInit();

			}
			
			if(DelayLoaded != null)
				DelayLoaded(this, EventArgs.Empty);
				
			return bRet;
		}

		public override int  EnsureVisible(int ix, bool bTop) 
		{
			// Skipped, returning 0, during init or while redraw is suspended.
			if(!m_bIsInit && m_iNoRedraw == 0)
				return base.EnsureVisible (ix, bTop);
			else
				return 0;
		}

		public override Mapping LoadData(int iInsertIndex)
		{
			if(m_connector == null)
				return null;

			// A bottom-up list loaded while empty scrolls to its last row afterwards.
			bool bGoToEnd = DataRows.Count == 0 && !this.ListTopDown;
			
			try
			{
				CloseConnector();

				if(!m_connector.Open())
					return null;

				m_mapLast = m_connector.Mapping;
				
				BeginInit();
				
				m_iInsertIndex = iInsertIndex;

				// Delays only when the insert index lies within the existing rows. A chunk
				// returning true has read everything, so the connector is closed.
				if(LoadDataChunk(DelayLoad && !(iInsertIndex > m_rcRows.Count)))
					CloseConnector();
				//second chunk quickly
				else if(LoadDataChunk(DelayLoad && !(iInsertIndex > m_rcRows.Count)))
					CloseConnector();
			}
			catch (Exception e)
			{
				CloseConnector();
				throw e;
			}
			finally
			{
				// Init always ends here, even after a failure.
				SuspendRedraw();
				try
				{
					EndInit();

					if(bGoToEnd && DataRows.Count > 0)
						EnsureVisible(DataRows.Count - 1);
				}
				finally
				{
					ResumeRedraw();
				}

			}

			return m_mapLast;
		}
		
		int m_iInsertHeightTotal = 0;
		bool m_bLoadingData = false;
		protected override bool LoadDataChunk(bool bDelay)
		{
			// Inserts each connector row at m_iInsertIndex and advances it. In delay mode, once
			// the limits are passed, the event defaults to Cancel true, so the chunk stops and
			// returns false unless a handler clears Cancel. It then asks again on every later row.
			// Returns true when the connector runs out.
			int iDefGetQty = 0;
			bool bRet = true;

			if(PreLoadingDataChunk != null)
				PreLoadingDataChunk(this, EventArgs.Empty);

			m_bLoadingData = true;
			m_iInsertHeightTotal = 0;
			while(m_connector.MoveNext())
			{
				Row r = new Row(this.TemplateIndex, this.SelectedTemplateIndex, m_connector.Current, m_mapLast);
				m_iInsertIndex = InsertRow(r, m_iInsertIndex);
				iDefGetQty++;
				
				if(bDelay && (m_iInsertHeightTotal > this.Height) && (iDefGetQty > 25))
				{
					System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs(true);
					if(this.LoadingDataChunk != null)
						this.LoadingDataChunk(this, args);
					if(args.Cancel)
					{
						bRet = false;
						break;
					}
				}
			}

			if(LoadedDataChunk != null)
				LoadedDataChunk(this, EventArgs.Empty);
			
			return bRet;
		}

		public bool LoadingData
		{
			get { return m_bLoadingData; }
			set { m_bLoadingData = value; }
		}

		/// <summary>
		/// Pixel offset of row ix from the first visible row's position: that row's offset plus
		/// each row's height, plus 1 per row when grid lines are drawn. With offset -10 and two
		/// rows of 20 with grid, it gives 32. The result is int.MinValue unless the row is visible,
		/// first or last drawn.
		/// </summary>
		public int GetRowOffset(int ix)
		{
			int ret = int.MinValue;
			if(IsVisible(ix) || ix == m_iActualRow || ix == m_rcRows.LastDrawnRow)
			{
				ret = this.m_iActualRowOffset;
				for(int j = m_iActualRow; j < ix; j++)
				{
					ret += m_rcRows[j].GetHeight(this.Templates);
                    if (m_rcRows.m_bDrawGrid)
                        ret++;
				}
			}
			return ret;
		}

		protected override void m_vScroll_ValueChanged(object sender, EventArgs e)
		{
			OnChange(this, GridEventArgsType.VScroll, m_iVScrollPrevValue - m_vScroll.Value);
	        OnScroll();

			// Loads another chunk within two pages of the end for top-down lists, or within one
			// page of the top for bottom-up lists.
			if (this.DelayLoad)
			{
				if((ListTopDown && (m_vScroll.Value > (m_vScroll.Maximum - 2 * m_vScroll.LargeChange))) ||
					(!ListTopDown && (m_vScroll.Value < m_vScroll.LargeChange)))
					DoDelayLoad();
			}
		}

		internal override void OnRowAdded(Row row, int index)
		{
			// The height includes 1 pixel for the grid line.
			int rowHeight = row.GetTemplate(Templates).GetHeight(row);
            if (m_rcRows.m_bDrawGrid)
                rowHeight++;

			// Rows inserted above the first visible row shift its index so the view keeps showing
			// the same rows. In bottom-up lists this also applies to rows inserted at it.
			if(index < m_iActualRow || (!ListTopDown && index == m_iActualRow))
				m_iActualRow++;

			// Summed per chunk so LoadDataChunk can compare it with the control height.
			m_iInsertHeightTotal += rowHeight;

			OnChange(index, GridEventArgsType.Resize, rowHeight);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// When a pending redraw's RedrawBackBuffer returns false, delay loading is on and no
			// scrollbar is visible, another chunk is loaded.
			if(m_bIsChange && !m_bIsInit && m_iNoRedraw <= 0)
				if(!RedrawBackBuffer() && 
					DelayLoad && (m_vScroll == null ||
					!m_vScroll.Visible))
					DoDelayLoad();

			e.Graphics.DrawImage(this.m_BackBuffer_Image, 0, 0);
			base.OnPaint(e);
		}

		public override int ActiveRowIndex
		{
			get
			{
				return base.ActiveRowIndex;
			}
			set
			{
				// -1 clears the selection; values below -1 are ignored.
				if(value != base.ActiveRowIndex)
				{
					if(value == -1)
						SelectedRow = null;
					else if(value >= 0)
					{
						if(DelayLoad)
						{
							// Top-down lists load chunks until the row exists or data ends.
							while(ListTopDown && (value >= m_rcRows.Count))
								if(DoDelayLoad(1) || !m_connector.IsOpen)
									break;
						}

						if(value < m_rcRows.Count)
						{
							SelectedRow = m_rcRows[value];

							if(DelayLoad)
							{
								// Bottom-up lists keep loading while row 0 is visible, until data
								// ends or the connector closes.
								while(!ListTopDown && IsVisible(0))
								{
									if(DoDelayLoad(1)) //since we know that there's data (this row)
										return;
									else if(!m_connector.IsOpen)
										return;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Defaults to false, that is, bottom-up.
		/// </summary>
		bool m_bListTopDown = false;
		public bool ListTopDown
		{
			get { return m_bListTopDown; }
			set { m_bListTopDown = value; }
		}
    }
}
