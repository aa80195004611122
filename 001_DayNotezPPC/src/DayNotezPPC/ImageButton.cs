/*
 * Draws a flat image button: each paint renders into an offscreen bitmap and copies it to the
 * screen, with a grey pressed look between mouse down and mouse up. A non-empty ToolTip creates a
 * 500 ms timer. Mouse down starts it, and if it ticks before mouse up, a ToolTip control added to
 * the top-level form appears at the button's top-right corner. Mouse up stops the timer and hides
 * the tooltip. ImagePushButton reuses the protected fields.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DayNotezPPC
{
	public class ImageButton: System.Windows.Forms.Control
	{

		public ImageButton()
		{
			bPushed = false;
			// On the device a tap leaves the focus where it was (in the note); WinForms would move it here.
			SetStyle(ControlStyles.Selectable, false);
		}

		public bool Pushed
		{
			get {return bPushed; }
		}

		public Image Image
		{
			get { return image; }
			set { image = value; }
		}

		public bool DisablePush
		{
			get { return m_bDisablePush; }
			set { m_bDisablePush = value;  }
		}

		/// <summary>
		/// The button owns the assigned Image and disposes it here along with the buffer and timer.
		/// The tooltip is first removed from the top-level control's collection, where OnTimerTick
		/// added it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing == true)
			{
				if(m_bmpOffscreen != null)
				{
					m_bmpOffscreen.Dispose();
					m_bmpOffscreen = null;
				}

				if(image != null)
				{
					image.Dispose();
					image = null;
				}

				if(m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
				}

				if(m_ToolTip != null)
				{
					this.TopLevelControl.Controls.Remove(m_ToolTip);
					m_ToolTip.Dispose();
					m_ToolTip = null;
				}
			}

			base.Dispose(disposing);
		}

        /// <summary>
        ///  Get/Set ToolTip string.
		/// 
		///  If the string has Length == 0 then no tooltip popup will be used.
        /// </summary>
		 
		public string ToolTip
		{
			get { return m_ToolTipText;  }
			set 
			{ 
				m_ToolTipText = value; 
				// The timer is made once, on the first non-empty text. Setting an empty string
				// later keeps the timer, and the tick then shows nothing.
				if((m_ToolTipText.Length > 0) && (m_Timer == null))
				{
					m_Timer = new Timer();
					m_Timer.Tick += new EventHandler(OnTimerTick);
					m_Timer.Interval = 500;

				}
			}
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			try 
			{
				// The tick disables the timer, so the tooltip is shown at most once per press.
				m_Timer.Enabled = false;
				if ( m_ToolTipText.Length > 0 ) 
				{
					if ( m_ToolTip == null ) 
					{
						m_ToolTip = new ToolTip();
						this.TopLevelControl.Controls.Add(m_ToolTip);
					}

					// First, make sure the owner is the TopLevelControl.  If not, the tooltip will
					// appear relative to the top level control but the coordinates of the control
					// will be relative to its parent.

					m_ToolTip.Text = m_ToolTipText;

					// The button's top-right corner, in parent coordinates, is converted to screen
					// and then to top-level client coordinates; a button with Bounds (10, 20, 16,
					// 16) starts from (26, 20).
					m_ToolTip.Show(this.TopLevelControl.PointToClient(this.Parent.PointToScreen( (new Point(this.Bounds.Right, this.Bounds.Top) ) ) ), false );

					m_bShowingToolTip = true;
				}
			}
			catch ( ObjectDisposedException )
			{
				StatusLog.Trace("ImageButton.OnTimerTick: ObjectDisposedException thrown.");
				throw;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Created at the client size on the first paint and reused by every later paint.
			if(m_bmpOffscreen == null)
			{
				m_bmpOffscreen = new Bitmap (this.ClientSize.Width, this.ClientSize.Height);	
			}

			Graphics g = Graphics.FromImage(m_bmpOffscreen);
			SolidBrush brush = new SolidBrush(bPushed ? Color.LightGray : this.Parent.BackColor);

			g.Clear(BackColor);
			g.FillRectangle(brush, this.ClientRectangle);
			if(image != null)
			{
				// Centres the image: a 24x24 button with a 16x16 image gives left = top = 4, or 5
				// while pushed.
				int left   = (this.Width - image.Width)/2;
				int top    = (this.Height - image.Height)/2;
				Rectangle rect;
				if(bPushed)
				{
					rect = new Rectangle(left + 1, top + 1, image.Width, image.Height);
				}
				else
				{
					rect = new Rectangle(left, top, image.Width, image.Height);
				}
				ImageAttributes attr = new ImageAttributes();
				// The image's top-left pixel colour is keyed out as transparent, so the fill shows
				// through it.
				attr.SetColorKey(BackgroundImageColor(image), BackgroundImageColor(image));
				g.DrawImage(image, rect, 0,0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
				attr.Dispose();
			}

			if(bPushed == true)
			{
				Rectangle rect = this.ClientRectangle;
				// DrawRectangle covers Width + 1 pixels, so shrinking by one keeps the border
				// inside the bitmap.
				rect.Width -= 1;
				rect.Height -=1;
				Pen pen = new Pen(Color.Black);
				g.DrawRectangle(pen, rect);
				pen.Dispose();
			}

			brush.Dispose();
			g.Dispose();
			e.Graphics.DrawImage(m_bmpOffscreen, 0 ,0);
			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Empty the base method so that we avoid the flicker of writing the 
			// background on the front buffer.
		}

		/// <summary>
		/// Copies the image to a Bitmap to read pixel (0, 0); called twice for each paint that has
		/// an image.
		/// </summary>
		protected Color BackgroundImageColor(Image image)
		{
			Bitmap bmp = new Bitmap(image);
			Color color = bmp.GetPixel(0,0);
			bmp.Dispose();
			return color;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			if(m_Timer != null)
			{
				m_Timer.Enabled = true;
			}

			// With DisablePush set, the tooltip timer still starts, but no pressed look is drawn.
			if(m_bDisablePush == false)
			{
				bPushed = true;
				this.Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				base.OnMouseUp (e);

				if(m_Timer != null)
				{
					m_Timer.Enabled = false;
					if(m_bShowingToolTip)
					{
						m_ToolTip.Visible = false;
						m_bShowingToolTip = false;
					}
				}

				// Cleared even when DisablePush is set, in which case it was never raised.
				bPushed = false;
				this.Invalidate();
			}
			catch ( ObjectDisposedException )
			{
				StatusLog.Trace("ImageButton.OnTimerTick: OnMouseUp thrown.");
				throw;
			}
		}

		protected bool bPushed;
		protected Image image;
		protected Bitmap m_bmpOffscreen;

		private ToolTip m_ToolTip = null;
		private string m_ToolTipText = string.Empty;
		private Timer m_Timer = null;
		private bool m_bShowingToolTip = false;
		private bool m_bDisablePush = false;
	}
}
