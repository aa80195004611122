namespace Resco.Controls
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Cell which shows its data (a CheckState, or a bool) as a check box, a check mark or a cross
	/// </summary>
	public class CheckBoxCell : Cell
	{
		public enum CheckState
		{
			Unchecked,
			Checked,
			CheckMarkOnly,
			CheckMarkOnlyBlue,
			XMarkOnlyBlue
		}

		public CheckBoxCell()
		{
		}

		public CheckBoxCell(CheckBoxCell cell) : base(cell)
		{
		}

		public override Cell Clone()
		{
			return new CheckBoxCell(this);
		}

		protected override void DrawContent(Graphics gr, Rectangle drawbounds, object data)
		{
			CheckState state;
			if(data is CheckState)
				state = (CheckState)data;
			else if(data is bool)
				state = (bool)data ? CheckState.Checked : CheckState.Unchecked;
			else
				return;

			int size = Math.Min(drawbounds.Width, drawbounds.Height) - 3;
			if(size < 5)
				return;
			Rectangle box = new Rectangle(drawbounds.X + (drawbounds.Width - size) / 2,
				drawbounds.Y + (drawbounds.Height - size) / 2, size, size);

			// The box is drawn black on white; a mark without a box takes the cell's colour, or blue.
			Color markColor = Color.Black;
			if(state == CheckState.Unchecked || state == CheckState.Checked)
			{
				gr.FillRectangle(Brushes.White, box);
				gr.DrawRectangle(Pens.Black, box.X, box.Y, box.Width - 1, box.Height - 1);
			}
			else if(state == CheckState.CheckMarkOnly)
				markColor = GetColor(ColorCategory.Foreground);
			else
				markColor = Color.Blue;

			if(state == CheckState.Unchecked)
				return;

			int inset = size / 5;
			using(Pen pen = new Pen(markColor, Math.Max(2, size / 7)))
			{
				if(state == CheckState.XMarkOnlyBlue)
				{
					gr.DrawLine(pen, box.Left + inset, box.Top + inset, box.Right - inset - 1, box.Bottom - inset - 1);
					gr.DrawLine(pen, box.Left + inset, box.Bottom - inset - 1, box.Right - inset - 1, box.Top + inset);
				}
				else
				{
					gr.DrawLines(pen, new Point[] {
						new Point(box.Left + inset, box.Top + size / 2),
						new Point(box.Left + size * 2 / 5, box.Bottom - inset - 1),
						new Point(box.Right - inset - 1, box.Top + inset) });
				}
			}
		}
	}
}
