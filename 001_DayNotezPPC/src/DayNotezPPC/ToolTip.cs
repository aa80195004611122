using System;
using System.Drawing;
using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// The tooltip ImageButton shows: a small control on the top-level form that Show sizes to
	/// its text and places at a point of that form.
	/// </summary>
	public class ToolTip : System.Windows.Forms.Control
	{
		public ToolTip()
		{
			this.Visible = false;
		}

		/// <summary>
		/// Shows the tooltip with its top-left corner at location, or its bottom-left corner when
		/// above is true, moved where needed to stay inside the parent.
		/// </summary>
		public void Show(Point location, bool above)
		{
			SizeF textSize;
			using (Graphics g = this.CreateGraphics())
			{
				textSize = g.MeasureString(this.Text, this.Font);
			}
			Size size = new Size((int)textSize.Width + DayNotezForm.ScaleX(6), (int)textSize.Height + DayNotezForm.ScaleY(4));

			if (above)
			{
				location.Y -= size.Height;
			}
			if (this.Parent != null)
			{
				location.X = Math.Max(0, Math.Min(location.X, this.Parent.ClientSize.Width - size.Width));
				location.Y = Math.Max(0, Math.Min(location.Y, this.Parent.ClientSize.Height - size.Height));
			}
			this.Bounds = new Rectangle(location, size);
			this.Visible = true;
			this.BringToFront();
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = this.ClientRectangle;

			using (SolidBrush brush = new SolidBrush(SystemColors.Info))
			{
				g.FillRectangle(brush, rect);
			}
			// Shrinks by one pixel so that the right and bottom edges fall inside the client area.
			rect.Width -= 1;
			rect.Height -= 1;
			using (Pen pen = new Pen(Color.Black))
			{
				g.DrawRectangle(pen, rect);
			}
			using (SolidBrush brush = new SolidBrush(SystemColors.InfoText))
			{
				g.DrawString(this.Text, this.Font, brush, DayNotezForm.ScaleX(3), DayNotezForm.ScaleY(2));
			}
			base.OnPaint(e);
		}
	}
}
