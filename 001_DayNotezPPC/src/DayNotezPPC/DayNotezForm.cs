/*
 * Serves as the base dialog form: it reads the screen DPI once into shared scale factors, and its
 * static helpers use them to scale rectangles, sizes, points and whole control trees. Its paint
 * handler draws a title and a rule below it. ShowDialog hides the parent form, shows this one and
 * runs a modal message loop until form_Closed sets m_bFiredOnClosed. It then restores the parent
 * and either disposes or hides this form. The static s_Top is shared by all instances:
 * form_Activated keeps that form in the foreground, and ShowDialog moves it from dialog to parent.
 * AddToolTips allocates native string blocks that m_ToolTipMemory keeps until Dispose.
 */
namespace DayNotezPPC {
public class DayNotezForm : System.Windows.Forms.Form {
  private const int TB_SETTOOLTIPS = 1105;
  private const int TB_SETSTYLE = 1080;
  private const int TB_GETSTYLE = 1081;
  private const int TBSTYLE_TOOLTIPS = 256;
  private const int WM_USER = 1024;

  private enum GetDeviceCapsEnum : int {
    LOGPIXELSX = 88, // Logical pixels/inch in X
    LOGPIXELSY = 90, // Logical pixels/inch in Y
  }

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
  public static extern int GetDeviceCaps(System.IntPtr hdc, int nIndex);

  [System.Runtime.InteropServices.DllImport("Coredll.dll")]
  public static extern System.IntPtr GetDC(System.IntPtr hWnd);

  [System.Runtime.InteropServices.DllImport("coredll")]
  public static extern System.IntPtr ReleaseDC(System.IntPtr hWnd, System.IntPtr hDC);

  [System.Runtime.InteropServices.DllImport("aygshell")]
  static extern System.IntPtr SHFindMenuBar(System.IntPtr hwnd);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
  static extern bool IsWindow(System.IntPtr hWnd);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
  static extern bool IsWindowVisible(System.IntPtr hWnd);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
  static extern bool SetActiveWindow(System.IntPtr hWnd);

  protected string m_DialogTitle;

  protected bool                    m_bIsDisposed;
  private   bool                    m_bFiredOnClosed;
  protected bool                    m_bIsLoaded = false;
  /// <summary>
  /// Holds the native string blocks passed to the menu bar by AddToolTips, so they outlive the
  /// call; Dispose(bool) hands the list to its own Dispose.
  /// </summary>
  private ToolTipArrayList          m_ToolTipMemory = new ToolTipArrayList();
  /// <summary>
  /// The form that form_Activated pushes back to the foreground. ShowDialog sets it to the dialog
  /// and later to the parent, and form_Closed clears it.
  /// </summary>
  private static System.Windows.Forms.Form s_Top;

  protected static System.Resources.ResourceManager s_ResMan = null;

  protected System.Drawing.Brush m_BrushText = null;
  protected System.Drawing.Pen   m_PenBlack = null;

  /// <summary>
  /// Ratio of display DPI to 96, so 192 DPI gives 2.0. It is set once by the static constructor and
  /// read by every scaling helper.
  /// </summary>
  protected static double s_ScaleX;
  protected static double s_ScaleY;

  // This static constructor initializes static members of the class.
  static DayNotezForm() {
    // Get the device context of the desktop window of the display.
    System.IntPtr hdc = GetDC(System.IntPtr.Zero);

    // GetDeviceCaps() gets the resolution of the  device. 96 indicates 96 DPI
    // (standard low resolution device) a return value of 192 means that it is
    // scaled for high-resolution. Accordingly we would need to scale our
    // graphics to compensate for the higher resolution.
    s_ScaleX = DayNotezForm.GetDeviceCaps(hdc, (int) DayNotezForm.GetDeviceCapsEnum.LOGPIXELSX) / 96.0;
    s_ScaleY = DayNotezForm.GetDeviceCaps(hdc, (int) DayNotezForm.GetDeviceCapsEnum.LOGPIXELSY) / 96.0;
    // The desktop DC is released with the same null window handle it was obtained with.
    DayNotezForm.ReleaseDC(System.IntPtr.Zero, hdc);

    // DnzGetString reads through this manager, using the assembly's DayNotezPPC.Strings resources.
    s_ResMan = new System.Resources.ResourceManager("DayNotezPPC.Strings", typeof(DayNotezForm).Assembly);
  }

  public DayNotezForm() {
    this.InitializeComponent();
    m_bIsDisposed = false;
  }

  /// <summary>
  /// Load is raised again only after form_Load has marked the form loaded once, so a reused dialog
  /// reruns its Load handlers on each ShowDialog. On a first show nothing is raised here.
  /// </summary>
  private void LoadModal() {
    if (m_bIsLoaded) {
      this.OnLoad(new System.EventArgs());
    }
  }

  // Iff true is returned caller MUST dispose
  private bool CloseModal() {
    bool bShouldDispose = false;
    System.ComponentModel.CancelEventArgs cea = new System.ComponentModel.CancelEventArgs();
    // Handlers may set Cancel. OnClosed and disposal only follow when none did.
    this.OnClosing(cea);
    if(!cea.Cancel) {
      this.OnClosed(System.EventArgs.Empty);
      bShouldDispose = true;
    }
    return bShouldDispose;
  }

  // Mono validates a form's controls when it closes, which hands their values on to their bindings,
  // and keeps the form open when one fails (a read-only box whose bound column can't parse what it
  // shows); the device's close is never refused.
  public override bool ValidateChildren() {
    // The base result is discarded, so validation still runs and pushes values to bindings but
    // can't block the close.
    base.ValidateChildren();
    return true;
  }

  /// <summary>
  /// The nulling and null checks let a repeated Dispose call skip already-freed tooltip memory.
  /// </summary>
  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
    m_bIsDisposed = true;
    if (disposing) {
      if (m_ToolTipMemory != null) {
        this.m_ToolTipMemory.Dispose();
        this.m_ToolTipMemory = null;
      }

      // The pen and brush are created lazily on first paint, so they may still be null.
      m_PenBlack?.Dispose();
      m_BrushText?.Dispose();
    }
  }
  
  public bool IsDisposed {
    get {
      return this.m_bIsDisposed;
    }
  }

  /// <summary>
  /// Any axis above 96 DPI counts, and then controls are scaled.
  /// </summary>
  public static bool IsHighResDisplay() {
    return (s_ScaleX > 1.0 || s_ScaleY > 1.0);
  }

  /// <summary>
  /// Child bounds are relative to their parent, so each level scales its own coordinates while
  /// recursing. This must run once per tree, because each call multiplies the current bounds again.
  /// </summary>
  public static void ScaleComponentsForHiRes(System.Windows.Forms.Control.ControlCollection controls) {
    if (controls != null && IsHighResDisplay()) {
      foreach (System.Windows.Forms.Control control in controls) {
        control.Bounds = DayNotezForm.ScaleRect(control.Bounds);
        DayNotezForm.ScaleComponentsForHiRes(control.Controls);
        if (control is Resco.Controls.AdvancedList) {
          DayNotezForm.ScaleAdvancedListForHiRes(control as Resco.Controls.AdvancedList);
        }
      }
    }
  }

  public static void ScaleAdvancedListForHiRes(Resco.Controls.AdvancedList list) {
    if (list != null) {
      list.ScrollbarWidth = DayNotezForm.ScaleX(list.ScrollbarWidth);
      foreach (Resco.Controls.RowTemplate rt in list.Templates) {
        rt.Height = DayNotezForm.ScaleY(rt.Height);
        foreach (Resco.Controls.Cell cell in rt.CellTemplates) {
          // For DordenexCell cells the NeighborCell link is detached before Bounds is assigned and
          // restored afterwards, so the new bounds are set with no neighbor attached.
          Resco.Controls.DordenexCell c = cell as Resco.Controls.DordenexCell;
          Resco.Controls.DordenexCell neighborCell = null;
          if (c != null) {
            neighborCell = c.NeighborCell;
            c.NeighborCell = null;
          }
          System.Drawing.Rectangle r = DayNotezForm.ScaleRect(cell.Bounds);
          // A width of -1 is kept rather than scaled, since at 2x it would become -2.
          if (cell.Bounds.Width == -1) {
            r.Width = -1;
          }
          cell.Bounds = r;
          if (neighborCell != null) {
            c.NeighborCell = neighborCell;
          }
        }
      }
    }
  }

  public static int ScaleX(int x) {
    // The result rounds half up for positive values: at scale 1.5, 5 gives 7.5 + 0.5 = 8. For
    // negatives the cast truncates toward zero, so -5 gives -7.
    return (int) (x * s_ScaleX + 0.5);
  }

  public static int ScaleY(int y) {
    return (int) (y * s_ScaleY + 0.5);
  }

  public static System.Drawing.Rectangle ScaleRect(System.Drawing.Rectangle rect) {
    // At exactly 2x on both axes a left shift doubles each field, so X=3 becomes 6. At 1.0 neither
    // branch runs and rect comes back unchanged.
    if (s_ScaleX == 2.0f && s_ScaleY == 2.0f) {
      rect = new System.Drawing.Rectangle(
        rect.X << 1, 
        rect.Y << 1, 
        rect.Width << 1, 
        rect.Height << 1);

    } else if (IsHighResDisplay()) {
      // Other scales round each field, so at 1.5 a Width of 5 becomes 8.
      rect = new System.Drawing.Rectangle(
        (int) (rect.X * s_ScaleX + 0.5), 
        (int) (rect.Y * s_ScaleY + 0.5), 
        (int) (rect.Width * s_ScaleX + 0.5), 
        (int) (rect.Height * s_ScaleY + 0.5));
    }

    return rect;
  }

  public static System.Drawing.Size ScaleSize(System.Drawing.Size size) {
    // Size is a struct, so the parameter is a copy that is modified and returned. ScalePoint works
    // the same way.
    size.Width  = DayNotezForm.ScaleX(size.Width);
    size.Height = DayNotezForm.ScaleY(size.Height);
    return size;
  }

  public static System.Drawing.Point ScalePoint(System.Drawing.Point point) {
    point.X = DayNotezForm.ScaleX(point.X);
    point.Y = DayNotezForm.ScaleY(point.Y);
    return point;
  }

  public static string DnzGetString(string strName) {
    string strResString = string.Empty;
    // An empty string is returned while no manager exists. A name missing from the resources still
    // comes back as whatever GetString yields.
    if (s_ResMan != null) {
      strResString = s_ResMan.GetString(strName);
    }
    return strResString;
  }

  // Paint the title in the forms title bar and draw horizontal line below title bar and form.
  protected void DayNotezForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
    if (this.m_DialogTitle != null) {
      System.Drawing.Graphics g = e.Graphics;
      if (this.m_BrushText == null) {
        this.m_BrushText = new System.Drawing.SolidBrush(System.Drawing.SystemColors.ActiveCaption);
      }
      g.DrawString(this.m_DialogTitle, this.Font, this.m_BrushText, DayNotezForm.ScaleX(5), DayNotezForm.ScaleY(5));

      if (this.m_PenBlack == null) {
        this.m_PenBlack = new System.Drawing.Pen(System.Drawing.Color.Black);
      }
      // Draws (int)s_ScaleY one-pixel lines stacked down from ScaleY(25), so the rule is one pixel
      // thick at 96 DPI and two at 192, across the full primary screen width.
      for (int i = 0; i < (int) DayNotezForm.s_ScaleY; i++) {
        g.DrawLine(this.m_PenBlack, 0, DayNotezForm.ScaleY(25) + i, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, DayNotezForm.ScaleY(25) + i);
      }
    }
  }

  // Gets a string from resource file.
  protected string GetString(string resName) {
    return DayNotezPPC.DayNotezForm.DnzGetString(resName);
  }

  private void InitializeComponent() {
    this.Paint += new System.Windows.Forms.PaintEventHandler(this.DayNotezForm_Paint);
  }

  public static void Activate(System.Windows.Forms.Form form) {
    // Briefly taking mouse capture makes GetCapture return the form's native window handle. That
    // handle is then brought to the foreground.
    form.Capture = true;
    System.IntPtr hWnd = OpenNETCF.Win32.Win32Window.GetCapture();
    form.Capture = false;
    OpenNETCF.Win32.Win32Window.SetForegroundWindow(hWnd);
  }

  public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form parent) {
    if (parent == null) {
      throw new System.ArgumentNullException("parent");
    }

    System.Windows.Forms.DialogResult result;
    // This top-level form is hidden while the dialog is up and shown again afterwards.
    System.Windows.Forms.Form lastForm = parent.TopLevelControl as System.Windows.Forms.Form;
    // This native window is reactivated at the end, but only if it is still a valid, visible
    // window.
    System.IntPtr lastWnd = OpenNETCF.Win32.Win32Window.GetActiveWindow();
    string strParentTitle = lastForm.Text;
    bool bShouldDispose = false;

    if (lastForm == null) {
      throw new System.ArgumentNullException("lastForm");
    }

    // The dialog takes the parent's caption. The saved caption is written back to the parent after
    // the loop.
    this.Text = strParentTitle;
    this.Load += new System.EventHandler(form_Load);
    this.Activated += new System.EventHandler(form_Activated);
    this.Closed += new System.EventHandler(form_Closed);
    // s_Top is set before Show, so form_Activated pulls focus back to this dialog whenever another
    // form activates.
    s_Top = this;

    LoadModal();

    StatusLog.Trace("ShowDialog: Calling Show.");
    this.Show();
    lastForm.Hide();
    if (this.MinimizeBox != false) {
      this.MinimizeBox = false;
    }

    // The capture handle of this dialog builds the ThreadWindows used by the modal loop.
    this.Capture = true;
    System.IntPtr hWnd = OpenNETCF.Win32.Win32Window.GetCapture();
    this.Capture = false;
    OpenNETCF.Windows.Forms.ThreadWindows tw = new OpenNETCF.Windows.Forms.ThreadWindows(hWnd);

    // The flag is reset per call, so a reused dialog doesn't leave the loop at once.
    m_bFiredOnClosed = false;
    this.DialogResult = System.Windows.Forms.DialogResult.None;

    StatusLog.Trace("ShowDialog: Entering DoModalMessageLoop loop.");
    // If the loop returns without Closed having fired, CloseModal raises Closing and Closed. An
    // uncancelled close reaches form_Closed, which sets the flag and ends the loop with
    // bShouldDispose still false. A cancelled close leaves the flag false and the loop runs again.
    do {
      this.Closed += new System.EventHandler(OpenNETCF.Windows.Forms.ApplicationEx.ModalForm_Closed);
      OpenNETCF.Windows.Forms.ApplicationEx.DoModalMessageLoop(this, tw, false);
      this.Closed -= new System.EventHandler(OpenNETCF.Windows.Forms.ApplicationEx.ModalForm_Closed);

      if (!m_bFiredOnClosed) {
        StatusLog.Trace("ShowDialog: Calling CloseModal.");
        CloseModal();
      } else {
        StatusLog.Trace("ShowDialog: Setting bShouldDispose.");
        bShouldDispose = true;
      }
    } while(m_bFiredOnClosed != true);

    // A dialog that set no result reports OK.
    if (this.DialogResult == System.Windows.Forms.DialogResult.None) {
      this.DialogResult = result = System.Windows.Forms.DialogResult.OK;
    } else {
      result = this.DialogResult;
    }
    StatusLog.Trace("ShowDialog: DialogResult=" + result);

    try {
      StatusLog.Trace("ShowDialog: Setting caption on primary form");
      lastForm.Text = strParentTitle;
      StatusLog.Trace("ShowDialog: Calling primary form Show");
      lastForm.Show();
      
      // The form is disposed only when Closed fired inside the message loop. When it closed
      // through CloseModal it is hidden and the parent activated, which keeps the instance usable.
      if (bShouldDispose) {
        StatusLog.Trace("ShowDialog: Disposing form.");
        this.Dispose();
      } else {
        StatusLog.Trace("ShowDialog: Activating primary form.");
        DayNotezForm.Activate(lastForm);
        StatusLog.Trace("ShowDialog: Hiding form.");
        this.Hide();
      }

      StatusLog.Trace("ShowDialog: Setting top form.");
      // From here on form_Activated keeps the parent in front.
      s_Top = lastForm;

      if (IsWindow(lastWnd) && IsWindowVisible(lastWnd)) {
        StatusLog.Trace("ShowDialog: Calling SetActiveWindow.");
        SetActiveWindow(lastWnd);
      } else if (!IsWindow(lastWnd)) {
        StatusLog.Trace("ShowDialog: lastWnd is not a valid window handle.");
      } else {
        StatusLog.Trace("ShowDialog: lastWnd is not visible.");
      }

    } catch (System.ObjectDisposedException) {
      // An ObjectDisposedException is logged and ShowDialog still returns the result. Any other
      // exception is logged and rethrown.
      StatusLog.Trace("DayNotezForm.ShowDialog: Caught ObjectDisposedException exception.");
    } catch (System.Exception x) {
      StatusLog.Trace("DayNotezForm.ShowDialog: Caught Exception exception." + x.Message);
      throw;
    } finally {
      // Handlers are removed in finally so that repeated ShowDialog calls on one instance don't
      // stack them.
      this.Load -= new System.EventHandler(form_Load);
      this.Activated -= new System.EventHandler(form_Activated);
      this.Closed -= new System.EventHandler(form_Closed);
    }

    return result;
  }

  private static void form_Load(System.Object sender, System.EventArgs e) {
    DayNotezForm dnfSender = sender as DayNotezForm;
    if (dnfSender != null) {
      dnfSender.m_bIsLoaded = true;
    }
  }

  // Check if form that fired event is not current top most form. If it isn't then set current 
  // form as top most form.
  private static void form_Activated(System.Object sender, System.EventArgs e) {
    // Once s_Top is null after a close, activation no longer redirects focus.
    if ((s_Top != null) && (sender != s_Top)) {
      DayNotezForm.Activate(s_Top);
    }
  }

  // Called when a child form is closed and sets indicator that can be used to
  // clean up forms (Dispose).
  private static void form_Closed(System.Object sender, System.EventArgs e) {
    DayNotezForm dnfSender = sender as DayNotezForm;
    // s_Top is cleared for any sender, and the flag is set only on DayNotezForm senders.
    s_Top = null;
    if (dnfSender != null) {
      dnfSender.m_bFiredOnClosed = true;
    }
  }

  public void AddToolTips(string[] tooltips) {
    System.IntPtr hwnd = DayNotezForm.SHFindMenuBar(OpenNETCF.Win32.Win32Window.FromControl(this));
    // The menu bar's current style is OR-ed with the tooltip bit before the string array and its
    // count are handed over.
    OpenNETCF.Win32.Win32Window.SendMessage(hwnd, TB_SETSTYLE, 0, OpenNETCF.Win32.Win32Window.SendMessage(hwnd, TB_GETSTYLE, 0, 0).ToInt32() | TBSTYLE_TOOLTIPS);
    OpenNETCF.Win32.Win32Window.SendMessage(hwnd, TB_GETSTYLE, 0, 0);
    System.IntPtr stringArray = this.AllocateStringArray(tooltips);
    OpenNETCF.Win32.Win32Window.SendMessage(hwnd, TB_SETTOOLTIPS, tooltips.Length, stringArray);
    m_ToolTipMemory.Add(stringArray);
  }

  System.IntPtr AllocateStringArray(string[] array) {
    // The block starts with one pointer per string, followed by the UTF-16 text of each
    // string and room for a terminator. For {"Ab","C"} with 4-byte pointers: 2*4 + 3*2 + 2*2 = 18
    // bytes.
    int byteCount = System.IntPtr.Size * array.Length;
    for (int index = 0; index < array.Length; ++index) {
      // Length counts UTF-16 code units, which matches the two bytes per unit written by
      // Encoding.Unicode, plus one unit for the terminator.
      byteCount += (array[index].Length + 1) * 2;
    }
    System.IntPtr block = OpenNETCF.Runtime.InteropServices.MarshalEx.AllocHLocal(byteCount);
    // The first string begins right after the pointer table.
    System.IntPtr stringPtr = new System.IntPtr(block.ToInt64() + System.IntPtr.Size * array.Length);
    for (int i = 0; i < array.Length; i++) {
      OpenNETCF.Runtime.InteropServices.MarshalEx.WriteIntPtr(block, i * System.IntPtr.Size, stringPtr);
      byte[] bytes = System.Text.Encoding.Unicode.GetBytes(array[i]);
      OpenNETCF.Runtime.InteropServices.MarshalEx.WriteByteArray(stringPtr, 0, bytes);
      // Each step moves past the text and the two bytes reserved for its terminator, to where the
      // next string starts.
      stringPtr = new System.IntPtr(stringPtr.ToInt64() + bytes.Length + 2);
    }
    return block;
  }
}
}
