namespace Resco.Controls
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;

	/// <summary>
	/// Extended cell which draws an image of an image list
	/// </summary>
	public class ImageCellEx : DordenexCell
	{
		private Alignment m_Alignment = Alignment.MiddleCenter;
		private bool m_bAutoTransparent = false;
		private bool m_bAutoResize = false;
		private ImageList m_ImageList = null;
		private int m_iImageIndex = -1;

		public ImageCellEx()
		{
		}

		public ImageCellEx(ImageCellEx cell) : base(cell)
		{
			m_Alignment = cell.m_Alignment;
			m_bAutoTransparent = cell.m_bAutoTransparent;
			m_bAutoResize = cell.m_bAutoResize;
			m_ImageList = cell.m_ImageList;
			m_iImageIndex = cell.m_iImageIndex;
		}

		public override Cell Clone()
		{
			return new ImageCellEx(this);
		}

		/// <summary>
		/// Draws the image whose index is the cell's data when that is a number (-1 draws nothing),
		/// otherwise the image at ImageIndex.
		/// </summary>
		protected override void DrawContent(Graphics gr, Rectangle drawbounds, object data)
		{
			int index = m_iImageIndex;
			if(data is int || data is long || data is short || data is byte)
				index = Convert.ToInt32(data);
			if(m_ImageList == null || index < 0 || index >= m_ImageList.Images.Count)
				return;

			Image image = m_ImageList.Images[index];
			Rectangle rect = drawbounds;
			if(!m_bAutoResize)
			{
				// natural size, placed by the alignment bits (Left 2, Right 1, Top 8, Bottom 4)
				int align = (int)m_Alignment;
				rect.Size = image.Size;
				if((align & 1) != 0)
					rect.X = drawbounds.Right - rect.Width;
				else if((align & 2) == 0)
					rect.X += (drawbounds.Width - rect.Width) / 2;
				if((align & 4) != 0)
					rect.Y = drawbounds.Bottom - rect.Height;
				else if((align & 8) == 0)
					rect.Y += (drawbounds.Height - rect.Height) / 2;
			}

			Bitmap bitmap = image as Bitmap;
			if(m_bAutoTransparent && bitmap != null)
			{
				// the top left pixel's colour is drawn transparent
				Color key = bitmap.GetPixel(0, 0);
				using(ImageAttributes attr = new ImageAttributes())
				{
					attr.SetColorKey(key, key);
					gr.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
				}
			}
			else
				gr.DrawImage(image, rect);
		}

		public virtual Alignment Alignment
		{
			get { return m_Alignment; }
			set
			{
				m_Alignment = value;
				OnChanged();
			}
		}

		public bool AutoTransparent
		{
			get { return m_bAutoTransparent; }
			set
			{
				m_bAutoTransparent = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Stretches the image to the cell's bounds.
		/// </summary>
		public bool AutoResize
		{
			get { return m_bAutoResize; }
			set
			{
				m_bAutoResize = value;
				OnChanged();
			}
		}

		public ImageList ImageList
		{
			get { return m_ImageList; }
			set
			{
				m_ImageList = value;
				OnChanged();
			}
		}

		public int ImageIndex
		{
			get { return m_iImageIndex; }
			set
			{
				m_iImageIndex = value;
				OnChanged();
			}
		}
	}
}
