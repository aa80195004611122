/*
 * Turns ImageButton into a toggle: each mouse up flips ButtonState before the base class clears
 * the press and repaints. Its OnPaint replaces the inherited drawing, using the same offscreen
 * bitmap and image fields. It draws a bevel around the image rectangle that looks raised when the
 * state is off and sunken when it is on, with a second bevel line on high-resolution displays.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// ImagePushButton implements a button that when pressed and released holds
	/// down until clicked again.  This provides a push, release
	/// </summary>
	public class ImagePushButton : ImageButton
	{
		public ImagePushButton()
		{
			m_bButtonState = false;
		}

		public bool ButtonState
		{
			get { return m_bButtonState ;  }
			set
			{ 
				// Repaints only when the value actually changes.
				if(m_bButtonState != value)
				{
					m_bButtonState = value; 
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Paints the inherited look, adds a grey border to the offscreen bitmap when toggled on,
		/// and copies the bitmap to the screen again.
		/// </summary>
		protected void OnPaint2(PaintEventArgs e)
		{
			base.OnPaint (e);
			if(m_bButtonState == true)
			{
				using(Graphics g = Graphics.FromImage(m_bmpOffscreen))
				{
					Rectangle rect = this.ClientRectangle;
					rect.Width -= 1;
					rect.Height -=1;
					Pen pen = new Pen(Color.Gray);
					g.DrawRectangle(pen, rect);
				}
			}

			e.Graphics.DrawImage(m_bmpOffscreen, 0 ,0);
		}

		/// <summary>
		/// Does not call base.OnPaint, so neither the ImageButton drawing nor Paint event handlers
		/// run.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if(m_bmpOffscreen == null)
			{
				m_bmpOffscreen = new Bitmap (this.ClientSize.Width, this.ClientSize.Height);	
			}

			Graphics g = Graphics.FromImage(m_bmpOffscreen);
			SolidBrush brush = new SolidBrush(bPushed ? Color.LightGray : this.Parent.BackColor);
			
			g.Clear(BackColor);
			g.FillRectangle(brush, this.ClientRectangle);
			// With no image the bevel closes in on the centre.
			Size imageSize = (image != null) ? image.Size : Size.Empty;
			int left   = (this.Width - imageSize.Width)/2;
			int top    = (this.Height - imageSize.Height)/2;

			// The image and bevel shift one pixel down and right while pressed or toggled on.
			if(bPushed || m_bButtonState)
			{
				left++;
				top++;
			}
			// Right and Bottom lie one pixel past the image: a 16x16 image at left 4 gives
			// vertical bevel lines at x = 4 and x = 20.
			Rectangle rect = new Rectangle(left, top, imageSize.Width, imageSize.Height);
			if(image != null)
			{
				ImageAttributes attr = new ImageAttributes();
				attr.SetColorKey(BackgroundImageColor(image), BackgroundImageColor(image));
				g.DrawImage(image, rect, 0,0, image.Width, image.Height, GraphicsUnit.Pixel, attr); 
				attr.Dispose();
			}


			Pen penBlack = new Pen(Color.Black);
			Pen penWhite = new Pen(Color.AntiqueWhite);
		
			// When on, dark lines on the left and top and light ones on the right and bottom give
			// a sunken look; when off, the colours swap for a raised look.
			if(m_bButtonState)
			{
				// Draw Bottom Right Black
				g.DrawLine(penBlack, rect.Left, rect.Top, rect.Left, rect.Bottom);
				g.DrawLine(penBlack, rect.Left, rect.Top, rect.Right, rect.Top);
				if(DayNotezForm.IsHighResDisplay())
				{
					g.DrawLine(penBlack, rect.Left + 1, rect.Top, rect.Left + 1, rect.Bottom - 1);
					g.DrawLine(penBlack, rect.Left, rect.Top + 1, rect.Right - 1, rect.Top + 1);
				}

				// Draw Top Left White
				g.DrawLine(penWhite, rect.Right, rect.Top, rect.Right, rect.Bottom-1);
				g.DrawLine(penWhite, rect.Left, rect.Bottom, rect.Right-1, rect.Bottom);
			}
			else
			{
				// Draw Top Left White
				g.DrawLine(penWhite, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
				g.DrawLine(penWhite, rect.Left, rect.Top, rect.Right - 1, rect.Top);

				// Draw Bottom Right Black
				g.DrawLine(penBlack, rect.Right, rect.Top, rect.Right, rect.Bottom);
				g.DrawLine(penBlack, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
				if(DayNotezForm.IsHighResDisplay())
				{
					// Draw Top Left White
					g.DrawLine(penWhite, rect.Left + 1, rect.Top + 1, rect.Left + 1, rect.Bottom - 2);
					g.DrawLine(penWhite, rect.Left + 1, rect.Top + 1, rect.Right - 2, rect.Top + 1);
					
					// Draw Bottom Right Black
					g.DrawLine(penBlack, rect.Right - 1, rect.Top  + 1, rect.Right - 1, rect.Bottom - 1);
					g.DrawLine(penBlack, rect.Left + 1, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
				}
			}

			// The black frame around the whole control appears only while the finger is down, not
			// for the toggled state.
			if(bPushed == true)
			{
				rect = this.ClientRectangle;
				rect.Width -= 1;
				rect.Height -=1;
				Pen penFocus = new Pen(Color.Black);
				g.DrawRectangle(penFocus, rect);
				penFocus.Dispose();
			}

			penBlack.Dispose();
			penWhite.Dispose();
			brush.Dispose();
			g.Dispose();
			e.Graphics.DrawImage(m_bmpOffscreen, 0 ,0);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Flipped before the base call, so the Invalidate made there repaints with the new
			// state.
			m_bButtonState = !m_bButtonState;
			base.OnMouseUp (e);
		}

		bool m_bButtonState;
	}
}
