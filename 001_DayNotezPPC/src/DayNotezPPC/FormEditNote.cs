/*
 * Note and template editor form built around a RichInk control, with a second details view holding
 * date, time, category, keyword, contact, private and follow-up fields. Callers get an instance
 * through the static Form property and prepare it with NewNote, NewTemplate, LoadData or
 * LoadTemplate before showing it. Load hooks the database and the message filter; Closed saves,
 * records the note id and date, and frees the form for reuse. Save picks SaveData for notes or
 * SaveTemplate for templates, and each writes to the SQL Server CE tables only when a field
 * differs from the m_Orig* baselines taken at load or at the last save. Saves also run on Ctrl+S,
 * Ctrl+Return, Ctrl+N, the auto-save timer and the database Closing event, and contact lookups
 * read Pocket Outlook into a cache that is emptied whenever the details view is shown.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenNETCF.Windows.Forms;
using PocketOutlook;

namespace DayNotezPPC
{
	//
	// Implements note editor form.
	//
	public class FormEditNote : FormEditHelper
	{
		/// <summary>
		/// Folder id passed to GetDefaultFolder at every place the contacts folder is opened.
		/// </summary>
		private const int folderContactsConst = 10;

		/// <summary>
		/// InitializeComponent does not create this control; the constructor does, and Initialize
		/// then parents, initializes and sizes it, so no editing method may run before Initialize.
		/// </summary>
		private OpenNETCF.Windows.Forms.RichInk richInk1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mitemMenu;
		private System.Windows.Forms.MenuItem mitemEdit;
		private System.Windows.Forms.MenuItem mitemEditUndo;
		private System.Windows.Forms.MenuItem mitemEditRedo;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem mitemEditCut;
		private System.Windows.Forms.MenuItem mitemEditCopy;
		private System.Windows.Forms.MenuItem mitemEditPaste;
		private System.Windows.Forms.MenuItem mitemEditClear;
		private System.Windows.Forms.MenuItem mitemEditSelectAll;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem mitemEditFind;
		private System.Windows.Forms.MenuItem menuItem25;
		private System.Windows.Forms.MenuItem mitemEditCharacter;
		private System.Windows.Forms.MenuItem mitemEditParagraph;
		private System.Windows.Forms.MenuItem mitemView;
		private System.Windows.Forms.MenuItem mitemViewWordWrap;
		private System.Windows.Forms.MenuItem mitemViewToolbar;
		private System.Windows.Forms.MenuItem mitemViewVoiceRecordBar;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem mitemViewTyping;
		private System.Windows.Forms.MenuItem mitemViewDrawing;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem mitemViewZoom;
		private System.Windows.Forms.MenuItem mitemViewZoom75;
		private System.Windows.Forms.MenuItem mitemViewZoom100;
		private System.Windows.Forms.MenuItem mitemViewZoom150;
		private System.Windows.Forms.MenuItem mitemViewZoom200;
		private System.Windows.Forms.MenuItem mitemViewZoom300;
		/// <summary>
		/// Built in the constructor only when the WM5 menu is off; the order of its images fixes
		/// the ImageIndex values of the toolbar buttons.
		/// </summary>
		private System.Windows.Forms.ImageList ilistToolbarIcons;
		/// <summary>
		/// Created as a MenuBarToolBar and parented to the form only outside WM5-menu mode; that
		/// parent check is also the guard in Initialize_MenuAndToolbar.
		/// </summary>
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton tbbUndo;
		private System.Windows.Forms.ToolBarButton tbbToolbar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ToolBarButton tbbDetails;
		private System.Windows.Forms.TextBox tboxKeyword;
		private System.Windows.Forms.CheckBox chkUseCurrentTime;
		private OpenNETCF.Windows.Forms.DateTimePicker dtpickNoteDate;
		private OpenNETCF.Windows.Forms.DateTimePicker dtpickNoteTime;
		/// <summary>
		/// Created lazily by Initialize_CategoryComboBox, then moved between panelHeader and
		/// panelDetails by SetInkAndDetailControlsVisiblity so one control serves both views.
		/// </summary>
		private System.Windows.Forms.ComboBox comboCategory;
		private System.Windows.Forms.CheckBox chkPrivate;
		private System.Windows.Forms.CheckBox chkFollowup;
		private ImageButton pboxKeyword;
		private ImageButton pboxContact;
		private ImageButton pboxAddressBook;
		private ImageButton pboxPrivate;
		private ImageButton pboxFollowup;
		private System.Windows.Forms.TextBox tboxContact;
		private System.Windows.Forms.Panel panelDetails;
		private System.Windows.Forms.Label labelNoteDate;
		private System.Windows.Forms.Panel panelHeader;
		private ToolbarPanel panelToolbar;
		private ImageButton icmdFormatFont;
		private ImagePushButton icmdBold;
		private ImagePushButton icmdItalic;
		private ImagePushButton icmdUnderline;
		private ImagePushButton icmdBullet;
		private ImagePushButton icmdAlignLeft;
		private ImagePushButton icmdAlignCenter;
		private ImagePushButton icmdAlignRight;
		private ImageButton icmdIndentDecrease;
		private ImageButton icmdIndentIncrease;
		private System.Windows.Forms.MenuItem mitemViewWriting;
		private System.Windows.Forms.MenuItem mitemTools;
		private System.Windows.Forms.MenuItem mitemToolsRecognize;
		private System.Windows.Forms.MenuItem mitemToolsTemplates;
		private System.Windows.Forms.MenuItem mitemToolsTemplatesConfigure;
		private System.Windows.Forms.MenuItem mitemToolsTemplatesSep;
		private System.Windows.Forms.ToolBarButton tbbTemplates;
		private System.Windows.Forms.MenuItem mitemToolsInsertLink;
		private System.Windows.Forms.MenuItem mitemToolsSetCursorLoc;
		/// <summary>
		/// Drop-down of template names for tbbTemplates; cmTemplateList_Populate rebuilds it
		/// together with the Tools &gt; Templates submenu.
		/// </summary>
		private System.Windows.Forms.ContextMenu cmTemplateList;
		private System.Windows.Forms.MenuItem mitemViewDetails;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// Menu used while the details panel shows; mainMenu1 is used while the note shows.
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu2;
		private System.Windows.Forms.MenuItem mitemDone2;
		private System.Windows.Forms.MenuItem mitemNote2;
		private System.Windows.Forms.MenuItem mitemEdit2;
		private System.Windows.Forms.MenuItem mitemView2;
		private System.Windows.Forms.MenuItem mitemTools2;
		private System.Windows.Forms.MenuItem mitemViewNote;
		private System.Data.DataView m_dviewCategories;
		private DayNotezOptions m_Options;

		/// <summary>
		/// Backing field of IsTemplate; change it only through the property so the Set Cursor
		/// Location item stays in step.
		/// </summary>
		private bool	m_IsTemplate = false;
		/// <summary>
		/// True from Load until Closed; while it is set the Form property hands out a new unshared
		/// instance instead of the shared one.
		/// </summary>
		private bool	m_IsFormInUse = false;
		/// <summary>
		/// One-shot timer started on mouse up; its tick refreshes the format toolbar button states.
		/// </summary>
		private System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Auto-save timer, given its interval and enabled in Load, stopped in Closed.
		/// </summary>
		private System.Windows.Forms.Timer m_TimerAutoSave = new System.Windows.Forms.Timer();
		/// <summary>
		/// Requested visibility of the format toolbar. AdjustControlSize reserves space by this
		/// flag rather than by panelToolbar.Visible, and Closing stores it in the options.
		/// </summary>
		private bool m_bIsPanelToolbarVisible = true;
		/// <summary>
		/// Ids of notes saved during one showing of the form, added on Ctrl+N and on close;
		/// m_NoteDates holds the matching note times at the same indexes. Load clears both.
		/// </summary>
		private ArrayList m_NoteIds = new ArrayList();
		private ArrayList m_NoteDates = new ArrayList();

		/// <summary>
		/// Creation time of the loaded record, written back unchanged on updates so the created
		/// column keeps its first value.
		/// </summary>
		private DateTime		m_CreateTimestamp;

		/// <summary>
		/// Caret offset stored with a template; set by Set Cursor Location and used to place the
		/// caret when a template is opened or inserted.
		/// </summary>
		private int				m_TemplateCursorLoc;
		/// <summary>
		/// Mask set to 32767 by NewTemplate, zeroed when a template loads, and ORed with
		/// SaveTemplate's change bits on each write.
		/// </summary>
		private int				m_TemplateModFields;
		private string			m_TemplateName;
		private int				m_TemplateViewMode;

		/// <summary>
		/// These m_Orig* values are baselines captured at load, at new-note setup or after a
		/// successful save; SaveData and SaveTemplate compare the current fields against them to
		/// decide whether anything needs writing.
		/// </summary>
		private int				m_OrigCategory;
		private DateTime		m_OrigNoteTime;
		private bool			m_OrigPrivate;
		private bool			m_OrigFollowup;
		private int				m_OrigCursorLoc;
		private int				m_OrigViewMode;

		/// <summary>
		/// Key of the record being edited, note or template; 0 means not yet stored, which makes
		/// the save paths insert and then read back the new identity.
		/// </summary>
		private int				m_NoteId;
		/// <summary>
		/// Result the form returns; Load and Ctrl+N reset it to Cancel, and any successful Save
		/// turns it to OK.
		/// </summary>
		private System.Windows.Forms.DialogResult m_CurrentDialogResult;

		/// <summary>
		/// Contacts for the pick list: either a filtered copy built by GetContacts, or the very
		/// same ArrayList object as m_OutlookContacts when the filter is empty.
		/// </summary>
		private ArrayList m_Contacts;
		/// <summary>
		/// Distinct keywords refilled by GetDistinctFields for autocompletion and the pick list.
		/// </summary>
		private ArrayList m_Keywords;
		/// <summary>
		/// When set before the form shows, it opens on the details panel, and Done saves and closes
		/// instead of returning to the note.
		/// </summary>
		private bool m_DisplayDetailsOnly;
		/// <summary>
		/// Read once per instance; chooses between the WM5 soft-key menus and the classic menu with
		/// toolbar, both in InitializeComponent and at run time.
		/// </summary>
		private bool m_EnableWM5Menu;
		/// <summary>
		/// Set by SetViewDrawing and cleared for each new note; it lets SaveData store a new note
		/// whose ink is modified even when its text length is 0.
		/// </summary>
		private bool m_bSetDrawingMode;

		/// <summary>
		/// Raises DnzMouseUp and DnzKeyUp, which the constructor routes to richInk1_MouseUp and
		/// richInk1_KeyUp; Load adds the filter and Closed removes it.
		/// </summary>
		private EditNoteWinMsgFilter m_WinMsgFilter = new EditNoteWinMsgFilter();
		
		// Arraylist to store the contacts extracted from the Outlook database
		private ArrayList m_OutlookContacts;

		/// <summary>
		/// Shared instance returned by Form; Dispose clears it when this instance is the one
		/// disposed.
		/// </summary>
		static FormEditNote s_Form;

		/// <summary>
		/// Time after which NewNote next passes 3 to LicensedToUse; MinValue makes the first
		/// NewNote on each instance do so.
		/// </summary>
		private DateTime lastLicenseCheck = DateTime.MinValue;

		///
		/// Constructor.
		///
		public FormEditNote()
		{
			StatusLog.LogElapsedTime("FormEditNote: Entered method");

			this.MinimizeBox = false;

			// The menu mode must be known before InitializeComponent, which builds a different
			// menu tree for each mode.
			m_EnableWM5Menu = FormDayNotezMain.DayNotezMain.EnableWM5Menu;

			//Get the user options values
			m_Options = DayNotezOptions.Options;

			// Initialize the list of keywords and contacts
			m_Keywords = new ArrayList();
			m_OutlookContacts = new ArrayList();
			m_OrigNoteTime = new DateTime();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Scale components for this device.
			//
			ScaleComponentsForHiRes(this.Controls);

			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			// Resource prefix: assembly name, then Graphics, then VGA or Standard by display
			// resolution, so the same file names load either bitmap set.
			string basePath = asm.GetName().Name + ".Graphics." + (DayNotezForm.IsHighResDisplay() ? "VGA." : "Standard.");

			// Toolbar icons are only needed in classic mode, the only mode that shows toolBar1.
			if (!m_EnableWM5Menu)
			{
				StatusLog.Trace("FormEditNote: Loading icons.");
				this.ilistToolbarIcons = new System.Windows.Forms.ImageList();
				// Images go in as Details, Undo, Toolbar, Templates, which matches the ImageIndex
				// values 0 to 3 assigned below.
				this.ilistToolbarIcons.Images.Add(new System.Drawing.Icon(asm.GetManifestResourceStream(basePath + "Details.ico")));
				this.ilistToolbarIcons.Images.Add(new System.Drawing.Icon(asm.GetManifestResourceStream(basePath + "Undo.ico")));
				this.ilistToolbarIcons.Images.Add(new System.Drawing.Icon(asm.GetManifestResourceStream(basePath + "Toolbar.ico")));
				this.ilistToolbarIcons.Images.Add(new System.Drawing.Icon(asm.GetManifestResourceStream(basePath + "Templates.ico")));
				if (DayNotezForm.IsHighResDisplay())
				{
					this.ilistToolbarIcons.ImageSize = new Size(32,32);
				}
				else
				{
					this.ilistToolbarIcons.ImageSize = new Size(16,16);
				}
				this.toolBar1.ImageList = this.ilistToolbarIcons;
				this.tbbDetails.ImageIndex = 0;
				this.tbbUndo.ImageIndex = 1;
				this.tbbToolbar.ImageIndex = 2;
				this.tbbTemplates.ImageIndex = 3;
			}			

			// The keyword and contact pick buttons share one Bitmap instance.
			this.pboxKeyword.Image = this.pboxContact.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Diamond.bmp"));
			this.pboxAddressBook.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "AddressBook.bmp"));
			this.pboxPrivate.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Lock.bmp"));
			this.pboxFollowup.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Flag.bmp"));

			//
			// Initialize the text entry fields (bug fix 1047574).
			//
			InitializeTextBox(this.tboxKeyword);
			InitializeTextBox(this.tboxContact);

			//
			// Handle input panel notification events.
			//
			this.inputPanel1.EnabledChanged += new EventHandler(this.inputPanel1_Changed);
			this.inputPanel1.InputMethodChanged += new EventHandler(this.inputPanel1_Changed);

			//
			// Handle Windows message notifications for this form.
			//
			this.m_WinMsgFilter.DnzMouseUp += new EventHandler(this.richInk1_MouseUp);
			this.m_WinMsgFilter.DnzKeyUp += new KeyEventHandler(this.richInk1_KeyUp);

			//
			// Finish initializing the rich ink control.
			//
			this.richInk1 = new RichInk();

			//
			// These fields have a maximum size.
			//
			this.tboxKeyword.MaxLength = DayNotezDb.tabNameNotes.Sizes[DayNotezDb.tabNameNotes.FldKeywordIndex];
			this.tboxContact.MaxLength = DayNotezDb.tabNameNotes.Sizes[DayNotezDb.tabNameNotes.FldContactIndex];

			//
			// Initialize timers used for sizing toolbar buttons and saving data.
			//
			m_Timer.Tick += new EventHandler(this.OnTimerTick);
			m_Timer.Enabled = false;
			// 100 ms, and one-shot in effect: OnTimerTick disables the timer on its first tick.
			m_Timer.Interval = 100;
			m_TimerAutoSave.Tick += new EventHandler(OnTimerTickAutoSave);
			// Auto-save stays off until Load sets its interval and enables it.
			m_TimerAutoSave.Enabled = false;

			StatusLog.LogElapsedTime("FormEditNote: Exit method");
		}

		//
		// Initialize the form before displaying it.
		//
		private void Initialize()
		{
			// The Form property calls this right after construction. The 240-wide rectangle is
			// scaled to the display, and AdjustControlSize later sizes the control to the client
			// area.
			this.richInk1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.richInk1.Parent = this;
			this.richInk1.Initialize();
			this.richInk1.Bounds = ScaleRect(new Rectangle(0, 22, 240, 166));
		}

		/// <summary>
		/// Called at the start of SetNewDefaults, LoadData and LoadTemplate(int, string). In
		/// classic mode the parent check makes its body run once per form; in WM5-menu mode
		/// toolBar1 is never parented, so every call reassigns the menu.
		/// </summary>
		private void Initialize_MenuAndToolbar()
		{
			if (this.toolBar1.Parent != this)
			{
				//
				// Initialize the menu (fix for bug 1050151).
				//
				this.Menu = null;
				this.Menu = this.mainMenu1;

				if (!m_EnableWM5Menu)
				{
					//
					// Initialize the toolbar.
					//
					this.toolBar1.Parent = this;
					// Placed at the bottom by AdjustControlSize, where the device's menu bar shows it.
					this.toolBar1.Dock = DockStyle.None;
					String[] tips = new string[] { String.Empty,
						String.Empty, string.Empty, GetString("ToolTipDetails"),
						GetString("ToolTipUndo"), GetString("ToolTipToolbar"),
						GetString("ToolTipTemplates") };
					AddToolTips(tips);
					// Buttons are added here in the order Details, Undo, Toolbar, Templates.
					this.toolBar1.Buttons.Add(tbbDetails);
					this.toolBar1.Buttons.Add(tbbUndo);
					this.toolBar1.Buttons.Add(tbbToolbar);
					this.toolBar1.Buttons.Add(tbbTemplates);
					StatusLog.LogElapsedTime("FormEditNote_Load: Initialized menu and toolbar");
				}
			}
		}

		/// <summary>
		/// Creates the category combo box on the first call only; later calls keep the control and
		/// its binding. It must run before anything reads comboCategory.SelectedValue, which the
		/// new-note and load paths do.
		/// </summary>
		public void Initialize_CategoryComboBox()
		{
			if (this.comboCategory == null)
			{
				comboCategory = new ComboBox();
				this.comboCategory.Parent = this.panelDetails;
				this.comboCategory.Bounds = new Rectangle(96, 36, 136, 22);
				// The device's combo box is a drop-down list: it holds only its items.
				this.comboCategory.DropDownStyle = ComboBoxStyle.DropDownList;

				// Bind the category list.
				m_dviewCategories = new DataView(m_Db.DtabCategories, "CategoryId<> " + FormListMgr.CategoryIdAllCategories, "CategoryName", System.Data.DataViewRowState.CurrentRows);
				// The view drops the row whose CategoryId is FormListMgr.CategoryIdAllCategories
				// and sorts by name; ValueMember makes SelectedValue the int CategoryId that the
				// save paths cast.
				comboCategory.DataSource = m_dviewCategories;
				comboCategory.DisplayMember = "CategoryName";
				comboCategory.ValueMember = "CategoryId";
				StatusLog.LogElapsedTime("Initialize_CategoryComboBox: Bound categories dataview");
			}
		}

		//
		// Destructor.
		//
		~FormEditNote()
		{
			this.Dispose(false);
		}

		//
		// The form has been closed.
		//
		public new void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		//
		// Release the managed and unmanaged resources associated with this object.
		//
		protected override void Dispose(bool disposing)
		{
			// The category view and the ink control are released only on explicit disposal;
			// richInk1 is set to null so a second call skips it.
			if (disposing)
			{
				if (m_dviewCategories != null) m_dviewCategories.Dispose();
				if (richInk1 != null)
				{
					richInk1.Dispose();
					richInk1 = null;
				}
			}

			base.Dispose(disposing);

			// Clears the shared instance only if it is this one, so disposing an extra form
			// created while the shared one was in use leaves the shared one in place.
			if (s_Form == this) s_Form = null;
		}

		
		/// <summary>
		/// Builds the controls and both menu trees. In WM5-menu mode the left menu holds View plus
		/// a Menu item gathering edit commands, templates and tools; in classic mode Edit, View and
		/// Tools stand alone and Templates sits under Tools.
		/// </summary>
		void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mitemMenu = new System.Windows.Forms.MenuItem();
			this.mitemEdit = new System.Windows.Forms.MenuItem();
			this.mitemEditUndo = new System.Windows.Forms.MenuItem();
			this.mitemEditRedo = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.mitemEditCut = new System.Windows.Forms.MenuItem();
			this.mitemEditCopy = new System.Windows.Forms.MenuItem();
			this.mitemEditPaste = new System.Windows.Forms.MenuItem();
			this.mitemEditClear = new System.Windows.Forms.MenuItem();
			this.mitemEditSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.mitemEditFind = new System.Windows.Forms.MenuItem();
			this.menuItem25 = new System.Windows.Forms.MenuItem();
			this.mitemEditCharacter = new System.Windows.Forms.MenuItem();
			this.mitemEditParagraph = new System.Windows.Forms.MenuItem();
			this.mitemView = new System.Windows.Forms.MenuItem();
			this.mitemViewWordWrap = new System.Windows.Forms.MenuItem();
			this.mitemViewVoiceRecordBar = new System.Windows.Forms.MenuItem();
			this.mitemViewToolbar = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.mitemViewTyping = new System.Windows.Forms.MenuItem();
			this.mitemViewWriting = new System.Windows.Forms.MenuItem();
			this.mitemViewDrawing = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom75 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom100 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom150 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom200 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom300 = new System.Windows.Forms.MenuItem();
			this.mitemTools = new System.Windows.Forms.MenuItem();
			this.mitemToolsRecognize = new System.Windows.Forms.MenuItem();
			this.mitemToolsInsertLink = new System.Windows.Forms.MenuItem();
			this.mitemToolsSetCursorLoc = new System.Windows.Forms.MenuItem();
			this.mitemToolsTemplates = new System.Windows.Forms.MenuItem();
			this.mitemToolsTemplatesConfigure = new System.Windows.Forms.MenuItem();
			this.mitemToolsTemplatesSep = new System.Windows.Forms.MenuItem();
			this.toolBar1 = new MenuBarToolBar();
			this.tbbDetails = new System.Windows.Forms.ToolBarButton();
			this.tbbUndo = new System.Windows.Forms.ToolBarButton();
			this.tbbToolbar = new System.Windows.Forms.ToolBarButton();
			this.tbbTemplates = new System.Windows.Forms.ToolBarButton();
			this.cmTemplateList = new System.Windows.Forms.ContextMenu();
			this.panelDetails = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.chkUseCurrentTime = new System.Windows.Forms.CheckBox();
			this.dtpickNoteDate = new OpenNETCF.Windows.Forms.DateTimePicker();
			this.dtpickNoteTime = new OpenNETCF.Windows.Forms.DateTimePicker();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.pboxKeyword = new DayNotezPPC.ImageButton();
			this.tboxKeyword = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.pboxContact = new DayNotezPPC.ImageButton();
			this.tboxContact = new System.Windows.Forms.TextBox();
			this.pboxAddressBook = new DayNotezPPC.ImageButton();
			this.pboxPrivate = new DayNotezPPC.ImageButton();
			this.pboxFollowup = new DayNotezPPC.ImageButton();
			this.chkPrivate = new System.Windows.Forms.CheckBox();
			this.chkFollowup = new System.Windows.Forms.CheckBox();
			this.labelNoteDate = new System.Windows.Forms.Label();
			this.panelHeader = new System.Windows.Forms.Panel();
			this.panelToolbar = new DayNotezPPC.ToolbarPanel();
			this.icmdFormatFont = new DayNotezPPC.ImageButton();
			this.icmdBold = new DayNotezPPC.ImagePushButton();
			this.icmdItalic = new DayNotezPPC.ImagePushButton();
			this.icmdUnderline = new DayNotezPPC.ImagePushButton();
			this.icmdBullet = new DayNotezPPC.ImagePushButton();
			this.icmdAlignLeft = new DayNotezPPC.ImagePushButton();
			this.icmdAlignCenter = new DayNotezPPC.ImagePushButton();
			this.icmdAlignRight = new DayNotezPPC.ImagePushButton();
			this.icmdIndentDecrease = new DayNotezPPC.ImageButton();
			this.icmdIndentIncrease = new DayNotezPPC.ImageButton();
			this.mitemViewDetails = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mainMenu2 = new System.Windows.Forms.MainMenu();
			this.mitemDone2 = new System.Windows.Forms.MenuItem();
			this.mitemNote2 = new System.Windows.Forms.MenuItem();
			this.mitemEdit2 = new System.Windows.Forms.MenuItem();
			this.mitemView2 = new System.Windows.Forms.MenuItem();
			this.mitemTools2 = new System.Windows.Forms.MenuItem();
			this.mitemViewNote = new System.Windows.Forms.MenuItem();
			// 
			// panelDetails
			// 
			this.panelDetails.Parent = this;
			// 
			// panelHeader
			// 
			this.panelHeader.Parent = this;
			// 
			// panelToolbar
			// 
			this.panelToolbar.Parent = this;
			// 
			// label1
			// 
			this.label1.Parent = this.panelDetails;
			// 
			// chkUseCurrentTime
			// 
			this.chkUseCurrentTime.Parent = this.panelDetails;
			// 
			// label3
			// 
			this.label3.Parent = this.panelDetails;
			// 
			// label4
			// 
			this.label4.Parent = this.panelDetails;
			// 
			// pboxKeyword
			// 
			this.pboxKeyword.Parent = this.panelDetails;
			// 
			// tboxKeyword
			// 
			this.tboxKeyword.Parent = this.panelDetails;
			// 
			// label5
			// 
			this.label5.Parent = this.panelDetails;
			// 
			// pboxContact
			// 
			this.pboxContact.Parent = this.panelDetails;
			// 
			// tboxContact
			// 
			this.tboxContact.Parent = this.panelDetails;
			// 
			// pboxAddressBook
			// 
			this.pboxAddressBook.Parent = this.panelDetails;
			// 
			// pboxPrivate
			// 
			this.pboxPrivate.Parent = this.panelDetails;
			// 
			// pboxFollowup
			// 
			this.pboxFollowup.Parent = this.panelDetails;
			// 
			// chkPrivate
			// 
			this.chkPrivate.Parent = this.panelDetails;
			// 
			// chkFollowup
			// 
			this.chkFollowup.Parent = this.panelDetails;
			// 
			// labelNoteDate
			// 
			this.labelNoteDate.Parent = this.panelHeader;
			// 
			// mainMenu1
			// 
			if (m_EnableWM5Menu)
			{
				this.mainMenu1.MenuItems.Add(this.mitemView);
				this.mainMenu1.MenuItems.Add(this.mitemMenu);
			}
			else
			{
				this.mainMenu1.MenuItems.Add(this.mitemEdit);
				this.mainMenu1.MenuItems.Add(this.mitemView);
				this.mainMenu1.MenuItems.Add(this.mitemTools);
			}
			// 
			// mitemMenu
			// 
			if (m_EnableWM5Menu)
			{
				this.mitemMenu.MenuItems.Add(this.mitemEditUndo);
				this.mitemMenu.MenuItems.Add(this.mitemEditRedo);
				this.mitemMenu.MenuItems.Add(this.menuItem12);
				this.mitemMenu.MenuItems.Add(this.mitemEditCut);
				this.mitemMenu.MenuItems.Add(this.mitemEditCopy);
				this.mitemMenu.MenuItems.Add(this.mitemEditPaste);
				this.mitemMenu.MenuItems.Add(this.mitemEdit);
				this.mitemMenu.MenuItems.Add(this.mitemToolsTemplates);
				this.mitemMenu.MenuItems.Add(this.mitemTools);				
				this.mitemMenu.Text = "Menu";
			}
			// 
			// mitemEdit
			// 
			if (m_EnableWM5Menu)
			{
				this.mitemEdit.MenuItems.Add(this.mitemEditClear);
				this.mitemEdit.MenuItems.Add(this.mitemEditSelectAll);
				this.mitemEdit.MenuItems.Add(this.menuItem25);
				this.mitemEdit.MenuItems.Add(this.mitemEditCharacter);
				this.mitemEdit.MenuItems.Add(this.mitemEditParagraph);
			}
			else
			{
				this.mitemEdit.MenuItems.Add(this.mitemEditUndo);
				this.mitemEdit.MenuItems.Add(this.mitemEditRedo);
				this.mitemEdit.MenuItems.Add(this.menuItem12);
				this.mitemEdit.MenuItems.Add(this.mitemEditCut);
				this.mitemEdit.MenuItems.Add(this.mitemEditCopy);
				this.mitemEdit.MenuItems.Add(this.mitemEditPaste);
				this.mitemEdit.MenuItems.Add(this.mitemEditClear);
				this.mitemEdit.MenuItems.Add(this.mitemEditSelectAll);
				this.mitemEdit.MenuItems.Add(this.menuItem25);
				this.mitemEdit.MenuItems.Add(this.mitemEditCharacter);
				this.mitemEdit.MenuItems.Add(this.mitemEditParagraph);
			}			
			this.mitemEdit.Text = "Edit";
			this.mitemEdit.Popup += new EventHandler(this.mitemEdit_Popup);
			// 
			// mitemEditUndo
			// 
			this.mitemEditUndo.Text = "Undo";
			this.mitemEditUndo.Click += new EventHandler(this.mitemEditUndo_Click);
			// 
			// mitemEditRedo
			// 
			this.mitemEditRedo.Text = "Redo";
			this.mitemEditRedo.Click += new EventHandler(this.mitemEditRedo_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "-";
			// 
			// mitemEditCut
			// 
			this.mitemEditCut.Text = "Cut";
			this.mitemEditCut.Click += new EventHandler(this.mitemEditCut_Click);
			// 
			// mitemEditCopy
			// 
			this.mitemEditCopy.Text = "Copy";
			this.mitemEditCopy.Click += new EventHandler(this.mitemEditCopy_Click);
			// 
			// mitemEditPaste
			// 
			this.mitemEditPaste.Text = "Paste";
			this.mitemEditPaste.Click += new EventHandler(this.mitemEditPaste_Click);
			// 
			// mitemEditClear
			// 
			this.mitemEditClear.Text = "Clear";
			this.mitemEditClear.Click += new EventHandler(this.mitemEditClear_Click);
			// 
			// mitemEditSelectAll
			// 
			this.mitemEditSelectAll.Text = "Select All";
			this.mitemEditSelectAll.Click += new EventHandler(this.mitemEditSelectAll_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Text = "-";
			// 
			// mitemEditFind
			// 
			this.mitemEditFind.Text = "Find";
			this.mitemEditFind.Click += new EventHandler(this.mitemEditFind_Click);
			// 
			// menuItem25
			// 
			this.menuItem25.Text = "-";
			// 
			// mitemEditCharacter
			// 
			this.mitemEditCharacter.Text = "Format...";
			this.mitemEditCharacter.Click += new EventHandler(this.mitemEditCharacter_Click);
			// 
			// mitemEditParagraph
			// 
			this.mitemEditParagraph.Text = "Paragraph...";
			this.mitemEditParagraph.Click += new EventHandler(this.mitemEditParagraph_Click);
			// 
			// mitemView
			// 
			this.mitemView.MenuItems.Add(this.mitemViewDetails);
			this.mitemView.MenuItems.Add(this.menuItem2);
			this.mitemView.MenuItems.Add(this.mitemViewWordWrap);
			this.mitemView.MenuItems.Add(this.mitemViewToolbar);
			this.mitemView.MenuItems.Add(this.mitemViewVoiceRecordBar);
			this.mitemView.MenuItems.Add(this.menuItem18);
			this.mitemView.MenuItems.Add(this.mitemViewTyping);
			this.mitemView.MenuItems.Add(this.mitemViewWriting);
			this.mitemView.MenuItems.Add(this.mitemViewDrawing);
			this.mitemView.MenuItems.Add(this.menuItem21);
			this.mitemView.MenuItems.Add(this.mitemViewZoom);
			this.mitemView.Text = "View";
			this.mitemView.Popup += new EventHandler(this.mitemView_Popup);
			// 
			// mitemViewWordWrap
			// 
			this.mitemViewWordWrap.Checked = true;
			this.mitemViewWordWrap.Text = "Word Wrap";
			this.mitemViewWordWrap.Click += new EventHandler(this.mitemViewWordWrap_Click);
			// 
			// mitemViewVoiceRecordBar
			// 
			this.mitemViewVoiceRecordBar.Checked = true;
			this.mitemViewVoiceRecordBar.Text = "Voice Record Bar";
			this.mitemViewVoiceRecordBar.Click += new EventHandler(this.mitemViewVoiceRecordBar_Click);
			// 
			// mitemViewToolbar
			// 
			this.mitemViewToolbar.Checked = true;
			this.mitemViewToolbar.Text = "Toolbar";
			this.mitemViewToolbar.Click += new EventHandler(this.mitemViewToolbar_Click);
			// 
			// menuItem18
			// 
			this.menuItem18.Text = "-";
			// 
			// mitemViewTyping
			// 
			this.mitemViewTyping.Text = "Typing";
			this.mitemViewTyping.Click += new EventHandler(this.mitemViewTyping_Click);
			// 
			// mitemViewWriting
			// 
			this.mitemViewWriting.Text = "Writing";
			this.mitemViewWriting.Click += new EventHandler(this.mitemViewWriting_Click);
			// 
			// mitemViewDrawing
			// 
			this.mitemViewDrawing.Text = "Drawing";
			this.mitemViewDrawing.Click += new EventHandler(this.mitemViewDrawing_Click);
			// 
			// menuItem21
			// 
			this.menuItem21.Text = "-";
			// 
			// mitemViewZoom
			// 
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom75);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom100);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom150);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom200);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom300);
			this.mitemViewZoom.Text = "Zoom";
			this.mitemViewZoom.Popup += new EventHandler(this.mitemViewZoom_Popup);
			// 
			// mitemViewZoom75
			// 
			this.mitemViewZoom75.Text = "75%";
			this.mitemViewZoom75.Click += new EventHandler(this.mitemViewZoom75_Click);
			// 
			// mitemViewZoom100
			// 
			this.mitemViewZoom100.Checked = true;
			this.mitemViewZoom100.Text = "100%";
			this.mitemViewZoom100.Click += new EventHandler(this.mitemViewZoom100_Click);
			// 
			// mitemViewZoom150
			// 
			this.mitemViewZoom150.Text = "150%";
			this.mitemViewZoom150.Click += new EventHandler(this.mitemViewZoom150_Click);
			// 
			// mitemViewZoom200
			// 
			this.mitemViewZoom200.Text = "200%";
			this.mitemViewZoom200.Click += new EventHandler(this.mitemViewZoom200_Click);
			// 
			// mitemViewZoom300
			// 
			this.mitemViewZoom300.Text = "300%";
			this.mitemViewZoom300.Click += new EventHandler(this.mitemViewZoom300_Click);
			// 
			// mitemTools
			// 
			this.mitemTools.MenuItems.Add(this.mitemToolsRecognize);
			this.mitemTools.MenuItems.Add(this.mitemToolsInsertLink);			
			if (!m_EnableWM5Menu)
			{
				// Create Template menu item if not Wm5 mode
				this.mitemTools.MenuItems.Add(mitemToolsTemplates);
			}
			this.mitemTools.Text = "Tools";
			// 
			// mitemToolsRecognize
			// 
			this.mitemToolsRecognize.Text = "Recognize";
			this.mitemToolsRecognize.Click += new EventHandler(this.mitemToolsRecognize_Click);
			// 
			// mitemToolsInsertLink
			// 
			this.mitemToolsInsertLink.Text = "Insert Link";
			this.mitemToolsInsertLink.Click += new EventHandler(this.mitemToolsInsertLink_Click);
			// 
			// mitemToolsTemplates
			// 
			this.mitemToolsTemplates.MenuItems.Add(this.mitemToolsTemplatesConfigure);
			this.mitemToolsTemplates.MenuItems.Add(this.mitemToolsTemplatesSep);
			this.mitemToolsTemplates.Text = "Templates";
			// 
			// mitemToolsTemplatesConfigure
			// 
			this.mitemToolsTemplatesConfigure.Text = "Configure";
			this.mitemToolsTemplatesConfigure.Click += new EventHandler(this.mitemToolsTemplatesConfigure_Click);
			// 
			// mitemToolsTemplatesSep
			// 
			this.mitemToolsTemplatesSep.Text = "-";
			// 
			// mitemToolsSetCursorLoc
			// 
			this.mitemToolsSetCursorLoc.Text = "Set Cursor Location";
			this.mitemToolsSetCursorLoc.Click += new EventHandler(this.mitemToolsSetCursorLoc_Click);
			// 
			// toolBar1
			// 
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// tbbDetails
			// 
			this.tbbDetails.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tbbToolbar
			// 
			this.tbbToolbar.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tbbTemplates
			// 
			this.tbbTemplates.DropDownMenu = this.cmTemplateList;
			this.tbbTemplates.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			// 
			// panelDetails
			// 
			this.panelDetails.Size = new System.Drawing.Size(240, 264);
			this.panelDetails.Click += new System.EventHandler(this.lboxPickList_Hide);
			// 
			// label1
			// 
			this.label1.Bounds = new System.Drawing.Rectangle(8, 11, 40, 16);
			this.label1.Text = "Date:";
			// 
			// chkUseCurrentTime
			// 
			this.chkUseCurrentTime.Bounds = new System.Drawing.Rectangle(8, 11, 128, 16);
			this.chkUseCurrentTime.Text = "Use current time";
			this.chkUseCurrentTime.Click += new System.EventHandler(this.chkUseCurrentTime_Click);
			// 
			// dtpickNoteDate
			// 
			this.dtpickNoteDate.CalendarForeColor = System.Drawing.SystemColors.ControlText;
			this.dtpickNoteDate.CalendarMonthBackground = System.Drawing.SystemColors.Window;
			this.dtpickNoteDate.CalendarTitleBackColor = System.Drawing.SystemColors.ActiveCaption;
			this.dtpickNoteDate.CalendarTitleForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.dtpickNoteDate.CalendarTrailingForeColor = System.Drawing.SystemColors.GrayText;
			this.dtpickNoteDate.CustomFormat = null;
			this.dtpickNoteDate.Format = OpenNETCF.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpickNoteDate.MaxDate = new System.DateTime(9990, 12, 31, 0, 0, 0, 0);
			this.dtpickNoteDate.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
			this.dtpickNoteDate.ShowCheckBox = false;
			this.dtpickNoteDate.ShowUpDown = false;
			this.dtpickNoteDate.Bounds = new Rectangle(54, 8, 88, 22);
			this.dtpickNoteDate.Text = "dateTimePicker1";
			this.dtpickNoteDate.Value = new System.DateTime(2004, 10, 27, 16, 55, 11, 15);
			this.dtpickNoteDate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dtpickNoteDate.Parent = this.panelDetails;
			// 
			// dtpickNoteTime
			// 
			this.dtpickNoteTime.CalendarForeColor = System.Drawing.SystemColors.ControlText;
			this.dtpickNoteTime.CalendarMonthBackground = System.Drawing.SystemColors.Window;
			this.dtpickNoteTime.CalendarTitleBackColor = System.Drawing.SystemColors.ActiveCaption;
			this.dtpickNoteTime.CalendarTitleForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.dtpickNoteTime.CalendarTrailingForeColor = System.Drawing.SystemColors.GrayText;
			this.dtpickNoteTime.CustomFormat = "h:mm tt";
			this.dtpickNoteTime.Format = OpenNETCF.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpickNoteTime.MaxDate = new System.DateTime(9990, 12, 31, 0, 0, 0, 0);
			this.dtpickNoteTime.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
			this.dtpickNoteTime.ShowCheckBox = false;
			this.dtpickNoteTime.ShowUpDown = true;
			this.dtpickNoteTime.Bounds = new Rectangle(152, 8, 80, 22);
			this.dtpickNoteTime.Text = "dateTimePicker2";
			this.dtpickNoteTime.Value = new System.DateTime(2004, 10, 27, 16, 55, 11, 15);
			this.dtpickNoteTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dtpickNoteTime.Parent = this.panelDetails;
			// 
			// label3
			// 
			this.label3.Bounds = new System.Drawing.Rectangle(8, 39, 64, 16);
			this.label3.Text = "Category:";
			// 
			// label4
			// 
			this.label4.Bounds = new System.Drawing.Rectangle(8, 67, 64, 16);
			this.label4.Text = "Keyword:";
			// 
			// pboxKeyword
			// 
			this.pboxKeyword.Bounds = new System.Drawing.Rectangle(77, 67, 16, 16);
			this.pboxKeyword.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbox_MouseUp);
			this.pboxKeyword.ToolTip = "Open filtered keyword list";
			// 
			// tboxKeyword
			// 
			this.tboxKeyword.Bounds = new System.Drawing.Rectangle(96, 64, 136, 22);
			this.tboxKeyword.Text = "";
			// 
			// label5
			// 
			this.label5.Bounds = new System.Drawing.Rectangle(8, 95, 64, 16);
			this.label5.Text = "Contact:";
			// 
			// pboxContact
			// 
			this.pboxContact.Bounds = new System.Drawing.Rectangle(77, 95, 16, 16);
			this.pboxContact.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbox_MouseUp);
			this.pboxContact.ToolTip = "Open filtered contact list";
			// 
			// tboxContact
			// 
			this.tboxContact.Location = new System.Drawing.Point(96, 92);
			this.tboxContact.Size = new System.Drawing.Size(112, 22);
			this.tboxContact.Text = "";
			// 
			// pboxAddressBook
			// 
			this.pboxAddressBook.Bounds = new System.Drawing.Rectangle(217, 95, 16, 16);
			this.pboxAddressBook.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pboxAddressBook_MouseUp);
			this.pboxAddressBook.ToolTip = "Display contact info";
			// 
			// pboxPrivate
			// 
			this.pboxPrivate.Bounds = new System.Drawing.Rectangle(8, 125, 16, 16);
			this.pboxPrivate.DisablePush = true;
			// 
			// pboxFollowup
			// 
			this.pboxFollowup.Bounds = new System.Drawing.Rectangle(125, 125, 16, 16);
			this.pboxFollowup.DisablePush = true;
			// 
			// chkPrivate
			// 
			this.chkPrivate.Bounds = new System.Drawing.Rectangle(28, 124, 72, 16);
			this.chkPrivate.Text = "Private";
			// 
			// chkFollowup
			// 
			this.chkFollowup.Bounds = new System.Drawing.Rectangle(145, 124, 96, 16);
			this.chkFollowup.Text = "Follow-up";
			// 
			// labelNoteDate
			// 
			this.labelNoteDate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelNoteDate.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.labelNoteDate.Bounds = new System.Drawing.Rectangle(2, 3, 120, 16);
			// 
			// panelHeader
			// 
			this.panelHeader.BackColor = System.Drawing.SystemColors.Control;
			this.panelHeader.Size = new System.Drawing.Size(240, 22);
			this.panelHeader.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
			// On the device a label lets taps through to the header beneath it.
			this.labelNoteDate.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
			// 
			// panelToolbar
			// 
			this.panelToolbar.Bounds = new System.Drawing.Rectangle(0, 0, 240, 19);
			this.panelToolbar.BackColor = System.Drawing.SystemColors.Control;
			// 
			// icmdFormatFont
			// 
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			string basePath = asm.GetName().Name + ".Graphics." + (DayNotezForm.IsHighResDisplay() ? "VGA." : "Standard.");
			this.icmdFormatFont.ToolTip = GetString("ToolTipFormatFont");
			this.icmdFormatFont.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Format-Font.bmp"));
			this.icmdFormatFont.Click += new System.EventHandler(this.icmdFormatFont_Click);
			panelToolbar.AddButton(icmdFormatFont);
			// 
			// icmdBold
			// 
			this.icmdBold.ToolTip = GetString("ToolTipBold");
			this.icmdBold.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Bold.bmp"));
			this.icmdBold.Click += new System.EventHandler(this.icmdBold_Click);
			panelToolbar.AddButton(icmdBold);
			// 
			// icmdItalic
			// 
			this.icmdItalic.ToolTip = GetString("ToolTipItalic");
			this.icmdItalic.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Italic.bmp"));
			this.icmdItalic.Click += new System.EventHandler(this.icmdItalic_Click);
			panelToolbar.AddButton(icmdItalic);
			// 
			// icmdUnderline
			// 
			this.icmdUnderline.ToolTip = GetString("ToolTipUnderline");
			this.icmdUnderline.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Underline.bmp"));
			this.icmdUnderline.Click += new System.EventHandler(this.icmdUnderline_Click);
			panelToolbar.AddButton(icmdUnderline);
			panelToolbar.AddSeparator();
			//
			// icmdAlignLeft
			// 
			this.icmdAlignLeft.ToolTip = GetString("ToolTipAlignLeft");
			this.icmdAlignLeft.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Align-Left.bmp"));
			this.icmdAlignLeft.Click += new System.EventHandler(this.icmdAlignLeft_Click);
			panelToolbar.AddButton(icmdAlignLeft);
			// 
			// icmdAlignCenter
			// 
			this.icmdAlignCenter.ToolTip = GetString("ToolTipAlignCenter");
			this.icmdAlignCenter.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Align-Centre.bmp"));
			this.icmdAlignCenter.Click += new System.EventHandler(this.icmdAlignCenter_Click);
			panelToolbar.AddButton(icmdAlignCenter);
			// 
			// icmdAlignRight
			// 
			this.icmdAlignRight.ToolTip = GetString("ToolTipAlignRight");
			this.icmdAlignRight.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Align-Right.bmp"));
			this.icmdAlignRight.Click += new System.EventHandler(this.icmdAlignRight_Click);
			panelToolbar.AddButton(icmdAlignRight);
			panelToolbar.AddSeparator();
			// 
			// icmdBullet
			// 
			this.icmdBullet.ToolTip = GetString("ToolTipBullet");
			this.icmdBullet.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Bullets.bmp"));
			this.icmdBullet.Click += new System.EventHandler(this.icmdBullet_Click);
			panelToolbar.AddButton(icmdBullet);
			// 
			// icmdIndentDecrease
			// 
			this.icmdIndentDecrease.ToolTip = GetString("ToolTipIndentDecrease");
			this.icmdIndentDecrease.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Indent-Decrease.bmp"));
			this.icmdIndentDecrease.Click += new System.EventHandler(this.icmdIndentDecrease_Click);
			panelToolbar.AddButton(icmdIndentDecrease);
			// 
			// icmdIndentIncrease
			// 
			this.icmdIndentIncrease.ToolTip = GetString("ToolTipIndentIncrease");
			this.icmdIndentIncrease.Image = new Bitmap(asm.GetManifestResourceStream(basePath + "Indent-Increase.bmp"));
			this.icmdIndentIncrease.Click += new System.EventHandler(this.icmdIndentIncrease_Click);
			panelToolbar.AddButton(icmdIndentIncrease);
			// 
			// mitemViewDetails
			// 
			this.mitemViewDetails.Text = "Details...";
			this.mitemViewDetails.Click += new System.EventHandler(this.mitemViewDetails_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// mainMenu2
			// 
			if (m_EnableWM5Menu)
			{
				this.mainMenu2.MenuItems.Add(this.mitemDone2);
			}
			else
			{
				this.mainMenu2.MenuItems.Add(this.mitemEdit2);
				this.mainMenu2.MenuItems.Add(this.mitemView2);
				this.mainMenu2.MenuItems.Add(this.mitemTools2);				
			}
			// 
			// mitemDone2
			// 
			this.mitemDone2.Text = "Done";
			this.mitemDone2.Click += new System.EventHandler(this.mitemDone2_Click);
			// 
			// mitemNote2
			// 
			this.mitemNote2.Text = "Note";
			this.mitemNote2.Click += new System.EventHandler(this.mitemNote2_Click);
			// 
			// mitemEdit2
			// 
			this.mitemEdit2.Enabled = false;
			this.mitemEdit2.Text = "Edit";
			// 
			// mitemView2
			// 
			this.mitemView2.MenuItems.Add(this.mitemViewNote);
			this.mitemView2.Text = "View";
			// 
			// mitemTools2
			// 
			this.mitemTools2.Enabled = false;
			this.mitemTools2.Text = "Tools";
			// 
			// mitemViewNote
			// 
			this.mitemViewNote.Text = "Note...";
			this.mitemViewNote.Click += new System.EventHandler(this.mitemViewNote_Click);
			// 
			// FormEditNote
			// 
			this.Text = "DayNotez";
			this.Resize += new System.EventHandler(this.FormEditNote_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormEditNote_Closing);
			this.Load += new System.EventHandler(this.FormEditNote_Load);
			this.Closed += new System.EventHandler(this.FormEditNote_Closed);
			this.GotFocus += new System.EventHandler(this.FormEditNote_GotFocus);
		}

		#region Menu Event Handlers

		/// <summary>
		/// Undo and Redo are enabled from the control's state each time the Edit menu opens, rather
		/// than tracked.
		/// </summary>
		private void mitemEdit_Popup(object sender, EventArgs e)
		{
			this.mitemEditUndo.Enabled = this.richInk1.CanUndo;
			this.mitemEditRedo.Enabled = this.richInk1.CanRedo;
		}

		private void mitemEditCharacter_Click(object sender, EventArgs e)
		{
			// A CharacterFormat.Selection of 1 or 5 opens the character format dialog; any other
			// value opens the pen format dialog. Each dialog edits the structure read here, and it
			// is written back only when the dialog returns OK and SaveSettings returns true.
			RichInk.RichInkCharacterFormat charFormat = this.richInk1.CharacterFormat;
			if (charFormat.Selection == 1 || charFormat.Selection == 5)
			{
				FormCharacterFormat form = FormCharacterFormat.Form;
				form.LoadSettings(charFormat);
				if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					if (form.SaveSettings(charFormat))
					{
						this.richInk1.CharacterFormat = charFormat;
						this.tbbUndo.Enabled = richInk1.CanUndo;

						// Toolbar buttons mirror the new format only while the toolbar shows.
						if (this.panelToolbar.Visible)
						{
							SetToolbarButtonStates();
						}
					}
				}
			}
			else
			{
				RichInk.RichInkPenFormat penFormat = this.richInk1.PenFormat;
			
				FormPenFormat form = FormPenFormat.Form;
				form.LoadSettings(penFormat);
				if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					if (form.SaveSettings(penFormat))
					{
						this.richInk1.PenFormat = penFormat;
						this.tbbUndo.Enabled = richInk1.CanUndo;
					}
				}
			}

			// After the dialog the input panel is recomputed for the current view before focus
			// returns to the note.
			SetSipState();
			this.richInk1.Focus();
		}

		private void mitemEditClear_Click(object sender, EventArgs e)
		{
			this.richInk1.Clear();
		}

		private void mitemEditCopy_Click(object sender, EventArgs e)
		{
			this.richInk1.Copy();
		}

		private void mitemEditCut_Click(object sender, EventArgs e)
		{
			this.richInk1.Cut();
		}

		private void mitemEditFind_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.MessageBox.Show("Not implemented.");
		}

		private void mitemEditParagraph_Click(object sender, EventArgs e)
		{
			RichInk.RichInkParagraphFormat parFormat = this.richInk1.ParagraphFormat;

			FormParagraphFormat form = FormParagraphFormat.Form;
			form.LoadSettings(parFormat);
			if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				if (form.SaveSettings(parFormat))
				{
					this.richInk1.ParagraphFormat = parFormat;
				}
			}

			this.richInk1.Focus();
			return;
		}

		private void mitemEditPaste_Click(object sender, EventArgs e)
		{
			this.richInk1.Paste();
		}

		private void mitemEditRedo_Click(object sender, EventArgs e)
		{
			this.richInk1.Redo();
			// A redo can change what is undoable, so the toolbar Undo button is refreshed.
			this.tbbUndo.Enabled = this.richInk1.CanUndo;
		}

		private void mitemEditSelectAll_Click(object sender, EventArgs e)
		{
			this.richInk1.SelectAll();
		}

		private void mitemEditUndo_Click(object sender, EventArgs e)
		{
			this.richInk1.Undo();
			this.tbbUndo.Enabled = this.richInk1.CanUndo;
		}

		private void mitemTemplateList_Click(object sender, EventArgs e)
		{
			// Finds the template by comparing the clicked item's text with each Name; with
			// duplicate names the first row in table order wins. LoadTemplate with false then
			// either applies the template to an untouched new note or inserts its body at the
			// caret.
			foreach (DataRow row in m_Db.DtabTemplates.Rows)
			{
				if (((MenuItem)sender).Text == (string)row["Name"])
				{
					LoadTemplate((int)row["UniqueId"], false);

					// Only the time can change here, so the label is rebuilt only when it shows
					// the time.
					if (m_Options.DisplayTime && !this.IsTemplate)
					{
						this.labelNoteDate.Text = Regional.FormatDate(this.dtpickNoteDate.Value, Regional.ShortDatePattern) + " " + Regional.FormatDate(this.dtpickNoteTime.Value, Regional.ShortTimePattern(true));
					}
					break;
				}
			}
		}

		private void mitemToolsInsertLink_Click(object sender, EventArgs e)
		{
			RichInk.SelectionInfo info = this.richInk1.Selection;

			if (info.Length > 0)
			{
				this.richInk1.Format = RichInk.RichInkFormat.UText;
				string selectedText = this.richInk1.SelectedText;
				if (selectedText.ToLower().StartsWith("www."))
					selectedText = "http://" + selectedText;
				this.richInk1.Clear();
				this.richInk1.InsertLinks(selectedText);
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(GetString("MsgBoxSelectText"));
			}
		}

		private void mitemToolsRecognize_Click(object sender, EventArgs e)
		{
			this.richInk1.Recognize();
		}

		private void mitemToolsSetCursorLoc_Click(object sender, EventArgs e)
		{
			// Stores the caret's start offset; SaveTemplate writes it and counts it as a change
			// when it differs from m_OrigCursorLoc.
			m_TemplateCursorLoc = this.richInk1.Selection.StartOffset;
		}

		private void mitemToolsTemplatesConfigure_Click(object sender, EventArgs e)
		{
			// Not available while editing a template. The template lists are rebuilt only when the
			// manager closes with OK.
			if (this.IsTemplate) return;
			FormListMgr form = FormListMgr.Form;
			form.List = FormListMgr.ListType.Templates;
			if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				cmTemplateList_Populate();
			if (this.richInk1.Visible) this.richInk1.Focus();
		}

		private void mitemView_Popup(object sender, EventArgs e)
		{
			// Check marks are recomputed from the control each time the menu opens.
			this.mitemViewWordWrap.Checked = this.richInk1.WrapMode == RichInk.RichInkWrapMode.WrapToWindow;
			this.mitemViewToolbar.Checked = this.m_bIsPanelToolbarVisible;
			this.mitemViewVoiceRecordBar.Checked = this.richInk1.VoiceBarEnable;
			RichInk.RichInkView theView = this.richInk1.View;
			this.mitemViewTyping.Checked = theView == RichInk.RichInkView.Typing;
			this.mitemViewWriting.Checked = theView == RichInk.RichInkView.Writing;
			this.mitemViewDrawing.Checked = theView == RichInk.RichInkView.Drawing;

			// Zoom checks are refreshed too, since the zoom submenu hangs off this menu.
			this.mitemViewZoom_Popup(sender, e);
		}

		private void mitemViewDetails_Click(object sender, EventArgs e)
		{
			// Passing richInk1.Visible toggles: from the note it shows the details, from the
			// details it shows the note.
			SetInkAndDetailControlsVisiblity(this.richInk1.Visible);
		}

		private void mitemViewDrawing_Click(object sender, EventArgs e)
		{
			SetViewDrawing();
		}

		private void SetViewDrawing()
		{
			// Drawing view pairs the drawing ink layer with ruled lines, pen mode and 150% zoom,
			// and hides the input panel.
			m_bSetDrawingMode = true;
			this.richInk1.View = RichInk.RichInkView.Drawing;
			this.richInk1.InkLayer = RichInk.RichInkInkLayer.DrawingInk;
			this.richInk1.PageStyle = RichInk.RichInkPageStyle.RuledLines;
			this.richInk1.PenMode = RichInk.RichInkPenMode.Pen;
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent150;
			FormDayNotezMain.EnableSIP(false);
		}

		private void mitemDone2_Click(object sender, EventArgs e)
		{
			// In details-only mode Done saves and closes with the current result; otherwise it
			// returns to the note view.
			if (this.m_DisplayDetailsOnly)
			{
				Save();
				this.DialogResult = this.m_CurrentDialogResult;
				return;
			}
			SetInkAndDetailControlsVisiblity(this.richInk1.Visible);
		}

		private void mitemNote2_Click(object sender, EventArgs e)
		{
			// Always switches from the details view to the note view.
			SetInkAndDetailControlsVisiblity(false);
		}

		private void mitemViewNote_Click(object sender, EventArgs e)
		{
			SetInkAndDetailControlsVisiblity(this.richInk1.Visible);
		}

		private void mitemViewTyping_Click(object sender, EventArgs e)
		{
			SetViewTyping();
		}

		private void SetViewTyping()
		{
			// Typing view uses the same settings as SetRichInkDefaults and lets SetSipState decide
			// on the input panel.
			this.richInk1.View = RichInk.RichInkView.Typing;
			this.richInk1.InkLayer = RichInk.RichInkInkLayer.SmartInk;
			this.richInk1.PageStyle = RichInk.RichInkPageStyle.None;
			this.richInk1.PenMode = RichInk.RichInkPenMode.Select;
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent100;
			SetSipState();
		}

		private void mitemViewWordWrap_Click(object sender, EventArgs e)
		{
			// Wrapping to the window turns off by going to WrapToPage, and back on again.
			this.richInk1.WrapMode = this.richInk1.WrapMode == RichInk.RichInkWrapMode.WrapToWindow ?
				RichInk.RichInkWrapMode.WrapToPage : RichInk.RichInkWrapMode.WrapToWindow;
		}

		private void mitemViewToolbar_Click(object sender, EventArgs e)
		{
			// The menu flips the flag and also sets the toolbar button's pushed state; a click on
			// tbbToolbar flips only the flag, since a toggle button changes its own state.
			this.m_bIsPanelToolbarVisible = !this.m_bIsPanelToolbarVisible;
			this.tbbToolbar.Pushed = this.m_bIsPanelToolbarVisible;
			this.SetToolbarVisiblity(this.m_bIsPanelToolbarVisible);
		}

		private void mitemViewVoiceRecordBar_Click(object sender, EventArgs e)
		{
			this.richInk1.VoiceBarEnable = !this.richInk1.VoiceBarEnable;
		}

		private void mitemViewWriting_Click(object sender, EventArgs e)
		{
			SetViewWriting();
		}

		private void SetViewWriting()
		{
			// Writing view keeps smart ink, with ruled lines, pen mode and 150% zoom, and hides
			// the input panel.
			this.richInk1.View = RichInk.RichInkView.Writing;
			this.richInk1.InkLayer = RichInk.RichInkInkLayer.SmartInk;
			this.richInk1.PageStyle = RichInk.RichInkPageStyle.RuledLines;
			this.richInk1.PenMode = RichInk.RichInkPenMode.Pen;
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent150;
			FormDayNotezMain.EnableSIP(false);
		}

		private void mitemViewZoom_Popup(object sender, EventArgs e)
		{
			// All five are cleared first so at most one ends checked; a zoom outside the five
			// cases leaves none checked.
			this.mitemViewZoom75.Checked = false;
			this.mitemViewZoom100.Checked = false;
			this.mitemViewZoom150.Checked = false;
			this.mitemViewZoom200.Checked = false;
			this.mitemViewZoom300.Checked = false;

			switch (this.richInk1.ZoomPercent)
			{
				case RichInk.RichInkZoomPercent.ZoomPercent75:
					this.mitemViewZoom75.Checked = true;
					break;
				case RichInk.RichInkZoomPercent.ZoomPercent100:
					this.mitemViewZoom100.Checked = true;
					break;
				case RichInk.RichInkZoomPercent.ZoomPercent150:
					this.mitemViewZoom150.Checked = true;
					break;
				case RichInk.RichInkZoomPercent.ZoomPercent200:
					this.mitemViewZoom200.Checked = true;
					break;
				case RichInk.RichInkZoomPercent.ZoomPercent300:
					this.mitemViewZoom300.Checked = true;
					break;
			}
		}

		private void mitemViewZoom75_Click(object sender, EventArgs e)
		{
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent75;
		}

		private void mitemViewZoom100_Click(object sender, EventArgs e)
		{
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent100;
		}

		private void mitemViewZoom150_Click(object sender, EventArgs e)
		{
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent150;
		}

		private void mitemViewZoom200_Click(object sender, EventArgs e)
		{
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent200;
		}

		private void mitemViewZoom300_Click(object sender, EventArgs e)
		{
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent300;
		}

		#endregion

		#region Toolbar Event Handlers

		/// <summary>
		/// Dispatches on the clicked button object; buttons other than these four do nothing.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == this.tbbUndo)
			{
				this.richInk1.Undo();
				this.tbbUndo.Enabled = this.richInk1.CanUndo;
			}
			else if (e.Button == this.tbbToolbar)
			{
				m_bIsPanelToolbarVisible = !m_bIsPanelToolbarVisible;
				SetToolbarVisiblity(m_bIsPanelToolbarVisible);
			}
			else if (e.Button == this.tbbDetails)
			{
				SetInkAndDetailControlsVisiblity(this.richInk1.Visible);
			}
			else if (e.Button == this.tbbTemplates)
			{
				// Opens the template manager like Tools > Templates > Configure; the button's
				// drop-down arrow shows cmTemplateList instead.
				if (this.IsTemplate) return;
				FormListMgr form = FormListMgr.Form;
				form.List = FormListMgr.ListType.Templates;
				if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					cmTemplateList_Populate();
				if (this.richInk1.Visible) this.richInk1.Focus();
			}
		}

		/// <summary>
		/// The panel shows only while the note is visible and the toolbar is requested, and is
		/// hidden otherwise. Layout is redone only when visibility really changes, and button
		/// states are refreshed just before showing.
		/// </summary>
		private void SetToolbarVisiblity(bool bVisible)
		{
			if (this.richInk1.Visible && bVisible)
			{
				if (!this.panelToolbar.Visible)
				{
					this.panelToolbar.Visible = true;
					SetToolbarButtonStates();
					AdjustControlSize();
				}
			}
			else
			{
				if (this.panelToolbar.Visible)
				{
					this.panelToolbar.Visible = false;
					AdjustControlSize();
				}
			}
		}

		private void SetToolbarButtonStates()
		{
			// Reads the format at the caret: bold is pushed when the weight is above Normal, and
			// exactly one alignment button matches when the alignment is left, center or right.
			RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
			RichInk.RichInkParagraphFormat theParaFormat = this.richInk1.ParagraphFormat;

			this.icmdBold.ButtonState = theCharFormat.FontWeight > RichInk.RichInkFontWeight.Normal;
			this.icmdItalic.ButtonState = theCharFormat.Italic;
			this.icmdUnderline.ButtonState = theCharFormat.Underline;
			this.icmdBullet.ButtonState = theParaFormat.Bullet;
			this.icmdAlignLeft.ButtonState = theParaFormat.Alignment == RichInk.RichInkParagraphAlignment.Left;
			this.icmdAlignCenter.ButtonState = theParaFormat.Alignment == RichInk.RichInkParagraphAlignment.Center;
			this.icmdAlignRight.ButtonState = theParaFormat.Alignment == RichInk.RichInkParagraphAlignment.Right;
		}

		#endregion

		/// <summary>
		/// Reached through the message filter. Formats are not read here but on the first tick of
		/// the 100 ms timer.
		/// </summary>
		private void richInk1_MouseUp(object sender, EventArgs e)
		{
			if (this.panelToolbar.Visible)
			{
				m_Timer.Enabled = true;
			}

			this.tbbUndo.Enabled = this.richInk1.CanUndo;
		}

		/// <summary>
		/// Read by the caller after the form closes; holds the ids saved during this showing.
		/// </summary>
		public ArrayList NoteIds
		{
			get { return m_NoteIds; }
		}

		public ArrayList NoteDates
		{
			get { return m_NoteDates; }
		}


		/// <summary>
		/// Reached through the message filter on key release. Most shortcuts need the ink control
		/// focused; whatever the key, the Undo button is refreshed at the end.
		/// </summary>
		private void richInk1_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					// Ctrl+Return saves and sets DialogResult, which ends the modal form and leads
					// to Closed.
					if (e.Control)
					{
						Save();
						this.DialogResult = this.m_CurrentDialogResult;
					}
					else
					{
						// Plain Return re-applies the paragraph format read at the caret with its
						// left, right and first-line indent flags set.
						RichInk.RichInkParagraphFormat paraFormat = this.richInk1.ParagraphFormat;
						paraFormat.SetIndentLeft = true;
						paraFormat.SetIndentRight = true;
						paraFormat.SetIndentFirstLine = true;
						this.richInk1.ParagraphFormat = paraFormat;
					}
					break;
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.End:
				case Keys.Home:
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
					// Caret movement may land on text with other formatting, so the visible
					// toolbar is refreshed.
					if (this.panelToolbar.Visible)
					{
						SetToolbarButtonStates();
					}
					break;
				case Keys.B:
					if (e.Control && this.richInk1.Focused)
					{
						RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
						// Ctrl+B toggles: any weight above Normal becomes Normal, anything else
						// becomes Bold, and the Bold button follows.
						theCharFormat.FontWeight = theCharFormat.FontWeight > RichInk.RichInkFontWeight.Normal ?
							RichInk.RichInkFontWeight.Normal : RichInk.RichInkFontWeight.Bold;
						theCharFormat.SetFontWeight = true;
						this.richInk1.CharacterFormat = theCharFormat;

						this.icmdBold.ButtonState = theCharFormat.FontWeight > RichInk.RichInkFontWeight.Normal;
					}
					break;
				case Keys.D:
					if (e.Control && this.richInk1.Focused)
					{
						// Ctrl+D inserts today's short date plus a space as plain text in place of
						// the selection; Ctrl+T below does the same with the time.
						this.richInk1.Format = RichInk.RichInkFormat.UText;
						this.richInk1.SelectedText = System.DateTime.Now.ToShortDateString() + " ";
					}
					break;
				case Keys.I:
					if (e.Control && this.richInk1.Focused)
					{
						RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
						theCharFormat.Italic = !theCharFormat.Italic;
						theCharFormat.SetItalic = true;
						this.richInk1.CharacterFormat = theCharFormat;

						this.icmdItalic.ButtonState = theCharFormat.Italic;
					}
					break;
				case Keys.N:
					// Ctrl+N saves, records the saved note and starts another; NewNote gets the
					// date picker value with false, so the NewNoteUseTodaysDate option can still
					// choose today. Undo history is cleared and the result reset to Cancel, so the
					// final result covers only the new note while earlier ones stay in m_NoteIds.
					if (e.Control && !this.IsTemplate)
					{
						this.Save();
						if (this.m_CurrentDialogResult == DialogResult.OK)
						{
							this.m_NoteIds.Add(this.Id);
							this.m_NoteDates.Add(this.NoteDate);
						}
						this.NewNote(dtpickNoteDate.Value, false);
						this.labelNoteDate.Text = Regional.FormatDate(dtpickNoteDate.Value, Regional.ShortDatePattern);
						if (m_Options.DisplayTime)
						{
							this.labelNoteDate.Text += " " + Regional.FormatDate(dtpickNoteTime.Value, Regional.ShortTimePattern(true));
						}
						this.richInk1.ClearUndo();
						this.m_CurrentDialogResult = System.Windows.Forms.DialogResult.Cancel;
						
						try
						{
							m_Db.Close();
						}
						catch
						{
							
						}
					}
					break;
				case Keys.R:
					// Ctrl+R stops a running recording and hides the voice bar, or shows the bar
					// and starts recording.
					if (e.Control && this.richInk1.Visible)
					{
						if (this.richInk1.IsRecording)
						{
							this.richInk1.Stop();
							this.richInk1.VoiceBarEnable = false;
						}
						else
						{
							this.richInk1.VoiceBarEnable = true;
							this.richInk1.Record();
						}
					}
					break;				
				case Keys.S:
					// Ctrl+S saves without closing; any error from closing the database is
					// ignored.
					if (e.Control)
					{
						Save();
						try
						{
							m_Db.Close();
						}
						catch
						{
							
						}
					}
					break;				
				case Keys.T:
					if (e.Control && this.richInk1.Focused)
					{
						this.richInk1.Format = RichInk.RichInkFormat.UText;
						this.richInk1.SelectedText = System.DateTime.Now.ToShortTimeString() + " ";
					}
					break;
				case Keys.U:
					if (e.Control && this.richInk1.Focused)
					{
						RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
						theCharFormat.Underline = !theCharFormat.Underline;
						theCharFormat.SetUnderline = true;
						this.richInk1.CharacterFormat = theCharFormat;

						this.icmdUnderline.ButtonState = theCharFormat.Underline;
					}
					break;
				case Keys.Y:
					if (e.Control && this.richInk1.Focused)
					{
						this.richInk1.Redo();
					}
					break;

				// Ctrl+8 toggles bullets on the current paragraph and updates the Bullet button.
				case Keys.D8:
					if (e.Control && this.richInk1.Focused)
					{
						RichInk.RichInkParagraphFormat paraFormat = this.richInk1.ParagraphFormat;
						paraFormat.Bullet = !paraFormat.Bullet;
						paraFormat.SetBullet = true;
						this.richInk1.ParagraphFormat = paraFormat;

						this.icmdBullet.ButtonState = paraFormat.Bullet;
					}
					break;
			}

			this.tbbUndo.Enabled = this.richInk1.CanUndo;
		}

		#region Format Toolbar Event Handlers          

		/// <summary>
		/// Opens the same dialogs as Edit &gt; Format, and only when the button reports Pushed.
		/// </summary>
		private void icmdFormatFont_Click(object sender, EventArgs e)
		{
			if (this.icmdFormatFont.Pushed) 
			{
				mitemEditCharacter_Click(sender, e);
			}
		}

		private void icmdBold_Click(object sender, EventArgs e)
		{
			// Every format button acts only when Pushed is true. Bold toggles like Ctrl+B: above
			// Normal becomes Normal, otherwise Bold.
			if (this.icmdBold.Pushed) 
			{
				RichInk.RichInkCharacterFormat theFormat = this.richInk1.CharacterFormat;
				theFormat.FontWeight = theFormat.FontWeight > RichInk.RichInkFontWeight.Normal ?
					RichInk.RichInkFontWeight.Normal : RichInk.RichInkFontWeight.Bold;
				theFormat.SetFontWeight = true;
				this.richInk1.CharacterFormat = theFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdItalic_Click(object sender, EventArgs e)
		{
			if (this.icmdItalic.Pushed) 
			{
				RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
				theCharFormat.Italic = !theCharFormat.Italic;
				theCharFormat.SetItalic = true;
				this.richInk1.CharacterFormat = theCharFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdUnderline_Click(object sender, EventArgs e)
		{
			if (this.icmdUnderline.Pushed) 
			{
				RichInk.RichInkCharacterFormat theCharFormat = this.richInk1.CharacterFormat;
				theCharFormat.Underline = !theCharFormat.Underline;
				theCharFormat.SetUnderline = true;
				this.richInk1.CharacterFormat = theCharFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdBullet_Click(object sender, EventArgs e)
		{
			if (this.icmdBullet.Pushed) 
			{
				RichInk.RichInkParagraphFormat paraFormat = this.richInk1.ParagraphFormat;
				paraFormat.Bullet = !paraFormat.Bullet;
				paraFormat.SetBullet = true;
				this.richInk1.ParagraphFormat = paraFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdAlignLeft_Click(object sender, EventArgs e)
		{
			if (this.icmdAlignLeft.Pushed) 
			{
				// The Set flag marks which member of the format structure the control applies; the
				// others are left as they are.
				RichInk.RichInkParagraphFormat theFormat = this.richInk1.ParagraphFormat;
				theFormat.Alignment = RichInk.RichInkParagraphAlignment.Left;
				theFormat.SetAlignment = true;
				this.richInk1.ParagraphFormat = theFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdAlignCenter_Click(object sender, EventArgs e)
		{
			if (this.icmdAlignCenter.Pushed) 
			{
				RichInk.RichInkParagraphFormat theFormat = this.richInk1.ParagraphFormat;
				theFormat.Alignment = RichInk.RichInkParagraphAlignment.Center;
				theFormat.SetAlignment = true;
				this.richInk1.ParagraphFormat = theFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdAlignRight_Click(object sender, EventArgs e)
		{
			if (this.icmdAlignRight.Pushed) 
			{
				RichInk.RichInkParagraphFormat theFormat = this.richInk1.ParagraphFormat;
				theFormat.Alignment = RichInk.RichInkParagraphAlignment.Right;
				theFormat.SetAlignment = true;
				this.richInk1.ParagraphFormat = theFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdIndentDecrease_Click(object sender, EventArgs e)
		{
			if (this.icmdIndentDecrease.Pushed) 
			{
				RichInk.RichInkParagraphFormat paraFormat = this.richInk1.ParagraphFormat;
				// The left indent drops by 2 and is clamped at 0: 1.0 becomes -1.0 and then 0.
				paraFormat.IndentLeft -= 2.0m;
				if (paraFormat.IndentLeft < 0.0m)
				{
					paraFormat.IndentLeft = 0.0m;
				}
				paraFormat.SetIndentLeft = true;
				this.richInk1.ParagraphFormat = paraFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		private void icmdIndentIncrease_Click(object sender, EventArgs e)
		{
			if (this.icmdIndentIncrease.Pushed) 
			{
				RichInk.RichInkParagraphFormat paraFormat = this.richInk1.ParagraphFormat;
				// No upper clamp here; each click adds 2 to the left indent.
				paraFormat.IndentLeft += 2.0m;
				paraFormat.SetIndentLeft = true;
				this.richInk1.ParagraphFormat = paraFormat;
				this.tbbUndo.Enabled = richInk1.CanUndo;
			}
		}

		#endregion

		#region Other Event Handlers

		/// <summary>
		/// Decides the input panel for whichever view is showing.
		/// </summary>
		private void SetSipState()
		{
			SetSipState(this.richInk1.Visible);
		}

		private void SetSipState(bool bDisplayNote)
		{
			// In the note view the panel shows only for a new or modified note in Select pen mode,
			// so an unchanged stored note opens with it hidden. In the details view it shows only
			// while the keyword or contact box has focus.
			if (bDisplayNote)
			{
				if (this.m_NoteId == 0 || this.richInk1.Modified)
				{
					if (this.richInk1.PenMode == RichInk.RichInkPenMode.Select)
					{
						FormDayNotezMain.EnableSIP(true);
					}
					else
					{
						FormDayNotezMain.EnableSIP(false);
					}
				}
				else
				{
					FormDayNotezMain.EnableSIP(false);
				}
			}
			else
			{
				if (this.tboxKeyword.Focused || this.tboxContact.Focused)
				{
					FormDayNotezMain.EnableSIP(true);
				}
				else
				{
					FormDayNotezMain.EnableSIP(false);
				}
			}
		}

		/// <summary>
		/// True shows the details panel and hides the note and header; false does the reverse.
		/// Callers toggle by passing richInk1.Visible.
		/// </summary>
		private void SetInkAndDetailControlsVisiblity(bool bDetailsVisible)
		{
			this.richInk1.Visible = !bDetailsVisible;
			this.panelHeader.Visible = !bDetailsVisible;
			this.panelDetails.Visible = bDetailsVisible;

			SetSipState(!bDetailsVisible);

			if (!bDetailsVisible)
			{
				if (this.IsTemplate)
				{
					// Header shows the template name, or the note date with the time added when
					// the DisplayTime option is on.
					this.labelNoteDate.Text = "Template: " + this.m_TemplateName;
				}
				else
				{
					this.labelNoteDate.Text = Regional.FormatDate(dtpickNoteDate.Value, Regional.ShortDatePattern);
					if (m_Options.DisplayTime)
					{
						this.labelNoteDate.Text += " " + Regional.FormatDate(dtpickNoteTime.Value, Regional.ShortTimePattern(true));
					}
				}

				this.comboCategory.Parent = this.panelHeader;
				// Combo takes the right third of the header and the label the left two thirds: at
				// width 240 the combo starts at x 160 and is 80 wide less ScaleX(2), and the label
				// is 160 less ScaleX(4).
				this.comboCategory.Bounds = new Rectangle((this.ClientSize.Width / 3) * 2, ScaleY(1), this.ClientSize.Width / 3 - ScaleX(2), this.comboCategory.Height);
				this.comboCategory.BringToFront();
				this.labelNoteDate.Width = this.ClientSize.Width / 3 * 2 - ScaleX(4);
				// The menu is cleared before being assigned, as in Initialize_MenuAndToolbar.
				this.Menu = null;
				this.Menu = this.mainMenu1;

				if (!m_EnableWM5Menu)
				{
					// Undo and Toolbar buttons act on the note only, so the details branch
					// disables them.
					this.tbbUndo.Enabled = true;
					this.tbbToolbar.Enabled = true;
				}

				this.richInk1.Focus();
			}
			else
			{
				this.comboCategory.Parent = this.panelDetails;
				this.comboCategory.Bounds = new Rectangle(ScaleX(96), ScaleY(36), ScaleX(136), this.comboCategory.Height);
				this.comboCategory.BringToFront();
				this.Menu = null;
				this.Menu = this.mainMenu2;

				
				if (!m_EnableWM5Menu)
				{
					this.tbbUndo.Enabled = false;
					this.tbbToolbar.Enabled = false;
				}

				// Showing the details empties the contact cache, so the next pick list or
				// address-book tap reads Outlook again.
				this.m_OutlookContacts.Clear();
			}
		}

		/// <summary>
		/// Lays out from the client area: the bottom toolbar and input panel come off first and the
		/// details panel fills the rest, then the header and the requested format toolbar come off
		/// for the ink control, with the format toolbar placed under the ink.
		/// </summary>
		private void AdjustControlSize()
		{
			try
			{
				if (this.IsDisposed == false)
				{
					// Example: client 240 by 268, bottom toolbar 24 high, input panel off, header
					// 22, format toolbar 19 and requested: toolbar at y 244, details panel 240 by
					// 244, ink 240 by 203.
					int clientHeight = this.ClientSize.Height;
					int clientWidth = this.ClientSize.Width;

					// The device shows the toolbar in the menu bar below the form; here it keeps the
					// bottom of the form. It is placed, not docked: Mono docks at passing client sizes
					// while the menu bar changes, and does not dock again afterwards.
					if (this.toolBar1.Parent == this)
					{
						clientHeight -= this.toolBar1.Height;
						this.toolBar1.Bounds = new Rectangle(0, clientHeight, clientWidth, this.toolBar1.Height);
					}

					// Input panel height is taken off only while enabled; inputPanel1_Changed
					// reruns this layout when that changes.
					if (this.inputPanel1.Enabled) clientHeight -= this.inputPanel1.Bounds.Height;

					this.panelHeader.Width = clientWidth;
					this.panelToolbar.Width = clientWidth;
					this.panelDetails.Size = new Size(clientWidth, clientHeight);

					clientHeight -= this.panelHeader.Bounds.Height;
					// Space follows the requested flag, not panelToolbar.Visible.
					if (this.m_bIsPanelToolbarVisible) 
					{
						clientHeight -= this.panelToolbar.Bounds.Height;
					}

					this.richInk1.Size = new Size(clientWidth, clientHeight);
					this.panelToolbar.Location = new Point(0, this.richInk1.Bounds.Bottom);

					this.labelNoteDate.Width = this.ClientSize.Width / 3 * 2 - ScaleX(4);

					// The combo is repositioned only while it sits in the visible header; in the
					// details view it keeps its panel position.
					if (this.panelHeader.Visible)
					{
						this.comboCategory.Bounds = new Rectangle((this.ClientSize.Width / 3) * 2, ScaleY(1),
							this.ClientSize.Width / 3 - ScaleX(2), this.comboCategory.Height);
					}
				}
			}
			catch (ObjectDisposedException)
			{
				// Layout requested after the form is disposed is logged and skipped.
				StatusLog.Trace("FormEditNote.AdjustControlSize: Caught ObjectDisposedException exception.");
			}
		}

		/// <summary>
		/// Templates hide the date and show the time picker only while Use current time is
		/// unchecked; notes always show date and time and hide the check box.
		/// </summary>
		private void AdjustDateTimeControls()
		{
			if (this.IsTemplate)
			{
				this.chkUseCurrentTime.Visible = true;
				this.dtpickNoteDate.Visible = false;
				this.dtpickNoteTime.Visible = !this.chkUseCurrentTime.Checked;
				this.label1.Visible = false;
			}
			else
			{
				this.chkUseCurrentTime.Visible = false;
				this.dtpickNoteDate.Visible = true;
				this.dtpickNoteTime.Visible = true;
				this.label1.Visible = true;
			}
		}

		private void FormEditNote_Resize(object sender, EventArgs e)
		{
			AdjustControlSize();
		}

		private void inputPanel1_Changed(object sender, EventArgs e)
		{
			AdjustControlSize();
		}

		/// <summary>
		/// Returns the autocompletion for the text typed so far, or null when nothing matches.
		/// </summary>
		protected override string GetMatchingEntry(object sender, string textEntry)
		{
			if (sender == this.tboxKeyword)
			{
				GetDistinctFields(textEntry, "Notes", "Keyword", m_Keywords);
				if (m_Keywords.Count > 0)
				{
					return m_Keywords[0] as string;
				}
			}
			else if (sender == this.tboxContact)
			{
				// Before the full list is cached, one Find asks Outlook for a contact whose FileAs
				// is not less than the typed text, and it counts only if it starts with that text,
				// case ignored. Example: typing gar and finding Garden Supplies returns it;
				// finding Harbor Office returns null.
				if (this.m_OutlookContacts.Count == 0)
				{
					// Contacts not loaded.
					string theFirstMatchingFileAs = null;

					PocketOutlook.Application theOlApplication = new PocketOutlook.Application();
					theOlApplication.Logon();
					
					// Get the contact subfolder of the default Inbox folder.
					PocketOutlook.Folder theContactFolder = theOlApplication.GetDefaultFolder(folderContactsConst);
					
					// Create an outlook items collection.
					PocketOutlook.ItemCollection theContactItems = theContactFolder.Items;

					// Get the first contact whose FileAs entry matches the beginning of the entered text.
					string theFilter = string.Format("[FileAs] >= \"{0}\"", textEntry);
					Contact theFoundContact = theContactItems.Find(theFilter) as Contact;
					if (theFoundContact != null)
					{
						theFirstMatchingFileAs = theFoundContact.FileAs;
						theFoundContact.Dispose();
					}

					// Outlook objects are disposed and the session logged off on every lookup.
					theContactItems.Dispose();
					theContactFolder.Dispose();
					theOlApplication.Logoff();
					theOlApplication.Dispose();

					if (theFirstMatchingFileAs != null && theFirstMatchingFileAs.ToLower().StartsWith(textEntry.ToLower()))
					{
						// Return first matching filer as.
						return theFirstMatchingFileAs;
					}
				}
				else
				{
					// Once the cache is loaded, matching uses the cached list through GetContacts
					// and returns its first entry.
					if (m_Contacts == null || (object)m_Contacts == (object)m_OutlookContacts)
						m_Contacts = new ArrayList();
					GetContacts(textEntry);
					if (m_Contacts.Count > 0)
					{
						return m_Contacts[0] as string;
					}
				}
			}

			// No matching entry.
			return null;
		}

		/// <summary>
		/// Fills and shows the shared pick list for the tapped button, or hides it when nothing
		/// matches. The filter is the text before the selection when there is one: Gardening with
		/// ning selected from index 5 filters on Garde.
		/// </summary>
		protected override void BindPickList(System.Windows.Forms.Control control)
		{
			if (control == this.pboxKeyword)
			{
				int tboxIndex = this.tboxKeyword.SelectionLength > 0 ? this.tboxKeyword.SelectionStart : this.tboxKeyword.Text.Length;
				GetDistinctFields(this.tboxKeyword.Text.Substring(0, tboxIndex), "Notes", "Keyword", m_Keywords);
				if (m_Keywords.Count > 0)
				{
					this.lboxPickList.DataSource = m_Keywords;
					lboxPickList_SetBounds(ScaleY(75));
					// The CurrencyManager is refreshed so the list box shows the list's current
					// contents.
					CurrencyManager cmgr = (CurrencyManager)this.BindingContext[this.m_Keywords];
					cmgr.Refresh();
					this.lboxPickList.Visible = true;
					this.lboxPickList.BringToFront();
					this.lboxPickList.Focus();
					// Records which text box and button the shown list belongs to.
					this.lboxPickList_LinkedTextBox = this.tboxKeyword;
					this.lboxPickList_LinkedPictureBox = this.pboxKeyword;
				}
				else
				{
					this.lboxPickList.Visible = false;
				}
			}
			else if (control == this.pboxContact)
			{
				int tboxIndex = this.tboxContact.SelectionLength > 0 ? this.tboxContact.SelectionStart : this.tboxContact.Text.Length;
				GetContacts(this.tboxContact.Text.Substring(0, tboxIndex));
				if (m_Contacts.Count > 0)
				{
					this.lboxPickList.DataSource = m_Contacts;
					// The contact list is placed lower than the keyword list, under the contact
					// row.
					lboxPickList_SetBounds(ScaleY(104));
					CurrencyManager cmgr = (CurrencyManager)this.BindingContext[this.m_Contacts];
					cmgr.Refresh();
					this.lboxPickList.Visible = true;
					this.lboxPickList.BringToFront();
					this.lboxPickList.Focus();
					this.lboxPickList_LinkedTextBox = this.tboxContact;
					this.lboxPickList_LinkedPictureBox = this.pboxContact;
				}
				else
				{
					this.lboxPickList.Visible = false;
				}
			}
		}

		#endregion

		/// <summary>
		/// Tapping the header or its date label opens the details view.
		/// </summary>
		private void panelHeader_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SetInkAndDetailControlsVisiblity(true);
		}

		/// <summary>
		/// Shows Outlook's own display of the contact whose FileAs equals the contact text. With
		/// the cache loaded and no case-insensitive match in it, Outlook is not queried; with an
		/// empty cache the query always runs. BinarySearch relies on the cache being in the same
		/// case-insensitive order.
		/// </summary>
		private void pboxAddressBook_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Hide the Pick List
			this.lboxPickList.Visible = false;

			if (this.tboxContact.Text.Length > 0)
			{
				// Check if the Outlook database has already been loaded
				bool bLoadOutlook = true;
				if (this.m_OutlookContacts.Count != 0)
				{
					FormEditNote.StringCaseInsensitiveComparer comparer = new FormEditNote.StringCaseInsensitiveComparer();
					int idx = this.m_OutlookContacts.BinarySearch(0, this.m_OutlookContacts.Count, this.tboxContact.Text, comparer);
					if (idx < 0)
					{
						// The contact selected is not present in the Outlook database
						bLoadOutlook = false;
					}
				}
				if (bLoadOutlook)
				{
					// Launch the Addressbook
					PocketOutlook.Application theOlApplication = new PocketOutlook.Application();
					theOlApplication.Logon();
					
					// Get the contact subfolder of the default Inbox folder.
					PocketOutlook.Folder theContactFolder = theOlApplication.GetDefaultFolder(folderContactsConst);

					PocketOutlook.ItemCollection theContactItems = theContactFolder.Items;
					// Unlike GetMatchingEntry this filter asks for equality, so only an exact
					// FileAs is displayed.
					string theFilter = string.Format("[FileAs] = \"{0}\"", this.tboxContact.Text);
					Contact theFoundContact = theContactItems.Find(theFilter) as Contact;
					if (theFoundContact != null)
					{
						theFoundContact.Display();
						theFoundContact.Dispose();
					}
					theContactItems.Dispose();
					theContactFolder.Dispose();
					theOlApplication.Logoff();
					theOlApplication.Dispose();
				}
			}
		}

		#region Template/Note Methods

		/// <summary>
		/// IsTemplate is set before SetNewDefaults, so no default template is applied and Set
		/// Cursor Location appears. The cursor offset starts at 0.
		/// </summary>
		public void NewTemplate(string templateName)
		{
			this.IsTemplate = true;
			SetNewDefaults(DateTime.Now.Date, false);
			m_TemplateCursorLoc = 0;
			m_TemplateModFields = 32767;
			m_TemplateName = templateName;
		}

		/// <summary>
		/// Prepares a blank note. LicensedToUse gets 3 once lastLicenseCheck has passed, which then
		/// moves a day ahead, and 0 on other calls.
		/// </summary>
		public void NewNote(DateTime currentViewDay, bool bUseCurrentViewDay)
		{
			// Perform the license check (forced every 24 hours)
			if (lastLicenseCheck < DateTime.Now)
			{
				FormDayNotezMain.LicensedToUse(3);
				lastLicenseCheck = DateTime.Now.AddDays(1);
			}
			else
			{
				FormDayNotezMain.LicensedToUse(0);
			}
			this.IsTemplate = false;
			SetNewDefaults(currentViewDay, bUseCurrentViewDay);
			StatusLog.LogElapsedTime("NewNote: Exiting method");
		}

		/// <summary>
		/// Shared reset for new notes and templates: builds menu and combo if needed, clears the
		/// ink control, sets date, rounded time and empty fields, applies the default template for
		/// notes, then takes baselines and clears Modified flags so an untouched form saves
		/// nothing.
		/// </summary>
		public void SetNewDefaults(DateTime currentViewDay, bool bUseCurrentViewDay)
		{
			//Hack to make WM5 work
			Initialize_MenuAndToolbar();
			Initialize_CategoryComboBox();

			DateTime newDate;
			DateTime theDate = DateTime.Now;
			int rawHour = theDate.Hour;
			int rawMinute = theDate.Minute;
			
			SetRichInkDefaults();
			m_NoteId = 0;
			m_bSetDrawingMode = false;

			// With NewNoteUseTodaysDate on, today wins unless the caller forces the viewed day
			// through bUseCurrentViewDay.
			if (m_Options.NewNoteUseTodaysDate && !bUseCurrentViewDay)
			{
				newDate = DateTime.Now.Date;
			}
			else
			{
				newDate = currentViewDay.Date;
			}

			// Round off the Time.
			int roundBy = (int)m_Options.NewNoteTimeRoundBy;
			// Rounds the current time to the nearest multiple of roundBy minutes, ties going down;
			// values below 15 skip rounding, and seconds are kept. With 15: minute 23 leaves 8,
			// above 7, so 7 is added for :30; minute 22 leaves 7, not above 7, so 7 is taken off
			// for :15.
			if (roundBy >= 15)
			{
				int remainder = rawMinute % roundBy;
				theDate = theDate.AddMinutes(
					(remainder > roundBy / 2 ? roundBy : 0) - remainder);
			}
			// Later reads use only the date of the date picker and the time of day of the time
			// picker.
			this.dtpickNoteDate.Value = newDate.Date;
			this.dtpickNoteTime.Value = theDate;

			// Use current time starts checked; it only matters for templates.
			this.chkUseCurrentTime.Checked = true;

			this.comboCategory.SelectedValue = FormListMgr.CategoryIdUnfiled;
			this.tboxContact.Text = String.Empty;
			this.tboxKeyword.Text = String.Empty;
			this.chkPrivate.Checked = false;
			this.chkFollowup.Checked = false;

			// With m_NoteId 0 and the ink just reset, LoadTemplate applies every field of the
			// default template rather than inserting its body.
			if (!this.IsTemplate && m_Options.NewNoteTemplateId != FormListMgr.TemplateIdNoneSelected)
			{
				LoadTemplate(m_Options.NewNoteTemplateId, false);
			}

			// Baselines are taken after the default template so its values do not count as user
			// changes.
			m_OrigNoteTime = this.dtpickNoteDate.Value.Date + this.dtpickNoteTime.Value.TimeOfDay;
			m_OrigCategory = (int)this.comboCategory.SelectedValue;
			m_OrigPrivate = this.chkPrivate.Checked;
			m_OrigFollowup = this.chkFollowup.Checked;

			this.richInk1.Modified = false;
			this.tboxContact.Modified = false;
			this.tboxKeyword.Modified = false;
			m_DisplayDetailsOnly = false;
			this.richInk1.Focus();
		}

		/// <summary>
		/// Puts the ink control in Typing view at 100% with window wrap, clears all content, and
		/// applies the option font and pen. Modified is reset last so these settings do not count
		/// as edits.
		/// </summary>
		private void SetRichInkDefaults()
		{
			this.richInk1.View = RichInk.RichInkView.Typing;
			this.richInk1.InkLayer = RichInk.RichInkInkLayer.SmartInk;
			this.richInk1.PageStyle = RichInk.RichInkPageStyle.None;
			this.richInk1.PenMode = RichInk.RichInkPenMode.Select;
			this.richInk1.ZoomPercent = RichInk.RichInkZoomPercent.ZoomPercent100;
			this.richInk1.VoiceBarEnable = false;
			this.richInk1.VoiceBarPosition = RichInk.RichInkVoiceBarPos.Bottom;
			this.richInk1.WrapMode = RichInk.RichInkWrapMode.WrapToWindow;
			this.richInk1.ClearAll();

			RichInk.RichInkCharacterFormat theCharFormat = new RichInk.RichInkCharacterFormat();
			theCharFormat.FontName = m_Options.DefaultFontFamily;
			theCharFormat.FontSize = (int)m_Options.DefaultFontSize;
			theCharFormat.SetFontName = true;
			theCharFormat.SetFontSize = true;
			this.richInk1.CharacterFormat = theCharFormat;

			RichInk.RichInkPenFormat thePenFormat = new RichInk.RichInkPenFormat();
			thePenFormat.Color = m_Options.CurrentPenColor;
			thePenFormat.FillColor = m_Options.CurrentPenFillColor;
			thePenFormat.Filled = m_Options.CurrentPenFilled;
			thePenFormat.Weight = m_Options.CurrentPenWeight;
			thePenFormat.SetFillColor = true;
			thePenFormat.SetColor = true;
			thePenFormat.SetFilled = true;
			thePenFormat.SetWeight = true;
			this.richInk1.PenFormat = thePenFormat;
			
			this.richInk1.Modified = false;
		}

		/// <summary>
		/// Loads one note into the form. A missing row is logged and leaves the cleared defaults;
		/// errors are shown, not thrown, and the database is closed in every case.
		/// </summary>
		public void LoadData(int noteId)
		{
			SqlCeCommand cmdCe = null;
			SqlCeDataReader dreader = null;

			//Hack to make WM5 work
			Initialize_MenuAndToolbar();
			Initialize_CategoryComboBox();

			FormDayNotezMain.LicensedToUse(0);

			this.IsTemplate = false;
			m_NoteId = noteId;

			try
			{
				this.SetRichInkDefaults();

				string sqlcmd = "SELECT * FROM Notes WHERE UniqueId = " + m_NoteId.ToString();
				cmdCe = m_Db.Command(sqlcmd);
				dreader = cmdCe.ExecuteReader();
				if (dreader.Read())
				{
					// Stored ink data is preferred; a null ink column falls back to the plain text
					// column.
					byte[] inkdata = dreader[DayNotezDb.tabNameNotes.FldNoteRTFIndex] as byte[];
					if(inkdata != null) 
					{
						this.richInk1.Format = RichInk.RichInkFormat.PocketWordInk;
						this.richInk1.Data = inkdata;
					}
					else 
					{
						this.richInk1.Format = RichInk.RichInkFormat.UText;
						this.richInk1.Text = (string)dreader[DayNotezDb.tabNameNotes.FldNoteTextIndex];
					}

					// Both pickers get the full note time; later reads take the date from one and
					// the time from the other.
					dtpickNoteDate.Value    = (DateTime)dreader[DayNotezDb.tabNameNotes.FldNoteDateIndex];
					dtpickNoteTime.Value    = (DateTime)dreader[DayNotezDb.tabNameNotes.FldNoteDateIndex];
					m_CreateTimestamp       = (DateTime)dreader[DayNotezDb.tabNameNotes.FldCreatedIndex];
					this.comboCategory.SelectedValue = (int)dreader[DayNotezDb.tabNameNotes.FldCategoryIndex];
					this.tboxContact.Text   = (string)dreader[DayNotezDb.tabNameNotes.FldContactIndex];
					this.tboxKeyword.Text   = (string)dreader[DayNotezDb.tabNameNotes.FldKeywordIndex];

					object theValue = dreader[DayNotezDb.tabNameNotes.FldFollowupIndex];
					// Any value that is not a bool, such as DBNull, reads as false.
					this.chkFollowup.Checked = theValue is bool ? (bool)theValue : false;

					theValue = dreader[DayNotezDb.tabNameNotes.FldPrivateIndex];
					this.chkPrivate.Checked = theValue is bool ? (bool)theValue : false;

					// Re-applies the companion settings of whatever view the control reports after
					// loading.
					switch (this.richInk1.View)
					{
						case RichInk.RichInkView.Typing:
							SetViewTyping();
							break;
						case RichInk.RichInkView.Drawing:
							SetViewDrawing();
							break;
						case RichInk.RichInkView.Writing:
							SetViewWriting();
							break;
					}
					this.richInk1.Modified = false;
					this.tboxContact.Modified = false;
					this.tboxKeyword.Modified = false;

					// Baseline is the stored full note time, which matches how SaveData combines
					// date and time.
					m_OrigCategory = (int)this.comboCategory.SelectedValue;
					m_OrigNoteTime = (DateTime)dreader[DayNotezDb.tabNameNotes.FldNoteDateIndex];
					m_OrigPrivate = this.chkPrivate.Checked;
					m_OrigFollowup = this.chkFollowup.Checked;
					m_DisplayDetailsOnly = false;
				}
				else
				{
					StatusLog.Log("LoadData: Failed to read note record. ID=<{0}> SQL=<{1}>", noteId, sqlcmd);
				}
			}
			catch (SqlCeException ex)
			{
				m_Db.ShowErrors(ex, String.Empty);
			}
			catch (Exception ex)
			{
				FormDayNotezMain.ShowErrors(ex);
			}
			finally
			{
				try
				{
					m_Db.Close();
				}
				catch
				{
				}
				
				if (dreader != null) dreader.Dispose();
				if (cmdCe != null) cmdCe.Dispose();
			}
		}

		/// <summary>
		/// Opens a stored template for editing: IsTemplate is set, then the bool overload with true
		/// loads every field and takes baselines. The name passed here then replaces the one read
		/// from the row.
		/// </summary>
		public void LoadTemplate(int uniqueId, string templateName)
		{
			//Hack to make WM5 work
			Initialize_MenuAndToolbar();
			Initialize_CategoryComboBox();
			
			m_NoteId = uniqueId;
			this.SetRichInkDefaults();
			this.IsTemplate = true;
			this.LoadTemplate(uniqueId, true);
			m_TemplateName = templateName;

			try
			{
				m_Db.Close();
			}
			catch
			{
				
			}
			m_DisplayDetailsOnly = false;
		}

		/// <summary>
		/// Two modes. Editing a template, or a new untouched note, takes every field from the
		/// template; otherwise only the template body is inserted at the caret.
		/// </summary>
		public void LoadTemplate(int uniqueId, bool isEditingTemplate)
		{
			SqlCeCommand cmdCe = null;
			SqlCeDataReader dreader = null;

			if (isEditingTemplate)
			{
				m_NoteId = uniqueId;
			}

			try
			{
				string sqlcmd = "SELECT * FROM Templates WHERE UniqueId = " + uniqueId.ToString();
				cmdCe = m_Db.Command(sqlcmd);
				dreader = cmdCe.ExecuteReader();
				if (dreader.Read())
				{
					// Untouched means m_NoteId is 0 and the ink control is not modified.
					if (isEditingTemplate || (m_NoteId == 0 && !this.richInk1.Modified))
					{
						if (isEditingTemplate)
						{
							m_TemplateName = (string)dreader[DayNotezDb.tabNameTemplates.FldNameIndex];
							m_CreateTimestamp = (DateTime)dreader[DayNotezDb.tabNameTemplates.FldCreatedIndex];
						}
						m_TemplateModFields = 0;
						this.comboCategory.SelectedValue = (int)dreader[DayNotezDb.tabNameTemplates.FldCategoryIndex];
						this.tboxKeyword.Text = (string)dreader[DayNotezDb.tabNameTemplates.FldKeywordIndex];
						this.tboxContact.Text = (string)dreader[DayNotezDb.tabNameTemplates.FldContactIndex];
						DateTime theTime = (DateTime)dreader[DayNotezDb.tabNameTemplates.FldTimeIndex];
						// A stored time equal to the picker's MinDate marks Use current time; a
						// note using the template then keeps its own time, while an edited
						// template shows the stored value.
						this.chkUseCurrentTime.Checked = theTime == this.dtpickNoteTime.MinDate;
						if (isEditingTemplate || !this.chkUseCurrentTime.Checked) 
						{
							this.dtpickNoteTime.Value = theTime;
						}

						object theValue = dreader[DayNotezDb.tabNameTemplates.FldPrivateIndex];
						this.chkPrivate.Checked = theValue is bool ? (bool)theValue : false;

						theValue = dreader[DayNotezDb.tabNameTemplates.FldFollowupIndex];
						this.chkFollowup.Checked = theValue is bool ? (bool)theValue : false;
						// Template bodies are stored and read as RTF.
						this.richInk1.Format = RichInk.RichInkFormat.RTF;
						this.richInk1.Data = (byte[])dreader[DayNotezDb.tabNameTemplates.FldTextIndex];
						m_TemplateCursorLoc = (int)dreader[DayNotezDb.tabNameTemplates.FldCursorLocIndex];
						this.richInk1.Selection = new RichInk.SelectionInfo(m_TemplateCursorLoc, 0);

						RichInk.RichInkParagraphFormat parFormat = this.richInk1.ParagraphFormat;
						if (parFormat.Bullet && parFormat.IndentFirstLine == -2.5m)
						{
							parFormat.IndentFirstLine = 0.0m;
							parFormat.SetIndentFirstLine = true;
							this.richInk1.ParagraphFormat = parFormat;
						}

						// A view mode that is not an int, or not one of the three views, becomes
						// Typing; a known mode also applies its view settings.
						theValue = dreader[DayNotezDb.tabNameTemplates.FldViewModeIndex];
						if (theValue is int)
						{
							m_TemplateViewMode = (int)theValue;
							switch (m_TemplateViewMode)
							{
								case (int)RichInk.RichInkView.Drawing:
									SetViewDrawing();
									break;
								case (int)RichInk.RichInkView.Writing:
									SetViewWriting();
									break;
								case (int)RichInk.RichInkView.Typing:
									SetViewTyping();
									break;
								default:
									m_TemplateViewMode = (int)RichInk.RichInkView.Typing;
									break;
							}
						}
						else
						{
							m_TemplateViewMode = (int)RichInk.RichInkView.Typing;
						}

						this.richInk1.Modified = false;
						this.tboxKeyword.Modified = false;
						this.tboxContact.Modified = false;

						// Baselines are taken only when editing a template, since SaveTemplate
						// compares against them; a note keeps the baselines set by SetNewDefaults
						// or LoadData.
						if (isEditingTemplate)
						{
							m_OrigCategory = (int)this.comboCategory.SelectedValue;
							m_OrigNoteTime = chkUseCurrentTime.Checked ? this.dtpickNoteTime.MinDate : this.dtpickNoteTime.Value;
							m_OrigPrivate = this.chkPrivate.Checked;
							m_OrigFollowup = this.chkFollowup.Checked;
							m_OrigCursorLoc = m_TemplateCursorLoc;
							m_OrigViewMode = m_TemplateViewMode;
						}
						if (isEditingTemplate && theTime.Year == 1753)
						{
							theTime = this.dtpickNoteTime.MinDate;
							chkUseCurrentTime.Checked = true;
						}
					}
					else
					{
						int startOffset = this.richInk1.Selection.StartOffset;
						this.richInk1.Format = RichInk.RichInkFormat.RTF;
						this.richInk1.SelectedData = (byte[])dreader[DayNotezDb.tabNameTemplates.FldTextIndex];
						// After insertion the caret moves to this template's cursor offset, counted
						// from where the insertion started. Example: caret at 40 with a stored
						// offset of 5 puts the caret at 45.
						this.richInk1.Selection = new RichInk.SelectionInfo(
							startOffset + (int)dreader[DayNotezDb.tabNameTemplates.FldCursorLocIndex], 0);
					}
				}
				else
				{
					StatusLog.Log("LoadTemplate: Failed to read note record. ID=<{0}> SQL=<{1}>", uniqueId, sqlcmd);
				}
			}
			catch (SqlCeException ex)
			{
				m_Db.ShowErrors(ex, String.Empty);
			}
			catch (Exception ex)
			{
				FormDayNotezMain.ShowErrors(ex);
			}
			finally
			{
				if (dreader != null) dreader.Dispose();
				if (cmdCe != null) cmdCe.Dispose();
			}
		}

		/// <summary>
		/// A successful write sets the result to OK, which stays OK until Load or Ctrl+N resets it.
		/// The pen format is copied to the options on every call, even when nothing is written.
		/// </summary>
		private void Save()
		{
			if (!this.IsTemplate)
			{
				if (SaveData())
				{
					this.m_CurrentDialogResult = DialogResult.OK;
				}
			}
			else
			{
				if (SaveTemplate())
				{
					this.m_CurrentDialogResult = DialogResult.OK;
				}
			}

			// Update the pen format options.
			OpenNETCF.Windows.Forms.RichInk.RichInkPenFormat thePenFormat = this.richInk1.PenFormat;
			m_Options.CurrentPenColor = thePenFormat.Color;
			m_Options.CurrentPenFillColor = thePenFormat.FillColor;
			m_Options.CurrentPenFilled = thePenFormat.Filled;
			m_Options.CurrentPenWeight = thePenFormat.Weight;
		}

		/// <summary>
		/// Writes the note only when some field differs from its baseline, inserting when m_NoteId
		/// is 0 and updating otherwise; returns true only after a write. Each change sets its own
		/// bit in modFields, which is only tested for being non-zero.
		/// </summary>
		private bool SaveData()
		{
			bool bSaved = false;
			SqlCeCommand cmdCe = null;

			DateTime noteTime = this.dtpickNoteDate.Value.Date + this.dtpickNoteTime.Value.TimeOfDay;
			this.richInk1.Format = RichInk.RichInkFormat.UText;

			int modFields = 0;
			if (this.richInk1.Modified)
			{
				// Ink changes on a new note count only when the text is not empty or drawing view
				// was chosen, so a new note with no content is not stored.
				if (m_NoteId != 0 || this.richInk1.DataLength > 0 || m_bSetDrawingMode) modFields |= 32;
			}
			if (this.tboxKeyword.Modified) modFields |= 128;
			if (this.tboxContact.Modified) modFields |= 256;

			if (m_OrigCategory != (int)this.comboCategory.SelectedValue) modFields |= 1;
			// Compares the full date and time, so a one-minute move of the time picker is a
			// change.
			if (m_OrigNoteTime != noteTime) modFields |= 8;
			if (m_OrigPrivate != this.chkPrivate.Checked) modFields |= 16;
			if (m_OrigFollowup != this.chkFollowup.Checked) modFields |= 512;
			
			if (modFields != 0)
			{
				try
				{
					if (m_NoteId == 0)
					{
						cmdCe = m_Db.BuildInsertStatement("Notes",
							DayNotezDb.tabNameNotes.Fields,
							DayNotezDb.tabNameNotes.Types,
							"UniqueId");
					}
					else
					{
						cmdCe = m_Db.BuildUpdateStatement("Notes",
							DayNotezDb.tabNameNotes.Fields,
							DayNotezDb.tabNameNotes.Types,
							"UniqueId");
					}

					//insert into the database
					cmdCe.Parameters[0].Value = this.comboCategory.SelectedValue;
					// Parameters are set by position in the table's field order; the update
					// statement's last parameter is the key, set below.
					cmdCe.Parameters[2].Value = DateTime.Now;
					// A new note's created time equals this modified time; an existing note keeps
					// m_CreateTimestamp.
					cmdCe.Parameters[1].Value =
						m_NoteId == 0 ? cmdCe.Parameters[2].Value :
						m_CreateTimestamp;
					cmdCe.Parameters[3].Value = noteTime;
					cmdCe.Parameters[4].Value = this.chkPrivate.Checked;
					// Both forms are stored: the plain text read under UText, then the ink data
					// under PocketWordInk.
					this.richInk1.Format = RichInk.RichInkFormat.UText;
					cmdCe.Parameters[5].Value = this.richInk1.Text;
					this.richInk1.Format = RichInk.RichInkFormat.PocketWordInk;
					cmdCe.Parameters[6].Value = this.richInk1.Data;
					// The ink byte array is bound as Image for the binary column.
					cmdCe.Parameters[6].SqlDbType = System.Data.SqlDbType.Image;
					cmdCe.Parameters[7].Value = this.tboxKeyword.Text;
					cmdCe.Parameters[8].Value = this.tboxContact.Text;
					cmdCe.Parameters[9].Value = this.chkFollowup.Checked;
					cmdCe.Parameters[10].Value = this.richInk1.HasVoice;
					cmdCe.Parameters[11].Value = false;
					if (m_NoteId != 0)
					{
						cmdCe.Parameters[cmdCe.Parameters.Count-1].Value = m_NoteId;
					}
					else
					{
						m_CreateTimestamp = (DateTime)cmdCe.Parameters[2].Value;
					}

					cmdCe.ExecuteNonQuery();
					if (m_NoteId == 0)
					{
						// The new row's key is read back with @@IDENTITY on the same command and
						// becomes m_NoteId, so later saves update that row.
						cmdCe.CommandText = "SELECT @@IDENTITY FROM Notes";
						m_NoteId = System.Decimal.ToInt32(((System.Data.SqlTypes.SqlDecimal)cmdCe.ExecuteScalar()).Value);
						// The sync table gets true for a new record and false for an update.
						m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Note, m_NoteId, true, false);
					}
					else
					{
						m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Note, m_NoteId, false, false);
					}

					// Reset values.
					bSaved = true;
					// New baselines make the next save, such as auto-save, write nothing until
					// something changes again.
					this.richInk1.Modified = false;
					this.tboxKeyword.Modified = false;
					this.tboxContact.Modified = false;
					m_OrigCategory = (int)this.comboCategory.SelectedValue;
					m_OrigNoteTime = noteTime;
					m_OrigPrivate = this.chkPrivate.Checked;
					m_OrigFollowup = this.chkFollowup.Checked;
				}
				catch (SqlCeException ex)
				{
					m_Db.ShowErrors(ex, String.Empty);
				}
				catch (Exception ex)
				{
					FormDayNotezMain.ShowErrors(ex);
				}
				finally
				{
					if (cmdCe != null) cmdCe.Dispose();
				}
			}

			return bSaved;
		}

		/// <summary>
		/// Same pattern as SaveData for the Templates table, with its own change bits and an RTF
		/// body; a template not yet stored is written even when nothing changed.
		/// </summary>
		private bool SaveTemplate()
		{
			SqlCeCommand cmdCe = null;
			bool bSaved = false;
			try
			{
				// Use current time is stored as the picker's MinDate, the marker LoadTemplate
				// tests for.
				DateTime noteTime = this.chkUseCurrentTime.Checked ? this.dtpickNoteTime.MinDate : this.dtpickNoteTime.Value;

				// The current view is stored so LoadTemplate can restore it.
				m_TemplateViewMode = (int)this.richInk1.View;

				int modFields = 0;
				if (this.richInk1.Modified) modFields |= 128;
				if (this.tboxKeyword.Modified) modFields |= 256;
				if (this.tboxContact.Modified) modFields |= 512;

				if (m_OrigCategory != (int)this.comboCategory.SelectedValue) modFields |= 1;
				if (m_OrigNoteTime != noteTime) modFields |= 32;
				if (m_OrigPrivate != this.chkPrivate.Checked) modFields |= 2;
				if (m_OrigFollowup != this.chkFollowup.Checked) modFields |= 1024;
				if (m_OrigCursorLoc != m_TemplateCursorLoc) modFields |= 16;
				if (m_OrigViewMode != m_TemplateViewMode) modFields |= 2048;

				if (modFields != 0 || m_NoteId == 0)
				{
					// Change bits accumulate in m_TemplateModFields across saves, with 8 added on
					// every write.
					m_TemplateModFields |= modFields;
					m_TemplateModFields |= 8;

					if (m_NoteId == 0)
					{
						cmdCe = m_Db.BuildInsertStatement("Templates",
							DayNotezDb.tabNameTemplates.Fields,
							DayNotezDb.tabNameTemplates.Types,
							"UniqueId");
					}
					else
					{
						cmdCe = m_Db.BuildUpdateStatement("Templates",
							DayNotezDb.tabNameTemplates.Fields,
							DayNotezDb.tabNameTemplates.Types,
							"UniqueId");
					}
					//insert into the database
					cmdCe.Parameters[0].Value = this.comboCategory.SelectedValue;
					cmdCe.Parameters[1].Value = this.chkPrivate.Checked;
					cmdCe.Parameters[3].Value = DateTime.Now;
					cmdCe.Parameters[4].Value = m_TemplateCursorLoc;
					cmdCe.Parameters[5].Value = noteTime;
					cmdCe.Parameters[6].Value = m_TemplateName;
					this.richInk1.Format = RichInk.RichInkFormat.RTF;
					cmdCe.Parameters[7].Value = this.richInk1.Data;
					cmdCe.Parameters[7].SqlDbType = System.Data.SqlDbType.Image;
					cmdCe.Parameters[8].Value = this.tboxKeyword.Text;
					cmdCe.Parameters[9].Value = this.tboxContact.Text;
					cmdCe.Parameters[10].Value = this.chkFollowup.Checked;
					cmdCe.Parameters[2].Value =
						m_NoteId == 0 ? cmdCe.Parameters[3].Value :
						m_CreateTimestamp;
					cmdCe.Parameters[11].Value = m_TemplateViewMode;
					if (m_NoteId != 0)
					{
						cmdCe.Parameters[cmdCe.Parameters.Count-1].Value = m_NoteId;
					}
					else
					{
						m_CreateTimestamp = (DateTime)cmdCe.Parameters[2].Value;
					}

					cmdCe.ExecuteNonQuery();
					if (m_NoteId == 0)
					{
						cmdCe.CommandText = "SELECT @@IDENTITY FROM Templates";
						m_NoteId = System.Decimal.ToInt32(((System.Data.SqlTypes.SqlDecimal)cmdCe.ExecuteScalar()).Value);
						m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Template, m_NoteId, true, false);
					}
					else
					{
						m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Template, m_NoteId, false, false);
					}

					// Reset values.
					bSaved = true;
					this.richInk1.Modified = false;
					this.tboxKeyword.Modified = false;
					this.tboxContact.Modified = false;
					m_OrigCategory = (int)this.comboCategory.SelectedValue;
					m_OrigNoteTime = noteTime;
					m_OrigPrivate = this.chkPrivate.Checked;
					m_OrigFollowup = this.chkFollowup.Checked;
					m_OrigCursorLoc = m_TemplateCursorLoc;
					m_OrigViewMode = m_TemplateViewMode;
				}
			}
			catch (SqlCeException ex)
			{
				m_Db.ShowErrors(ex, String.Empty);
			}
			catch (Exception ex)
			{
				FormDayNotezMain.ShowErrors(ex);
			}
			finally
			{
				if (cmdCe != null) cmdCe.Dispose();
			}
			return bSaved;
        }

		#endregion
		
		/// <summary>
		/// Runs each time the form is shown: clears the saved-note lists, hooks database closing
		/// and the message filter, marks the form in use, and restores toolbar and voice bar state
		/// from the options. Undo history is cleared after loading, and auto-save starts last.
		/// </summary>
		private void FormEditNote_Load(object sender, EventArgs e)
		{
			StatusLog.LogElapsedTime("FormEditNote_Load: Entered method");

			m_NoteIds.Clear();
			m_NoteDates.Clear();

			m_Db.Closing += new EventHandler(this.Db_Closing);
			
			OpenNETCF.Windows.Forms.ApplicationEx.AddMessageFilter(m_WinMsgFilter);
			m_WinMsgFilter.Initialize();
			m_IsFormInUse = true;

			this.m_CurrentDialogResult = System.Windows.Forms.DialogResult.Cancel;

			// Opens on the details panel when DisplayDetailsOnly is set, otherwise on the note.
			SetInkAndDetailControlsVisiblity(this.m_DisplayDetailsOnly);
			
			// The time format follows the regional short time pattern; one ending in t with an
			// escaped M is changed to end in tt, the full AM/PM designator.
			dtpickNoteTime.CustomFormat = Regional.ShortTimePattern(false);
			if (dtpickNoteTime.CustomFormat.EndsWith("t\\M"))
			{
				dtpickNoteTime.CustomFormat = dtpickNoteTime.CustomFormat.Replace("t\\M", "tt");
			}

			cmTemplateList_Populate();

			tbbDetails.Pushed = m_DisplayDetailsOnly;
			// The toolbar flag is restored from the options and pushed onto the button in one
			// step.
			tbbToolbar.Pushed = m_bIsPanelToolbarVisible = m_Options.CurrentNoteToolbarState;
			this.richInk1.VoiceBarEnable = m_Options.CurrentNoteVoicebarState;
			if (this.panelToolbar.Visible) SetToolbarButtonStates();
			SetToolbarVisiblity(m_bIsPanelToolbarVisible);
			// The device gives the form the whole screen, and so a Resize that lays it out; here it
			// keeps its size, and Mono settles its client area (less the menu bar) only once it
			// shows: it is laid out then.
			this.BeginInvoke(new MethodInvoker(AdjustControlSize));

			// The Note item joins the details menu only in WM5 details-only mode and is never
			// added twice; in every other case it is removed.
			if (m_EnableWM5Menu && m_DisplayDetailsOnly)
			{
				//Bugfix: 1050151.  Don't add this menu item if it alread exists.
				if (!this.mainMenu2.MenuItems.Contains(this.mitemNote2))
				{
					this.mainMenu2.MenuItems.Add(this.mitemNote2);
				}
			}
			else
			{
				if (this.mainMenu2.MenuItems.Contains(this.mitemNote2))
				{
					this.mainMenu2.MenuItems.Remove(this.mitemNote2);
				}
			}

			AdjustDateTimeControls();

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			this.richInk1.ClearUndo();
			this.tbbUndo.Enabled = richInk1.CanUndo;
			this.richInk1.Focus();
			// 180000 ms is three minutes.
			m_TimerAutoSave.Interval = 180000;
			m_TimerAutoSave.Enabled = true;
			StatusLog.LogElapsedTime("FormEditNote_Load: Leaving method");
		}

		/// <summary>
		/// Saves when the database raises Closing; in WM5 details-only mode the Note item first
		/// leaves the details menu.
		/// </summary>
		private void Db_Closing(object sender, EventArgs e)
		{
			if (m_EnableWM5Menu && m_DisplayDetailsOnly)
			{
				this.mainMenu2.MenuItems.Remove(this.mitemNote2);
			}
			Save();
		}

		//
		// Return the singleton form.
		//
		public static FormEditNote Form
		{
			// A shared form that throws ObjectDisposedException on setting Text is disposed and
			// recreated. When the shared form is in use, a new unshared form is returned instead,
			// so two editors can be open. Each path calls Initialize right after construction.
			get
			{
				if (s_Form != null) {
					//
					// Workaround for the infamous .NET CF 'object already disposed' exception.
					// See KB article 811174.
					//
					try {
						s_Form.Text = String.Empty;
					}
					catch (ObjectDisposedException) {
						s_Form.Dispose(false);
						s_Form = null;
					}
				}						
   
				//
				// Create the form if it does not yet exist.
				//
				if (s_Form == null) {
					s_Form = new FormEditNote();
					s_Form.Initialize();
				}

				if (s_Form.m_IsFormInUse)
				{
					FormEditNote form = new FormEditNote();
					form.Initialize();
					return form;
				}

				return s_Form;
			}
		}
		/// <summary>
		/// True when a shared form exists; reading it never creates one.
		/// </summary>
		public static bool HasStaticForm
		{
			get { return s_Form != null; }
		}

		#region Form Closing Events

		/// <summary>
		/// Closing while the details view was opened from the note goes back to the note and is
		/// cancelled. Otherwise toolbar and voice bar states go to the options before Closed saves.
		/// </summary>
		private void FormEditNote_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!this.m_DisplayDetailsOnly && this.panelDetails.Visible)
			{
				SetInkAndDetailControlsVisiblity(this.richInk1.Visible);
				e.Cancel = true;
			}
			else
			{
				m_Options.CurrentNoteToolbarState = m_bIsPanelToolbarVisible;
				m_Options.CurrentNoteVoicebarState = this.richInk1.VoiceBarEnable;
			}
		}

		/// <summary>
		/// Saves, records the note when the result is OK, sets DialogResult, and undoes what Load
		/// set up; clearing m_IsFormInUse lets Form hand out the shared instance again.
		/// </summary>
		private void FormEditNote_Closed(object sender, EventArgs e)
		{
			m_TimerAutoSave.Enabled = false;
			Save();
			// A note saved earlier in this showing still counts when nothing changed since,
			// because m_CurrentDialogResult stays OK.
			if (this.m_CurrentDialogResult == DialogResult.OK)
			{
				this.m_NoteIds.Add(this.Id);
				this.m_NoteDates.Add(this.NoteDate);
			}
			this.DialogResult = this.m_CurrentDialogResult;
			OpenNETCF.Windows.Forms.ApplicationEx.RemoveMessageFilter(m_WinMsgFilter);
			m_Db.Closing -= new EventHandler(this.Db_Closing);
			FormDayNotezMain.EnableSIP(false);
			m_IsFormInUse = false;
		}

		private void FormEditNote_GotFocus(object sender, EventArgs e)
		{
			SetSipState();
			this.richInk1.Focus();
		}

		/// <summary>
		/// Fills m_OutlookContacts with every contact's FileAs through GetContactFileAsList under
		/// the wait cursor; errors are shown, not thrown.
		/// </summary>
		private void LoadContactList()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Load all the contacts
				PocketOutlook.Application theOlApplication = new PocketOutlook.Application();
				theOlApplication.Logon();

				// Get the contact subfolder of the default Inbox folder.
				PocketOutlook.Folder theContactFolder = theOlApplication.GetDefaultFolder(folderContactsConst);
				PocketOutlook.ItemCollection theContactItems = theContactFolder.Items;

				// Reset the arraylist and fill it with the contacts
				this.m_OutlookContacts.Clear();
				theContactItems.GetContactFileAsList(1, theContactItems.Count, ref this.m_OutlookContacts);
				theContactItems.Dispose();
				theContactFolder.Dispose();
				theOlApplication.Logoff();
				theOlApplication.Dispose();
			}
			catch (Exception ex)
			{
				FormDayNotezMain.ShowErrors(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		/// <summary>
		/// Sets m_Contacts to the cached contacts starting with filter, case ignored, loading the
		/// cache first when it is empty. Example: cache Apple Farm, Bakery, Bell Tower, Brook Inn
		/// and filter be: no exact hit, ~ gives index 2, Bell Tower is taken and Brook Inn ends the
		/// walk.
		/// </summary>
		private void GetContacts(string filter)
		{
			if (this.m_OutlookContacts.Count == 0)
			{
				this.LoadContactList();
			}

			FormEditNote.StringCaseInsensitiveComparer comparer;
			int startIdx;
			if (filter.Length > 0)
			{
				comparer = new FormEditNote.StringCaseInsensitiveComparer();
				startIdx = this.m_OutlookContacts.BinarySearch(0, this.m_OutlookContacts.Count, filter, comparer);

				if (startIdx < 0)
					startIdx = ~startIdx;

				this.m_Contacts = new ArrayList();
				for (int i = startIdx; i < this.m_OutlookContacts.Count; i++)
				{
					if (String.Compare(filter, 0, (string)this.m_OutlookContacts[i], 0, filter.Length, true) != 0)
						break;

					m_Contacts.Add(m_OutlookContacts[i]);
				}
			}
			else
			{
				// An empty filter makes m_Contacts the cache object itself, not a copy.
				this.m_Contacts = this.m_OutlookContacts;
			}

			// Refreshes any binding on the list object now in m_Contacts.
			CurrencyManager cmgr = (CurrencyManager)this.BindingContext[this.m_Contacts];
			cmgr.Refresh();
		}

		#endregion
		#region Template Menu and Misc Event Handlers
        
		/// <summary>
		/// Rebuilds both template lists from the Templates table sorted by name, taking only rows
		/// with UniqueId 0 or more. Tools &gt; Templates keeps its first two items, Configure and
		/// the separator, and loses the rest; an empty table gives each menu one placeholder item
		/// with no handler.
		/// </summary>
		private void cmTemplateList_Populate()
		{
			// Get the filtered and sorted DataView
			DataView dview = new DataView(m_Db.DtabTemplates, "UniqueId>=0",
				"Name", DataViewRowState.CurrentRows);

			// Clear old items from context menu.
			this.cmTemplateList.MenuItems.Clear();
            
			// Clear old dynamically-generated items from tools|templates.
			while (this.mitemToolsTemplates.MenuItems.Count > 2)
			{
				this.mitemToolsTemplates.MenuItems.RemoveAt(2);
			}

			// Update template menus.
			foreach (DataRowView row in dview)
			{
				MenuItem cmitem = new MenuItem();
				MenuItem mitem = new MenuItem();
				cmitem.Text = mitem.Text = (string)row["Name"];
				cmitem.Click += new EventHandler(this.mitemTemplateList_Click);
				mitem.Click += new EventHandler(this.mitemTemplateList_Click);

				this.cmTemplateList.MenuItems.Add(cmitem);
				this.mitemToolsTemplates.MenuItems.Add(mitem);
			}

			// If not templates, allow user to add templates.
			if (this.cmTemplateList.MenuItems.Count == 0)
			{
				MenuItem cmitem = new MenuItem();
				MenuItem mitem = new MenuItem();
				cmitem.Text = mitem.Text = this.GetString("TemplateNoEntries");
				this.cmTemplateList.MenuItems.Add(cmitem);
				this.mitemToolsTemplates.MenuItems.Add(mitem);
			}
		}

		private void chkUseCurrentTime_Click(object sender, EventArgs e)
		{
			AdjustDateTimeControls();
		}

		/// <summary>
		/// Disabling first makes each mouse up give exactly one refresh.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			this.m_Timer.Enabled = false;
			if (this.panelToolbar.Visible)
			{
				SetToolbarButtonStates();
			}
		}

		/// <summary>
		/// Saves only when LockDbEvent(0) returns true, then closes the database, ignoring errors.
		/// </summary>
		private void OnTimerTickAutoSave(object sender, EventArgs e)
		{
			if (this.m_Db.LockDbEvent(0))
			{
				this.Save();
				try 
				{
					this.m_Db.Close();
				}
				catch 
				{
				}
			}
		}

		#endregion


		#region Methods and Properties

		/// <summary>
		/// Adds or removes the Set Cursor Location item only on a real change of value, so repeated
		/// sets never add it twice or remove it when absent.
		/// </summary>
		private bool IsTemplate
		{
			get { return m_IsTemplate; }
			set 
			{
				if (value && !m_IsTemplate)
				{
					this.mitemTools.MenuItems.Add(this.mitemToolsSetCursorLoc);
					m_IsTemplate = true;
				}
				if (!value && m_IsTemplate) 
				{
					this.mitemTools.MenuItems.Remove(this.mitemToolsSetCursorLoc);
					m_IsTemplate = false;
				}
			}
		}

		/// <summary>
		/// Must be set before the form shows; Load reads it to choose the first view.
		/// </summary>
		public bool DisplayDetailsOnly
		{
			get { return m_DisplayDetailsOnly; }
			set { m_DisplayDetailsOnly = value; }
		}

		/// <summary>
		/// 0 until the record is first stored.
		/// </summary>
		public int Id 
		{ 
			get { return m_NoteId; }
		}

		/// <summary>
		/// Returns the baseline time, which after a successful save equals the saved date and time.
		/// </summary>
		public DateTime NoteDate 
		{
			get { return m_OrigNoteTime; }
		}

		#endregion

		/// <summary>
		/// Gives BinarySearch the case-insensitive string order of CaseInsensitiveComparer under
		/// the current culture.
		/// </summary>
		public class StringCaseInsensitiveComparer : IComparer
		{
			#region IComparer Members

			int IComparer.Compare(object x, object y)
			{
				System.Collections.CaseInsensitiveComparer comparer = new System.Collections.CaseInsensitiveComparer();
				return comparer.Compare(x, y);
			}

			#endregion
		}
	}
}
