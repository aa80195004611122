/*
 * Image cell whose scaling resizes its bounds from the unscaled bounds captured on the first call.
 */
namespace Resco.Controls
{
	using System;
	using System.Drawing;
	
	/// <summary>
	/// Summary description for ImageCell.
	/// </summary>
    public class DordenexImageCell : ImageCellEx
    {
        public DordenexImageCell()
		{
		}

		public override void Scale(float ratio, Font font)
		{
            // A zero stored height marks the first call, so repeated scaling never compounds; Y 10
            // at ratio 1.5 becomes 15. X is left unchanged.
            if (m_BoundsUnscaled.Height == 0)
                m_BoundsUnscaled = this.Bounds;

            this.AutoResize = ratio == 1.0 ? false : true;

            Rectangle bds = this.Bounds;
            bds.Y = (int)Math.Ceiling(ratio * m_BoundsUnscaled.Y);
            bds.Height = (int)Math.Ceiling(ratio * m_BoundsUnscaled.Height);
            bds.Width = (int)Math.Ceiling(ratio * m_BoundsUnscaled.Width);
            this.Bounds = bds;
		}
	}
}
