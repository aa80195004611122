/*
 * Fills the cell bounds with the ARGB color held as int data; non-int data or the list's
 * transparent color draws nothing.
 */
namespace Resco.Controls
{
	using System.Drawing;
	
	/// <summary>
	/// Cell that fills its bounds with the color given as its data.
	/// </summary>
	public class DordenexColorCell : DordenexCell
	{
        public DordenexColorCell()
		{
		}

        public DordenexColorCell(DordenexColorCell cell) : base(cell)
        {
        }

		/// <summary>
		/// Copies through the copy constructor, so the clone stays this type.
		/// </summary>
		public override Cell Clone() 
		{
            return new DordenexColorCell(this);
		}

		protected internal override void Draw(Graphics gr, int xOffset, int yOffset, int rowHeight, int gridWidth, object data)
		{
			if(data is int)
			{			
				Color c = Color.FromArgb((int)data);
				if(c != AdvancedList.TransparentColor)
				{
					Rectangle rect = CalculateBounds(xOffset, yOffset, rowHeight, gridWidth);
					gr.FillRectangle(AdvancedList.GetBrush(c), rect);			
				}
			}
		}
	}
}
