using System;
using System.Drawing;


namespace Resco.Controls
{
  /// <summary>
  /// Row which allows you to scale height
  /// </summary>
  public class DordenexRowTemplate : RowTemplate
  {
    private int m_iHeightUnscaled;       // height in design
    private int m_iHeightBottomBorderUnscaled;  // bottom border height in design

    /// <summary>
    /// Initializes a new instance of the <see cref="DordenexRowTemplate"/> class.
    /// </summary>
    public DordenexRowTemplate()
    {
      m_iHeightUnscaled = 0;
      m_iHeightBottomBorderUnscaled = 0;
    }

    /// <summary>
    /// Scales the row
    /// </summary>
    /// <param name="ratio">The ration.</param>
    /// <param name="font">The font.</param>
    public void Scale(float ratio, Font font)
    {
      // The design height is captured on the first call only, so later calls scale from the design
      // value and not from an already scaled one. A design height of 0 is captured again on every
      // call.
      if(m_iHeightUnscaled == 0)
      {
        m_iHeightUnscaled = this.Height;
      }

      // Rounds up, e.g. 17 * 1.5 = 25.5 becomes 26.
      this.Height = (int)Math.Ceiling(m_iHeightUnscaled * ratio);

      if(m_iHeightBottomBorderUnscaled == 0)
        m_iHeightBottomBorderUnscaled = HeightBottomBorder;
      
      HeightBottomBorder = (int)Math.Ceiling(m_iHeightBottomBorderUnscaled * ratio);

      // scale cells
      DordenexCell nc;
      // Only DordenexCell cells are scaled. Other cells keep their design bounds.
      foreach(Cell c in CellTemplates)
      {
        nc = c as DordenexCell;
        if(nc != null)
        {
          nc.Scale(ratio, font);
        }
      } // foreach

    }
  }
}
