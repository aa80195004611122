/*
 * Declares the enums, the data-source interface and the event delegates used by the grid and cell
 * controls in this namespace.
 */
using System;

namespace Resco.Controls {
  /// <summary>
  /// The values combine a horizontal part (center 0, right 1, left 2) with a vertical part (middle
  /// 0, bottom 4, top 8). For example, TopLeft = 8 + 2 = 10 and BottomRight = 4 + 1 = 5.
  /// </summary>
  public enum Alignment {
    TopLeft=10,
    TopCenter=8,
    TopRight=9,
    MiddleLeft=2,
    MiddleCenter=0,
    MiddleRight=1,
    BottomLeft=6,
    BottomCenter=4,
    BottomRight=5,
  }

  public enum BorderType {
    None=0,
    Flat=1,
    Inset=2,
    Raised=3,
  }

  public enum CellSourceType {
    Constant=1,
    ColumnIndex=2,
    ColumnName=4,
  }

  public enum ColorCategory {
    Background=0,
    Foreground=1,
    BorderFlat=2,
    BorderHighlight=3,
    BorderShadow=4,
  }

  internal enum LinkType {
    NotVisited=0,
    Active=1,
    Visited=2,
  }

  internal enum RowEventArgsType {
    Empty=0,
    Selection=1,
    TemplateIndex=2,
  }

  public enum GridEventArgsType {
    Empty=0,
    Repaint=1,
    Resize=3,
    Refresh=5,
    VScroll=9,
    RowChange=19,
  }

  public enum SelectionMode {
    SelectOnly=0,
    SelectDeselect=1,
    NoSelect=2,
  }

  public enum SeparatorType {
    Empty=0,
    Horizontal=1,
    Vertical=2,
  }

  /// <summary>
  /// A data source that is opened and closed and is read one row at a time: MoveNext advances to
  /// the next row, and Current returns that row's values as an IList.
  /// </summary>
  public interface IDataConnector : IDisposable {
    void Close();
    bool MoveNext();
    bool Open();
    System.Collections.IList Current { get; }
    bool IsOpen { get; }
    Mapping Mapping { get; }
  }

  public delegate void CellEventHandler(object sender, CellEventArgs e);
  public delegate void LinkEventHandler(object sender, LinkEventArgs e);
  public delegate void RowEventHandler(object sender, RowEventArgs e);
  public delegate void ValidateDataEventHandler(object sender, ValidateDataArgs e);
  /// <summary>
  /// The internal handlers pass the event kind as an enum value together with an untyped extra
  /// parameter, instead of an EventArgs object.
  /// </summary>
  internal delegate void GridEventHandler(object sender, GridEventArgsType e, object oParam);
  internal delegate void RowChangedEventHandler(object sender, RowEventArgsType e, object oParam);
}
