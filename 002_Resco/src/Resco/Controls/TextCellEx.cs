using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Resco.Controls
{
  /// <summary>
  /// Extended cell which supports aligned and wrapped text
  /// </summary>
  public class TextCellEx : DordenexCell
  {
    /// <summary>
    /// Verticall alignment types
    /// </summary>
    private enum VerticalAlignment { Top, Middle, Bottom }

    /// <summary>
    /// Date-time format info for formatting text
    /// </summary>
    protected static DateTimeFormatInfo s_DTFI = null;

    // cell font - font of the text inside
    private Font m_Font;
    // format string used to get the cell's text
    private string m_format;
    // text alignment
    private Alignment m_TextAlignment;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextCellEx"/> class.
    /// </summary>
    public TextCellEx()
    {
      //default values
      m_Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
      m_TextAlignment = Alignment.TopLeft;

      m_format = null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextCellEx"/> class.
    /// </summary>
    /// <param name="tc">The tc.</param>
    public TextCellEx(TextCellEx tc)
      : base(tc)
    {
      // Builds a new Font from name, size and style so the clone does not share the source's font
      // instance.
      m_Font = new Font(tc.m_Font.Name, tc.m_Font.Size, tc.m_Font.Style);

      m_TextAlignment = tc.m_TextAlignment;

      m_format = tc.m_format;
    }

    /// <summary>
    /// Calculate text cell width
    /// </summary>
    protected Rectangle CalculateCellWidth(int gridWidth)
    {
      Rectangle rect = Bounds;

      // A width of -1 stretches the cell to the grid's right edge, e.g. gridWidth 240 and X 40
      // give width 200.
      if(rect.Width == -1)
      {
        rect.Width = gridWidth - rect.X;
        return rect;
      }
      else
      {
        // A cell reaching past the grid is clipped to the grid's right edge.
        if(rect.Right > gridWidth)
          rect.Width = gridWidth - rect.X;

        return rect;
      }
    }

    #region ICloneable Members
    /// <summary>
    /// Clones this Cell.
    /// </summary>
    /// <returns>the cloned Cell</returns>
    public override Cell Clone()
    {
      return new TextCellEx(this);
    }

    #endregion ICloneable Members

    #region Drawing

    /// <summary>
    /// Returns true when all the text was drawn, or there was nothing to draw. Returns false when
    /// lines were hidden or not even one line fits, and the caller then draws the overflow marker.
    /// </summary>
    internal bool DrawAlignedText(Graphics gr, string text, Brush foreBrush, Rectangle layoutRectangle)
    {
      if(text == null || text.Length == 0)
        return true;

      int width = layoutRectangle.Width;
      int height = layoutRectangle.Height;

      if(width < 1 || height < 1)
        return true;

      HorizontalAlignment hAlignment;
      VerticalAlignment vAlignment;

      Font font = this.m_Font;

      switch(m_TextAlignment)
      {
        case Alignment.MiddleCenter:
          hAlignment = HorizontalAlignment.Center;
          vAlignment = VerticalAlignment.Middle;
          break;
        case Alignment.MiddleRight:
          hAlignment = HorizontalAlignment.Right;
          vAlignment = VerticalAlignment.Middle;
          break;
        case Alignment.MiddleLeft:
          hAlignment = HorizontalAlignment.Left;
          vAlignment = VerticalAlignment.Middle;
          break;
        case Alignment.BottomCenter:
          hAlignment = HorizontalAlignment.Center;
          vAlignment = VerticalAlignment.Bottom;
          break;
        case Alignment.BottomRight:
          hAlignment = HorizontalAlignment.Right;
          vAlignment = VerticalAlignment.Bottom;
          break;
        case Alignment.BottomLeft:
          hAlignment = HorizontalAlignment.Left;
          vAlignment = VerticalAlignment.Bottom;
          break;
        case Alignment.TopCenter:
          hAlignment = HorizontalAlignment.Center;
          vAlignment = VerticalAlignment.Top;
          break;
        case Alignment.TopRight:
          hAlignment = HorizontalAlignment.Right;
          vAlignment = VerticalAlignment.Top;
          break;
        default:
          // topleft
          hAlignment = HorizontalAlignment.Left;
          vAlignment = VerticalAlignment.Top;
          break;
      }

      bool bLastLineInTextRow = true;

      WrapTextData wtdata = Utility.WrapText(gr, text, m_Font, width);

      if(wtdata == null)
        return true;

      int lineCount = wtdata.Lines.Length;
      int lineHeight = wtdata.LineHeight;
      int y = layoutRectangle.Y;

      // Overflowing text shows as many whole lines as fit, e.g. height 30 and lineHeight 13 give 2
      // lines.
      if(height < wtdata.Height)
      {
        // if there is not enough space for whole text, calculations needs to be done comletely different
        lineCount = height / lineHeight;
        if(lineCount < 1)
        {
          // Less than one line fits. If more than half a line fits, one clipped line is drawn,
          // e.g. lineHeight 13 and height 7 give 1 line, while height 6 draws nothing and returns
          // false.
          if(height > lineHeight / 2)
            lineCount = 1;
          else
            return false;
        }

        // Between one and one-and-a-third line heights, the single line is aligned by hand,
        // because alignment is forced to Top just below.
        if(height > wtdata.LineHeight && height < wtdata.LineHeight + wtdata.LineHeight / 3)
        { //special case for bizzare fonts on Treo
          if(vAlignment == VerticalAlignment.Middle)
            y += (height - wtdata.LineHeight) / 2;
          else if(vAlignment == VerticalAlignment.Bottom)
            y += height - wtdata.LineHeight;
        }

        // Overflowing text is always laid out from the top.
        vAlignment = VerticalAlignment.Top;
        // False when lines are hidden. The last visible line is then drawn with its CutLength, and
        // the method returns false.
        bLastLineInTextRow = wtdata.Lines.Length <= lineCount;
      }
      else
      {
        // available space is higher or the same as text height, vertical alignment is used
        if(vAlignment != VerticalAlignment.Top)
        {
          // Free space below the text, e.g. height 40 and text height 26 give 14 for Bottom, or 7
          // for Middle.
          int vAlignOffset = (height - wtdata.Height);
          if(vAlignment == VerticalAlignment.Middle)
            vAlignOffset /= 2;

          y += vAlignOffset;
        }
      }

      int x = layoutRectangle.X;
      int xAlignOffset = 0;

      int iy = 0;

      int skippedLines;
      // When the layout starts above the visible area, whole lines above it are skipped. For
      // example, y -30 and lineHeight 13 skip 2 lines and leave y at -4.
      if(y < 0)
      {
        skippedLines = -y / lineHeight;
        y += skippedLines * lineHeight;
        iy += skippedLines;
      }

      // Drawing stops once a line passes the bottom of the parent control, not the bottom of the
      // cell.
      int parentBottom = Parent.Height;
      while(iy < lineCount)
      {
        string line;
        int clx;

        DrawLineData ld = wtdata.Lines[iy];

        // The truncated last line is measured as the full width, so right or center alignment
        // treats it as filling the cell.
        if(!bLastLineInTextRow && iy == (lineCount - 1))
        {
          line = text.Substring(ld.Index, ld.CutLength);
          clx = width;
        }
        else
        {
          line = text.Substring(ld.Index, ld.Length);
          clx = ld.Width;
        }

        // For Left alignment xAlignOffset stays 0.
        if(hAlignment != HorizontalAlignment.Left)
        {
          xAlignOffset = width - clx;
          if(hAlignment == HorizontalAlignment.Center)
            xAlignOffset /= 2;
        }

        // Passes the line's start index in the full text so overrides can map positions in the
        // text onto this line.
        DrawTextLine(gr, line, font, foreBrush, x + xAlignOffset, y, clx, lineHeight, ld.Index);

        y += lineHeight;

        if(y > parentBottom)
          break;

        iy++;
      }

      return bLastLineInTextRow;
    }

    /// <summary>
    /// Draws the cell content.
    /// </summary>
    /// <param name="gr">The graphics to draw to.</param>
    /// <param name="drawbounds">The drawing bounds.</param>
    /// <param name="data">The data.</param>
    protected override void DrawContent(Graphics gr, Rectangle drawbounds, object data)
    {
      string text = GetText(data);

      Rectangle rect = drawbounds;
      // Insets the text by 2 px on the left, 1 px on the right and 1 px top and bottom. The 3 px
      // width cut matches the one in GetAutoHeight, so wrapping agrees.
      rect.X += 2;
      rect.Y += 1;
      rect.Width -= 3;
      rect.Height -= 1;

      // draw text in it
      Brush fontBrush = AdvancedList.GetBrush(this.GetColor(Resco.Controls.ColorCategory.Foreground));

      // Text that did not fit gets the corner marker and a tooltip with the full text.
      if(!DrawAlignedText(gr, text, fontBrush, rect))
        DrawToolTip(gr, fontBrush, rect, text);
    }

    /// <summary>
    /// Draws the text line.
    /// </summary>
    /// <param name="gr">The graphics to draw to.</param>
    /// <param name="line">The text line.</param>
    /// <param name="font">The font.</param>
    /// <param name="brush">The brush.</param>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="width">Line width.</param>
    /// <param name="height">Line height.</param>
    protected virtual void DrawTextLine(Graphics gr, string line, Font font, Brush brush, int x, int y, int width, int height, int textIndex)
    {
      gr.DrawString(line, font, brush, x, y);
    }

    /// <summary>
    /// Draws the tool tip hint.
    /// </summary>
    /// <param name="gr">The graphics to draw to.</param>
    /// <param name="foreBrush">The brush.</param>
    /// <param name="layoutRectangle">The text rectangle.</param>
    /// <param name="text">The text.</param>
    protected virtual void DrawToolTip(Graphics gr, Brush foreBrush, Rectangle layoutRectangle, string text)
    {
      int rightCornerX = layoutRectangle.Right - 0;
      int bottomCornerY = layoutRectangle.Bottom - 0;

      Point p1 = AdvancedList.point1;
      Point p2 = AdvancedList.point2;
      Point p3 = AdvancedList.point3;

      // Point is a struct, so these offsets move local copies and leave the shared AdvancedList
      // points unchanged. The triangle is placed relative to the bottom-right corner.
      p1.Offset(rightCornerX, bottomCornerY);
      p2.Offset(rightCornerX, bottomCornerY);
      p3.Offset(rightCornerX, bottomCornerY);

      Point[] parray = { p1, p2, p3 };

      gr.FillPolygon(foreBrush, parray);

      // The tap area is a TooltipWidth square ending at the corner, grown by 2 px past it.
      this.Parent.AddTooltipArea(new Rectangle(rightCornerX - AdvancedList.TooltipWidth, bottomCornerY - AdvancedList.TooltipWidth, AdvancedList.TooltipWidth + 2, AdvancedList.TooltipWidth + 2), text);
    }

    #endregion Drawing

    /// <summary>
    /// Gets the height of the auto.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="index">The index.</param>
    public override int GetAutoHeight(Row r, int index)
    {
      // Without AutoHeight the design height is used unchanged.
      if(!this.AutoHeight)
        return this.Bounds.Height;

      string text = GetText(this[r, index]);
      if((text != null) && (text.Length != 0))
      {
        int gridWidth = 0;

        AdvancedList par = this.Parent;
        if(par != null)
          gridWidth = par.Width - (par.ScrollbarVisible ? par.ScrollbarWidth : 0);
        // Returns 0 when there is no parent or no usable width.
        if(gridWidth == 0)
          return 0;

        Rectangle rect = CalculateCellWidth(gridWidth);
        // Same 3 px horizontal inset as DrawContent, so measured and drawn wrapping match.
        rect.Width -= 3;

        WrapTextData wtData = Utility.WrapText(Graphics, text, m_Font, rect.Width);
        if(wtData != null)
          return wtData.Height + 2;
      }
      return 0;
    }

    /// <summary>
    /// Gets or sets a value of the standard .NET date-time format info
    /// </summary>
    /// <value>The DTFI.</value>
    public static DateTimeFormatInfo DTFI
    {
      get
      {
        return s_DTFI;
      }
      set
      {
        s_DTFI = value;
      }
    }

    /// <summary>
    /// Returns the text for the given data/cell combination
    /// </summary>
    /// <param name="data">The data included in the text</param>
    protected virtual string GetText(object data)
    {
      // Without a format, null data shows as an empty string.
      if(m_format == null)
      {
        if(data == null)
          return "";
        
        if(data is string)
          return (data as string);
        else
          return data.ToString();
      }
      else
      {
        // DTFI is used only for DateTime values with a format set. Everything else is formatted
        // with the current culture.
        if(DTFI != null && data is DateTime)
        {
          return String.Format(DTFI, m_format, (DateTime)data);
        }
        else
          return String.Format(m_format, data);
      }
    }

    /// <summary>
    /// Gets or sets value of the cell's text align value.
    /// </summary>
    public virtual Alignment Alignment
    {
      get { return m_TextAlignment; }
      set
      {
        if(m_TextAlignment != value)
        {
          m_TextAlignment = value;
          OnChanged();
        }
      } // set
    } // Alignment

    /// <summary>
    /// Gets or sets a value of the standard .NET string format for getting the 
    /// header's or a cell's text using the String.Format method.
    /// </summary>
    /// <value>The format string.</value>
    public virtual string FormatString
    {
      get
      {
        if(m_format == null)
          return "{0}";
        else
          return m_format;
      }
      set
      {
        // "{0}" is stored as null so the plain ToString path is used. Setting "{0}" while unset
        // then raises no change.
        if(value == "{0}")
          value = null;
        if(m_format != value)
        {
          m_format = value;
          this.OnChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets a property, which determines what font the cell should use to paint it's text.
    /// </summary>
    /// <value>The text font.</value>
    public virtual Font TextFont
    {
      get
      {
        return m_Font;
      }
      set
      {
        // Compares by reference, so only a different Font instance raises OnChanged.
        if(m_Font != value)
        {
          m_Font = value;
          OnChanged();
        }
      }
    } // Font
  }
}
