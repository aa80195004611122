namespace Resco.Controls
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Cell which can be scaled and chained to the cell on its right
	/// </summary>
	public class DordenexCell : Cell
	{
		/// <summary>
		/// Bounds in design, captured by the first Scale (Height 0 means not captured yet).
		/// </summary>
		protected Rectangle m_BoundsUnscaled;

		// cell that starts at this cell's right edge
		private DordenexCell m_NeighborCell;

		public DordenexCell()
		{
		}

		public DordenexCell(DordenexCell cell) : base(cell)
		{
			// The neighbor is not copied: it belongs to the source's template.
			m_BoundsUnscaled = cell.m_BoundsUnscaled;
		}

		public override Cell Clone()
		{
			return new DordenexCell(this);
		}

		/// <summary>
		/// Scales Y and Height from the design bounds; X and Width keep their values, the neighbor
		/// chain places the cells side by side.
		/// </summary>
		public virtual void Scale(float ratio, Font font)
		{
			if(m_BoundsUnscaled.Height == 0)
				m_BoundsUnscaled = this.Bounds;

			Rectangle bounds = this.Bounds;
			bounds.Y = (int)Math.Ceiling(m_BoundsUnscaled.Y * ratio);
			bounds.Height = (int)Math.Ceiling(m_BoundsUnscaled.Height * ratio);
			this.Bounds = bounds;
		}

		/// <summary>
		/// Setting the bounds moves the neighbor to start at the new right edge, and the move
		/// passes along the chain. A width of -1 (stretch) leaves the neighbor where it is.
		/// </summary>
		public override Rectangle Bounds
		{
			get { return base.Bounds; }
			set
			{
				base.Bounds = value;
				if(m_NeighborCell != null && value.Width >= 0)
				{
					Rectangle nb = m_NeighborCell.Bounds;
					nb.X = value.Right;
					m_NeighborCell.Bounds = nb;
				}
			}
		}

		/// <summary>
		/// Linking a neighbor does not move it; only later changes of this cell's bounds do.
		/// </summary>
		public DordenexCell NeighborCell
		{
			get { return m_NeighborCell; }
			set { m_NeighborCell = value; }
		}

		public int Width
		{
			get { return this.Bounds.Width; }
			set
			{
				Rectangle bounds = this.Bounds;
				bounds.Width = value;
				this.Bounds = bounds;
			}
		}
	}
}
