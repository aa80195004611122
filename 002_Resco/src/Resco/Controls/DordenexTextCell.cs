using System;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.Controls
{
  /// <summary>
  /// Cell which allows you to scale the width, height, text and font
  /// </summary>
  public class DordenexTextCell : TextCellEx
  {
    #region Classes
    /// <summary>
    /// Describes a range of characters starting at a first character until a specific length.
    /// </summary>
    public class CharacterRange
    {
      /// <summary>
      /// Gets or sets the offset of the character range
      /// </summary>
      public int First;
      /// <summary>
      /// Gets or sets the length of the character range (not including the trailing character at First + Length).
      /// </summary>
      public int Length;
      
      /// <summary>
      /// Initializes a new instance of the <see cref="CharacterRange"/> class.
      /// </summary>
      /// <param name="first">The first character in the range.</param>
      /// <param name="length">The length of the character range.</param>
      public CharacterRange(int first, int length)
      {
        First = first;
        Length = length;
      }
    }
    #endregion Classes

    #region Member variables
    /// <summary>
    /// The string subrange to highlight.
    /// </summary>
    protected CharacterRange m_HighlightRange;
    /// <summary>
    /// The color of the highlight.
    /// </summary>
    protected Color m_HighlightColor = Color.Yellow;
    #endregion

    #region Methods and functions
    /// <summary>
    /// Initializes a new instance of the <see cref="DordenexTextCell"/> class.
    /// </summary>
    public DordenexTextCell()
    {
    }

    /// <summary>
    /// Scales the cell.
    /// </summary>
    /// <param name="ratio">The ratio.</param>
    /// <param name="font">The font.</param>
    public override void Scale(float ratio, Font font)
    {
      // Design bounds are captured on the first call only, so repeated scaling starts from them.
      if(m_BoundsUnscaled.Height == 0)
        m_BoundsUnscaled = this.Bounds;

      Rectangle bounds = this.Bounds;
      // Only Y and Height are scaled, e.g. Y 20 at ratio 1.5 becomes 30. X and Width keep their
      // design values.
      bounds.Y = (int)Math.Ceiling(m_BoundsUnscaled.Y * ratio);
      bounds.Height = (int)Math.Ceiling(m_BoundsUnscaled.Height * ratio);
      this.Bounds = bounds;

      // The font is replaced by the one given rather than scaled by the ratio.
      this.TextFont = font;
    }

    /// <summary>
    /// Gets the height of the font used to display the text in this cell.
    /// </summary>
    public int GetFontHeight()
    {
      Graphics grfx = Graphics;
      // Returns -1 when no Graphics is available.
      int height = -1;
      if(grfx != null)
        height = (int)Math.Ceiling(grfx.MeasureString("A", TextFont).Height);

      return height;
    }

    /// <summary>
    /// Gets the size of the text with given string currently displayed by this cell.
    /// </summary>
    /// <param name="text">The text displayed in the cell.</param>
    public Size GetTextSize(string text)
    {
      Graphics grfx = Graphics;
      Size size;
      if(grfx != null)
      {
        SizeF sizef = grfx.MeasureString(text, TextFont);
        size = new Size((int)Math.Ceiling(sizef.Width), (int)Math.Ceiling(sizef.Height));
      }
      else
        size = new Size(0, 0);

      return size;
    }

    /// <summary>
    /// Reverses the word wrapping operation to determine the numeric height value to set to this cell at the last position of the character.
    /// </summary>
    /// <param name="text">The unwrapped text.</param>
    /// <param name="characterOffset">The zero-based offset of the character.</param>
    public int GetHeightOffset(string text, int characterOffset)
    {
      int offset = 0;
      // Returns -1 when the offset is past the end of the text.
      if(characterOffset >= text.Length)
        return -1;

      // get cell size
      int gridWidth = 0;
      if(this.Owner != null)
      {
        AdvancedList par = this.Parent;
        if(par != null)
          gridWidth = par.Width - (par.ScrollbarVisible ? par.ScrollbarWidth : 0);
      }
      // Returns -1 when the cell has no owner, no parent or no usable width.
      if(gridWidth == 0)
        return -1;

      // get and update text lines
      Rectangle rect = CalculateCellWidth(gridWidth);
      // Uses the same 3 px inset as drawing, so line breaks match what is shown.
      WrapTextData textData = Utility.WrapText(Graphics, text, this.TextFont, rect.Width - 3);

      if(textData == null)
        return -1;

      for(int i = 0; i < textData.Lines.Length; i++)
      {
        DrawLineData lineData = textData.Lines[i];
        // Adds the height of every line that ends at or before the offset. With lineHeight 13 and
        // the offset on the third line, the result is 26.
        if(lineData.Index + lineData.Length > characterOffset)
          break; // last string before the Item offset
        offset += textData.LineHeight;
      }

      return offset;
    }
    #endregion Methods and functions

    #region Properties
    /// <summary>
    /// Gets or sets the string subrange to highlight within the context of the string, where property's value is a <see cref="String"/> object.
    /// </summary>
    public CharacterRange HighlightRange
    {
      get
      {
        return m_HighlightRange;
      }
      set
      {
        m_HighlightRange = value;
      }
    }

    /// <summary>
    /// Gets or sets the color of the highlight.
    /// </summary>
    public Color HighlightColor
    {
      get
      {
        return m_HighlightColor;
      }
      set
      {
        m_HighlightColor = value;
      }
    }
    #endregion Properties

    protected override void DrawTextLine(Graphics gr, string line, Font font, Brush brush, int x, int y, int width, int height, int textIndex)
    {
      if(m_HighlightRange != null)
      {
        // Determine the intersection between the highlight range and the current line.
        int low = Math.Max(0, Math.Min(m_HighlightRange.First - textIndex, line.Length));
        int up = Math.Max(0, Math.Min(m_HighlightRange.First + m_HighlightRange.Length - textIndex, line.Length));
        int len = up - low;
        if(len != 0)
        {
          string part1 = line.Substring(0, low);
          string part2 = line.Substring(low, len);

          // The prefix width gives the x where the highlight starts.
          SizeF part1Size = gr.MeasureString(part1, TextFont);
          SizeF part2Size = gr.MeasureString(part2, TextFont);

          Brush textBrush = AdvancedList.GetBrush(this.GetColor(ColorCategory.Foreground));
          // Fill the background of part2 with the highlight color
          gr.FillRectangle(AdvancedList.GetBrush(m_HighlightColor), x + (int)part1Size.Width, y, (int)part2Size.Width, Math.Min((int)part2Size.Height, height));
        }
      }
      // Text is drawn after the highlight fill so it stays on top.
      base.DrawTextLine(gr, line, font, brush, x, y, width, height, textIndex);
    }
  }
}
