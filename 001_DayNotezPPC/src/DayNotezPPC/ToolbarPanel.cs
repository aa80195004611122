using System;
using System.Drawing;
using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// The note editor's format toolbar: a strip of image buttons laid out left to right in the
	/// order they are added, in designer units (the form scales them with everything else).
	/// </summary>
	public class ToolbarPanel : System.Windows.Forms.Panel
	{
		private const int ButtonWidth = 22;
		private const int SeparatorWidth = 7;

		private int m_NextLeft = 0;

		/// <summary>
		/// Adds the button after the ones already added, as high as the panel.
		/// </summary>
		public void AddButton(ImageButton button)
		{
			button.Parent = this;
			button.Bounds = new Rectangle(m_NextLeft, 0, ButtonWidth, this.Height);
			m_NextLeft += ButtonWidth;
		}

		/// <summary>
		/// Leaves a gap with a thin vertical line before the next button.
		/// </summary>
		public void AddSeparator()
		{
			Panel line = new Panel();
			line.BackColor = SystemColors.ControlDark;
			line.Parent = this;
			line.Bounds = new Rectangle(m_NextLeft + SeparatorWidth / 2, 2, 1, this.Height - 4);
			m_NextLeft += SeparatorWidth;
		}
	}
}
