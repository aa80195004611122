/*
 * Main window of a note list on a Windows CE device. Load finds or creates a SQL Server CE
 * database, builds a Resco advanced list with five row templates and streams notes into it. As
 * each row arrives, advancedList1_ValidateData files it under a day separator kept sorted in
 * m_SeparatorList, or inside a collapsed separator's child rows. Older notes arrive through
 * delay-load events that restart the query from the oldest loaded note. Menus, keys and entry
 * boxes drive filters, find, zoom, editing and the password and licence gates, sharing m_Options,
 * m_NotesQueryBuilder and one timer that saves options and applies batched sync changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlServerCe;
using OpenNETCF.Win32;
using OpenNETCF.WindowsCE;
using OpenNETCF.WindowsCE.Forms;
using Resco.Controls;
using System.Data.Common;
using System.Text;


namespace DayNotezPPC
{
	//************************************************************************
	public class FormDayNotezMain : DayNotezForm
	{
		/// <summary>
		/// Timer interval for the options-save job. advancedList1_Reload arms it when options
		/// changed and nothing remains to delay-load. OnTimerTick switches back to it before
		/// disabling the timer and saving m_Options.
		/// </summary>
		private const int m_IntervalSaveOptions   =  60000;  //one minute (msec)
		/// <summary>
		/// Shorter timer interval used while work is pending. advancedList1_Reload arms it when the
		/// list still delay-loads, and OnNotifySyncItemModified arms it so OnTimerTick checks the
		/// sync-refresh deadline every five seconds.
		/// </summary>
		private const int m_IntervalCallDelayLoad =   5000;  //five seconds

		/// <summary>
		/// Starting capacity of the StringBuilder that SHGetSpecialFolderPath fills when
		/// DayNotezMain_Load rebuilds the Programs-folder shortcut; the link name is appended
		/// afterwards, so the builder may grow past it.
		/// </summary>
		private const int MAX_PATH = 260;

		/// <summary>
		/// Used as the form caption, and as the message-box caption in Main whenever the
		/// "ProgramName" resource string comes back empty.
		/// </summary>
		public const string NAT_NOTEZ_PROD_REG_KEY = "DayNotez";
		public const int    NAT_NOTEZ_EVAL_LENGTH  = 30;
		public const string NAT_NOTEZ_EVAL_REG_VALUE = "Size9";
		public const string NAT_NOTEZ_APP_COMPANY_NAME = "Dordenex Software";

		/// <summary>
		/// Indexes into advancedList1.Templates; they hold only because
		/// InitializeComponent_AdvancedList adds the templates in exactly this order.
		/// advancedList1_NodeCollapse treats every template index from Summary to Selected (0 to 2)
		/// as a note row, so Separator and Footer must stay above that range.
		/// </summary>
		protected enum ALRowTemplateIdsEnum 
		{ 
			Summary = 0, 
			Detailed = 1,
			Selected = 2,
			Separator = 3,
			Footer = 4
		};
		/// <summary>
		/// Cell indexes of the Summary template, matching the order of its CellTemplates.Add calls;
		/// advancedList_AlignFirstRow casts the cell at Date to DordenexTextCell, so reordering the
		/// cells breaks that cast.
		/// </summary>
		protected enum ALSummaryRowCellTemplateIdsEnum
		{ 
			ColorCategory = 0, 
			FollowupBmp = 1, 
			Date = 2,
			Filler = 3,
			NoteText = 4
		};
		/// <summary>
		/// Cell indexes of the Detailed template in the order its cells are added.
		/// advancedList1_CellClick compares a tapped cell with NoteText (8) to decide whether the
		/// editor opens in details-only mode, and advancedList_AlignFirstRow reads Date, Icon and
		/// Keyword by these values.
		/// </summary>
		protected enum ALDetailedRowCellTemplateIdsEnum
		{ 
			ColorCategory = 0, 
			FollowupBmp = 1, 
			Date = 2,
			PrivateBmp = 3,
			HasVoiceBmp = 4,
			Filler = 5,
			Icon = 6,
			Keyword = 7,
			NoteText = 8,
			Id = 9
		};
		/// <summary>
		/// Must match the Detailed layout cell for cell, since the Selected template is built from
		/// the same sequence; DoFind and advancedList1_RowSelect fetch the NoteText cell through it
		/// to set or clear the find highlight.
		/// </summary>
		protected enum ALSelectedRowCellTemplateIdsEnum
		{ 
			ColorCategory = 0, 
			FollowupBmp = 1, 
			Date = 2,
			PrivateBmp = 3,
			HasVoiceBmp = 4,
			Filler = 5,
			Icon = 6,
			Keyword = 7,
			NoteText = 8,
			Id = 9
		};
		/// <summary>
		/// Data column 0 of a SeparatorRow holds the expand/collapse image index (0 expanded, 1
		/// collapsed) read by the Icon cell, and column 1 holds the formatted day text that
		/// advancedList1_ValidateData writes.
		/// </summary>
		protected enum ALSeparatorRowCellTemplateIdsEnum
		{
			Icon = 0,
			Date = 1
		};
		/// <summary>
		/// advancedList1_FooterClick acts only on a tap in Close (1), which clears both the user
		/// filter and the date filter; FilterName formats FooterRow[0] as "Filter: {0}".
		/// </summary>
		protected enum ALFooterRowCellTemplateIdsEnum
		{
			Separator = 0,
			Close = 1,
			FilterName = 2
		};
		/// <summary>
		/// Positions in ilistALImages, which receives its bitmaps in this order. Separator rows
		/// store 0 or 1 in their icon column, so image 0 (Expanded.bmp) is what an expanded
		/// separator shows and image 1 (Collapsed.bmp) a collapsed one. advancedList1_ValidateData
		/// writes FollowupIcon, PrivateIcon and VoiceIcon into the image columns.
		/// </summary>
		protected enum ALImageListEnum 
		{
			CollapseList = 0,
			ExpandList = 1,
			ContactIcon = 2,
			CategoryIcon = 3,
			KeywordIcon = 4,
			CloseIcon = 5,
			FollowupIcon = 6,
			PrivateIcon = 7,
			VoiceIcon = 8
		}

		[DllImport("DnzUnmgd.dll", EntryPoint="RT_LoadDLL", SetLastError=true)]
		private static extern void RT_LoadDLL();

		/// <summary>
		/// Created in InitializeComponent. Its templates, images and data events are set up only by
		/// InitializeComponent_AdvancedList, which DayNotezMain_Load calls after the database
		/// opens; advancedList1_SetColors checks m_bIsAdvListInitialized for this reason.
		/// </summary>
		private DordenexAdvancedList advancedList1;
		private OpenNETCF.Windows.Forms.MonthCalendar monthCalendar1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox comboCategory;
		private System.Windows.Forms.ComboBox comboCategory2;
		private System.Windows.Forms.MenuItem mitemNote;
		private System.Windows.Forms.MenuItem mitemNoteEdit;
		private System.Windows.Forms.MenuItem mitemNoteExport;
		private System.Windows.Forms.MenuItem mitemNoteBeam;
		private System.Windows.Forms.MenuItem mitemView;
		private System.Windows.Forms.MenuItem mitemViewCollapseAll;
		private System.Windows.Forms.MenuItem mitemViewExpandAll;
		private System.Windows.Forms.MenuItem mitemTools;
		private System.Windows.Forms.MenuItem mitemToolsOptions;
		private System.Windows.Forms.MenuItem mitemToolsTemplates;
		private System.Windows.Forms.MenuItem mitemToolsCheckForUpdate;
		private System.Windows.Forms.MenuItem mitemToolsRegister;
		private System.Windows.Forms.MenuItem mitemToolsAbout;
		private System.Windows.Forms.MenuItem mitemNoteImport;
		private System.Windows.Forms.MenuItem mitemViewZoom;
		private System.Windows.Forms.MenuItem mitemViewZoom75;
		private System.Windows.Forms.MenuItem mitemViewZoom90;
		private System.Windows.Forms.MenuItem mitemViewZoom100;
		private System.Windows.Forms.MenuItem mitemViewZoom125;
		private System.Windows.Forms.MenuItem mitemViewZoom150;
		private System.Windows.Forms.MenuItem mitemSeparator2;
		private System.Windows.Forms.MenuItem mitemSeparator3;
		private System.Windows.Forms.MenuItem mitemNoteDelete;
		private System.Windows.Forms.MenuItem mitemNew;
		private System.Windows.Forms.MenuItem mitemMenu;
		private System.Windows.Forms.MenuItem mitemseparator1;
		private System.Windows.Forms.MainMenu mainMenu1;

		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ImageList ilistToolbarIcons;
		/// <summary>
		/// The soft input panel. Changes to its Enabled state or input method call
		/// AdjustControlSize so the list shrinks above it, and the static EnableSIP opens or closes
		/// it through s_frmDayNotezMain.
		/// </summary>
		private OpenNETCF.WindowsCE.Forms.InputPanelEx2 inputPanel1;
		private System.Windows.Forms.MenuItem mitemToolsFind;
		private System.Windows.Forms.MenuItem mitemToolsFindNext;
		private System.Windows.Forms.MenuItem mitemToolsCategories;

		private System.Windows.Forms.ImageList ilistALImages;
		private System.Windows.Forms.MenuItem mitemViewDetailedView;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTime;
		private System.Windows.Forms.MenuItem mitemViewFilters;
		private System.Windows.Forms.MenuItem mitemViewFiltersManage;
		private System.Windows.Forms.MenuItem mitemViewFiltersQuickFilter;
		private System.Windows.Forms.MenuItem mitemViewFiltersNoFilter;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTimeDay;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTimeWeek;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTimeMonth;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTimeYear;
		private System.Windows.Forms.MenuItem mitemViewFiltersByTimeShowAll;
		private ImageButton icmdDateBack;
		private ImageButton icmdDateForward;
		private ImageButton icmdDateToday;
		private System.Windows.Forms.Label labelDateDisplay;

		private System.Windows.Forms.ContextMenu cmFilter;
		private System.Windows.Forms.MenuItem mitemCMFilterManage;
		private System.Windows.Forms.MenuItem mitemCMFilterQuickFilter;
		private System.Windows.Forms.MenuItem mitemCMFilterNoFilter;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.ContextMenu cmFind;
		private System.Windows.Forms.MenuItem mitemCMFind;
		private System.Windows.Forms.MenuItem mitemCMFindNext;
		private System.Windows.Forms.ContextMenu cmAdvancedList;
		private System.Windows.Forms.MenuItem mitemCMAdvancedListNew;
		private System.Windows.Forms.MenuItem mitemCMAdvancedListCopy;
		private System.Windows.Forms.MenuItem mitemCMAdvancedListEdit;
		private System.Windows.Forms.MenuItem mitemCMAdvancedListDelete;

		/// <summary>
		/// Shared database object taken from DayNotezDb.Db in DayNotezMain_Load. Most handlers call
		/// m_Db.Close() as their last step or in a finally block, so the connection is held only
		/// while a user action runs; Dispose releases it.
		/// </summary>
		protected DayNotezDb			 m_Db;
		/// <summary>
		/// Sorted view over DtabCategories bound to comboCategory. After categories change,
		/// ReloadData and mitemToolsCategories_Click refresh its CurrencyManager so the combo shows
		/// the new rows.
		/// </summary>
		protected System.Data.DataView   m_dviewCategories;
		protected DayNotezOptions		 m_Options;
		/// <summary>
		/// Text of the query last handed to the list's connector; DayNotezMain_Load,
		/// advancedList1_Reload and advancedList1_DelayLoading rebuild it from m_NotesQueryBuilder.
		/// </summary>
		protected string				 m_SQLQueryStr;
		/// <summary>
		/// True until the finally block of DayNotezMain_Load. While it is set, advancedList1_Reload
		/// does nothing and UpdateDateFilterRangeAndRequery only sets the range.
		/// SetViewZoomMenuCheckStates only stores the zoom, and the entry-box handlers return the
		/// state to Loading instead of showing the list.
		/// </summary>
		protected bool					 m_IsFormLoading			 = true;
		protected bool					 m_bIsAdvListInitialized	 = false;
		/// <summary>
		/// Set only for the duration of advancedList1_Reload. While it is set,
		/// advancedList1_DelayLoaded leaves the database open, and advancedList1_ValidateData reads
		/// it when choosing how to find a row's separator.
		/// </summary>
		private   bool					 m_bIsReloadingList			 = false;
		protected bool					 m_EnableWM5Features		 = false;
		/// <summary>
		/// Read by InitializeComponent to choose between a single "Menu" soft key holding every
		/// item, and separate Note, View and Tools menus plus a toolbar. InitializeComponent runs
		/// in the constructor, so only the field initializer's value reaches that layout.
		/// </summary>
		protected bool					 m_EnableWM5Menu			 = false;

		/// <summary>
		/// Loading until DayNotezMain_Load finishes, then Normal. PendingLicenseCode and
		/// PendingPassword mark that a text entry box is up; Load's finally switches to Normal only
		/// when the state is still Loading.
		/// </summary>
		protected enum DayNotezState { Loading=1, PendingLicenseCode, PendingPassword, Normal };

		/// <summary>
		/// The InsertIndex that advancedList1_ValidateData last assigned. DisplayNote presets -2
		/// before loading one note, so -2 afterwards means no row came through, for instance a note
		/// outside the current filter. DisplayNote treats -1 as the list's last row.
		/// </summary>
		private int     m_MostRecentRowInserted = 0;
		protected DayNotezState m_DayNotezState = DayNotezState.Loading;

		/// <summary>
		/// Stored as an int in m_Options.CurrentDateFilter and cast back in DayNotezMain_Load, so
		/// these numeric values must stay the same across runs.
		/// </summary>
		protected enum DateFilterTypeEnum { None=0, Day, Week, Month, Year };

		protected 
			DateFilterTypeEnum m_DateFilterType = DateFilterTypeEnum.None;

		protected FormEditNote	 m_EditNoteDlg				= null;
		/// <summary>
		/// Holds the user filter, category filter and date range. Every list query comes from its
		/// BuildSqlQuery overloads: 0 for the whole list, a note id for one note, and the oldest
		/// loaded time when the list delay-loads.
		/// </summary>
		protected NotesSqlQueryBuilder m_NotesQueryBuilder	= new NotesSqlQueryBuilder();

		/// <summary>
		/// Every SeparatorRow in the list, kept in display order so BinarySearch, with the
		/// SeparatorRow itself as comparer, finds a day or its insertion point. Separators stay in
		/// DataRows when collapsed, so an index here maps to a row through DataRows.IndexOf.
		/// advancedList1_Reload clears this list together with the rows.
		/// </summary>
		ArrayList m_SeparatorList = new ArrayList();
		/// <summary>
		/// Id of the active user filter: FilterIdNoFilter means none and FilterIdQuickFilter the
		/// quick filter. advancedList1_ConfigureFooter shows the footer whenever it differs from
		/// FilterIdNoFilter.
		/// </summary>
		protected int m_CurrentFilter = FormListMgr.FilterIdNoFilter;
		protected string m_CurrentFilterName = string.Empty;
		/// <summary>
		/// Day of the separator that advancedList1_ValidateData created last; reset to MinValue
		/// when the list reloads.
		/// </summary>
		protected DateTime m_LastInsertedRowDate = DateTime.MinValue;

		/// <summary>
		/// One timer serves two jobs, told apart by m_NextOnTimerListRefresh: applying batched sync
		/// changes after a short wait, and saving options. It starts disabled, and OnTimerTick
		/// disables it again once the work is done.
		/// </summary>
		private System.Windows.Forms.Timer m_Timer;
		/// <summary>
		/// Installed as an application message filter in the constructor and handed to m_Db in
		/// DayNotezMain_Load.
		/// </summary>
		private WinMsgFilter m_WinMsgFilter;
		/// <summary>
		/// NoteDate of the oldest loaded note when the current delay-load chunk began.
		/// advancedList1_ValidateData skips incoming rows that carry exactly this time and are
		/// already in the list, so notes sharing the boundary time are not added twice. MaxValue
		/// makes the next chunk query start from scratch.
		/// </summary>
		DateTime m_AdvList1OldestNoteAtDelayLoadStart = DateTime.MaxValue;
		/// <summary>
		/// Target date for advancedList1_DoDelayLoad; advancedList1_LoadingDataChunk cancels
		/// further chunks once the oldest loaded note is earlier than it.
		/// </summary>
		DateTime m_AdvList1LoadToDate;

		/// <summary>
		/// True from a confirmed Find until a search misses or the list reloads. While it is true,
		/// DoFind treats the next call as Find Next, and the chunk handlers keep the find indexes
		/// in step with inserted rows.
		/// </summary>
		bool m_IsFindInProgress = false;
		string m_FindSearchText;
		/// <summary>
		/// Row index being searched, and the character position of the current hit in its NoteText
		/// (-1 when the row holds no further hit).
		/// </summary>
		int m_FindCurrentRowIndex;
		int m_FindCurrentRowOffset;
		/// <summary>
		/// Vertical pixel offset last used to place the hit row; it restarts at
		/// m_FindRowGridAdjustment for each newly searched row.
		/// </summary>
		int m_FindCurrentPixelOffset;
		/// <summary>
		/// +1 (down the list) when newest notes are shown first, -1 otherwise, so the search walks
		/// towards older notes either way.
		/// </summary>
		int m_FindSearchDirection;
		/// <summary>
		/// Row where the search began; stepping back onto it ends the search as not found. It
		/// shifts by the child count when separators above it expand or collapse.
		/// </summary>
		int m_FindSearchStartRowIndex;
		/// <summary>
		/// Separator that DoFind expanded to search its collapsed notes, or -1; it is collapsed
		/// again when the search moves on, wraps or ends.
		/// </summary>
		int m_FindLastSeparatorRowIndex;
		/// <summary>
		/// Row objects captured before a delay-load chunk, because inserted rows shift indexes;
		/// advancedList1_LoadedDataChunk turns them back into indexes.
		/// </summary>
		Resco.Controls.Row m_FindCurrentRow = null;
		Resco.Controls.Row m_FindSearchStartRow = null;
		Resco.Controls.Row m_FindLastSeparatorRow = null;
		/// <summary>
		/// Starting pixel offset for a newly searched row. DoFind compares against it to know a hit
		/// is the first one in its row and should leave room for a separator above.
		/// </summary>
		static int m_FindRowGridAdjustment = -1;

		/// <summary>
		/// Arguments passed to Main; DayNotezMain_Load looks for one containing "Shortcut" to
		/// rebuild the Start-menu shortcut.
		/// </summary>
		private string[] m_CmdLineArgs;

		/// <summary>
		/// Prefix of the embedded bitmap resource names: the form's namespace plus ".Graphics.".
		/// </summary>
		string m_GfxPath;
		Assembly m_Assembly;

		#region Constructors & Destructor
		/// <summary>
		/// Builds menus and controls but not the list's templates, installs the message filter, and
		/// wires the timer without enabling it; the database is not touched until
		/// DayNotezMain_Load.
		/// </summary>
		public FormDayNotezMain() 
			: base()
		{
			InitializeComponent();
			m_WinMsgFilter = new WinMsgFilter();
			OpenNETCF.Windows.Forms.ApplicationEx.AddMessageFilter(m_WinMsgFilter);
			m_Timer = new System.Windows.Forms.Timer();
			m_Timer.Tick += new EventHandler(OnTimerTick);
			m_Assembly = Assembly.GetExecutingAssembly();
			m_GfxPath = this.GetType().Namespace + ".Graphics.";
		}
		/// <summary>
		/// Only an explicit Dispose releases the shared edit-note form and the database object; the
		/// path with disposing false leaves them alone.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
				if (FormEditNote.HasStaticForm) FormEditNote.Form.Dispose();
				if  (m_Db != null) m_Db.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Creates every menu item once and attaches the same MenuItem objects to different parents
		/// depending on m_EnableWM5Menu. Only About, the filter and find context items and the list
		/// context items get Click handlers here. The other menu handlers are attached in
		/// DayNotezMain_Load after the database opens, so those items do nothing before then.
		/// </summary>
		private void InitializeComponent()
		{
			StatusLog.LogElapsedTime("InitializeComponent: Entered method.");

			#region Initialize Menus

			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mitemNew = new System.Windows.Forms.MenuItem();
			this.mitemMenu = new System.Windows.Forms.MenuItem();
			this.mitemNote = new System.Windows.Forms.MenuItem();
			this.mitemNoteEdit = new System.Windows.Forms.MenuItem();
			this.mitemNoteDelete = new System.Windows.Forms.MenuItem();
			this.mitemseparator1 = new System.Windows.Forms.MenuItem();
			this.mitemNoteImport = new System.Windows.Forms.MenuItem();
			this.mitemNoteExport = new System.Windows.Forms.MenuItem();
			this.mitemNoteBeam = new System.Windows.Forms.MenuItem();
			this.mitemView = new System.Windows.Forms.MenuItem();
			this.mitemViewCollapseAll = new System.Windows.Forms.MenuItem();
			this.mitemViewExpandAll = new System.Windows.Forms.MenuItem();
			this.mitemSeparator2 = new System.Windows.Forms.MenuItem();
			this.mitemViewDetailedView = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.mitemViewFilters = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTime = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTimeDay = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTimeWeek = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTimeMonth = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTimeYear = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersByTimeShowAll = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersManage = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersQuickFilter = new System.Windows.Forms.MenuItem();
			this.mitemViewFiltersNoFilter = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom75 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom90 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom100 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom125 = new System.Windows.Forms.MenuItem();
			this.mitemViewZoom150 = new System.Windows.Forms.MenuItem();
			this.mitemTools = new System.Windows.Forms.MenuItem();
			this.mitemToolsOptions = new System.Windows.Forms.MenuItem();
			this.mitemToolsTemplates = new System.Windows.Forms.MenuItem();
			this.mitemToolsCategories = new System.Windows.Forms.MenuItem();
			this.mitemToolsFind = new System.Windows.Forms.MenuItem();
			this.mitemToolsFindNext = new System.Windows.Forms.MenuItem();
			this.mitemSeparator3 = new System.Windows.Forms.MenuItem();
			this.mitemToolsCheckForUpdate = new System.Windows.Forms.MenuItem();
			this.mitemToolsRegister = new System.Windows.Forms.MenuItem();
			this.mitemToolsAbout = new System.Windows.Forms.MenuItem();
			this.mainMenu1.MenuItems.Add(this.mitemNew);
			if (m_EnableWM5Menu)
			{
				this.mainMenu1.MenuItems.Add(this.mitemMenu);
			}
			else
			{
				this.mainMenu1.MenuItems.Add(this.mitemNote);
				this.mainMenu1.MenuItems.Add(this.mitemView);
				this.mainMenu1.MenuItems.Add(this.mitemTools);
			}

			// 
			// mitemNew
			// 
			this.mitemNew.Text = "New";
			// 
			// mitemMenu
			// 
			if (m_EnableWM5Menu)
			{
				this.mitemMenu.MenuItems.Add(this.mitemNoteEdit);
				this.mitemMenu.MenuItems.Add(this.mitemNoteDelete);
				this.mitemMenu.MenuItems.Add(this.mitemseparator1);

				this.mitemMenu.MenuItems.Add(this.mitemViewFilters);
				this.mitemMenu.MenuItems.Add(this.mitemViewFiltersByTime);
				this.mitemMenu.MenuItems.Add(this.menuItem12);
				this.mitemMenu.MenuItems.Add(this.mitemView);
				this.mitemMenu.MenuItems.Add(this.mitemTools);
				this.mitemMenu.MenuItems.Add(this.menuItem16);
				this.mitemMenu.MenuItems.Add(this.mitemToolsAbout);
				this.mitemMenu.Text = "Menu";
				this.mitemMenu.Popup += new System.EventHandler(this.mitemNote_Popup);
			}
			this.menuItem16.Text = "-";
			// 
			// mitemNote
			// 
			if (!m_EnableWM5Menu)
			{
				this.mitemNote.MenuItems.Add(this.mitemNoteEdit);
				this.mitemNote.MenuItems.Add(this.mitemNoteDelete);

				this.mitemNote.Text = "Note";
				this.mitemNote.Popup += new System.EventHandler(this.mitemNote_Popup);
			}
			this.mitemNoteEdit.Text = "Edit";
			this.mitemNoteDelete.Text = "Delete";
			this.mitemseparator1.Text = "-";
			this.mitemNoteImport.Text = "Import...";
			this.mitemNoteExport.Text = "Export...";
			this.mitemNoteBeam.Text = "Beam";
			// 
			// mitemView
			// 
			this.mitemView.MenuItems.Add(this.mitemViewCollapseAll);
			this.mitemView.MenuItems.Add(this.mitemViewExpandAll);
			this.mitemView.MenuItems.Add(this.mitemSeparator2);
			this.mitemView.MenuItems.Add(this.mitemViewDetailedView);
			this.mitemView.MenuItems.Add(this.menuItem11);
			if (!m_EnableWM5Menu)
			{
				this.mitemView.MenuItems.Add(this.mitemViewFilters);
				this.mitemView.MenuItems.Add(this.mitemViewFiltersByTime);
				this.mitemView.MenuItems.Add(this.menuItem12);
			}
			this.mitemView.MenuItems.Add(this.mitemViewZoom);
			this.mitemView.Text = "View";

			this.mitemViewCollapseAll.Text = "Collapse All";
			this.mitemViewExpandAll.Text = "Expand All";
			this.mitemSeparator2.Text = "-";
			this.mitemViewDetailedView.Text = "Detailed";
			this.menuItem11.Text = "-";

			this.mitemViewFilters.MenuItems.Add(this.mitemViewFiltersManage);
			this.mitemViewFilters.MenuItems.Add(this.mitemViewFiltersQuickFilter);
			this.mitemViewFilters.MenuItems.Add(this.menuItem14);
			this.mitemViewFilters.MenuItems.Add(this.mitemViewFiltersNoFilter);
			this.mitemViewFilters.Text = "Filters";

			this.mitemViewFiltersByTime.MenuItems.Add(this.mitemViewFiltersByTimeDay);
			this.mitemViewFiltersByTime.MenuItems.Add(this.mitemViewFiltersByTimeWeek);
			this.mitemViewFiltersByTime.MenuItems.Add(this.mitemViewFiltersByTimeMonth);
			this.mitemViewFiltersByTime.MenuItems.Add(this.mitemViewFiltersByTimeYear);
			this.mitemViewFiltersByTime.MenuItems.Add(this.mitemViewFiltersByTimeShowAll);
			this.mitemViewFiltersByTime.Text = "Date Filter";

			this.mitemViewFiltersByTimeDay.Text = "Day";
			this.mitemViewFiltersByTimeWeek.Text = "Week";
			this.mitemViewFiltersByTimeMonth.Text = "Month";
			this.mitemViewFiltersByTimeYear.Text = "Year";
			this.mitemViewFiltersByTimeShowAll.Checked = true;
			this.mitemViewFiltersByTimeShowAll.Text = "Show All";

			this.menuItem14.Text = "-";
			this.mitemViewFiltersManage.Text = "Manage...";
			this.mitemViewFiltersQuickFilter.Text = "Quick Filter...";
			this.mitemViewFiltersNoFilter.Text = "No Filter";
			this.menuItem12.Text = "-";

			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom75);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom90);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom100);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom125);
			this.mitemViewZoom.MenuItems.Add(this.mitemViewZoom150);
			this.mitemViewZoom.Text = "Zoom";

			this.mitemViewZoom75.Text = "75%";
			this.mitemViewZoom90.Text = "90%";
			this.mitemViewZoom100.Text = "100%";
			this.mitemViewZoom125.Text = "125%";
			this.mitemViewZoom150.Text = "150%";

			// 
			// mitemTools
			// 
			this.mitemTools.MenuItems.Add(this.mitemToolsOptions);
			this.mitemTools.MenuItems.Add(this.mitemToolsTemplates);
			this.mitemTools.MenuItems.Add(this.mitemToolsCategories);
			this.mitemTools.MenuItems.Add(this.mitemToolsFind);
			this.mitemTools.MenuItems.Add(this.mitemToolsFindNext);
			this.mitemTools.MenuItems.Add(this.mitemSeparator3);
			this.mitemTools.MenuItems.Add(this.mitemToolsCheckForUpdate);
			this.mitemTools.MenuItems.Add(this.mitemToolsRegister);
			if (!m_EnableWM5Menu)
			{
				this.mitemTools.MenuItems.Add(this.mitemToolsAbout);
			}

			this.mitemTools.Text = "Tools";

			this.mitemToolsOptions.Text = "Options...";
			this.mitemToolsTemplates.Text = "Templates...";
			this.mitemToolsCategories.Text = "Categories...";
			this.mitemToolsFind.Text = "Find...";
			this.mitemToolsFindNext.Enabled = false;
			this.mitemToolsFindNext.Text = "Find Next";
			this.mitemSeparator3.Text = "-";
			this.mitemToolsCheckForUpdate.Text = "Check for Update...";
			this.mitemToolsRegister.Text = "Register...";
			this.mitemToolsAbout.Text = "About";
			this.mitemToolsAbout.Click += new System.EventHandler(this.mitemToolsAbout_Click);

			#endregion

			StatusLog.LogElapsedTime("InitializeComponent: menus initialized.");

			#region Initialize controls

			this.advancedList1 = new Resco.Controls.DordenexAdvancedList();
			this.monthCalendar1 = new OpenNETCF.Windows.Forms.MonthCalendar();
			this.labelDateDisplay = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.comboCategory = new System.Windows.Forms.ComboBox();
			this.comboCategory2 = new System.Windows.Forms.ComboBox();
			this.toolBar1 = new MenuBarToolBar();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();

			this.cmFilter = new System.Windows.Forms.ContextMenu();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.mitemCMFilterManage = new System.Windows.Forms.MenuItem();
			this.mitemCMFilterQuickFilter = new System.Windows.Forms.MenuItem();
			this.mitemCMFilterNoFilter = new System.Windows.Forms.MenuItem();

			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.cmFind = new System.Windows.Forms.ContextMenu();
			this.mitemCMFind = new System.Windows.Forms.MenuItem();
			this.mitemCMFindNext = new System.Windows.Forms.MenuItem();

			this.inputPanel1 = OpenNETCF.WindowsCE.Forms.InputPanelEx2.GetPanel;

			this.cmAdvancedList = new System.Windows.Forms.ContextMenu();
			this.mitemCMAdvancedListNew = new System.Windows.Forms.MenuItem();
			this.mitemCMAdvancedListCopy = new System.Windows.Forms.MenuItem();
			this.mitemCMAdvancedListEdit = new System.Windows.Forms.MenuItem();
			this.mitemCMAdvancedListDelete = new System.Windows.Forms.MenuItem();

			this.monthCalendar1.Parent = this;
			this.labelDateDisplay.Parent = this.panel1;
			this.panel1.Parent = this;
			if (!m_EnableWM5Menu)
			{
				this.toolBar1.Parent = this;
				// The device shows the toolbar in the menu bar below the form; here it docks at the bottom.
				this.toolBar1.Dock = DockStyle.Bottom;
			}
			this.comboCategory.Parent = this.panel1;
			this.comboCategory2.Parent = this.panel1;
			#endregion

			StatusLog.LogElapsedTime("InitializeComponent: Controls created.");

			// 
			// monthCalendar1
			// 
			this.monthCalendar1.AnnuallyBoldedDates = new System.DateTime[0];
			this.monthCalendar1.BoldedDates = new System.DateTime[0];
			this.monthCalendar1.CalendarDimensions = new System.Drawing.Size(1, 1);
			this.monthCalendar1.FirstDayOfWeek = OpenNETCF.Windows.Forms.Day.Default;
			this.monthCalendar1.Location = new System.Drawing.Point(0, 20);
			this.monthCalendar1.MonthlyBoldedDates = new System.DateTime[0];
			this.monthCalendar1.Visible = false;
			this.monthCalendar1.DateChanged += new OpenNETCF.Windows.Forms.DateRangeEventHandler(this.monthCalendar1_OnDateChanged);
			// 
			// labelDateDisplay
			// 
			this.labelDateDisplay.Bounds = new System.Drawing.Rectangle(21, 3, 92, 16);
			this.labelDateDisplay.Text = "<Date Here>";
			// On the device a label lets taps through to the panel beneath it.
			this.labelDateDisplay.MouseUp += new System.Windows.Forms.MouseEventHandler(this.labelDateDisplay_MouseUp);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Size = new System.Drawing.Size(240, 22);
			this.panel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
			// 
			// comboCategory
			// 
			this.comboCategory.Visible = false;
			this.comboCategory.Bounds = new System.Drawing.Rectangle(160, 1, 78, 22);
			// The device's combo box is a drop-down list, and nothing in the header holds the
			// focus when the form shows: the list's keys go to the form.
			this.comboCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCategory.TabStop = false;
			// 
			// comboCategory2
			// 
			this.comboCategory2.Visible = false;
			this.comboCategory2.Bounds = new System.Drawing.Rectangle(160, 1, 78, 22);
			this.comboCategory2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCategory2.TabStop = false;
		
			#region Initialize toolbar and context menus

			this.toolBarButton1.DropDownMenu = this.cmFilter;
			this.toolBarButton1.ImageIndex = 0;
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;

			this.menuItem15.Text = "-";
			this.cmFilter.MenuItems.Add(this.mitemCMFilterManage);
			this.cmFilter.MenuItems.Add(this.mitemCMFilterQuickFilter);
			this.cmFilter.MenuItems.Add(this.menuItem15);
			this.cmFilter.MenuItems.Add(this.mitemCMFilterNoFilter);
			this.mitemCMFilterManage.Text = "Manage...";
			this.mitemCMFilterManage.Click += new System.EventHandler(this.mitemViewFiltersManage_Click);
			this.mitemCMFilterQuickFilter.Text = "Quick Filter...";
			this.mitemCMFilterQuickFilter.Click += new System.EventHandler(this.mitemViewFiltersQuickFilter_Click);
			this.mitemCMFilterNoFilter.Text = "No Filter";
			this.mitemCMFilterNoFilter.Click += new System.EventHandler(this.mitemFiltersUserDefined_Click);

			this.toolBarButton2.DropDownMenu = this.cmFind;
			this.toolBarButton2.ImageIndex = 1;
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;

			this.cmFind.MenuItems.Add(this.mitemCMFind);
			this.cmFind.MenuItems.Add(this.mitemCMFindNext);
			this.mitemCMFind.Text = "Find...";
			this.mitemCMFind.Click += new System.EventHandler(this.mitemCMFind_Click);
			this.mitemCMFindNext.Enabled = false;
			this.mitemCMFindNext.Text = "Find Next";
			this.mitemCMFindNext.Click += new System.EventHandler(this.mitemCMFindNext_Click);

			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_Changed);
			this.inputPanel1.InputMethodChanged += new System.EventHandler(this.inputPanel1_Changed);

			this.cmAdvancedList.MenuItems.Add(this.mitemCMAdvancedListNew);
			this.cmAdvancedList.MenuItems.Add(this.mitemCMAdvancedListCopy);
			this.cmAdvancedList.MenuItems.Add(this.mitemCMAdvancedListEdit);
			this.cmAdvancedList.MenuItems.Add(this.mitemCMAdvancedListDelete);
			this.cmAdvancedList.Popup += new System.EventHandler(this.cmAdvancedList_Popup);

			this.mitemCMAdvancedListNew.Text = "New";
			this.mitemCMAdvancedListNew.Click += new System.EventHandler(this.mitemCMAdvancedListNew_Click);

			this.mitemCMAdvancedListCopy.Text = "Copy";
			this.mitemCMAdvancedListCopy.Click += new System.EventHandler(this.mitemCMAdvancedListCopy_Click);

			this.mitemCMAdvancedListEdit.Text = "Edit";
			this.mitemCMAdvancedListEdit.Click += new System.EventHandler(this.mitemCMAdvancedListEdit_Click);

			this.mitemCMAdvancedListDelete.Text = "Delete";
			this.mitemCMAdvancedListDelete.Click += new System.EventHandler(this.mitemCMAdvancedListDelete_Click);

			#endregion

			StatusLog.LogElapsedTime("InitializeComponent: Main form initialization.");
			this.Menu = this.mainMenu1;
			this.Text = NAT_NOTEZ_PROD_REG_KEY;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DayNotezMain_KeyDown);
			this.Resize += new System.EventHandler(this.DayNotezMain_Resize);
			this.Load += new System.EventHandler(this.DayNotezMain_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DayNotezMain_KeyUp);
			this.Closed += new System.EventHandler(this.FormDayNotezMain_Closed);
			StatusLog.LogElapsedTime("InitializeComponent: Main form initialized.");
		}
		#endregion

		#region InitializeComponent_AdvancedList
		/// <summary>
		/// Builds the list's image list and five row templates, then hooks the list's data and
		/// input events. It relies on m_Assembly and m_GfxPath from the constructor and on
		/// cmAdvancedList from InitializeComponent. It sets m_bIsAdvListInitialized last so
		/// template colours can be applied afterwards.
		/// </summary>
		private void InitializeComponent_AdvancedList()
		{
			StatusLog.LogElapsedTime("InitializeComponent_AdvancedList: Beginning AdvancedList initialization.");

			Resco.Controls.DordenexRowTemplate alRowTemplateSummary;
			Resco.Controls.DordenexColorCell alCellTemplateSummaryColorCategory;
			Resco.Controls.DordenexImageCell alCellTemplateSummaryFollowupBmp;
			Resco.Controls.DordenexTextCell alCellTemplateSummaryDate;
			Resco.Controls.DordenexCell alCellTemplateSummaryFiller;
			Resco.Controls.DordenexTextCell alCellTemplateSummaryNoteText;

			Resco.Controls.DordenexRowTemplate alRowTemplateDetailed;
			Resco.Controls.DordenexColorCell alCellTemplateDetailedColorCategory;
			Resco.Controls.DordenexImageCell alCellTemplateDetailedFollowupBmp;
			Resco.Controls.DordenexTextCell alCellTemplateDetailedDate;
			Resco.Controls.DordenexImageCell alCellTemplateDetailedPrivateBmp;
			Resco.Controls.DordenexImageCell alCellTemplateDetailedHasVoiceBmp;
			Resco.Controls.DordenexTextCell alCellTemplateDetailedFiller;
			Resco.Controls.DordenexImageCell alCellTemplateDetailedIcon;
			Resco.Controls.DordenexTextCell alCellTemplateDetailedKeyword;
			Resco.Controls.DordenexTextCell alCellTemplateDetailedNoteText;
			Resco.Controls.DordenexTextCell alCellTemplateDetailedId;

			Resco.Controls.DordenexRowTemplate alRowTemplateSelected;
			Resco.Controls.DordenexColorCell alCellTemplateSelectedColorCategory;
			Resco.Controls.DordenexImageCell alCellTemplateSelectedFollowupBmp;
			Resco.Controls.DordenexTextCell alCellTemplateSelectedDate;
			Resco.Controls.DordenexImageCell alCellTemplateSelectedPrivateBmp;
			Resco.Controls.DordenexImageCell alCellTemplateSelectedHasVoiceBmp;
			Resco.Controls.DordenexTextCell alCellTemplateSelectedFiller;
			Resco.Controls.DordenexImageCell alCellTemplateSelectedIcon;
			Resco.Controls.DordenexTextCell alCellTemplateSelectedKeyword;
			Resco.Controls.DordenexTextCell alCellTemplateSelectedNoteText;
			Resco.Controls.DordenexTextCell alCellTemplateSelectedId;

			Resco.Controls.DordenexRowTemplate alRowTemplateSeparator;
			Resco.Controls.DordenexImageCell alCellTemplateSeparatorContactIcon;
			Resco.Controls.DordenexTextCell alCellTemplateSeparatorDate;

			Resco.Controls.DordenexRowTemplate alRowTemplateFooter;
			Resco.Controls.SeparatorCell alCellTemplateFooterSeparator;
			Resco.Controls.DordenexImageCell alCellTemplateFooterClose;
			Resco.Controls.DordenexTextCell alCellTemplateFooterFilterName;

			this.ilistALImages = new System.Windows.Forms.ImageList();
			// Each name must match a resource embedded under m_GfxPath; the order of these calls
			// defines the ALImageListEnum values.
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Expanded.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Collapsed.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Contact.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Folder.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Key.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Delete-Blue.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Flag.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Lock.bmp")));
			this.ilistALImages.Images.Add(new Bitmap(m_Assembly.GetManifestResourceStream(m_GfxPath + "Microphone.bmp")));

			StatusLog.LogElapsedTime("InitializeComponent_AdvancedList: Images loaded.");

			// High-resolution screens get 28-pixel images, others 15-pixel ones.
			if (DayNotezForm.IsHighResDisplay())
			{
				this.ilistALImages.ImageSize = new Size(28, 28);
			}
			else
			{
				this.ilistALImages.ImageSize = new Size(15, 15);
			}

			StatusLog.LogElapsedTime("InitializeComponent_AdvancedList: Images size set.");

			// One data column; advancedList1_ConfigureFooter writes the filter description into
			// column 0.
			this.advancedList1.FooterRow = new Resco.Controls.HeaderRow((int) ALRowTemplateIdsEnum.Footer, new string[] {""});

			#region Row Template 1 - Summary

			alCellTemplateSummaryColorCategory				= new Resco.Controls.DordenexColorCell();
			// Summary layout in unscaled pixels, all 16 high: colour cell from 0, follow-up icon
			// 0–16, time 16–73, a 2-pixel filler 73–75, note text from 75.
			// advancedList_AlignFirstRow later resets the time width.
			alCellTemplateSummaryColorCategory.Bounds		= new Rectangle( 0, 0, -1, 16);
			alCellTemplateSummaryColorCategory.Name			= "CategoryColor";
			alCellTemplateSummaryColorCategory.CellSource.ColumnName = "CategoryColor";

			alCellTemplateSummaryFollowupBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateSummaryFollowupBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateSummaryFollowupBmp.AutoTransparent = true;
			alCellTemplateSummaryFollowupBmp.Bounds			= new Rectangle( 0, 0, 16, 16);
			alCellTemplateSummaryFollowupBmp.CellSource.ColumnName = "ImageFollowup";
			alCellTemplateSummaryFollowupBmp.ImageList		= this.ilistALImages;
			alCellTemplateSummaryFollowupBmp.Name			= "ImageFollowup";

			alCellTemplateSummaryDate						= new Resco.Controls.DordenexTextCell();
			alCellTemplateSummaryDate.Alignment				= Alignment.MiddleRight;
			alCellTemplateSummaryDate.AutoHeight			= false;
			alCellTemplateSummaryDate.Bounds				= new Rectangle( 16, 0, 57, 16);
			alCellTemplateSummaryDate.CellSource.ColumnName	= "NoteDate";
			// Replaced by advancedList_AlignFirstRow, which also clears it when time display is
			// off.
			alCellTemplateSummaryDate.FormatString			= "{0:" + Regional.ShortTimePattern(true) + "}";
			alCellTemplateSummaryDate.Name					= "Date";

			alCellTemplateSummaryFiller						= new Resco.Controls.DordenexCell();
			alCellTemplateSummaryFiller.Bounds				= new Rectangle(73, 0, 2, 16);
			alCellTemplateSummaryFiller.Name				= "Filler";

			alCellTemplateSummaryNoteText					= new Resco.Controls.DordenexTextCell();
			alCellTemplateSummaryNoteText.Alignment			= Alignment.MiddleLeft;
			alCellTemplateSummaryNoteText.AutoHeight		= false;
			alCellTemplateSummaryNoteText.Bounds			= new Rectangle( 75, 0, -1, 16);
			alCellTemplateSummaryNoteText.CellSource.ColumnName		= "NoteText";
			alCellTemplateSummaryNoteText.Name				= "Note";
		
			// The neighbour chain follows the cells' left-to-right order along the row.
			alCellTemplateSummaryFollowupBmp.NeighborCell	= alCellTemplateSummaryDate;
			alCellTemplateSummaryDate.NeighborCell			= alCellTemplateSummaryFiller;
			alCellTemplateSummaryFiller.NeighborCell		= alCellTemplateSummaryNoteText;

			// Cells are added in ALSummaryRowCellTemplateIdsEnum order; other code reaches them by
			// those indexes.
			alRowTemplateSummary							= new Resco.Controls.DordenexRowTemplate();
			alRowTemplateSummary.CellTemplates.Add(alCellTemplateSummaryColorCategory);
			alRowTemplateSummary.CellTemplates.Add(alCellTemplateSummaryFollowupBmp);
			alRowTemplateSummary.CellTemplates.Add(alCellTemplateSummaryDate);
			alRowTemplateSummary.CellTemplates.Add(alCellTemplateSummaryFiller);
			alRowTemplateSummary.CellTemplates.Add(alCellTemplateSummaryNoteText);
			alRowTemplateSummary.Name						= "Summary";

			#endregion

			#region Row Template 2 - Detailed

			// Detailed layout: a 16-pixel top line with follow-up 0–16, time 16–73, private 73–89,
			// voice 89–105, filler 105–112, category or contact icon 112–128, and its name from
			// 128. The note text sits on a second line from x = 6, y = 16 and grows with
			// AutoHeight.
			alCellTemplateDetailedColorCategory				= new Resco.Controls.DordenexColorCell();
			alCellTemplateDetailedColorCategory.Bounds		= new Rectangle( 0, 0, -1, 16);
			alCellTemplateDetailedColorCategory.Name		= "CategoryColor";
			alCellTemplateDetailedColorCategory.CellSource.ColumnName = "CategoryColor";
			
			alCellTemplateDetailedFollowupBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateDetailedFollowupBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateDetailedFollowupBmp.AutoTransparent = true;
			alCellTemplateDetailedFollowupBmp.Bounds		= new Rectangle( 0, 0, 16, 16);
			alCellTemplateDetailedFollowupBmp.CellSource.ColumnName = "ImageFollowup";
			alCellTemplateDetailedFollowupBmp.ImageList		= this.ilistALImages;
			alCellTemplateDetailedFollowupBmp.Name			= "ImageFollowup";

			alCellTemplateDetailedDate						= new Resco.Controls.DordenexTextCell();
			alCellTemplateDetailedDate.Alignment			= Alignment.MiddleRight;
			alCellTemplateDetailedDate.AutoHeight			= false;
			alCellTemplateDetailedDate.Bounds				= new Rectangle( 16, 0, 57, 16);
			alCellTemplateDetailedDate.CellSource.ColumnName= "NoteDate";
			alCellTemplateDetailedDate.FormatString			= "{0:t}";
			alCellTemplateDetailedDate.Name					= "Date";
			
			alCellTemplateDetailedPrivateBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateDetailedPrivateBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateDetailedPrivateBmp.AutoTransparent = true;
			alCellTemplateDetailedPrivateBmp.Bounds			= new Rectangle( 73, 0, 16, 16);
			alCellTemplateDetailedPrivateBmp.CellSource.ColumnName = "ImagePrivate";
			alCellTemplateDetailedPrivateBmp.ImageList		= this.ilistALImages;
			alCellTemplateDetailedPrivateBmp.Name			= "ImagePrivate";

			alCellTemplateDetailedHasVoiceBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateDetailedHasVoiceBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateDetailedHasVoiceBmp.AutoTransparent = true;
			alCellTemplateDetailedHasVoiceBmp.Bounds		= new Rectangle( 89, 0, 16, 16);
			alCellTemplateDetailedHasVoiceBmp.CellSource.ColumnName = "ImageImageVoice";
			alCellTemplateDetailedHasVoiceBmp.ImageList		= this.ilistALImages;
			alCellTemplateDetailedHasVoiceBmp.Name			= "ImageImageVoice";

			alCellTemplateDetailedFiller					= new Resco.Controls.DordenexTextCell();
			alCellTemplateDetailedFiller.Bounds				= new Rectangle(105, 0, 7, 16);
			alCellTemplateDetailedFiller.Name				= "Filler";
			alCellTemplateDetailedFiller.FormatString		= "";

			alCellTemplateDetailedIcon						= new Resco.Controls.DordenexImageCell();
			alCellTemplateDetailedIcon.Alignment			= Alignment.MiddleCenter;
			alCellTemplateDetailedIcon.AutoHeight			= false;
			alCellTemplateDetailedIcon.AutoResize			= false;
			alCellTemplateDetailedIcon.AutoTransparent		= true;
			alCellTemplateDetailedIcon.Bounds				= new Rectangle(112, 0, 16, 16);
			alCellTemplateDetailedIcon.CellSource.ConstantData= "3";
			// advancedList_AlignFirstRow swaps this between CategoryIcon and ContactIcon,
			// depending on whether a single category is filtered.
			alCellTemplateDetailedIcon.ImageIndex			= (int) ALImageListEnum.CategoryIcon;
			alCellTemplateDetailedIcon.ImageList			= this.ilistALImages;

			alCellTemplateDetailedKeyword					= new Resco.Controls.DordenexTextCell();
			alCellTemplateDetailedKeyword.Alignment			= Alignment.MiddleLeft;
			alCellTemplateDetailedKeyword.AutoHeight		= false;
			alCellTemplateDetailedKeyword.Bounds			= new Rectangle( 128, 0, -1, 16);
			// advancedList_AlignFirstRow switches the bound column between CategoryName and
			// ContactName.
			alCellTemplateDetailedKeyword.CellSource.ColumnName		= "CategoryName";
			alCellTemplateDetailedKeyword.Name				= "Keyword";

			alCellTemplateDetailedNoteText					= new Resco.Controls.DordenexTextCell();
			alCellTemplateDetailedNoteText.AutoHeight		= true;
			alCellTemplateDetailedNoteText.Bounds			= new Rectangle( 6, 16, -1, 16);
			alCellTemplateDetailedNoteText.CellSource.ColumnName		= "NoteText";
			alCellTemplateDetailedNoteText.Name				= "Note";

			// A zero-size cell bound to UniqueId keeps the note id in every row without drawing
			// it; DisplayNote, advancedList1_RemoveRow, EditNote and the context menu read it
			// back.
			alCellTemplateDetailedId						= new Resco.Controls.DordenexTextCell();
			alCellTemplateDetailedId.AutoHeight				= false;
			alCellTemplateDetailedId.Bounds					= new Rectangle( 0, 0, 0, 0);
			alCellTemplateDetailedId.CellSource.ColumnName	= "UniqueId";
			alCellTemplateDetailedId.Name					= "Id";

			alCellTemplateDetailedFollowupBmp.NeighborCell	= alCellTemplateDetailedDate;
			alCellTemplateDetailedDate.NeighborCell			= alCellTemplateDetailedPrivateBmp;
			alCellTemplateDetailedPrivateBmp.NeighborCell	= alCellTemplateDetailedHasVoiceBmp;
			alCellTemplateDetailedHasVoiceBmp.NeighborCell	= alCellTemplateDetailedFiller;
			alCellTemplateDetailedFiller.NeighborCell		= alCellTemplateDetailedIcon;
			alCellTemplateDetailedIcon.NeighborCell			= alCellTemplateDetailedKeyword;

			alRowTemplateDetailed							= new Resco.Controls.DordenexRowTemplate();
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedColorCategory);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedFollowupBmp);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedDate);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedPrivateBmp);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedHasVoiceBmp);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedFiller);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedIcon);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedKeyword);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedNoteText);
			alRowTemplateDetailed.CellTemplates.Add(alCellTemplateDetailedId);
			alRowTemplateDetailed.Name						= "Detail";

			#endregion
		
			#region Row Template 3 - Selected

			// Same cells and bounds as the Detailed template; only its background colour differs.
			// advancedList1.SelectedTemplateIndex points here, so a selected row shows two lines
			// even when the list is in summary mode.
			alCellTemplateSelectedColorCategory				= new Resco.Controls.DordenexColorCell();
			alCellTemplateSelectedColorCategory.Bounds		= new Rectangle( 0, 0, -1, 16);
			alCellTemplateSelectedColorCategory.Name		= "CategoryColor";
			alCellTemplateSelectedColorCategory.CellSource.ColumnName = "CategoryColor";
			
			alCellTemplateSelectedFollowupBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateSelectedFollowupBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateSelectedFollowupBmp.AutoTransparent = true;
			alCellTemplateSelectedFollowupBmp.Bounds		= new Rectangle( 0, 0, 16, 16);
			alCellTemplateSelectedFollowupBmp.CellSource.ColumnName = "ImageFollowup";
			alCellTemplateSelectedFollowupBmp.ImageList		= this.ilistALImages;
			alCellTemplateSelectedFollowupBmp.Name			= "ImageFollowup";

			alCellTemplateSelectedDate						= new Resco.Controls.DordenexTextCell();
			alCellTemplateSelectedDate.Alignment			= Alignment.MiddleRight;
			alCellTemplateSelectedDate.AutoHeight			= false;
			alCellTemplateSelectedDate.Bounds				= new Rectangle( 16, 0, 57, 16);
			alCellTemplateSelectedDate.CellSource.ColumnName= "NoteDate";
			alCellTemplateSelectedDate.FormatString			= "{0:t}";
			alCellTemplateSelectedDate.Name					= "Date";
			
			alCellTemplateSelectedPrivateBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateSelectedPrivateBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateSelectedPrivateBmp.AutoTransparent = true;
			alCellTemplateSelectedPrivateBmp.Bounds			= new Rectangle( 73, 0, 16, 16);
			alCellTemplateSelectedPrivateBmp.CellSource.ColumnName = "ImagePrivate";
			alCellTemplateSelectedPrivateBmp.ImageList		= this.ilistALImages;
			alCellTemplateSelectedPrivateBmp.Name			= "ImagePrivate";

			alCellTemplateSelectedHasVoiceBmp				= new Resco.Controls.DordenexImageCell();
			alCellTemplateSelectedHasVoiceBmp.Alignment		= Alignment.MiddleCenter;
			alCellTemplateSelectedHasVoiceBmp.AutoTransparent = true;
			alCellTemplateSelectedHasVoiceBmp.Bounds		= new Rectangle( 89, 0, 16, 16);
			alCellTemplateSelectedHasVoiceBmp.CellSource.ColumnName = "ImageImageVoice";
			alCellTemplateSelectedHasVoiceBmp.ImageList		= this.ilistALImages;
			alCellTemplateSelectedHasVoiceBmp.Name			= "ImageImageVoice";

			alCellTemplateSelectedFiller					= new Resco.Controls.DordenexTextCell();
			alCellTemplateSelectedFiller.Bounds				= new Rectangle(105, 0, 7, 16);
			alCellTemplateSelectedFiller.Name				= "Filler";
			alCellTemplateSelectedFiller.FormatString		= "";

			alCellTemplateSelectedIcon						= new Resco.Controls.DordenexImageCell();
			alCellTemplateSelectedIcon.Alignment			= Alignment.MiddleCenter;
			alCellTemplateSelectedIcon.AutoTransparent		= true;
			alCellTemplateSelectedIcon.Bounds				= new Rectangle(112, 0, 16, 16);
			alCellTemplateSelectedIcon.CellSource.ConstantData= "3";
			alCellTemplateSelectedIcon.ImageIndex			= (int) ALImageListEnum.CategoryIcon;
			alCellTemplateSelectedIcon.ImageList			= this.ilistALImages;

			alCellTemplateSelectedKeyword					= new Resco.Controls.DordenexTextCell();
			alCellTemplateSelectedKeyword.Alignment			= Alignment.MiddleLeft;
			alCellTemplateSelectedKeyword.AutoHeight		= false;
			alCellTemplateSelectedKeyword.Bounds			= new Rectangle( 128, 0, -1, 16);
			alCellTemplateSelectedKeyword.CellSource.ColumnName		= "CategoryName";
			alCellTemplateSelectedKeyword.Name				= "Keyword";

			alCellTemplateSelectedNoteText					= new Resco.Controls.DordenexTextCell();
			alCellTemplateSelectedNoteText.AutoHeight		= true;
			alCellTemplateSelectedNoteText.Bounds			= new Rectangle( 6, 16, -1, 16);
			alCellTemplateSelectedNoteText.CellSource.ColumnName		= "NoteText";
			alCellTemplateSelectedNoteText.Name				= "Note";

			alCellTemplateSelectedId						= new Resco.Controls.DordenexTextCell();
			alCellTemplateSelectedId.AutoHeight				= false;
			alCellTemplateSelectedId.Bounds					= new Rectangle( 0, 0, 0, 0);
			alCellTemplateSelectedId.CellSource.ColumnName	= "UniqueId";
			alCellTemplateSelectedId.Name					= "Id";

			alCellTemplateSelectedFollowupBmp.NeighborCell = alCellTemplateSelectedDate;
			alCellTemplateSelectedDate.NeighborCell			= alCellTemplateSelectedPrivateBmp;
			alCellTemplateSelectedPrivateBmp.NeighborCell	= alCellTemplateSelectedHasVoiceBmp;
			alCellTemplateSelectedHasVoiceBmp.NeighborCell	= alCellTemplateSelectedFiller;
			alCellTemplateSelectedFiller.NeighborCell		= alCellTemplateSelectedIcon;
			alCellTemplateSelectedIcon.NeighborCell			= alCellTemplateSelectedKeyword;

			alRowTemplateSelected							= new Resco.Controls.DordenexRowTemplate();
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedColorCategory);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedFollowupBmp);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedDate);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedPrivateBmp);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedHasVoiceBmp);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedFiller);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedIcon);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedKeyword);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedNoteText);
			alRowTemplateSelected.CellTemplates.Add(alCellTemplateSelectedId);
	
			alRowTemplateSelected.Name						= "Selected";

			#endregion

			#region Row Template 4 - Separator

			// The icon cell reads data column 0, where separators keep 0 or 1 to pick the expanded
			// or collapsed image; the date text starts at x = 20.
			alCellTemplateSeparatorContactIcon				= new DordenexImageCell();
			alCellTemplateSeparatorContactIcon.Alignment	= Alignment.MiddleCenter;
			alCellTemplateSeparatorContactIcon.AutoTransparent = true;
			alCellTemplateSeparatorContactIcon.Bounds		= new Rectangle(  0, 0, 20, 16);
			alCellTemplateSeparatorContactIcon.CellSource.ColumnIndex	= 0;
			alCellTemplateSeparatorContactIcon.ImageList	= this.ilistALImages;
		
			alCellTemplateSeparatorDate						= new Resco.Controls.DordenexTextCell();
			alCellTemplateSeparatorDate.Alignment			= Alignment.MiddleLeft;
			alCellTemplateSeparatorDate.Bounds				= new Rectangle( 20, 0, -1, 16);

			alCellTemplateSeparatorContactIcon.NeighborCell	= alCellTemplateSeparatorDate;

			alRowTemplateSeparator							= new Resco.Controls.DordenexRowTemplate();
			alRowTemplateSeparator.CellTemplates.Add(alCellTemplateSeparatorContactIcon);
			alRowTemplateSeparator.CellTemplates.Add(alCellTemplateSeparatorDate);
			alRowTemplateSeparator.Name						= "Separator";

			#endregion

			#region Row Template 5 - Footer

			// Footer: a gray strip with a close image at 2–18 and the filter description from x =
			// 20.
			alRowTemplateFooter							= new Resco.Controls.DordenexRowTemplate();
			alRowTemplateFooter.BackColor					= System.Drawing.Color.Gainsboro;
	
			alCellTemplateFooterSeparator					= new Resco.Controls.SeparatorCell();
			alCellTemplateFooterSeparator.Bounds			= new Rectangle( 0, 0, -1, 0);
			alCellTemplateFooterSeparator.SeparatorType		= Resco.Controls.SeparatorType.Vertical;

			alCellTemplateFooterClose						= new Resco.Controls.DordenexImageCell();
			alCellTemplateFooterClose.Alignment				= Alignment.MiddleCenter;
			alCellTemplateFooterClose.AutoTransparent		= true;
			alCellTemplateFooterClose.Bounds				= new Rectangle( 2, 1, 16, 16);
			alCellTemplateFooterClose.ImageIndex			= (int) ALImageListEnum.CloseIcon;
			alCellTemplateFooterClose.ImageList				= this.ilistALImages;
		
			alCellTemplateFooterFilterName					= new Resco.Controls.DordenexTextCell();
			alCellTemplateFooterFilterName.Alignment		= Alignment.MiddleLeft;
			alCellTemplateFooterFilterName.AutoHeight		= false;
			alCellTemplateFooterFilterName.Bounds			= new Rectangle(20, 1, -1, 16);
			alCellTemplateFooterFilterName.CellSource.ColumnIndex	= 0;
			alCellTemplateFooterFilterName.FormatString	= "Filter: {0}";

			alRowTemplateFooter.CellTemplates.Add(alCellTemplateFooterSeparator);
			alRowTemplateFooter.CellTemplates.Add(alCellTemplateFooterClose);
			alRowTemplateFooter.CellTemplates.Add(alCellTemplateFooterFilterName);
			alRowTemplateFooter.Name					= "Footer";

			#endregion

			#region Initialize advanced list

			// Added in ALRowTemplateIdsEnum order; every template lookup by that enum depends on
			// it.
			this.advancedList1.Templates.Add(alRowTemplateSummary);
			this.advancedList1.Templates.Add(alRowTemplateDetailed);
			this.advancedList1.Templates.Add(alRowTemplateSelected);
			this.advancedList1.Templates.Add(alRowTemplateSeparator);
			this.advancedList1.Templates.Add(alRowTemplateFooter);
			// Runs for every row the connector reads, before the row enters DataRows.
			this.advancedList1.ValidateData += new Resco.Controls.ValidateDataEventHandler(this.advancedList1_ValidateData);
			this.advancedList1.ContextMenu = this.cmAdvancedList;

			TextCellEx.DTFI = Regional.DTFI;
			this.advancedList1.Visible = false;
			// Places the list below the 22-pixel header panel, scaled for the display.
			this.advancedList1.Location = new Point(0, ScaleY(22));
			// The delay-load events reopen the query for older notes and close the database
			// afterwards; the chunk events keep the find state aligned when rows shift.
			this.advancedList1.DelayLoading += new EventHandler(advancedList1_DelayLoading);
			this.advancedList1.DelayLoaded += new EventHandler(advancedList1_DelayLoaded);
	
			this.advancedList1.PreLoadingDataChunk += new EventHandler(advancedList1_PreLoadingDataChunk);
			this.advancedList1.LoadedDataChunk += new EventHandler(advancedList1_LoadedDataChunk);

			this.advancedList1.Parent = this;
			this.advancedList1.VisibleChanged += new EventHandler(this.advancedList1_VisibleChanged);

			this.advancedList1.CellClick += new Resco.Controls.CellEventHandler(this.advancedList1_CellClick);
			this.advancedList1.FooterClick += new Resco.Controls.CellEventHandler(this.advancedList1_FooterClick);
			this.advancedList1.RowSelect += new Resco.Controls.RowEventHandler(this.advancedList1_RowSelect);
		
			#endregion

			// Scaling runs once every template exists, so each cell gets resized.
			DayNotezForm.ScaleAdvancedListForHiRes(this.advancedList1);

			m_bIsAdvListInitialized = true;

			StatusLog.LogElapsedTime("InitializeComponent_AdvancedList: AdvancedList initialized.");
		}
		#endregion

		#region Application Entry Method (Main)

		/// <summary>
		/// If the application thread ends while FormDayNotezMain_Closed has not run, it is run here
		/// so the list position and options are still saved.
		/// </summary>
		private void OnThreadExit( object sender, EventArgs e )
		{
			FormDayNotezMain formMain = sender as FormDayNotezMain;
			if (formMain != null && !formMain.m_bWasMainClosed)
			{
				formMain.FormDayNotezMain_Closed(sender, e);
			}
		}

		public string[] CmdLineArgs
		{
			get { return this.m_CmdLineArgs; }
			set { this.m_CmdLineArgs = value; }
		}

		/// <summary>
		/// Startup entry. Creates the single main form and stores it in s_frmDayNotezMain, which
		/// EnableSIP and LicensedToUse read, then runs the message loop. A DnzStartupException,
		/// which DayNotezMain_Load throws when the user cancels database setup, only shows its
		/// message. Any other exception logs every inner exception and offers to show the message
		/// text.
		/// </summary>
		static void Main(string[] args) 
		{
			try 
			{
				FormDayNotezMain.s_frmDayNotezMain = new FormDayNotezMain();
				FormDayNotezMain.s_frmDayNotezMain.CmdLineArgs = args;

				OpenNETCF.Windows.Forms.ApplicationEx.ThreadExit += new EventHandler(s_frmDayNotezMain.OnThreadExit);
				OpenNETCF.Windows.Forms.ApplicationEx.Run(FormDayNotezMain.s_frmDayNotezMain);
			}
			catch (DnzStartupException dse)
			{
				StatusLog.Log(dse.Message);
				string caption = DayNotezForm.DnzGetString("ProgramName");
				if (caption == string.Empty)
				{
					caption = NAT_NOTEZ_PROD_REG_KEY;
				}
				// Pumps pending window messages before the message box opens.
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				MessageBox.Show(dse.Message, caption, MessageBoxButtons.OK, 
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				if (FormDayNotezMain.s_frmDayNotezMain != null)
					FormDayNotezMain.s_frmDayNotezMain.Dispose();
			}
			catch (Exception unhandledException)
			{
				StatusLog.LogLastSkippedMsg();
				StatusLog.Log("Main: An unhandled exception has caused the application to shutdown.\n");
				StatusLog.Log("Calling assembly: {0}", Assembly.GetCallingAssembly().FullName);
				// Logs the whole chain, outermost exception first.
				for ( Exception ex = unhandledException; ex != null ; ex = ex.InnerException )
				{
					StatusLog.Log("Exception = " + ex.GetType());
					StatusLog.Log("Message = " + ex.Message);
					StatusLog.Log("FullText = " + ex.ToString());
				}
				string caption = DayNotezForm.DnzGetString("ProgramName");
				if (caption == string.Empty)
				{
					caption = NAT_NOTEZ_PROD_REG_KEY;
				}
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				if (DialogResult.Yes == MessageBox.Show("An unhandled exception occurred and the application is shutting down.\n\n" + 
					"Show detailed error information?", caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, 
					MessageBoxDefaultButton.Button2))
				{
					MessageBox.Show("Exception Message: " + unhandledException.Message, caption);
				}
				
				if (FormDayNotezMain.s_frmDayNotezMain != null)
					FormDayNotezMain.s_frmDayNotezMain.Dispose();
			}
		}
		#endregion

		#region AdvancedList event handlers

		/// <summary>
		/// A tap on a separator's icon cell collapses or expands it; elsewhere on a separator it
		/// moves the date label to that day. A tap on a note opens the editor, in details-only mode
		/// unless the tapped cell index equals the Detailed/Selected NoteText index (8).
		/// </summary>
		private void advancedList1_CellClick(object sender, CellEventArgs e)
		{
			int rowIndex = e.RowIndex;
			// RowIndex is -1 when the tap was not on a data row.
			if (rowIndex != -1)
			{
				if (e.DataRow.TemplateIndex == (int) ALRowTemplateIdsEnum.Separator)
				{
					if (e.CellIndex == (int) ALSeparatorRowCellTemplateIdsEnum.Icon)
					{
						this.advancedList1_ToggleSeparatorRowState(rowIndex);
					}
					else
					{
						SeparatorRow sr = e.DataRow as SeparatorRow;
						if (sr != null)
						{
							this.SetDateDisplayText(sr.SeparatorDate);
						}
					}
				}
				else
				{
					this.EditNote(e.DataRow, e.CellIndex != (int) ALDetailedRowCellTemplateIdsEnum.NoteText);
				}
			}
		}

		/// <summary>
		/// Tapping the footer's close image drops both the user filter and the date filter, with
		/// exactly one reload. UpdateDateFilterRangeAndRequery reloads when a date filter was set;
		/// otherwise the list reloads here.
		/// </summary>
		private void advancedList1_FooterClick(object sender, CellEventArgs e)
		{
			if (e.CellIndex == (int) ALFooterRowCellTemplateIdsEnum.Close)
			{
				if (this.m_CurrentFilter != FormListMgr.FilterIdNoFilter)
				{
					this.UpdateFilterMenuCheckMarks(this.mitemViewFiltersNoFilter.Text);
					this.m_Options.CurrentFilter = this.m_CurrentFilter = FormListMgr.FilterIdNoFilter;
					this.m_NotesQueryBuilder.ClearFilter(); 
				}
				if (this.m_DateFilterType != DateFilterTypeEnum.None)
				{
					// the handler for this event forces a re-query
					m_DateFilterType = FormDayNotezMain.DateFilterTypeEnum.None;
					this.UpdateDateFilterRangeAndRequery();
				}
				else
				{
					this.advancedList1_Reload();
					this.m_Db.Close();
				}
			}
		}
		
		/// <summary>
		/// Scrolls to the date separator nearest the given date and returns that separator's date.
		/// </summary>
		private DateTime advancedList1_DisplayDateSeparator(DateTime date, bool bSetRowActive, bool bRepositionForward, int rowOffset)
		{
			// Binary search over m_SeparatorList with the probe row as comparer. An insertion
			// point before the first separator in oldest-first order (-1), or after the last in
			// newest-first order (~Count), is where a day older than everything loaded would fall.
			// In that case, while the list still delay-loads, loading continues down to that day.
			// Only the newly added separators are then searched: appended at the end when newest
			// first, inserted at the front otherwise.
			DateTime ret = date;
		
			if (m_SeparatorList.Count > 0)
			{
				SeparatorRow rowDateSep = new SeparatorRow(date, 0, 0, 2);
				int index;
				index = this.m_SeparatorList.BinarySearch(0, m_SeparatorList.Count, rowDateSep, rowDateSep);

				if ((index == -1 && !this.m_Options.ShowNewestFirst) || 
					(index == ~m_SeparatorList.Count && this.m_Options.ShowNewestFirst))
				{
					if (this.advancedList1.LoadingData)
					{
						int prevSepListCount = this.m_SeparatorList.Count;
						this.advancedList1_DoDelayLoad(date);
						int ListIndexOffset = (this.m_Options.ShowNewestFirst) ? prevSepListCount : 0;
						int searchCount = this.m_SeparatorList.Count - prevSepListCount;
						index = this.m_SeparatorList.BinarySearch(ListIndexOffset, searchCount, rowDateSep, rowDateSep);
					}
				}
				// No exact day: ~index is the insertion point. Forward keeps it, backward steps
				// one earlier, and the result is clamped to the last separator. Example with
				// separators [A, B, C] and a day between B and C: insertion point 2, forward gives
				// C and backward gives B; an insertion point of 3 is clamped to 2.
				if (index < 0) 
				{
					index = ~index;
					if (!bRepositionForward && index > 0) index--;
					if (index > (this.m_SeparatorList.Count-1)) 
						index = this.m_SeparatorList.Count-1;	// don't want outta bounds
				}

				Resco.Controls.Row row = (Resco.Controls.Row) this.m_SeparatorList[index];
				// Separators sit among note rows, so their DataRows index differs from their
				// m_SeparatorList index.
				int rowIndex = this.advancedList1.DataRows.IndexOf(row);
				if (bSetRowActive)
				{
					this.advancedList1.DataRows[rowIndex].Selected = true;
					this.advancedList1.ActiveRowIndex = rowIndex;
				}
				if (rowOffset == 0)
				{
					advancedList1.EnsureVisible(rowIndex, true);
				}
				else
				{
					// A nonzero rowOffset places the separator that many pixels from the top. One
					// larger than the visible list height is replaced by that height less 32.
					int listHeight = this.advancedList1.Height - this.advancedList1.HeaderHeight
						- this.advancedList1.FooterHeight;
					if (rowOffset > listHeight)
						rowOffset = listHeight - 32;				
					this.advancedList1.SetScrollPos(rowIndex, rowOffset);
				}

				// If the row at rowIndex is no longer the separator found above after selecting
				// and scrolling, its index is looked up again before its date is read.
				if ((Object)row != (Object) this.advancedList1.DataRows[rowIndex])
				{
					rowIndex = this.advancedList1.DataRows.IndexOf(row);
				}

				SeparatorRow rowSep = (SeparatorRow) this.advancedList1.DataRows[rowIndex];
				ret = rowSep.SeparatorDate;
			}
			return ret;
		}

		/// <summary>
		/// Restores a saved position. If the saved day is older than the oldest loaded note, older
		/// chunks are loaded first. DataRows is then scanned once for the selected and the
		/// top-visible note ids. The first is selected and the second scrolled to its saved pixel
		/// offset, falling back to the saved day's separator. Returns false when neither applies,
		/// so the caller can scroll to the calendar date.
		/// </summary>
		private bool advancedList1_DisplayNote(int selectedNoteId, int visibleNoteId, int noteOffset, 
			DateTime visibleDateSeparator)
		{
			bool ret = false;
			Row selRow = null;
			int visibleRowIndex = -1;

			if (advancedList1.LoadingData)
			{
				DateTime oldest = advancedList1_GetOldestNote();
				if (visibleDateSeparator < oldest)
				{
					advancedList1_DoDelayLoad(visibleDateSeparator);
				}
			}

			if (selectedNoteId != -1 || visibleNoteId != -1)
			{
				for (int i=0; i < advancedList1.DataRows.Count; ++i)
				{
					Row r = this.advancedList1.DataRows[i];;
					object o = r["UniqueId"];
					if (o is int)
					{
						int c = (int) o;
						if (selectedNoteId == c)
						{
							selRow = r;
						}
						if (visibleNoteId == c)
						{
							visibleRowIndex = i;
						}
						// Only rows whose UniqueId is an int reach this test, so separators never
						// end the scan; it stops once every requested id (not -1) has been found.
						if ((visibleNoteId != -1 && visibleRowIndex == -1) || 
							(selectedNoteId != -1 && selRow == null))
							continue;
						break;
					}
				}
			}
			if (selRow != null)
			{
				selRow.Selected = true;
			}
			if (visibleRowIndex != -1)
			{
				int listHeight = this.advancedList1.Height - this.advancedList1.HeaderHeight
					- this.advancedList1.FooterHeight;
				// An offset past the visible height is clamped to that height.
				if (noteOffset > listHeight)
					noteOffset = listHeight;				
				this.advancedList1.SetScrollPos(visibleRowIndex, noteOffset);
				ret = true;
			}
			else if (visibleDateSeparator != DateTime.MinValue)
			{
				this.advancedList1_DisplayDateSeparator(visibleDateSeparator, false, false, noteOffset);
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Sets the target day and asks the list to delay-load with advancedList1_LoadingDataChunk
		/// as the cancel callback, so loading stops once notes older than the target are in. The
		/// wait cursor is reset even if loading throws.
		/// </summary>
		private void advancedList1_DoDelayLoad(DateTime date)
		{
			try 
			{
				Cursor.Current = Cursors.WaitCursor;
				CancelEventHandler cb = new CancelEventHandler(this.advancedList1_LoadingDataChunk);
				this.m_AdvList1LoadToDate = date;
				this.advancedList1.DoDelayLoad(cb);
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		/// <summary>
		/// Makes collapse the default and empties the exceptions, since every separator now matches
		/// it. Collapsing the separator at i removes the notes after it, so the next index reaches
		/// the next separator. Note rows passed to advancedList1_NodeCollapse are ignored.
		/// </summary>
		private void advancedList1_NodeCollapseAll()
		{
			this.m_Options.CurrentCollapseAllSetting = true;
		
			// Clear exceptions list
			m_Options.CurrentCollapseExceptionsArray.Clear();

			this.advancedList1.BeginInit();
			for (int i = 0; i < this.advancedList1.DataRows.Count; i++) 
			{
				this.advancedList1_NodeCollapse(i, false);
			}
			this.advancedList1.EndInit();
			this.advancedList1.Refresh();
		}

		/// <summary>
		/// Collapse a date separator row by moving its note rows into its child list.
		/// </summary>
		/// <param name="rowIndex">Index of the row we want to collapse.</param>
        /// <param name="disableUpdates">True to call BeginInit and EndInit</param>
		private void advancedList1_NodeCollapse(int rowIndex, bool disableUpdates)
		{
            // The run ends at the first row whose template lies outside Summary to Selected, which
            // is the next separator, or at the end of the list. A separator already collapsed has
            // no such rows and only gets its icon set again. disableUpdates is false for the bulk
            // callers, which wrap the whole pass in BeginInit/EndInit themselves.
            if (this.advancedList1.DataRows[rowIndex] is SeparatorRow) 
			{
				SeparatorRow separatorRow;

                if (disableUpdates)
                    this.advancedList1.BeginInit();

				separatorRow = (SeparatorRow) this.advancedList1.DataRows[rowIndex];

				// The index is not advanced inside the loop: RemoveAt shifts the next row into the
				// same position.
				rowIndex++;
				while (rowIndex < this.advancedList1.DataRows.Count && 
					((int) ALRowTemplateIdsEnum.Summary <= this.advancedList1.DataRows[rowIndex].CurrentTemplateIndex && 
					this.advancedList1.DataRows[rowIndex].CurrentTemplateIndex <= 
					(int) ALRowTemplateIdsEnum.Selected))
				{
					Resco.Controls.Row row = this.advancedList1.DataRows[rowIndex];
					this.advancedList1.DataRows.RemoveAt(rowIndex);
					separatorRow.ChildRows.Add(row);
				}

				// Show the collapsed symbol (image index = 1)
				separatorRow[(int) ALSeparatorRowCellTemplateIdsEnum.Icon] = 1;	// collapsed

                if (disableUpdates)
                    this.advancedList1.EndInit();
			}
		}

		/// <summary>
		/// Makes expand the default and empties the exceptions. The rows inserted by expanding are
		/// notes, which advancedList1_NodeExpand skips as the loop walks over them.
		/// </summary>
		private void advancedList1_NodeExpandAll()
		{
			this.m_Options.CurrentCollapseAllSetting = false;

			// Clear exceptions list
			m_Options.CurrentCollapseExceptionsArray.Clear();

			this.advancedList1.BeginInit();

			for (int rowIndex = 0; rowIndex < this.advancedList1.DataRows.Count; rowIndex++) 
			{
				this.advancedList1_NodeExpand(rowIndex, false);
			}

			this.advancedList1.EndInit();
		}

		/// <summary>
		/// Expand a collapsed date separator row by moving its child rows back into the list.
		/// </summary>
		/// <param name="rowIndex">Index of the row we want to expand.</param>
		private void advancedList1_NodeExpand(int rowIndex, bool disableUpdates)
		{
			// Separators without child rows are left untouched, icon included. Children are
			// inserted in reverse at rowIndex + 1 so they end up in their stored order: for [n1,
			// n2, n3], n3 goes in first, then n2 before it, then n1.
			SeparatorRow separatorRow = this.advancedList1.DataRows[rowIndex] as SeparatorRow;
			if (separatorRow != null && separatorRow.ChildRows.Count > 0) 
			{
				if (disableUpdates)
					this.advancedList1.BeginInit();

				for (int index = separatorRow.ChildRows.Count - 1; index >= 0; index--) 
				{
					Resco.Controls.Row row = separatorRow.ChildRows[index];
					separatorRow.ChildRows.RemoveAt(index);
					this.advancedList1.DataRows.Insert(rowIndex + 1, row);
				}

				// Show the expanded symbol (image index = 0)
				separatorRow[(int) ALSeparatorRowCellTemplateIdsEnum.Icon] = 0;	// expanded

				if (disableUpdates)
					this.advancedList1.EndInit();
			}
		}

		/// <summary>
		/// Copies each category's colour onto rows whose Category column holds an int, looking the
		/// category up by primary key. Rows without a category, or whose category is no longer in
		/// DtabCategories, keep their colour.
		/// </summary>
		private void advancedList1_SetCategoryColors()
		{
			foreach (Row dr in this.advancedList1.DataRows)
			{
				object o = dr["Category"];
				if (o is int)
				{
					System.Data.DataRow cdr = this.m_Db.DtabCategories.Rows.Find(o);
					if (cdr != null)
					{
						object oo = cdr["CategoryColor"];
						if (oo is int)
						{
							dr["CategoryColor"] = (int) oo;
						}
					}
				}
			}
		}

		/// <summary>
		/// Template background colours come from ARGB ints in m_Options; nothing happens before
		/// InitializeComponent_AdvancedList has built the templates.
		/// </summary>
		private void advancedList1_SetColors()
		{
			if ( m_bIsAdvListInitialized)
			{
				this.advancedList1.Templates[(int)ALRowTemplateIdsEnum.Summary].BackColor 
					= Color.FromArgb(this.m_Options.ListColorUnselected);

				this.advancedList1.Templates[(int)ALRowTemplateIdsEnum.Detailed].BackColor
					= Color.FromArgb(this.m_Options.ListColorUnselected);

				this.advancedList1.Templates[(int)ALRowTemplateIdsEnum.Selected].BackColor
					= Color.FromArgb(this.m_Options.ListColorSelected);

				this.advancedList1.Templates[(int)ALRowTemplateIdsEnum.Separator].BackColor
					= Color.FromArgb(this.m_Options.ListColorGroupSeparator);
			}
		}

	
		//calc. offset of first row depending of time length
		private void advancedList_AlignFirstRow()
		{
			// Sizes the time cell of the three note templates. With time display off the cell has
			// no text and only an 8-pixel (scaled) border. Otherwise it is as wide as a fixed
			// sample time in the short time pattern, plus that border. The current category filter
			// also decides whether the icon and name cells show category or contact.
			try  
			{
				RowTemplate rowTemplSum = this.advancedList1.Templates[(int) ALRowTemplateIdsEnum.Summary];
				RowTemplate rowTemplDetailed = this.advancedList1.Templates[(int) ALRowTemplateIdsEnum.Detailed];
				RowTemplate rowTemplSel = this.advancedList1.Templates[(int) ALRowTemplateIdsEnum.Selected];

				DordenexTextCell cellTemplSumDate = (DordenexTextCell) rowTemplSum.CellTemplates[(int) ALSummaryRowCellTemplateIdsEnum.Date];
				DordenexTextCell cellTemplDetailedDate = (DordenexTextCell) rowTemplDetailed.CellTemplates[(int) ALDetailedRowCellTemplateIdsEnum.Date];
				DordenexTextCell cellTemplSelDate = (DordenexTextCell) rowTemplSel.CellTemplates[(int) ALSelectedRowCellTemplateIdsEnum.Date];

				DordenexImageCell cellTemplDetailedIcon = (DordenexImageCell) rowTemplDetailed.CellTemplates[(int) ALDetailedRowCellTemplateIdsEnum.Icon];
				DordenexImageCell cellTemplSelIcon = (DordenexImageCell) rowTemplSel.CellTemplates[(int) ALSelectedRowCellTemplateIdsEnum.Icon];

				DordenexTextCell cellTemplDetailedKeyword = (DordenexTextCell) rowTemplDetailed.CellTemplates[(int)ALDetailedRowCellTemplateIdsEnum.Keyword];
				DordenexTextCell cellTemplSelKeyword = (DordenexTextCell) rowTemplSel.CellTemplates[(int)ALSelectedRowCellTemplateIdsEnum.Keyword];

				int imageBorder = DayNotezForm.ScaleX(8);

				this.advancedList1.SuspendRedraw();
				if (!this.m_Options.DisplayTime)
				{
					cellTemplSumDate.FormatString = 
						cellTemplDetailedDate.FormatString = 
						cellTemplSelDate.FormatString = string.Empty;
					cellTemplSumDate.Width = imageBorder;
					cellTemplDetailedDate.Width = imageBorder;
					cellTemplSelDate.Width = imageBorder;
				}
				else
				{
					cellTemplSumDate.FormatString = 
						cellTemplDetailedDate.FormatString = 
						cellTemplSelDate.FormatString = "{0:" + Regional.ShortTimePattern(true) + "}";
					// One fixed sample is measured, so every row shares the same time width
					// whatever its own time. If the sample measured 40 pixels, the cells would be
					// 48 wide at scale 1.
					DateTime sampleTime = new DateTime(2006, 1, 1, 12, 36, 55);
					string strFormat = Regional.ShortTimePattern(true);
					int maxWidth = cellTemplSumDate.GetTextSize(Regional.FormatDate(sampleTime, strFormat)).
						Width + imageBorder;

					cellTemplSumDate.Width = maxWidth;
					cellTemplDetailedDate.Width = maxWidth;
					cellTemplSelDate.Width = maxWidth;
				}
				int currentCategoryFilter = m_Options.CurrentCategoryFilter;
				if (currentCategoryFilter == FormListMgr.CategoryIdAllCategories)
				{
					cellTemplDetailedIcon.ImageIndex =
						cellTemplSelIcon.ImageIndex = (int) ALImageListEnum.CategoryIcon; // folder

					cellTemplDetailedKeyword.CellSource.ColumnName = cellTemplSelKeyword.CellSource.ColumnName = "CategoryName";
				}
				else
				{
					cellTemplDetailedIcon.ImageIndex =
						cellTemplSelIcon.ImageIndex = (int) ALImageListEnum.ContactIcon; // contact

					cellTemplDetailedKeyword.CellSource.ColumnName = cellTemplSelKeyword.CellSource.ColumnName = "ContactName";
				}
			}
			finally
			{
				this.advancedList1.ResumeRedraw();
			}
		}

		/// <summary>
		/// Shown whenever a user filter or a date filter is active. Example: user filter "Work"
		/// with a week filter gives "Work; Week" followed by the ALHeaderTimeView string, which the
		/// footer cell prints as "Filter: …".
		/// </summary>
		private void advancedList1_ConfigureFooter()
		{
			if (m_CurrentFilter != FormListMgr.FilterIdNoFilter
				|| m_DateFilterType != DateFilterTypeEnum.None)
			{
				StringBuilder sb = new StringBuilder();

				if (m_CurrentFilter != FormListMgr.FilterIdNoFilter)
				{
					sb.Append(m_CurrentFilterName);
					if (m_DateFilterType != DateFilterTypeEnum.None)
					{
						sb.Append("; ");
					}
				}

				switch (m_DateFilterType)
				{
					case DateFilterTypeEnum.Day:
						sb.Append(this.mitemViewFiltersByTimeDay.Text);
						break;
					case DateFilterTypeEnum.Week:
						sb.Append(this.mitemViewFiltersByTimeWeek.Text);
						break;
					case DateFilterTypeEnum.Month:
						sb.Append(this.mitemViewFiltersByTimeMonth.Text);
						break;
					case DateFilterTypeEnum.Year:
						sb.Append(this.mitemViewFiltersByTimeYear.Text);
						break;
				}
				if (m_DateFilterType != DateFilterTypeEnum.None)
				{
					sb.Append(DayNotezForm.DnzGetString("ALHeaderTimeView"));
				}

				this.advancedList1.FooterRow[0] = sb.ToString();
				this.advancedList1.ShowFooter = true;
			}
			else
			{
				advancedList1.ShowFooter = false;
			}
		}

		/// <summary>
		/// Runs before a chunk loads. If the database has been closed, the list's connector is
		/// closed too. If the connector is closed and loading continues, a new command starts 1 ms
		/// after the oldest loaded note (the full query when the list is empty) and the connector
		/// reopens. Errors disposing the previous command are ignored.
		/// </summary>
		private void advancedList1_DelayLoading(object sender, EventArgs e)
		{
			if (!m_Db.IsOpen) 
				advancedList1.DataConnector.Close();

			if (!advancedList1.DataConnector.IsOpen)
			{
				if (advancedList1.LoadingData)
				{
					m_AdvList1OldestNoteAtDelayLoadStart = advancedList1_GetOldestNote();
					if (m_AdvList1OldestNoteAtDelayLoadStart != DateTime.MaxValue)
					{
						m_SQLQueryStr = this.m_NotesQueryBuilder.BuildSqlQuery(m_AdvList1OldestNoteAtDelayLoadStart.AddMilliseconds(1));
					}
					else
					{
						m_SQLQueryStr = this.m_NotesQueryBuilder.BuildSqlQuery(0);
					}
					try
					{
						advancedList1.DbConnector.Command.Dispose();
					}
					catch{}
					advancedList1.DbConnector.Command = m_Db.Command(m_SQLQueryStr);
					advancedList1.DbConnector.Open();
				}
			}
		}

		/// <summary>
		/// Closes the database after a chunk, except during a reload or the form load, which close
		/// it themselves when done.
		/// </summary>
		private void advancedList1_DelayLoaded(object sender, EventArgs e)
		{
			if (!this.m_bIsReloadingList && !this.m_IsFormLoading)
			{
				m_Db.Close();
			}
		}

		/// <summary>
		/// Returns the NoteDate of the oldest loaded note, or MaxValue for an empty list. Newest
		/// first, that is the last row. Otherwise it is row 1, skipping the separator at 0, unless
		/// the list has one row or row 1 is also a separator (row 0's notes are hidden). A
		/// separator answers with its oldest child, or with its own day when it has no children.
		/// </summary>
		private DateTime advancedList1_GetOldestNote()
		{
			DateTime ret = DateTime.MaxValue;
			if (this.advancedList1.DataRows.Count > 0)
			{
				int note;
				if (m_Options.ShowNewestFirst)
				{
					note = advancedList1.DataRows.Count - 1;
				}
				else if (advancedList1.DataRows.Count == 1)
				{
					note = 0;
				}
				else if (advancedList1.DataRows[1] is SeparatorRow)
				{
					note = 0;
				}
				else
				{
					note = 1;	// skip the separator at 0
				}
				Row dr = advancedList1.DataRows[note];
				if (dr is SeparatorRow)
				{
					SeparatorRow sr = dr as SeparatorRow;
					if (sr.ChildRows.Count > 0)
					{
						if (m_Options.ShowNewestFirst)
						{
							ret = (DateTime) sr.ChildRows[sr.ChildRows.Count -1]["NoteDate"];
						}
						else
						{
							ret = (DateTime) sr.ChildRows[0]["NoteDate"];
						}
					}
					else
					{
						ret = sr.SeparatorDate;
					}
				}
				else
				{
					ret = (DateTime) dr["NoteDate"];
				}
			}
			return ret;
		}

		/// <summary>
		/// retrieves a particular datarow from given a list index. returns null if 
		/// the index is invalid or greater that the approx. size of the list.
		/// </summary>
		/// <param name="rowIndex">index into the advlist</param>
		/// <returns>returns null if index is invalid or out of range, otherwise the row</returns>
		private Row advancedList1_GetRow(int rowIndex)
		{
			if (rowIndex >= 0 && rowIndex < this.advancedList1.DataRows.Count)
			{
				return this.advancedList1.DataRows[rowIndex];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Rows loaded in a chunk shift indexes, so the find rows are captured as objects before
		/// the chunk arrives.
		/// </summary>
		private void advancedList1_PreLoadingDataChunk(object sender, EventArgs e)
		{
			if (this.m_IsFindInProgress)
			{
				this.m_FindCurrentRow = this.advancedList1_GetRow(this.m_FindCurrentRowIndex);
				this.m_FindSearchStartRow = this.advancedList1_GetRow(this.m_FindSearchStartRowIndex);
				this.m_FindLastSeparatorRow = this.advancedList1_GetRow(this.m_FindLastSeparatorRowIndex);
			}
		}

		/// <summary>
		/// Cancels once the oldest loaded note is earlier than m_AdvList1LoadToDate. With a target
		/// of 1 March, a chunk reaching 28 February ends loading.
		/// </summary>
		private void advancedList1_LoadingDataChunk(object sender, CancelEventArgs e)
		{
			e.Cancel = ( this.advancedList1_GetOldestNote() < this.m_AdvList1LoadToDate );
		}

		/// <summary>
		/// Turns the captured rows back into indexes after the chunk; rows that were not captured
		/// keep their old indexes.
		/// </summary>
		private void advancedList1_LoadedDataChunk(object sender, EventArgs e)
		{
			if (this.m_IsFindInProgress)
			{
				if (this.m_FindCurrentRow != null)
				{
					this.m_FindCurrentRowIndex = this.advancedList1.DataRows.IndexOf(this.m_FindCurrentRow);
				}
				if (this.m_FindSearchStartRow != null)
				{
					this.m_FindSearchStartRowIndex = this.advancedList1.DataRows.IndexOf(this.m_FindSearchStartRow);
				}
				if (this.m_FindLastSeparatorRow != null)
				{
					this.m_FindLastSeparatorRowIndex = this.advancedList1.DataRows.IndexOf(this.m_FindLastSeparatorRow);
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole list from a fresh full query, and does nothing while the form is
		/// loading. It saves the position, swaps in the new command, clears rows and separators,
		/// and sets footer and column layout. After reloading it restores the saved note, or falls
		/// back to the calendar day. The timer is then armed at five seconds if more remains to
		/// delay-load, else at one minute to save modified options.
		/// </summary>
		private void advancedList1_Reload()
		{
			if (!this.m_IsFormLoading)
			{
				m_bIsReloadingList = true;
				m_IsFindInProgress = false;
				m_AdvList1OldestNoteAtDelayLoadStart = DateTime.MaxValue;
				Cursor.Current = Cursors.WaitCursor;
				SqlCeCommand cmd = advancedList1.DbConnector.Command as SqlCeCommand;
				// The position must be saved before DataRows.Clear, or it would record an empty
				// list.
				advancedList1_SaveListPosition();
				m_SQLQueryStr = this.m_NotesQueryBuilder.BuildSqlQuery(0);
				advancedList1.DbConnector.Command = this.m_Db.Command(this.m_SQLQueryStr);
				// The previous command is disposed only after the connector holds the new one.
				cmd.Dispose();
				advancedList1.BeginInit();
				advancedList1.SuspendRedraw();
				try
				{
					advancedList1.DataRows.Clear();
					m_SeparatorList.Clear();
					this.advancedList1_ConfigureFooter();
					this.m_LastInsertedRowDate = DateTime.MinValue;

					advancedList_AlignFirstRow();
					advancedList1.Reload();

					if (!this.advancedList1_DisplayNote(m_Options.CurrentSelectedNoteId,
						m_Options.CurrentViewedNoteId, m_Options.CurrentViewedNoteOffset,
						m_Options.CurrentViewedDate))
					{
						this.advancedList1_DisplayDateSeparator(this.monthCalendar1.SelectionStart, false, false, 0);
					}
				}
				finally
				{
					advancedList1.ResumeRedraw();
					Cursor.Current = Cursors.Default;
					this.m_bIsReloadingList = false;
				}
				if (advancedList1.DelayLoad)
				{
					m_Timer.Interval = m_IntervalCallDelayLoad;
					m_Timer.Enabled = true;
				}
				else if (m_Options.IsOptionsModified)
				{
					this.m_Timer.Interval = m_IntervalSaveOptions;
					this.m_Timer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Searches visible rows and the child rows of collapsed separators, removes the first row
		/// whose UniqueId matches, and returns whether one was removed. The inner loop stops right
		/// after removing from ChildRows, so the enumerator is not advanced over the changed
		/// collection.
		/// </summary>
		private bool advancedList1_RemoveRow(int noteId)
		{
			bool ret = false;
			for (int i=0; i< this.advancedList1.DataRows.Count && ret == false; i++)
			{
				Row row = this.advancedList1.DataRows[i];
				object o = row["UniqueId"];
				if (o is int && (int)o == noteId)
				{
					this.advancedList1.DataRows.RemoveAt(i);
					ret = true;
				}
				else if (row is SeparatorRow)
				{
					SeparatorRow sr = row as SeparatorRow;
					foreach (Row srr in sr.ChildRows)
					{
						o = srr["UniqueId"];
						if (o is int && (int)o == noteId)
						{
							sr.ChildRows.Remove(srr);
							ret = true;
							break;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Same search as advancedList1_RemoveRow without removing; advancedList1_ValidateData uses
		/// it for rows at the delay-load boundary time.
		/// </summary>
		private bool advancedList1_RowExist(int noteId)
		{
			bool ret = false;
			for (int i=0; i< this.advancedList1.DataRows.Count && ret == false; i++)
			{
				Row row = this.advancedList1.DataRows[i];
				object o = row["UniqueId"];
				if (o is int && (int)o == noteId)
				{
					ret = true;
				}
				else if (row is SeparatorRow)
				{
					SeparatorRow sr = row as SeparatorRow;
					foreach (Row srr in sr.ChildRows)
					{
						o = srr["UniqueId"];
						if (o is int && (int)o == noteId)
						{
							ret = true;
							break;
						}
					}
				}
			}
			return ret;
		}

		// Windows moves the focus off a control that is hidden; Mono leaves it there. An entry box
		// (password, registration code) hides with the focus in its text box, where the list's
		// keys would be lost: the list shown again takes it.
		private void advancedList1_VisibleChanged(object sender, EventArgs e)
		{
			Control focused = this.ActiveControl;
			if (this.advancedList1.Visible && focused != null && !focused.Visible && focused.Focused)
			{
				this.advancedList1.Focus();
			}
		}

		/// <summary>
		/// The form takes the focus so its KeyDown and KeyUp handlers get the list's keys. On a
		/// separator, the tap's x position, taken from the last context-menu mouse position, is
		/// hit-tested against the row's template: an icon tap toggles, a date tap moves the date
		/// label. On a note, the find highlight is cleared unless it is the row the find is on.
		/// </summary>
		private void advancedList1_RowSelect(object sender, RowEventArgs e)
		{
			if (!Focused)
				Focus();
			
			if (e.DataRow.CurrentTemplateIndex == (int) ALRowTemplateIdsEnum.Separator)
			{
				Point ptCell = advancedList1.PointToClient(DordenexAdvancedList.CMMousePosition);
				int nColumnWidth = 0;
				RowTemplate rt = advancedList1.DataRows.GetTemplate(e.DataRow);
				if (rt != null)
				{
					int cellIndex = rt.GetCellClick(ptCell.X, nColumnWidth, e.DataRow);
					if (cellIndex == (int) ALSeparatorRowCellTemplateIdsEnum.Icon)	// the expand/collapse icon was tapped
					{
						this.advancedList1_ToggleSeparatorRowState(e.RowIndex);
					}
					else
					{
						SeparatorRow sr = e.DataRow as SeparatorRow;
						if (sr != null)
						{
							this.SetDateDisplayText(sr.SeparatorDate);
						}
					}
				}
			}
			else
			{
				if (e.RowIndex != this.m_FindCurrentRowIndex) 
				{
					 RowTemplate rt = advancedList1.Templates[(int) ALRowTemplateIdsEnum.Selected];
					 DordenexTextCell ntc = rt.CellTemplates[(int)ALSelectedRowCellTemplateIdsEnum.NoteText] as DordenexTextCell;
					 if (ntc != null)
					 {
						ntc.HighlightRange = null;
					 }
				}
				this.SetDateDisplayText((DateTime) e.DataRow["NoteDate"]);
			}
		}

		/// <summary>
		/// Collapses or expands a date separator according to its current state. 
		/// </summary>
		/// <param name="rowIndex">Index of the row in the list</param>
		private void advancedList1_ToggleSeparatorRowState(int rowIndex)
		{
			// CurrentCollapseExceptionsArray is a sorted list of separator-day ticks whose state
			// differs from CurrentCollapseAllSetting. Collapsing removes the day if collapse is
			// the default and adds it otherwise; expanding does the reverse, and Insert at ~index
			// keeps the list sorted. Example: with expand as the default, collapsing 5 January
			// adds its ticks and expanding it again removes them. A separator with no child rows
			// counts as expanded.
			if (this.advancedList1.DataRows[rowIndex] is SeparatorRow)
			{
				SeparatorRow row = (SeparatorRow) this.advancedList1.DataRows[rowIndex];
				if (row.ChildRows.Count == 0)	// currently expanded, so collapse it
				{
					int exceptionIndex = this.m_Options.CurrentCollapseExceptionsArray.BinarySearch(
						0, this.m_Options.CurrentCollapseExceptionsArray.Count, row.SeparatorDate.Ticks, null);
				
					if (this.m_Options.CurrentCollapseAllSetting == true)
					{
						if (exceptionIndex >= 0)		// found
						{
							// so remove it from the exceptions list
							this.m_Options.CurrentCollapseExceptionsArray.RemoveAt(exceptionIndex);
						}
					}
					else
					{
						if (exceptionIndex < 0)		// not found
						{
							// insert one in the exceptions list
							this.m_Options.CurrentCollapseExceptionsArray.Insert(~exceptionIndex, 
								row.SeparatorDate.Ticks);
						}
					}
					this.advancedList1_NodeCollapse(rowIndex, true);
				}
				else	// currently collapsed, so expand it
				{
					int exceptionIndex = this.m_Options.CurrentCollapseExceptionsArray.BinarySearch(
						0, this.m_Options.CurrentCollapseExceptionsArray.Count, row.SeparatorDate.Ticks, null);
				
					if (this.m_Options.CurrentCollapseAllSetting == false)
					{
						if (exceptionIndex >= 0)		// found
						{
							// so remove it from the exceptions list
							this.m_Options.CurrentCollapseExceptionsArray.RemoveAt(exceptionIndex);
						}
					}
					else
					{
						if (exceptionIndex < 0)		// not found
						{
							// insert one in the exceptions list
							this.m_Options.CurrentCollapseExceptionsArray.Insert(~exceptionIndex, 
								row.SeparatorDate.Ticks);
						}
					}
					this.advancedList1_NodeExpand(rowIndex, true);
				}
				this.SetDateDisplayText(row.SeparatorDate);
			}
		}

		//-----------------------------------------------------------
		private void advancedList1_Scale(float ratio)
		{
			// The font size is the default size times the ratio, so 8 points at 1.25 becomes 10,
			// and the separator date gets the bold variant. The time column is measured again
			// because its width depends on the font, and the ratio is stored as the current zoom.
			float scalefontSize = this.m_Options.DefaultFontSize * ratio;
			Font defFont = new Font(this.m_Options.DefaultFontFamily,
				scalefontSize, FontStyle.Regular);
			Font titleFont = new Font(this.m_Options.DefaultFontFamily,
				scalefontSize, FontStyle.Bold);

			this.advancedList1.BeginInit();
			advancedList1.Scale(ratio,	defFont);
	
			((DordenexTextCell) advancedList1.Templates[(int)ALRowTemplateIdsEnum.Separator].CellTemplates[(int) ALSeparatorRowCellTemplateIdsEnum.Date]).TextFont = titleFont;

			this.advancedList_AlignFirstRow();
			this.advancedList1.EndInit();
			this.m_Options.CurrentZoom = ratio;
		}

		/// <summary>
		/// Runs for each row the connector reads. It tidies the note text, turns flag columns into
		/// image indexes and skips rows already present at the delay-load boundary. It then finds
		/// or creates the separator for the row's day and sets where the row goes. If that day is
		/// collapsed, the row goes into the separator's child rows in time order and is skipped
		/// from DataRows.
		/// </summary>
		private void advancedList1_ValidateData(object sender, Resco.Controls.ValidateDataArgs e)
		{
			int rowIndex = -1;
			object obj = e.DataRow["NoteDate"];
			object followupBmp = e.DataRow["Followup"];
			object privateBmp = e.DataRow["Private"];
			object hasVoiceBmp = e.DataRow["HasVoiceMemo"];
			string noteText = e.DataRow["NoteText"] as string;
			if (noteText != null && noteText.Length > 0)
			{
				// The trim is written back only when the first or last character is whitespace, so
				// most rows are not modified.
				if (Char.IsWhiteSpace(noteText[0]) || Char.IsWhiteSpace(noteText[noteText.Length - 1]))
				{
					e.DataRow["NoteText"] = noteText = noteText.Trim();
				}
			}
			// A null text is left as it is; empty text, including text that was only whitespace,
			// gets the NullNoteTextStr resource string.
			if (noteText != null && noteText.Length == 0)
				e.DataRow["NoteText"] = this.GetString("NullNoteTextStr");
			if (followupBmp is Boolean && (Boolean) followupBmp == true)
			{
				// The image columns hold indexes into ilistALImages.
				e.DataRow["ImageFollowup"] =  (int) ALImageListEnum.FollowupIcon;
			}
			if (privateBmp is Boolean && (Boolean) privateBmp == true)
			{
				e.DataRow["ImagePrivate"] = (int) ALImageListEnum.PrivateIcon;
			}
			if (hasVoiceBmp is Boolean && (Boolean) hasVoiceBmp == true)
			{
				e.DataRow["ImageImageVoice"] = (int) ALImageListEnum.VoiceIcon;
			}
			// for delay loads, skip notes already in list
			if (obj is DateTime) 
			{
				DateTime dt = (DateTime) obj;
				if (dt == m_AdvList1OldestNoteAtDelayLoadStart && advancedList1_RowExist((int) e.DataRow["UniqueId"]))
				{
					e.Skip = true;
					return;
				}
				// The separator step runs unless the form is loading and a reload is running at
				// the same time, with the row on the same day as the last separator. Its default
				// insertion point is the end when newest first and the front (~0) otherwise; a
				// binary search replaces it unless both flags are set.
				if (!m_IsFormLoading || !m_bIsReloadingList || dt.Date.CompareTo(m_LastInsertedRowDate) != 0)
				{
					SeparatorRow sr = new SeparatorRow(dt.Date, (int) ALRowTemplateIdsEnum.Separator, (int) ALRowTemplateIdsEnum.Separator, 2);
					rowIndex = (this.m_Options.ShowNewestFirst) ? ~m_SeparatorList.Count : -1;
					if (m_IsFormLoading == false || this.m_bIsReloadingList == false)
					{
						rowIndex = this.m_SeparatorList.BinarySearch(0, this.m_SeparatorList.Count, sr, sr);
					}
					// No separator for this day: the new separator goes where the next day's
					// separator sits in DataRows, or at the end, with the row right below it.
					// Example: newest first with separators [3 Jan, 1 Jan] and a row from 2 Jan,
					// the insertion point is 1. If 1 Jan's separator is row 5, the new one goes to
					// 5 and the note to 6, pushing 1 Jan down to 7.
					if (rowIndex < 0)
					{
						int ix = ~rowIndex;
						int r = (ix < this.m_SeparatorList.Count) ? this.advancedList1.DataRows.IndexOf((Row) this.m_SeparatorList[ix]) : this.advancedList1.DataRows.Count;
						sr[(int) ALSeparatorRowCellTemplateIdsEnum.Icon] = 0;			// expanded
						this.m_LastInsertedRowDate = dt.Date;
						sr[(int) ALSeparatorRowCellTemplateIdsEnum.Date] = Regional.FormatDate(dt.Date, Regional.MediumDatePattern);
						this.advancedList1.DataRows.Insert(r, sr);
						e.InsertIndex = r + 1;
						this.m_SeparatorList.Insert(ix, sr);
						rowIndex = ix;
					}
					else
					{
						// Existing separator: walk down from it past rows that come before this
						// one, newer rows when newest first and same-or-older rows otherwise. A
						// row whose NoteDate is not a DateTime ends the walk. Newest first, with
						// rows at 14:00 and 10:00 and a new row at 12:00, the walk passes 14:00
						// and stops at 10:00. Equal times go before existing ones when newest
						// first, after them otherwise.
						int r = this.advancedList1.DataRows.IndexOf(
							(Row) this.m_SeparatorList[rowIndex]);
						bool foundIt = false;
						while (!foundIt)
						{
							r++;
							foundIt=true;
							if (r < this.advancedList1.DataRows.Count)
							{
								object oo = this.advancedList1.DataRows[r]["NoteDate"];
								if (oo != null && oo is DateTime)
								{
									DateTime tm = (DateTime) oo;
									if ((m_Options.ShowNewestFirst && DateTime.Compare(dt,tm) < 0) ||
										(!m_Options.ShowNewestFirst && DateTime.Compare(dt,tm) >= 0))
									{
										foundIt=false;
									}
								}
							}
						}
						e.InsertIndex = r;
					}
				}
				// The day is collapsed when exactly one of two things holds: collapse is the
				// default, or the day is an exception. Default on with no exception, or default
				// off with an exception, both collapse; the other two cases leave the row visible.
				bool hideChildRows = (this.m_Options.CurrentCollapseExceptionsArray.BinarySearch(
					0, this.m_Options.CurrentCollapseExceptionsArray.Count, dt.Date.Ticks, null) >= 0);
				// Did the parent note separator get into a state of collapsing children, but if
				// it didn't, do the children need collapsing anyway
				if (this.m_Options.CurrentCollapseAllSetting ^ hideChildRows) 
				{
					// rowIndex is now this day's position in m_SeparatorList: set to ix for a new
					// separator, or by the binary search for an existing one.
					SeparatorRow sr = (SeparatorRow) m_SeparatorList[rowIndex];
					int childInsertIndex = 0;   // zero-based index
					bool foundIt = false;
					// Finds the child position with the same ordering as visible rows, so
					// expanding later restores time order.
					while (!foundIt && childInsertIndex < sr.ChildRows.Count)
					{
						object oo = sr.ChildRows[childInsertIndex]["NoteDate"];
						foundIt = true;
						if (oo != null && oo is DateTime)
						{
							DateTime tm = (DateTime) oo;
							if ((m_Options.ShowNewestFirst && DateTime.Compare(dt,tm) < 0) ||
								(!m_Options.ShowNewestFirst && DateTime.Compare(dt,tm) >= 0))
							{
								foundIt=false;
								childInsertIndex++;
							}
						}
					}
					// e.Skip keeps the row out of DataRows, since it now lives in the separator's
					// child list.
					sr[(int) ALSeparatorRowCellTemplateIdsEnum.Icon] = 1;				// COLLAPSE
					sr.ChildRows.Insert(childInsertIndex, e.DataRow);
					e.Skip = true;
				}
			}
			// Recorded also for rows skipped into a collapsed group; DisplayNote relies on this
			// value after loading a single note.
			m_MostRecentRowInserted = e.InsertIndex;
		}

		/// <summary>
		/// Startup sequence. Restores options and the date filter, locks the database from sync,
		/// then loops until the database file is opened or created or the user gives up. Next it
		/// applies the password gate, attaches the remaining menu handlers, builds the list and
		/// loads the first notes. The finally block unlocks the database, ends loading, and shows
		/// the list or the registration box. Slower lookups the first screen does not need run
		/// last.
		/// </summary>
		private void DayNotezMain_Load(object sender, EventArgs e)
		{
			bool bDbOpened = false;
			StatusLog.LogElapsedTime("DayNotezMain_Load: Entered.");
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				#region Load and configure options and initialize controls
				this.m_Options = DayNotezOptions.Options;

				if (!m_EnableWM5Menu)
				{
					// Six entries, with the last two carrying the filter and find tooltips.
					string[] tooltipStrings = { string.Empty, string.Empty, string.Empty, string.Empty, 
												this.GetString("ToolTipFilter"), this.GetString("ToolTipFind")};
					this.AddToolTips(tooltipStrings);
					this.toolBar1.Buttons.Add(this.toolBarButton1);
					this.toolBar1.Buttons.Add(this.toolBarButton2);
				
					StatusLog.LogElapsedTime("DayNotezMain_Load: Added tooltips.");
				}
				try
				{
					this.m_Db	   = DayNotezDb.Db;
					StatusLog.LogElapsedTime("DayNotezMain_Load: Initialized global db handle.");
					// Sync stays locked out until the finally block below releases it.
					this.m_Db.LockDbFromSync(true); // prevent a sync from reloading data till we're done here
				}
				catch (System.Data.SqlServerCe.SqlCeException)
				{
					StatusLog.Trace("DayNotezMain_Load: Caught SqlCeException exception while creating DayNotezDb object.");
					MessageBox.Show("Unable to initialize Microsoft SQLCE database layer. Try reinstalling Microsoft SQLCE.");
					throw;
				}
				this.m_Db.MsgFilter = this.m_WinMsgFilter;
				StatusLog.LogElapsedTime("DayNotezMain_Load: Assigned db message filter.");

				this.AdjustControlSize();

				// Restores the date filter; with m_IsFormLoading still true,
				// UpdateDateFilterRangeAndRequery only sets the query range and menu checks.
				this.m_DateFilterType = (DateFilterTypeEnum) m_Options.CurrentDateFilter;
				this.SetDateDisplayText(m_Options.CurrentCalendarDate);
				this.UpdateDateFilterRangeAndRequery();

				// The list does not exist yet, so this only stores the zoom and sets the menu
				// checks.
				this.SetViewZoomMenuCheckStates(this.m_Options.CurrentZoom);
								
				mitemViewCollapseAll.Click += new EventHandler(this.mitemViewCollapseAll_Click);
				mitemViewExpandAll.Click += new EventHandler(this.mitemViewExpandAll_Click);
				mitemViewDetailedView.Click += new EventHandler(this.mitemViewDetailedView_Click);

				mitemViewFiltersByTimeDay.Click += new EventHandler(this.mitemViewFiltersByTimeDay_Click);
				mitemViewFiltersByTimeWeek.Click += new EventHandler(this.mitemViewFiltersByTimeWeek_Click);
				mitemViewFiltersByTimeMonth.Click += new EventHandler(this.mitemViewFiltersByTimeMonth_Click);
				mitemViewFiltersByTimeYear.Click += new EventHandler(this.mitemViewFiltersByTimeYear_Click);
				mitemViewFiltersByTimeShowAll.Click += new EventHandler(this.mitemViewFiltersByTimeShowAll_Click);

				mitemViewFiltersNoFilter.Click += new EventHandler(this.mitemFiltersUserDefined_Click);

				mitemViewZoom75.Click += new EventHandler(this.mitemViewZoom75_Click);
				mitemViewZoom90.Click += new EventHandler(this.mitemViewZoom90_Click);
				mitemViewZoom100.Click += new EventHandler(this.mitemViewZoom100_Click);
				mitemViewZoom125.Click += new EventHandler(this.mitemViewZoom125_Click);
				mitemViewZoom150.Click += new EventHandler(this.mitemViewZoom150_Click);

				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				StatusLog.LogElapsedTime("DayNotezMain_Load: Called DoEvents.");
				#endregion

				bool bMsgShown = false;
				// Each pass recomputes the path, since a pass may change AppDocsDirectory or wait
				// for the user to insert a card. A missing file leads to creation and then a
				// break; an existing one is opened. The first path segment names a card: for
				// "\Storage Card\Notes", IndexOf finds the second backslash at 13, so cardName is
				// "\Storage Card".
				while ( true )
				{
					s_DbFullName = Path.Combine(m_Options.AppDocsDirectory, m_Options.DbFileName);
					if (!File.Exists(s_DbFullName))
					{
						StatusLog.LogElapsedTime("DayNotezMain_Load: DB file does not exist.");
						string appDocsDir = m_Options.AppDocsDirectory;
						string cardName = string.Empty;
						int i = appDocsDir.IndexOf('\\', 1, (appDocsDir.Length - 1));
						if (i != -1)
						{
							cardName = appDocsDir.Substring(0, i);
						}
						if (cardName != string.Empty && IsStorageCard(cardName))
						{
							// On a card, No repeats the whole check, for instance after the card
							// is inserted. A file that has appeared in the meantime is checked
							// again instead of being overwritten, and Cancel ends startup through
							// DnzStartupException.
							DialogResult dr = MessageBox.Show(DnzGetString("MsgCreateNewDatabase"),
								DnzGetString("ProgramName"),
								MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button2);
							if (dr == DialogResult.No)
							{
								continue;
							}
							if (File.Exists(s_DbFullName))
							{
								continue;
							}
							if (dr == DialogResult.Cancel)
							{
								throw new DnzStartupException(GetString("MsgUserCancel"));
							}
						}
						// When the card folder itself is missing, the first pass shows only an OK
						// notice naming the expected file; later passes ask whether to create a
						// new database. OK, No, or a file that has appeared repeat the loop;
						// Cancel ends startup; Yes falls through to create the folder.
						if (!System.IO.Directory.Exists(m_Options.AppDocsDirectory))
						{
							if (cardName != string.Empty && !System.IO.Directory.Exists(cardName))
							{
								DialogResult dr = MessageBox.Show(bMsgShown ? DnzGetString("MsgCreateNewDatabase") : 
									string.Format(DnzGetString("MsgCheckStorageCard"), s_DbFullName), 
									DnzGetString("ProgramName"),
									bMsgShown ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OK, 
									MessageBoxIcon.Question,
									bMsgShown ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1);
								if (dr == DialogResult.OK || dr == DialogResult.No || File.Exists(s_DbFullName))
								{
									bMsgShown = true;
									continue;
								}
								if (dr == DialogResult.Cancel)
								{
									throw new DnzStartupException("Exiting due to user cancel.");
								}
							}
							try
							{
								Directory.CreateDirectory(m_Options.AppDocsDirectory);
							}
							catch (System.Exception ex)  //can t access normal path use default
							{
								// Only these two exact types switch to the default documents
								// folder, which is created, saved and used by the next pass; any
								// other failure is rethrown.
								if (ex.GetType() == Type.GetType( "System.UnauthorizedAccessException" ) ||
									ex.GetType() == Type.GetType( "System.IO.DirectoryNotFoundException"))
								{
									string str = m_Options.GetDefaultAppDocsDir();
									System.IO.Directory.CreateDirectory(str);
									m_Options.SaveAppDocsDir(str);
									continue;
								}
								throw;
							}
						}
 
						// Creation loop; the first attempt treats the database as new. If creating
						// a new database throws while rsaenh.dll is missing from the system
						// directory, the user picks Abort, Retry (again as new) or Ignore (again,
						// with false as the new-database argument). Other failures are shown and
						// abort. A partial file left by a failed attempt is deleted before the
						// next.
						bool bIsNewDbase = true;
						System.Windows.Forms.DialogResult eResult = DialogResult.Retry;
						do
						{
							try
							{
								StatusLog.LogElapsedTime("DayNotezMain_Load: Creating db.");
								bIsNewDbase = (eResult == System.Windows.Forms.DialogResult.Retry);
								bDbOpened = this.m_Db.CreateNotezDatabase(FormDayNotezMain.s_DbFullName,
									bIsNewDbase);
								StatusLog.LogElapsedTime("DayNotezMain_Load: Created db.");

								if (!bDbOpened)
								{
									eResult = DialogResult.Abort;
								}
							}
							catch (Exception ex)
							{
								SqlCeException sce = ex as SqlCeException;
								if (!bIsNewDbase || System.IO.File.Exists(Path.Combine(
									OpenNETCF.EnvironmentEx.SystemDirectory, "rsaenh.dll")))
								{
									if (sce != null)
										this.m_Db.ShowErrors(sce, String.Format(
											GetString("ErrCreateDb"), s_DbFullName));
									else
										ShowErrors(String.Format(GetString("ErrCreateDb"), 
											s_DbFullName) + ex.Message);
									eResult = System.Windows.Forms.DialogResult.Abort;
								}
								else
								{
									eResult = MessageBox.Show(
										DayNotezForm.DnzGetString("EncryptSwNotPresent"), 
										DayNotezForm.DnzGetString("ProgramName"),
										MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question,
										MessageBoxDefaultButton.Button2);
								}
							}

							if (!bDbOpened && System.IO.File.Exists(s_DbFullName))
							{
								// delete the incomplete database we attempted to create
								try
								{
									this.m_Db.Close();
									System.IO.File.Delete(s_DbFullName);
								}
								catch{}
							}

						} while (!bDbOpened && eResult != System.Windows.Forms.DialogResult.Abort);
						// break out of the create database loop
						break;
					}

					// open database
					try
					{
						// A NotSupportedException means the file cannot be used: OK deletes it so
						// the next pass creates a fresh one, and Cancel leaves the loop with
						// bDbOpened false.
						StatusLog.LogElapsedTime("DayNotezMain_Load: Calling DB opened.");
						bDbOpened = this.m_Db.Open(s_DbFullName);
						if (!bDbOpened)
						{
							string str = "Unable to open the DayNotez database file. Aborting.";
							StatusLog.Log(str);
							MessageBox.Show(str);
							// break out of db open loop
						}
						break; // always break out of loop
					}
					catch (NotSupportedException)
					{
						if (MessageBox.Show("Unrecognized or corrupt version of the DayNotez " +
							"database file was found. Ok to delete? All existing data " +
							"will be lost.", 
							"Delete DayNotez Database", 
							MessageBoxButtons.OKCancel, MessageBoxIcon.Question, 
							MessageBoxDefaultButton.Button2) == DialogResult.OK)
						{
							File.Delete(s_DbFullName);
							// continue to the top of while loop
						}
						else
						{
							// break out of db open loop
							break;
						}
					}
				}

				if (bDbOpened)
				{
					StatusLog.LogElapsedTime("DayNotezMain_Load: DB opened.");
					try
					{
						// Clears the InstallState value once a database is open; a missing key or
						// any registry error is ignored.
						RegistryKey key = Registry.LocalMachine.OpenSubKey(
							"Software\\Dordenex Software\\DayNotez", true);
						if (key != null)
						{
							try { key.DeleteValue("InstallState"); }
							finally { key.Close(); }
						}
					}
					catch {}

					// When a password is stored, the startup password box is shown. Its OK and
					// Cancel handlers check m_IsFormLoading, so they may run before or after this
					// method finishes; Cancel closes the form.
					this.m_Options.LoadUserPassword(this.m_Db.Command(string.Empty));
					if (this.m_Options.GetUserPassword() != string.Empty)
					{
						this.DisplayPasswordDialog(PasswordTaskEnum.PswdStartup);
					}

					// These handlers all use the database, so they are attached only after it
					// opened.
					this.mitemNew.Click += new System.EventHandler(this.mitemNew_Click);
					mitemNoteEdit.Click += new System.EventHandler(this.mitemNoteEdit_Click);
					mitemNoteDelete.Click += new System.EventHandler(this.mitemNoteDelete_Click);

					this.mitemViewFiltersManage.Click += new System.EventHandler(this.mitemViewFiltersManage_Click);
					this.mitemViewFiltersQuickFilter.Click += new System.EventHandler(this.mitemViewFiltersQuickFilter_Click);

					this.mitemToolsOptions.Click += new System.EventHandler(this.mitemToolsOptions_Click);
					this.mitemToolsTemplates.Click += new System.EventHandler(this.mitemToolsTemplates_Click);
					this.mitemToolsCategories.Click += new System.EventHandler(this.mitemToolsCategories_Click);
					this.mitemToolsFind.Click += new System.EventHandler(this.mitemToolsFind_Click);
					this.mitemToolsFindNext.Click += new System.EventHandler(this.mitemToolsFindNext_Click);
					this.mitemToolsCheckForUpdate.Click += new System.EventHandler(this.mitemToolsCheckForUpdate_Click);
					this.mitemToolsRegister.Click += new System.EventHandler(this.mitemToolsRegister_Click);

					if (!m_EnableWM5Menu)
						this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);

					StatusLog.LogElapsedTime("DayNotezMain_Load: Enabled menu event handlers.");

					OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
					this.comboCategory2_Show();
					OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
					StatusLog.LogElapsedTime("DayNotezMain_Load: After comboCategory2_Show.");

					// The list is built only now, after the category combo is shown, so the first
					// screen appears sooner.
					this.InitializeComponent_AdvancedList();
					OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
					StatusLog.LogElapsedTime("DayNotezMain_Load: Initialized AdvancedList control.");

					#region Load filter settings

					// check which filter to apply to list view
					if (this.m_Options.CurrentFilter != FormListMgr.FilterIdNoFilter)
					{
						// Restores the saved filter by id. The quick filter's menu text ends in
						// "...", so that is appended for the check mark to match. ApplyFilter's
						// reload is skipped while the form loads; the query it builds is used
						// below.
						foreach (System.Data.DataRow dr in this.m_Db.DtabFilters.Rows)
						{
							if (m_Options.CurrentFilter == (int) dr[DayNotezDb.tabNameFilters.FldIdIndex])
							{
								m_CurrentFilter = (int) dr[DayNotezDb.tabNameFilters.FldIdIndex];
								this.ApplyFilter(dr);
								if (this.m_CurrentFilter != FormListMgr.FilterIdQuickFilter)
								{
									UpdateFilterMenuCheckMarks((string)dr[DayNotezDb.tabNameFilters.FldNameIndex]);
								}
								else
								{
									UpdateFilterMenuCheckMarks((string)dr[DayNotezDb.tabNameFilters.FldNameIndex] + "...");
								}
								break;
							}
						}
					}

					// Same SQL fragment that comboCategory_SelectedIndexChanged builds.
					if (this.m_Options.CurrentCategoryFilter != FormListMgr.CategoryIdAllCategories)
					{
						this.m_NotesQueryBuilder.CategoryFilter = 
							"(Notes.Category='" + 
							this.m_Options.CurrentCategoryFilter.ToString() + "')";
					}

					#endregion

					#region Populate Advanced List Control

					m_SQLQueryStr = m_NotesQueryBuilder.BuildSqlQuery(0);
					this.advancedList1.TemplateIndex = (int) ALRowTemplateIdsEnum.Summary;
					this.advancedList1.SelectedTemplateIndex = (int) ALRowTemplateIdsEnum.Selected;

					if (this.m_Options.CurrentDetailsMode)
					{
						this.mitemViewDetailedView.Checked = true;
						this.advancedList1.TemplateIndex = (int) ALRowTemplateIdsEnum.Detailed;
					}
					this.advancedList1_ConfigureFooter();
					this.advancedList1_SetColors();

					advancedList1.DbConnector.Command = this.m_Db.Command(this.m_SQLQueryStr);
					// Delay loading makes LoadData fetch only a first chunk; older notes come
					// later through advancedList1_DelayLoading and the timer.
					advancedList1.DelayLoad = true;
					advancedList1.ListTopDown = m_Options.ShowNewestFirst;
					OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
					StatusLog.LogElapsedTime("DayNotezMain_Load: List control configured.");					
					// Called directly here because SetViewZoomMenuCheckStates only stores the zoom
					// during loading.
					advancedList1_Scale(this.m_Options.CurrentZoom);
					advancedList1.LoadData();
					StatusLog.LogElapsedTime("DayNotezMain_Load: Loaded note data into list.");

					if (!this.advancedList1_DisplayNote(m_Options.CurrentSelectedNoteId,
						m_Options.CurrentViewedNoteId, m_Options.CurrentViewedNoteOffset,
						m_Options.CurrentViewedDate))
					{
						this.advancedList1_DisplayDateSeparator(m_Options.CurrentCalendarDate, 
							false, false, 0);
					}
					StatusLog.LogElapsedTime("DayNotezMain_Load: List position restored.");

					#endregion
				}
			}
			finally
			{
				if (this.m_Db != null)
				{
					StatusLog.Trace("DayNotezMain_Load: Unlocking db.");
					this.m_Db.LockDbFromSync(false);
				}
				Cursor.Current = Cursors.Default;
				// From here on, reloads, date-filter changes and zoom take effect immediately.
				this.m_IsFormLoading = false;

				if (bDbOpened)
				{
					#region set state and display registration dialog
					
					// Only a state still at Loading moves to Normal. A password or licence box
					// left pending keeps its state, and that box's handler shows the list later.
					// The registration box appears when LicensedToUse fails; that call also warns
					// when fewer than 15 trial days remain.
					if (m_DayNotezState == DayNotezState.Loading)
					{
						this.m_DayNotezState = DayNotezState.Normal;
						if (!this.advancedList1.Visible)
						{
							this.advancedList1.Show();
							OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
							StatusLog.LogElapsedTime("DayNotezMain_Load: Displayed AL control.");
						}
						if (!LicensedToUse(15))
						{
							this.DisplayRegitrationDialog();
							OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
							StatusLog.LogElapsedTime("DayNotezMain_Load: Displayed reg dialog.");
						}
					}
					
					#endregion
				}
				else
				{
					// Without a database the form closes.
					base.Close();
				}
			}

			#region Secondary Gui Config -- Load data that isn't needed until later
			// At this point we want to minimize the observed startup processing
			// ie. get data into the main form before we load data that the 
			// main form doesn't need yet.
			if (bDbOpened)
			{
				// Each step is skipped once m_bWasMainClosed is set, because a handler run through
				// DoEvents may have closed the form; in that case ExitApp ends the process at the
				// bottom.
				if (!m_bWasMainClosed)
				{
					System.Data.DataTable tableCategories = this.m_Db.DtabCategories;
				}
				StatusLog.LogElapsedTime("DayNotezMain_Load: Loaded categories DataTable.");
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				if (!m_bWasMainClosed)
				{
					System.Data.DataTable tableFilters = this.m_Db.DtabFilters;
				}
				StatusLog.LogElapsedTime("DayNotezMain_Load: Loaded filters DataTable.");
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				if (!m_bWasMainClosed)
				{
					this.UpdateFilterMenus();
				}
				StatusLog.LogElapsedTime("DayNotezMain_Load: Called UpdateFilterMenus.");
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
				if (!m_bWasMainClosed)
				{
					this.comboCategory_LoadCategories();
				}
				StatusLog.LogElapsedTime("DayNotezMain_Load: After comboCategory_LoadCategories.");
				OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();

				if (!FormEditNote.HasStaticForm && !m_bWasMainClosed)
				{
					FormEditNote emptyForm = FormEditNote.Form;
					StatusLog.LogElapsedTime("DayNotezMain_Load: Edit Note form created.");
					OpenNETCF.Windows.Forms.ApplicationEx.DoEvents();
					if (!m_bWasMainClosed)
					{
						emptyForm.Initialize_CategoryComboBox();
					}
					StatusLog.LogElapsedTime("DayNotezMain_Load: Initialized category combobox.");
				}

				foreach (string arg in this.CmdLineArgs)
				{
					// a shortcut means we are running as an installation process (from ActiveSync)
					if (arg.IndexOf("Shortcut") != -1)
					{
						// Shortcut path: the Programs folder (CSIDL 2) plus the link file name.
						// Any old link is deleted and a new one points at this executable's quoted
						// full path. If the folder lookup fails the step is skipped; a failed link
						// creation is only logged.
						StringBuilder windowsStartMenuDir = new StringBuilder(FormDayNotezMain.MAX_PATH);
						if (!FormDayNotezMain.SHGetSpecialFolderPath(
							IntPtr.Zero, 
							windowsStartMenuDir, 
							FormDayNotezMain.CsidlFolders.Programs, 
							false))
						{
							break;
						}
						windowsStartMenuDir.Append("\\DayNotez.lnk");
						string target = "\"" + System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].
							FullyQualifiedName + "\"";
						try
						{
							System.IO.File.Delete(windowsStartMenuDir.ToString());
						}
						catch{}
						if (!FormDayNotezMain.SHCreateShortcut(
							windowsStartMenuDir.ToString(), target))
						{
							StatusLog.Log("DayNotezMain_Load: Failed to create the DayNotez shortcut.");
						}
						break;
					}
				}
				this.m_Db.Close();
			}
			if (this.m_bWasMainClosed)
			{
				OpenNETCF.Windows.Forms.ApplicationEx.ExitApp();
			}
			StatusLog.LogElapsedTime("DayNotezMain_Load: Load complete.");
			#endregion
		}
		#endregion

		#region MonthCalendar 

		/// <summary>
		/// Acts only while the calendar is visible. It keeps the chosen day even if that day has no
		/// notes, and scrolls forward to the next separator. The calendar closes when the change
		/// came from a tap on a day or the today link, using the mouse state exposed by IsMouseDown
		/// and MousePos.
		/// </summary>
		private void monthCalendar1_OnDateChanged(object sender, OpenNETCF.Windows.Forms.DateRangeEventArgs e)
		{
			if (monthCalendar1.Visible)
			{
				this.RefreshControls(e.Start, true, true);
				if (this.m_MouseDown == true)
				{
					if (monthCalendar1.HitTest(this.MousePos).HitArea == 
						OpenNETCF.Windows.Forms.MonthCalendar.HitArea.Date 
						|| monthCalendar1.HitTest(this.MousePos).HitArea == 
						OpenNETCF.Windows.Forms.MonthCalendar.HitArea.TodayLink)
					{
						monthCalendar1.Visible = false;
						Focus();
					}
				}
			}
		}

		// A device label passes taps on to its parent panel; a WinForms label keeps them, so they
		// are handed on in the panel's coordinates.
		private void labelDateDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Control label = (Control) sender;
			panel1_MouseUp(this.panel1, new MouseEventArgs(e.Button, e.Clicks, e.X + label.Left, e.Y + label.Top, e.Delta));
		}

		/// <summary>
		/// A tap inside the date label toggles the calendar. Before it opens, its selection count
		/// follows the date filter and its first weekday follows the options.
		/// </summary>
		private void panel1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{ 
			if (this.labelDateDisplay.Bounds.Contains(e.X, e.Y))
			{
				if (monthCalendar1.Visible)
				{
					monthCalendar1.Visible = false;
					Focus();
				}
				else
				{ 
					this.monthCalendar1_SetSelectionCount();
					monthCalendar1.FirstDayOfWeek = m_Options.DayFirstDayOfWeek;
					monthCalendar1.Visible = true;
					monthCalendar1.Focus();
				}
			}
		}
		#endregion

		#region mitemToolsOptions_Click

		/// <summary>
		/// Shows the options dialog. If the chosen storage location differs, the known data files
		/// are copied there with sync locked out. The new folder is saved, the old files and
		/// folders removed and the database reopened. Saved options then either wait for a password
		/// (private notes made visible) or are applied with a reload; the database is closed in
		/// every case.
		/// </summary>
		private void mitemToolsOptions_Click(object sender, System.EventArgs e)
		{
			StatusLog.Trace("mitemToolsOptions_Click called.");
			try
			{
				try
				{
					using (FormToolsOptions dlg = new FormToolsOptions())
					{
						bool bUpdated = false;
						bool bAskUserPassword = (m_Options.PrivateMode != DayNotezOptions.PrivateModeEnum.PrivateModeShow);

						StatusLog.Trace("mitemToolsOptions_Click: FormToolsOptions created.");
						dlg.LoadOptions(this.m_Options);

						#region Populate currrent db path

						// cards[0] is the main-memory label. The current location is the card
						// whose name is the first path segment: for "\SD Card\Data", "\SD Card\"
						// is found at 0, so "SD Card" matches. A path on no card stays main
						// memory.
						string[] cards = GetStorageCards(true);
						string currCardName = cards[0];
						foreach (string card in cards)
						{
							if (m_Options.AppDocsDirectory.IndexOf(@"\" + card + @"\") == 0)
							{
								currCardName = card;
								break;
							}
						}
						dlg.DbLocations = cards;
						dlg.DbLocation = currCardName;
						#endregion

						StatusLog.Trace("mitemToolsOptions_Click: LoadOptions called.");

						if (dlg.ShowDialog(this) == DialogResult.OK)
						{
							if (!dlg.IsDisposed)
							{
								#region Move database if user changed location

								if (dlg.DbLocation != currCardName)
								{
									// Only these files move; anything else in the folder stays,
									// which decides whether the old folder can be removed below.
									string[] allDnzFiles = new string [] { m_Options.DbFileName, "DnzLog.txt", 
											 "DnzSyncLog.txt", "DnzSyncTrace.txt", "Options.xml" };
									string strDest = string.Empty;
									if (dlg.DbLocation == cards[0])
									{
										strDest = this.m_Options.GetDefaultAppDocsDir();
									}
									else
									{
										strDest = @"\" + dlg.DbLocation + @"\Dordenex DayNotez Data";
									}
									DialogResult dr = DialogResult.Yes;
									string strExistDest = Path.Combine(strDest, m_Options.DbFileName);
									if (File.Exists(strExistDest))
									{
										string strMsg = string.Format(
											DnzGetString("OverwriteDB"), strExistDest);
										dr = MessageBox.Show(strMsg, 
											DnzGetString("ProgramName"), 
											MessageBoxButtons.YesNo, 
											MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
									}

									if (dr == DialogResult.Yes)
									{
										try
										{
											Cursor.Current = Cursors.WaitCursor;
											this.m_Db.LockDbFromSync(true);
											this.m_Db.Close();

											// create destination folder if it doesn't exist
											try
											{
												if (!Directory.Exists(strDest))
												{
													Directory.CreateDirectory(strDest);
												}
											}
											catch (System.Exception ex)
											{
												// Each stage wraps its failure with a stage message;
												// the outer catch shows it with the inner message
												// appended.
												throw new System.Exception("Error creating directory. ", ex);
											}
											// copy everything from the old directory to the new one.
											try
											{
												foreach (string file in allDnzFiles)
												{
													string source = Path.Combine(this.m_Options.AppDocsDirectory, file);
													if (File.Exists(source))
													{
														File.Copy(source, Path.Combine(strDest, file), true);
													}
												}
											}
											catch (System.Exception ex)
											{
												throw new System.Exception("Error copying existing data. ", ex);
											}
											// set the new docs directory in the registry
											string oldDocsDir;
											// The catch always throws, so oldDocsDir is definitely
											// assigned past this block.
											try
											{
												oldDocsDir = m_Options.AppDocsDirectory;
												this.m_Options.SaveAppDocsDir(strDest);
											}
											catch (System.Exception ex)
											{
												throw new System.Exception("Error writing to registry. ", ex);
											}
											try
											{
												// delete everything in the old directory where the dnz files
												// were previously.
												foreach (string file in allDnzFiles)
												{
													string source = Path.Combine(oldDocsDir, file);
													try
													{
														if (File.Exists(source))
														{
															File.Delete(source);
														}
													}
													catch
													{
														MessageBox.Show(string.Format(DnzGetString("FailedToDelete"), source),
															DnzGetString("ProgramName"), MessageBoxButtons.OK, MessageBoxIcon.Information,
															MessageBoxDefaultButton.Button1);
													}
												}
												// The old folder is deleted only when empty, and its
												// parent likewise when empty and its name passes the
												// IndexOf test.
												if (Directory.GetFileSystemEntries(oldDocsDir).Length == 0)
												{
													Directory.Delete(oldDocsDir);
													string cardPath = Path.GetDirectoryName(oldDocsDir);
													if (Path.GetFileName(cardPath).IndexOf("Dordenex") != -1)
													{
														if (Directory.GetFileSystemEntries(cardPath).Length == 0)
														{
															Directory.Delete(cardPath);
														}
													}
												}
											}
											catch {}

											try
											{
												this.m_Db.Open(Path.Combine(m_Options.AppDocsDirectory, m_Options.DbFileName));
											}
											catch {}
										}
										catch (System.Exception ex)
										{
											string strErrMsg = DnzGetString("FailedDbMoveOp") + ex.Message;
											if (ex.InnerException != null)
												strErrMsg += " " + ex.InnerException.Message;
											StatusLog.Log(strErrMsg);
											MessageBox.Show(strErrMsg, DnzGetString("ProgramName"), MessageBoxButtons.OK, 
												MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
										}
										finally
										{
											try
											{

												this.m_Db.LockDbFromSync(false);
											}
											catch {}
											Cursor.Current = Cursors.Default;
										}
									}
								}

								#endregion

								StatusLog.Trace("mitemToolsOptions_Click: ShowDialog returned ok.");
								// SaveOptions reports changes that only need recolouring
								// (bUpdated) apart from IsOptionsModified. Turning private notes
								// from hidden to shown while a password exists hides the list and
								// asks for the password first; SaveOptionUpdateUI then runs from
								// the password box.
								bUpdated = dlg.SaveOptions(this.m_Options);
								StatusLog.Trace("mitemToolsOptions_Click: dlg.SaveOptions returned.");
								this.m_Options.SaveUserPassword(this.m_Db.Command(string.Empty));
								StatusLog.Trace("mitemToolsOptions_Click: m_Options.SaveUserPassword returned.");

								if (this.m_Options.IsOptionsModified)
								{
									if (bAskUserPassword && m_Options.PrivateMode == DayNotezOptions.PrivateModeEnum.PrivateModeShow && m_Options.GetUserPassword() != string.Empty)
									{
										this.advancedList1.Hide();
										this.DisplayPasswordDialog(PasswordTaskEnum.PswdShowPrivate);
									}
									else
									{
										this.SaveOptionUpdateUI();
									}
								}
								else if (bUpdated)
								{
									StatusLog.Trace("mitemToolsOptions_Click: Colors changed.");
									this.advancedList1_SetCategoryColors();
								}
							}
							else
							{
								StatusLog.Trace("mitemToolsOptions_Click: Error: Dlg was disposed after returning from ShowDialog.");
								MessageBox.Show("Unable to save settings due to unexpected dialog termination. Please report this error to the Dordenex Beta forum. Describe when the error occurred (like when I attempted to close the Tools/Options dialog). Also report what other system type software you have installed that could possible interfere with DayNotez (like app managers which attempt to close apps rather than placing them in the background).", "Unexpected error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
							}
						}
					}
				}
				catch (ObjectDisposedException ode)
				{
					StatusLog.Trace("mitemToolsOptions_Click: Caught ObjectDisposedException exception for {0}.", ode.ObjectName);
				}
				catch (System.Data.SqlServerCe.SqlCeException sce)
				{
					StatusLog.Trace("mitemToolsOptions_Click: Caught SqlCeException exception.");
					this.m_Db.ShowErrors(sce, String.Empty);
				}
				catch (Exception ex)
				{
					StatusLog.Trace("mitemToolsOptions_Click: Caught Exception exception.");
					ShowErrors(ex);
				}
			}
			finally
			{
				this.m_Db.Close();
			}
		}

		/// <summary>
		/// Looks the first path segment up among the root's entries and reports a card when that
		/// entry has both the Directory and Temporary attributes; "\Storage Card" is looked up as
		/// "Storage Card".
		/// </summary>
		bool IsStorageCard(string path)
		{
			DirectoryInfo dinfoRoot = new DirectoryInfo(@"\");

			bool isFolderCard = false;

			// note that Directory+Temporary indicates a storage card folder
			System.IO.FileAttributes cardAttributes = 
				System.IO.FileAttributes.Directory | 
				System.IO.FileAttributes.Temporary;

			System.IO.FileSystemInfo[] nestFolder = dinfoRoot.GetFileSystemInfos(path.Substring(1));
			if (nestFolder.Length >= 1)
			{
				if ((nestFolder[0].Attributes & cardAttributes) == cardAttributes)
				{
					isFolderCard = true;
				}
			}
			return isFolderCard;
		}

		/// <summary>
		/// returns an array of string paths on any existing memory cards.
		/// </summary>
		string[] GetStorageCards(bool bIncludeMainMemory)
		{
			// Two passes over the root: the first counts card folders, and the second fills the
			// array, with the main-memory label first when requested. The bound check keeps the
			// second pass inside the array if the root changes in between. The result is null only
			// when nothing was counted.
			DirectoryInfo dinfoRoot = new DirectoryInfo(@"\");

			string[] nStorageCards = null;
			int len = 0;
			// note that Directory+Temporary indicates a storage card folder
			System.IO.FileAttributes cardAttributes = 
				System.IO.FileAttributes.Directory | 
				System.IO.FileAttributes.Temporary;

			foreach (System.IO.FileSystemInfo fsInfo in dinfoRoot.GetFileSystemInfos())
			{
				if ((fsInfo.Attributes & cardAttributes) == cardAttributes)
				{
					len++;
				}
			}
			if (bIncludeMainMemory)
			{
				len++;
			}
			if (len > 0)
			{
				nStorageCards = new string[len];
				len = 0;
				if (bIncludeMainMemory)
				{
					nStorageCards[len++] = GetString("MainMemory");
				}
				foreach (System.IO.FileSystemInfo fsiCard in dinfoRoot.GetFileSystemInfos())
				{
					if ((fsiCard.Attributes & cardAttributes) == cardAttributes
						&& len < nStorageCards.Length)
					{
						nStorageCards[len++] = fsiCard.Name;
					}
				}
			}
			return nStorageCards;
		}

		/// <summary>
		/// Applies saved options: colours, list order and a full reload. It then shows the list,
		/// which a password box may have hidden.
		/// </summary>
		private void SaveOptionUpdateUI()
		{
			StatusLog.Trace("mitemToolsOptions_Click: Options were modified.");
			this.m_Options.Save();
			StatusLog.Trace("mitemToolsOptions_Click: m_Options.Save returned.");
			this.advancedList1_SetColors();
			StatusLog.Trace("mitemToolsOptions_Click: advancedList1_SetColors.");
			this.advancedList1.ListTopDown = m_Options.ShowNewestFirst;
			this.advancedList1_Reload();
			advancedList1.Show();
			StatusLog.Trace("mitemToolsOptions_Click: advancedList1_Reload.");
		}
		#endregion

		// On the device the form, when it holds the focus itself (after the calendar closes, after
		// a row is selected), gets the list's keys in its KeyDown and KeyUp; WinForms would spend
		// the arrows on moving the focus to a control instead.
		protected override bool IsInputKey(Keys keyData)
		{
			// Masking with KeyCode drops modifier bits, so Shift+Up counts as Up too.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Enter:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Enter on a separator toggles it using ActiveRowIndex; on a note it opens the full
		/// editor.
		/// </summary>
		private void DayNotezMain_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				if (this.advancedList1.SelectedRow != null)
				{
					if (this.advancedList1.SelectedRow.TemplateIndex == (int) ALRowTemplateIdsEnum.Separator)
					{
						this.advancedList1_ToggleSeparatorRowState(this.advancedList1.ActiveRowIndex);
					}
					else
					{
						this.EditNote(this.advancedList1.SelectedRow, false);
					}
				}
			}
		}

		/// <summary>
		/// Ctrl+F starts a new search and F3 continues the current one. Delete asks to delete the
		/// selected note, and Alt+N or Ctrl+N makes a new note. Left and right move the date by the
		/// current filter period. F20 counts as up or down according to which arrow
		/// GetAsyncKeyState reports as held (a negative result).
		/// </summary>
		private void DayNotezMain_KeyDown(object sender, KeyEventArgs e)
		{
			Resco.Controls.Row selRow;

			switch(e.KeyCode)
			{
				case Keys.PageUp:
					this.advancedList1.PageUp();
					break;
				case Keys.PageDown:
					this.advancedList1.PageDown();
					break;
				case Keys.Home:
					if (this.advancedList1.DataRows.Count > 0)
						this.advancedList1.EnsureVisible(0, true);
					break;
				case Keys.End:
					if (this.advancedList1.DataRows.Count > 0)
						this.advancedList1.EnsureVisible(this.advancedList1.DataRows.Count - 1);
					break;
				case Keys.F:
					if (e.Control)
					{
						this.m_IsFindInProgress = false;
						this.DoFind();
					}
					break;
				case Keys.Delete:
					selRow = this.advancedList1.SelectedRow;
					if (selRow != null)
					{
						this.DeleteNote(selRow);
					}
					else
					{
						ShowErrors(DayNotezForm.DnzGetString("ErrNoSelectNote"));
					}
					break;
				case Keys.N:
					if (e.Alt || e.Control)
					{
						this.NewNote();
					}
					break;
				case Keys.Up:
					MoveUp();
					break;
				case Keys.Down:
					MoveDown();
					break;
				case Keys.F20:
					if (GetAsyncKeyState(Keys.Up) < 0)
					{
						MoveUp();
					}
					else if (GetAsyncKeyState(Keys.Down) < 0)
					{
						MoveDown();
					}
					break;
				case Keys.Left:
					MoveDateBack();
					break;
				case Keys.Right:
					MoveDateForward();
					break;
				case Keys.F3:
					this.DoFind();
					break;
			}
		}

		/// <summary>
		/// A week filter lets the calendar select 7 days; every other filter allows a single day.
		/// </summary>
		public void monthCalendar1_SetSelectionCount()
		{
			switch(this.m_DateFilterType)
			{
				case DateFilterTypeEnum.Week:
					this.monthCalendar1.MaxSelectionCount = 7;
					break;

				default:
					this.monthCalendar1.MaxSelectionCount = 1;
					break;
			}
		}

		private void mitemViewZoom75_Click(object sender, System.EventArgs e)
		{
			SetViewZoomMenuCheckStates(0.75f);
		}

		private void mitemViewZoom90_Click(object sender, System.EventArgs e)
		{
			SetViewZoomMenuCheckStates(0.9f);
		}

		private void mitemViewZoom100_Click(object sender, System.EventArgs e)
		{
			SetViewZoomMenuCheckStates(1.0f);
		}

		private void mitemViewZoom125_Click(object sender, System.EventArgs e)
		{
			SetViewZoomMenuCheckStates(1.25f);
		}

		private void mitemViewZoom150_Click(object sender, System.EventArgs e)
		{
			SetViewZoomMenuCheckStates(1.5f);
		}

		/// <summary>
		/// During loading only the zoom is stored, because the list is not built yet. The check
		/// marks compare against the five menu values exactly, so a stored zoom that is none of
		/// them leaves every item unchecked.
		/// </summary>
		private void SetViewZoomMenuCheckStates(float zoom)
		{
			if (!m_IsFormLoading)
			{
				advancedList1_Scale(zoom);
			}
			else
			{
				m_Options.CurrentZoom = zoom;
			}
			this.mitemViewZoom75.Checked = (zoom == 0.75f);
			this.mitemViewZoom90.Checked = (zoom == 0.90f);
			this.mitemViewZoom100.Checked = (zoom == 1.00f);
			this.mitemViewZoom125.Checked = (zoom == 1.25f);
			this.mitemViewZoom150.Checked = (zoom == 1.50f);
		}

		#region menu View>Collapse All,  View>Expand All events
		private void mitemViewCollapseAll_Click(object sender, EventArgs e)
		{
			advancedList1_NodeCollapseAll();
		}

		private void mitemViewExpandAll_Click(object sender, EventArgs e)
		{
			advancedList1_NodeExpandAll();
		}
		#endregion

		#region menus New, Edit and Delete events

		private void mitemNew_Click(object sender, System.EventArgs e)
		{
			this.NewNote();
		}

		/// <summary>
		/// Edit and Delete are enabled only when the selected row is a note.
		/// </summary>
		private void mitemNote_Popup(object sender, EventArgs e)
		{
			this.mitemNoteEdit.Enabled = this.mitemNoteDelete.Enabled = (advancedList1.SelectedRow != null &&
				!(advancedList1.SelectedRow is SeparatorRow));
		}

		private void NewNote()
		{
			this.NewNote(this.monthCalendar1.SelectionStart, false);		
		}

		/// <summary>
		/// Uses the shared FormEditNote. When the dialog saved notes and the form has finished
		/// loading, DisplayNote inserts them, making the new row active only if a note row was
		/// selected before. The database is closed at the end; an error while closing is logged and
		/// rethrown.
		/// </summary>
		private void NewNote(DateTime defaultNoteDate, bool bUseCurrentViewDay)
		{
			try
			{
				FormEditNote form = FormEditNote.Form;
				form.NewNote(defaultNoteDate, bUseCurrentViewDay);
				form.ShowDialog(this);
				if (form.NoteIds.Count > 0 && m_IsFormLoading == false)
				{
					bool activateAfter = (advancedList1.SelectedRow != null &&
						!(advancedList1.SelectedRow is SeparatorRow));
					this.DisplayNote(form.NoteIds, form.NoteDates, activateAfter);
				}
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("FormDayNotezMain.NewNote: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("FormDayNotezMain.NewNote: Caught Exception exception.");
				ShowErrors(ex);
			}
			finally
			{
				try 
				{
					this.m_Db.Close();
				}
				catch (Exception ex)
				{
					StatusLog.Trace("FormDayNotezMain.NewNote: Caught exception closing db. Err: " + ex.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// For each saved note id and date, older chunks are loaded when the day is older than
		/// anything loaded, and the day's separator is expanded if collapsed. Just that note is
		/// then loaded through a one-note query, so advancedList1_ValidateData places it.
		/// m_MostRecentRowInserted then says where it went. -2 means it was not shown, for instance
		/// because it is filtered out, and that message appears once per call.
		/// </summary>
		private void DisplayNote(ArrayList noteIds, ArrayList noteDates, bool bSelectRow)
		{
			bool bRowHasBeenShown = true;
			for (int i = 0; i < noteIds.Count && i < noteDates.Count; ++i)
			{
				int noteId = (int) noteIds[i];
				DateTime noteDate = (DateTime) noteDates[i];


				this.m_MostRecentRowInserted = -2;
				SeparatorRow rowDateSep = new SeparatorRow(noteDate.Date, (int) ALRowTemplateIdsEnum.Separator, (int) ALRowTemplateIdsEnum.Separator, 2);

				int ix = this.m_SeparatorList.BinarySearch(0, this.m_SeparatorList.Count, 
					rowDateSep, rowDateSep);
				// Same older-than-everything test and narrowed search as in
				// advancedList1_DisplayDateSeparator.
				if ((ix == -1 && !this.m_Options.ShowNewestFirst) || 
					(ix == ~m_SeparatorList.Count && this.m_Options.ShowNewestFirst))
				{
					if (this.advancedList1.LoadingData)
					{
						int prevSepListCount = this.m_SeparatorList.Count;
						this.advancedList1_DoDelayLoad(noteDate.Date);
						int ListIndexOffset = (this.m_Options.ShowNewestFirst) ? prevSepListCount : 0;
						int searchCount = this.m_SeparatorList.Count - prevSepListCount;
						ix = this.m_SeparatorList.BinarySearch(ListIndexOffset, searchCount, rowDateSep, rowDateSep);
					}
				}
				if (ix >= 0)
				{
					rowDateSep = this.m_SeparatorList[ix] as SeparatorRow;
					if (rowDateSep != null && (int) rowDateSep[(int)ALSeparatorRowCellTemplateIdsEnum.Icon] == 1) // is collapsed?
					{
						this.advancedList1_ToggleSeparatorRowState(this.advancedList1.DataRows.IndexOf((Row) this.m_SeparatorList[ix]));
					}
				}
				// LoadingData is restored after the one-note load so the remaining delay-load
				// carries on.
				bool keepDelay = advancedList1.LoadingData;
				IDbCommand prevCommand = advancedList1.DbConnector.Command;
				advancedList1.DbConnector.Command = this.m_Db.Command(
					this.m_NotesQueryBuilder.BuildSqlQuery(noteId));
				// The connector has closed the previous command's reader, so the command can go.
				if (prevCommand != null) prevCommand.Dispose();
				advancedList1.LoadData();
				advancedList1.LoadingData = keepDelay;
				if (this.m_MostRecentRowInserted == -1)
				{
					this.m_MostRecentRowInserted = this.advancedList1.DataRows.Count - 1;
				}
				else if (ix < 0 && m_Options.CurrentCollapseAllSetting && m_MostRecentRowInserted >= 0
					&& m_MostRecentRowInserted < advancedList1.DataRows.Count)
				{
					// The day had no separator and collapse is the default, so
					// advancedList1_ValidateData put the note into the new separator's child rows.
					// That separator sits just above the recorded insert index, and toggling it
					// shows the note.
					this.advancedList1_ToggleSeparatorRowState(m_MostRecentRowInserted - 1);
				}
				if (m_MostRecentRowInserted >= 0 && m_MostRecentRowInserted < advancedList1.DataRows.Count)
				{
					if (bSelectRow)
					{
						this.advancedList1.ActiveRowIndex = m_MostRecentRowInserted;
					}
					else
					{
						this.advancedList1.EnsureVisible(m_MostRecentRowInserted);
					}
				}
				else if (m_MostRecentRowInserted == -2 && bRowHasBeenShown)
				{
					MessageBox.Show(DnzGetString("NoteAddedNotDisplayed"), DnzGetString("ProgramName"), 
						MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					bRowHasBeenShown = false;
				}
			}
			m_Db.Close();
		}

		private void inputPanel1_Changed(object sender, EventArgs e)
		{
			this.AdjustControlSize();
		}

		/// <summary>
		/// List height is the client height less the toolbar, the header panel and, when shown, the
		/// input panel; for example 268 − 26 − 22 − 80 = 140. The combos take the right third: a
		/// width of 240 gives x = 160 and a width of 80 − 2 = 78 at scale 1. Errors are only
		/// logged.
		/// </summary>
		private void AdjustControlSize()
		{
			try
			{
				int panelTop;
				int panelWidth;
				int panelHeight;

				panelHeight = this.ClientSize.Height - this.toolBar1.Height;
				panelWidth = this.ClientSize.Width;

				panelHeight -= this.panel1.Height;
				
				if (this.inputPanel1.Enabled)
				{
					panelHeight -= this.inputPanel1.Bounds.Height;
				}

				panelTop = 0;
				this.advancedList1.Size = new Size(panelWidth, panelHeight);

				if (this.panel1.Width != panelWidth)
				{
					this.panel1.Size = new System.Drawing.Size(panelWidth,
						this.panel1.Height);
			
					ComboBox cb = this.comboCategory;
					ComboBox cb2 = this.comboCategory2;
					Rectangle cbSize = new Rectangle((panelWidth/3) * 2, 
						this.comboCategory.Top, 
						(panelWidth/3) - (ScaleX(2)), 
						this.comboCategory.Height);
					cb2.Bounds = cbSize;
					cb.Bounds = cbSize;
				}
			}
			catch (ObjectDisposedException)
			{
				StatusLog.Trace("AdjustControlSize: Caught ObjectDisposedException exception.");
			}
			catch (Exception ex)
			{
				StatusLog.Log("AdjustControlSize: Caught Exception: " + ex.Message);
			}
		}

		private void DayNotezMain_Resize(object sender, EventArgs e)
		{
			this.AdjustControlSize();
		}

		#endregion

		/// <summary>
		/// Fills the temporary combo with one item, so the header shows the filter before the bound
		/// combo is loaded. The item is the current category's name, queried directly, or the
		/// all-categories text. comboCategory_LoadCategories hides this combo afterwards.
		/// </summary>
		private void comboCategory2_Show()
		{
			object defaultValue = null;

			if (this.m_Options.CurrentCategoryFilter != FormListMgr.CategoryIdAllCategories)
			{
				SqlCeCommand scc = null; 
				string cmdStr = "SELECT CategoryName FROM Categories WHERE CategoryId = " + this.m_Options.CurrentCategoryFilter.ToString();
				scc = m_Db.Command(cmdStr);
				if (scc != null)
				{
					defaultValue = scc.ExecuteScalar();
				}
			}
			if (defaultValue is string)
			{
				this.comboCategory2.SelectedIndex = this.comboCategory2.Items.Add(defaultValue);
			}
			else
			{
				this.comboCategory2.SelectedIndex = this.comboCategory2.Items.Add(this.GetString("DefCatAllCategories"));
			}
			this.comboCategory2.SelectedValue = this.m_Options.CurrentCategoryFilter;
			if (!this.comboCategory2.Visible) this.comboCategory2.Show();
		}

		/// <summary>
		/// Binds comboCategory to the categories sorted by name and selects the saved category.
		/// When that category no longer exists, the selection and the saved option fall back to all
		/// categories. The change handler is attached only after this first selection, so setting
		/// it does not reload the list.
		/// </summary>
		private void comboCategory_LoadCategories()
		{
			m_dviewCategories = new System.Data.DataView(this.m_Db.DtabCategories, 
				null, "CategoryName", System.Data.DataViewRowState.CurrentRows);
			this.comboCategory.DataSource = m_dviewCategories;
			this.comboCategory.DisplayMember = "CategoryName";
			this.comboCategory.ValueMember = "CategoryId";

			if (this.comboCategory.Items.Count > 0)
			{
				this.comboCategory.SelectedIndex = 0;
			}
			this.comboCategory.SelectedValue = this.m_Options.CurrentCategoryFilter;
			if (this.comboCategory.SelectedIndex == -1)
			{
				this.comboCategory.SelectedValue = FormListMgr.CategoryIdAllCategories;
				this.m_Options.CurrentCategoryFilter = FormListMgr.CategoryIdAllCategories; 

			}
			this.comboCategory.SelectedIndexChanged += new EventHandler(comboCategory_SelectedIndexChanged);

			if (!this.comboCategory.Visible)
			{
				this.comboCategory.Show();
				this.comboCategory2.Hide();
			}
		}

		/// <summary>
		/// Applies a batch of sync changes. Large batches reload the whole list; others replace the
		/// changed notes one by one. A mass update means more than 100 changes, or more than 25
		/// that also exceed 1/64 of the rows. With 3200 rows the bar is 50, so 40 changes go row by
		/// row and 60 reload; with 640 rows, 30 changes reload.
		/// </summary>
		public void ReloadData(ArrayList syncModList, int noteChangedCount, bool hasCategoriesChanged,
			bool hasTemplatesChanged)
		{
			bool isMassUpdate = noteChangedCount > 100 ||
				(noteChangedCount > 25 && noteChangedCount > (this.advancedList1.DataRows.Count / 64));

			advancedList1_SaveListPosition();
			try  
			{
				// The position is saved first and then locked, so the reload or row changes below
				// cannot overwrite it; it is restored at the end.
				m_ListPositionLocked = true;

				#region Update datatables for modified records. Do this regardless. These tables are the source or binding for our dataviews.
				foreach (SyncModification mod in syncModList)
				{
					switch (mod.m_Type)
					{
					case DayNotezDb.SyncObjectTypes.Category:
						if (mod.m_bIsDeleted)
						{
							StatusLog.Trace("ReloadData: Calling m_Db.RemoveCategoryRecord.");
							this.m_Db.RemoveCategoryRecord(mod.m_Id);
						}
						break;
					case DayNotezDb.SyncObjectTypes.Template:
						if (mod.m_bIsDeleted)
						{
							StatusLog.Trace("ReloadData: Removing template record {0}.", mod.m_Id.ToString());
							this.m_Db.RemoveTemplateRecord(mod.m_Id); 
						}
						break;
					}
				}
				if (hasCategoriesChanged || hasTemplatesChanged)
				{
					StatusLog.Trace("ReloadData: Calling m_Db.ReloadDataTables.");
					this.m_Db.ReloadDataTables();
				}


				#endregion

				#region Update notes for modified records
				if (!isMassUpdate)
				{
					foreach (SyncModification mod in syncModList)
					{
						if (mod.m_Type != DayNotezDb.SyncObjectTypes.Note)
							continue;

						#region Reload note data if it has changed
						// A changed note's old row is removed first; a new note has none. Unless
						// the note was deleted, it is then loaded with a one-note query, which
						// during a delay-load also gets the oldest loaded time. LoadingData is put
						// back afterwards.
						if (mod.m_bIsNew == false)	// we need to cleanup our list of the changed note first
						{
							this.advancedList1_RemoveRow(mod.m_Id);
						}
						if (mod.m_bIsDeleted == false)
						{
							bool preserveAdvDelayLoad = advancedList1.LoadingData;
							IDbCommand prevCommand = advancedList1.DbConnector.Command;

							if (preserveAdvDelayLoad)
							{
								advancedList1.DbConnector.Command = m_Db.Command(
									this.m_NotesQueryBuilder.BuildSqlQuery(this.advancedList1_GetOldestNote(), 
									mod.m_Id));
							}
							else
							{
								advancedList1.DbConnector.Command = m_Db.Command(
									this.m_NotesQueryBuilder.BuildSqlQuery(mod.m_Id));
							}
							if (prevCommand != null) prevCommand.Dispose();

							StatusLog.Trace("ReloadData: Reloading note via query {0}.", 
								advancedList1.DbConnector.Command.CommandText.ToString());
							this.advancedList1.LoadData();
							advancedList1.LoadingData = preserveAdvDelayLoad;
						}
						#endregion
					}
				}
				#endregion

				#region reload tables and reset list position

				if (hasCategoriesChanged) 
				{
					StatusLog.Trace("ReloadData: Reloading cached category data.");
					CurrencyManager cm = (CurrencyManager) this.BindingContext[this.m_dviewCategories];
					cm.Refresh();
					if (!isMassUpdate)
					{
						this.advancedList1_SetCategoryColors();
					}
				}
				if (isMassUpdate)
				{
					StatusLog.Trace("ReloadData: Reloading entire advanced list.");
					this.advancedList1_Reload();
				}
				else
				{
					StatusLog.Trace("ReloadData: Restoring advanced list position.");
					if (!this.advancedList1_DisplayNote(m_Options.CurrentSelectedNoteId,
						m_Options.CurrentViewedNoteId, m_Options.CurrentViewedNoteOffset,
						m_Options.CurrentViewedDate))
					{
						this.advancedList1_DisplayDateSeparator(this.monthCalendar1.SelectionStart, 
							false, false, 0);
					}
				}
				#endregion
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("FormDayNotezMain.ReloadData: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("FormDayNotezMain.ReloadData: Caught Exception exception.");
				ShowErrors(ex);
			}
			finally
			{
				m_ListPositionLocked = false;
				this.m_Db.Close();
			}
			StatusLog.Trace("ReloadData: Completed.");
		}

		private void comboCategory_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The query filter is rebuilt on every change, but the list reloads only when the
			// category differs from the saved one.
			int selectedCategoryId = (int) this.comboCategory.SelectedValue;
			if (selectedCategoryId != FormListMgr.CategoryIdAllCategories)
			{
				m_NotesQueryBuilder.CategoryFilter = 
					"(Notes.Category='" + 
					selectedCategoryId.ToString() + "')";
			}
			else
			{
				m_NotesQueryBuilder.CategoryFilter = string.Empty;
			}

			if (m_Options.CurrentCategoryFilter != selectedCategoryId)
			{
				this.m_Options.CurrentCategoryFilter = selectedCategoryId;
				this.advancedList1_Reload();
				this.m_Db.Close();
			}
		}

		private void mitemNoteEdit_Click(object sender, EventArgs e)
		{
			Resco.Controls.Row row = this.advancedList1.SelectedRow;
			if (row != null)
			{
				this.EditNote(row, false);
			}
			else
			{
				ShowErrors(DayNotezForm.DnzGetString("ErrNoSelectNote"));
			}
		}

		/// <summary>
		/// After the dialog, the edited note's old row is removed when it is the first saved note,
		/// and DisplayNote reinserts it where its possibly new date belongs; any other saved notes
		/// are inserted too.
		/// </summary>
		private void EditNote(Row row, bool displayDetailsOnly)
		{
			try
			{
				FormEditNote form = FormEditNote.Form;
				object noteIdObj = row["UniqueId"];
				if (noteIdObj is Int32)
				{
					form.LoadData((int) noteIdObj);
					form.DisplayDetailsOnly = displayDetailsOnly;
					form.ShowDialog(this);
					if (form.NoteIds.Count > 0)
					{
						bool activateAfter = (advancedList1.SelectedRow != null &&
							!(advancedList1.SelectedRow is SeparatorRow));
						if ((int) noteIdObj == (int) form.NoteIds[0])
							this.advancedList1.DataRows.Remove(row);
						this.DisplayNote(form.NoteIds, form.NoteDates, activateAfter);
					}
				}
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("FormDayNotezMain.EditNote: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("FormDayNotezMain.EditNote: Caught Exception exception.");
				ShowErrors(ex);
			}
			finally
			{
				this.m_Db.Close();
			}
		}

		private void mitemNoteDelete_Click(object sender, EventArgs e)
		{
			Resco.Controls.Row row = this.advancedList1.SelectedRow;
			if (row != null)
			{
				this.DeleteNote(row);
			}
			else
			{
				ShowErrors(DayNotezForm.DnzGetString("ErrNoSelectNote"));
			}
		}

		/// <summary>
		/// The confirmation defaults to Cancel. The row leaves the list only after the delete and
		/// the sync-table update succeed; errors are shown and the database is closed either way.
		/// </summary>
		private void DeleteNote(Row row)
		{
			object noteIdObj = row["UniqueId"];
			if (noteIdObj is Int32)
			{
				if (MessageBox.Show(DayNotezForm.DnzGetString("ConfirmNoteDelete"),
					DayNotezForm.DnzGetString("DlgTitleConfirmDelete"), MessageBoxButtons.OKCancel,
					MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.OK)
				{
					try
					{
						string strDelQuery = "DELETE FROM Notes WHERE UniqueId = '" + 
							noteIdObj.ToString() + "'";
						System.Data.SqlServerCe.SqlCeCommand scc = this.m_Db.Command(strDelQuery);
						scc.ExecuteNonQuery();
						scc.Dispose();
						this.m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Note, 
							(int) noteIdObj, false, true);
						this.advancedList1.DataRows.Remove(row);
					}
					catch (System.Data.SqlServerCe.SqlCeException sce)
					{
						StatusLog.Trace("FormDayNotezMain.DeleteNote: Caught SqlCeException exception.");
						this.m_Db.ShowErrors(sce, String.Empty);
					}
					catch (Exception ex)
					{
						StatusLog.Trace("FormDayNotezMain.DeleteNote: Caught Exception exception.");
						ShowErrors(ex);
					}
					finally
					{
						this.m_Db.Close();
					}
				}
			}
		}

		#region mitemTools Methods
		/// <summary>
		/// The list's connector is closed before the dialog uses the database. After OK, the
		/// category combo's binding is refreshed, and the list reloads when the dialog asks for it.
		/// </summary>
		private void mitemToolsCategories_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.advancedList1.DataConnector.Close();

				FormListMgr form = FormListMgr.Form;
				form.List = FormListMgr.ListType.Categories;
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					if (this.m_dviewCategories != null)
					{
						System.Windows.Forms.CurrencyManager cm = 
							(System.Windows.Forms.CurrencyManager) this.BindingContext[this.m_dviewCategories];
						cm.Refresh();
					}
					if (form.ReloadAdvList)
					{
						advancedList1_Reload();
					}
					this.m_Db.Close();
				}
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("mitemToolsCategories_Click: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("mitemToolsCategories_Click: Caught Exception exception.");
				ShowErrors(ex);
			}
		}
		
		/// <summary>
		/// The data tables are reloaded whatever the dialog returned.
		/// </summary>
		private void mitemToolsTemplates_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.advancedList1.DataConnector.Close();

				FormListMgr form = FormListMgr.Form;
				form.List = FormListMgr.ListType.Templates;
				form.ShowDialog(this);
				this.m_Db.ReloadDataTables();
				this.m_Db.Close();
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("mitemToolsTemplates_Click: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("mitemToolsTemplates_Click: Caught Exception exception.");
				ShowErrors(ex);
			}
		}
		#endregion
		
		public static void ShowErrors(Exception e)
		{
			ShowErrors(e.Message);
		}

		public static void ShowErrors(string msg)
		{
			MessageBox.Show(msg, DayNotezForm.DnzGetString("ProgramName"));
			StatusLog.Log(msg);

		}

		/// <summary>
		/// Unless locked, records the selected note and the top visible position. A selected note
		/// that is on screen (offset not Int32.MinValue) is also the viewed note, with its offset.
		/// Otherwise the top row supplies a note id and date, a separator's day, or the calendar
		/// date. An empty list stores MinValue as the viewed date, and the calendar date is always
		/// stored.
		/// </summary>
		private void advancedList1_SaveListPosition()
		{
			if (!m_ListPositionLocked)
			{
				m_Options.CurrentSelectedNoteId = -1;
				m_Options.CurrentViewedNoteId = -1;
				m_Options.CurrentViewedNoteOffset = 0;
				if (advancedList1.DataRows.Count > 0)
				{
					Object obj;
					Resco.Controls.Row row = this.advancedList1.SelectedRow;
					if (row != null)
					{
						obj = row["UniqueId"];
						if (obj is Int32)
						{
							m_Options.CurrentSelectedNoteId = (int) obj;
							int nRowOffset = this.advancedList1.GetRowOffset(
								this.advancedList1.DataRows.IndexOf(row));
							if (nRowOffset != Int32.MinValue) // if the selected note is visible
							{
								m_Options.CurrentViewedNoteId	  = m_Options.CurrentSelectedNoteId;
								m_Options.CurrentViewedNoteOffset = nRowOffset;
								m_Options.CurrentViewedDate		  = (DateTime) row["NoteDate"];
							}
						}
					}
					if (m_Options.CurrentViewedNoteId == -1)
					{
						int nTopRowIndex = this.advancedList1.TopRowIndex;
						m_Options.CurrentViewedNoteOffset = this.advancedList1.TopRowOffset;
						obj = this.advancedList1.DataRows[nTopRowIndex]["UniqueId"];
						if (obj is Int32)
						{
							m_Options.CurrentViewedNoteId = (int) obj;
							m_Options.CurrentViewedDate = (DateTime) this.advancedList1.DataRows[nTopRowIndex]["NoteDate"];
						}
						else if (this.advancedList1.DataRows[nTopRowIndex] is SeparatorRow)
						{
							SeparatorRow rowDateSep = (SeparatorRow) this.advancedList1.DataRows[nTopRowIndex];
							m_Options.CurrentViewedDate = rowDateSep.SeparatorDate;	
						}
						else
						{
							m_Options.CurrentViewedDate = this.monthCalendar1.SelectionStart;
						}
					}
				}
				else
				{
					m_Options.CurrentViewedDate = System.DateTime.MinValue;
				}
				m_Options.CurrentCalendarDate = this.monthCalendar1.SelectionStart;
			}
		}

		/// <summary>
		/// Saves the position and options, disposes the shared edit form, closes the database and
		/// ends the message loop.
		/// </summary>
		private void FormDayNotezMain_Closed(object sender, EventArgs e)
		{
			// Set first so OnThreadExit does not run this again and DayNotezMain_Load stops its
			// remaining steps.
			m_bWasMainClosed = true;

			this.advancedList1_SaveListPosition();

			this.m_Options.Save();

			if (FormEditNote.HasStaticForm) FormEditNote.Form.Dispose();
			if (this.m_Db != null) m_Db.Close();

			OpenNETCF.Windows.Forms.ApplicationEx.Exit();
		}

		/// <summary>
		/// Remembers the press point in list coordinates for the item handlers, which hit-test it
		/// again. Copy, Edit and Delete are enabled only over a note row (an int UniqueId); New
		/// stays enabled.
		/// </summary>
		private void cmAdvancedList_Popup(object sender, EventArgs e)
		{
			this.m_ContextMenuMousePos = this.advancedList1.PointToClient(DordenexAdvancedList.CMMousePosition);
			CellEventArgs cea = this.advancedList1.GetCellAtPoint(this.m_ContextMenuMousePos);
			if (cea != null && cea.RowIndex != (int) DordenexAdvancedList.HitTestRow.NoRow && 
				cea.RowIndex != (int) DordenexAdvancedList.HitTestRow.ColumnHeader &&
				advancedList1.DataRows[cea.RowIndex]["UniqueId"] is int)
			{
				mitemCMAdvancedListCopy.Enabled = true;
				mitemCMAdvancedListEdit.Enabled = true;
				mitemCMAdvancedListDelete.Enabled = true;
			}
			else
			{
				mitemCMAdvancedListCopy.Enabled = false;
				mitemCMAdvancedListEdit.Enabled = false;
				mitemCMAdvancedListDelete.Enabled = false;
			}
		}

		/// <summary>
		/// The new note's default date is the day of the separator or note under the press point,
		/// otherwise the calendar date; bUseCurrentViewDay is set only in the first two cases.
		/// </summary>
		private void mitemCMAdvancedListNew_Click(object sender, EventArgs e)
		{
			DateTime noteDateForStart = this.monthCalendar1.SelectionStart;
			bool bUseCurrentViewDay = false;

			CellEventArgs cea = this.advancedList1.GetCellAtPoint(this.m_ContextMenuMousePos);
			if (cea != null && cea.RowIndex != (int) Resco.Controls.DordenexAdvancedList.HitTestRow.NoRow && 
				cea.RowIndex != (int) Resco.Controls.DordenexAdvancedList.HitTestRow.ColumnHeader)
			{
				Resco.Controls.Row row = this.advancedList1.DataRows[cea.RowIndex];
				SeparatorRow sepRow = row as DayNotezPPC.SeparatorRow;
				if (sepRow != null)
				{
					noteDateForStart = sepRow.SeparatorDate;
					bUseCurrentViewDay = true;
				}
				else
				{
					object o = row["NoteDate"];
					if (o != null && o is DateTime)
					{
						noteDateForStart = (DateTime) o;
						bUseCurrentViewDay = true;
					}
				}
			}
			NewNote(noteDateForStart, bUseCurrentViewDay);
		}

		/// <summary>
		/// Puts the note's stored rich-ink bytes on the clipboard, clearing it first, then its
		/// plain text. The text clears the clipboard only when no rich data went on, so both
		/// formats can sit there together. Database errors are logged and the plain text is still
		/// copied.
		/// </summary>
		private void mitemCMAdvancedListCopy_Click(object sender, EventArgs e)
		{
			CellEventArgs cea = this.advancedList1.GetCellAtPoint(this.m_ContextMenuMousePos);
			if (cea != null && cea.RowIndex != (int) Resco.Controls.DordenexAdvancedList.HitTestRow.NoRow)
			{
				bool bClearContents = true;
				try
				{
					object o = advancedList1.DataRows[cea.RowIndex]["UniqueId"];
					if (o is int)
					{
						string strQuery = "SELECT NoteRTF FROM Notes WHERE UniqueId = " + 
							(int) o;
						SqlCeCommand scc = m_Db.Command(strQuery);
						if (scc != null)
						{
							SqlCeDataReader sdr = scc.ExecuteReader();
							if (sdr != null && sdr.Read())
							{
								byte[] abRtf = sdr["NoteRTF"] as byte[];
								if (abRtf != null)
								{
									OpenNETCF.Windows.Forms.ClipboardEx.SetClipboardAsByteArray(abRtf, 
										OpenNETCF.Windows.Forms.ClipboardEx.GetClipboardFormat("Rich Ink Clipboard Format"),
										bClearContents);
									bClearContents = false;

								}
							}
							else
							{
								StatusLog.Trace("mitemCMAdvancedListCopy_Click: Failed to read note from db.");
							}
							if (sdr != null) sdr.Dispose();
							scc.Dispose();
						}
						else
						{
							StatusLog.Trace("mitemCMAdvancedListCopy_Click: Failed to create command.");
						}
					}
					else
					{
						StatusLog.Trace("mitemCMAdvancedListCopy_Click: Failed to get note id.");
					}
				}
				catch (System.Data.SqlServerCe.SqlCeException)
				{
					StatusLog.Log("mitemCMAdvancedListCopy_Click: SqlCeException caught.");
				}
				catch (Exception)
				{
					StatusLog.Log("mitemCMAdvancedListCopy_Click: Exception caught.");
				}
				finally
				{
					m_Db.Close();
				}

				OpenNETCF.Windows.Forms.ClipboardEx.SetClipboardText(advancedList1.DataRows[cea.RowIndex]["NoteText"].ToString(), bClearContents);
				
			}
		}

		private void mitemCMAdvancedListEdit_Click(object sender, EventArgs e)
		{
			CellEventArgs cea = this.advancedList1.GetCellAtPoint(this.m_ContextMenuMousePos);
			if (cea != null && cea.RowIndex != (int) Resco.Controls.DordenexAdvancedList.HitTestRow.NoRow)
			{
				this.EditNote(advancedList1.DataRows[cea.RowIndex], false);
			}
			else
			{
				StatusLog.Log("mitemCMAdvancedListEdit_Click: Row not found.");
			}
		}

		private void mitemCMAdvancedListDelete_Click(object sender, EventArgs e)
		{
			CellEventArgs cea = this.advancedList1.GetCellAtPoint(this.m_ContextMenuMousePos);
			if (cea != null && cea.RowIndex != (int) Resco.Controls.DordenexAdvancedList.HitTestRow.NoRow)
			{
				this.DeleteNote(advancedList1.DataRows[cea.RowIndex]);
			}
		}

		private void mitemCMFindNext_Click(object sender, EventArgs e)
		{
			this.DoFind();
		}

		private void mitemCMFind_Click(object sender, EventArgs e)
		{
			this.m_IsFindInProgress = false;
			DoFind();
		}

		private void mitemToolsFind_Click(object sender, System.EventArgs e)
		{
			this.m_IsFindInProgress = false;
			this.DoFind();
		}

		private void mitemToolsFindNext_Click(object sender, System.EventArgs e)
		{
			this.DoFind();
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Toolbar buttons by position: the first toggles the quick filter on or off, the
			// second finds.
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0: //Filter
					if (m_CurrentFilter != FormListMgr.FilterIdQuickFilter)
					{
						EnableQuickFilter();
					}
					else
					{
						EnableFilter(mitemViewFiltersNoFilter);
					}
					break;
				case 1: //Find
					this.DoFind();
					break;
			}
		}

		/// <summary>
		/// A new search asks for text and starts at the active row, else the selected row, else the
		/// first row (newest first) or the last; a call during a search starts one character past
		/// the last hit. It searches the start row, then steps towards older notes, expanding
		/// collapsed days to search them and collapsing them after. It wraps at either end after
		/// delay-loading, ends as not found on returning to the start row, and highlights and
		/// scrolls to a hit.
		/// </summary>
		private void DoFind()
		{
			if (!m_IsFindInProgress)
			{
				FormFind dlg = new FormFind();
				dlg.FindText = m_FindSearchText;
				dlg.ShowDialog();
				if (dlg.DialogResult == DialogResult.OK)
				{
					m_FindSearchText = dlg.FindText;
					m_IsFindInProgress = true;
					m_FindCurrentRowOffset = 0;
					m_FindCurrentPixelOffset = FormDayNotezMain.m_FindRowGridAdjustment;
					m_FindSearchDirection = this.m_Options.ShowNewestFirst ? 1 : -1;
					m_FindLastSeparatorRowIndex = -1;
						
					m_FindCurrentRowIndex = this.advancedList1.ActiveRowIndex;
					if (m_FindCurrentRowIndex == -1 && advancedList1.SelectedRow != null)
					{
						m_FindCurrentRowIndex = advancedList1.DataRows.IndexOf(advancedList1.SelectedRow);
					}
					if (m_FindCurrentRowIndex == -1)
					{
						m_FindCurrentRowIndex = (m_Options.ShowNewestFirst) ? 0 : 
							advancedList1.DataRows.Count - 1;
					}			
					
					m_FindSearchStartRow = null;
					m_FindSearchStartRowIndex = m_FindCurrentRowIndex;
				}
				dlg.Dispose();
			}
			else
			{
				m_FindCurrentRowOffset++;
			}
			if (m_IsFindInProgress)
			{
				Cursor.Current = Cursors.WaitCursor;
				string lowerCaseSearch = m_FindSearchText.ToLower();
				string fullText = null;
				advancedList1.BeginInit();
				advancedList1.SuspendRedraw();
				try
				{
					bool bSkipFirst = false;
					// Continues while no text row was examined or the current row has no further
					// hit.
					while (fullText == null || m_FindCurrentRowOffset == -1)
					{
						if (bSkipFirst)
						{
							m_FindCurrentRowIndex += m_FindSearchDirection;
							// Stepping above the top: in oldest-first order older notes load
							// above, so everything is delay-loaded and the search continues just
							// above the old first row. Still at -1, it wraps to the last row.
							if (m_FindCurrentRowIndex == -1)
							{
								if (this.m_Options.ShowNewestFirst == false)
								{
									// we need to delay load the whole database to comply with the wrapping around the
									// end of the list to the front of the list.
									Row prev = this.advancedList1.DataRows[0];
									this.advancedList1.DoDelayLoad();
									m_FindCurrentRowIndex = this.advancedList1.DataRows.IndexOf(prev) - 1;
								}
								if (m_FindCurrentRowIndex == -1)
								{
									m_FindCurrentRowIndex = advancedList1.DataRows.Count-1;
								}
							}
							// Stepping past the end: newest first, the rest is delay-loaded. Still
							// past the end, the search wraps to row 0 after collapsing any day it
							// had expanded.
							if (m_FindCurrentRowIndex == advancedList1.DataRows.Count)
							{
								if (this.m_Options.ShowNewestFirst == true)
								{
									this.advancedList1.DoDelayLoad();
								}
								if (m_FindCurrentRowIndex == advancedList1.DataRows.Count)
								{
									// it's possible that we delay loaded and now we've wrapped around and we never turned off
									// the last pointer to the last separator row. Check this, and do so if necessary.
									if (this.m_FindLastSeparatorRowIndex != -1)
									{
										this.advancedList1_NodeCollapse(m_FindLastSeparatorRowIndex, false);
										m_FindLastSeparatorRowIndex = -1;
									}
									m_FindCurrentRowIndex = 0;
								}
							}
							if (m_FindCurrentRowIndex == this.m_FindSearchStartRowIndex) 
							{ 
								m_FindCurrentRowOffset = -1; 
								break; 
							}
							m_FindCurrentRowOffset = 0;
							m_FindCurrentPixelOffset = m_FindRowGridAdjustment;
						}
						else
						{
							bSkipFirst = true;
						}
						if (this.advancedList1.DataRows.Count > 0 
							&& this.advancedList1.DataRows.Count > m_FindCurrentRowIndex)
						{
							fullText = this.advancedList1.DataRows[m_FindCurrentRowIndex]["NoteText"] as string;
							if (fullText != null)
							{
								if (m_FindCurrentRowOffset < fullText.Length) 
								{ 
									m_FindCurrentRowOffset = fullText.ToLower().IndexOf(lowerCaseSearch, 
										m_FindCurrentRowOffset); 
								}
								else
								{
									m_FindCurrentRowOffset = -1;
								}
							}
							else if (this.advancedList1.DataRows[m_FindCurrentRowIndex] is SeparatorRow)
							{
								// Moving on from a day the search expanded: it is collapsed again,
								// and indexes below it shift up by its child count. Moving down
								// (+1) that day lies above, so the current index shifts too;
								// moving up, the loop goes straight to its next step.
								if (m_FindLastSeparatorRowIndex != -1)
								{
									this.advancedList1_NodeCollapse(this.m_FindLastSeparatorRowIndex, false);
									SeparatorRow sr = this.advancedList1.DataRows[m_FindLastSeparatorRowIndex] as SeparatorRow;
									int nChildNotes = (sr != null) ? sr.ChildRows.Count : 0;	// dynamic expand in delay-load
									if (this.m_FindSearchStartRowIndex > m_FindLastSeparatorRowIndex)
									{
										this.m_FindSearchStartRowIndex -= nChildNotes;
									}
									m_FindLastSeparatorRowIndex = -1;
									if (m_FindSearchDirection != 1)
										continue;
									this.m_FindCurrentRowIndex -= nChildNotes;
								}
								// A collapsed day is expanded so its notes can be searched, and a
								// start index below it moves down by the child count. Moving up,
								// the search jumps to the day's last child and searches it without
								// stepping, because the children now sit below the separator.
								SeparatorRow separatorRow = (SeparatorRow) this.advancedList1.DataRows[m_FindCurrentRowIndex];
								if (separatorRow.ChildRows.Count > 0) 
								{
									m_FindLastSeparatorRowIndex = m_FindCurrentRowIndex;
									int nChildNotes = separatorRow.ChildRows.Count;
									this.advancedList1_NodeExpand(m_FindCurrentRowIndex, false);
									if (this.m_FindSearchStartRowIndex > m_FindLastSeparatorRowIndex)
									{
										this.m_FindSearchStartRowIndex += nChildNotes;
									}
									if (m_FindSearchDirection == -1)
									{
										m_FindCurrentRowIndex += nChildNotes;
										bSkipFirst = false; // don't skip to next row
										if (this.m_FindSearchStartRowIndex == m_FindLastSeparatorRowIndex)
										{
											// search looped around to same separator
											m_FindSearchStartRowIndex += nChildNotes;
										}
									}
								}
							}
						}
						else
						{
							m_FindCurrentRowOffset = -1;
							break;
						}
					}
					if (m_FindCurrentRowOffset != -1)
					{
						this.advancedList1.SelectedRow = advancedList1.DataRows[m_FindCurrentRowIndex];
						Row r1  = advancedList1.DataRows[m_FindCurrentRowIndex];
						Row r2  = advancedList1.DataRows[m_FindCurrentRowIndex - 1];
						RowTemplate rt = advancedList1.Templates[(int) ALRowTemplateIdsEnum.Selected];
						DordenexTextCell ntc = rt.CellTemplates[(int) ALSelectedRowCellTemplateIdsEnum.NoteText] as DordenexTextCell;
						int listHeight = advancedList1.Bounds.Height - advancedList1.HeaderHeight 
							- advancedList1.FooterHeight;
						int rowFontHeight = ntc.GetFontHeight();
						int rowOffsetY = ntc.Bounds.Top;
						// On a row's first hit (pixel offset still at the start value) with a
						// separator right above, room for the separator plus one pixel is kept.
						int offsetHeight = (this.m_FindCurrentPixelOffset == 
							m_FindRowGridAdjustment && r2.TemplateIndex == (int) ALRowTemplateIdsEnum.Separator) ? 
							advancedList1.Templates[(int) ALRowTemplateIdsEnum.Separator].Height + 1: 0;
					
						ntc.HighlightColor = Color.FromArgb(m_Options.ListColorFindHighlight);
						ntc.HighlightRange = new DordenexTextCell.CharacterRange(m_FindCurrentRowOffset, m_FindSearchText.Length);
						// If the hit's line lies inside the visible window the row keeps its
						// earlier offset; otherwise the hit is put about a third of the way down.
						// Example: list height 240, cell top 16, font 12, first hit with no
						// separator above, hit at 300. 316 is not below −1 + 240 − 12 = 227, so
						// the offset becomes 300 − (80 − 16) = 236 and the row scrolls to −236.
						int nHeightOffset = ntc.GetHeightOffset(fullText, m_FindCurrentRowOffset);
					
						if ((nHeightOffset + rowOffsetY) < (this.m_FindCurrentPixelOffset + listHeight - offsetHeight - rowFontHeight))
						{
							nHeightOffset = m_FindCurrentPixelOffset - offsetHeight; 
						}
						else
						{
							nHeightOffset -= listHeight/3 - rowOffsetY;
						}

						this.advancedList1.SetScrollPos(m_FindCurrentRowIndex, -nHeightOffset);
						m_FindCurrentPixelOffset = nHeightOffset;
						mitemToolsFindNext.Enabled = true;
						mitemCMFindNext.Enabled = true;
					}
					else
					{
						// A miss ends the search, disables Find Next and collapses any day the
						// search expanded; the not-found message follows once drawing resumes.
						m_IsFindInProgress = false;
						mitemToolsFindNext.Enabled = false;
						mitemCMFindNext.Enabled = false;
						// it's possible that we delay loaded and now we've wrapped around and we never turned off
						// the last pointer to the last separator row. Check this, and do so if necessary.
						if (this.m_FindLastSeparatorRowIndex != -1)
						{
							this.advancedList1_NodeCollapse(m_FindLastSeparatorRowIndex, false);
							m_FindLastSeparatorRowIndex = -1;
						}
					}
				}
				finally
				{
					this.advancedList1.ResumeRedraw();
					this.advancedList1.EndInit();
					Cursor.Current = Cursors.Default;
				}
				// The scroll position is applied again after drawing has resumed.
				if (m_IsFindInProgress)
				{
					this.advancedList1.SetScrollPos(m_FindCurrentRowIndex, -m_FindCurrentPixelOffset);
				}
				else
				{
					ShowErrors(DnzGetString("FindStringNotFound"));
				}
			}
		}

		#region Filter Menu Handlers

		private void mitemViewFiltersQuickFilter_Click(object sender, System.EventArgs e)
		{
			EnableQuickFilter();
		}

		/// <summary>
		/// Opens the filter editor on the quick filter, with the filters sorted by name and the
		/// menu text without "..." as its label. After OK the filters are saved, the quick item is
		/// checked, and the quick filter row, looked up by id, is applied.
		/// </summary>
		private void EnableQuickFilter()
		{
			try
			{
				System.Data.DataView dview = 
					new System.Data.DataView(this.m_Db.DtabFilters, null, "Name", DataViewRowState.CurrentRows);
				FormEditFilter form = FormEditFilter.Form;
				form.LoadFilter(FormListMgr.FilterIdQuickFilter, 
					mitemViewFiltersQuickFilter.Text.Replace("...", string.Empty), dview);
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					this.m_Db.UpdateFilters();
					this.UpdateFilterMenuCheckMarks(mitemViewFiltersQuickFilter.Text);
					this.m_CurrentFilter = FormListMgr.FilterIdQuickFilter;

					System.Data.DataRow dr = m_Db.DtabFilters.Rows.Find(FormListMgr.FilterIdQuickFilter);
					if (dr != null)
					{
						m_CurrentFilter = (int) dr[DayNotezDb.tabNameFilters.FldIdIndex];
						this.ApplyFilter(dr);
					}
				}
			}
			catch (System.Data.SqlServerCe.SqlCeException sce)
			{
				StatusLog.Trace("FormDayNotezMain.EnableQuickFilter: Caught SqlCeException exception.");
				this.m_Db.ShowErrors(sce, String.Empty);
			}
			catch (Exception ex)
			{
				StatusLog.Trace("FormDayNotezMain.EnableQuickFilter: Caught Exception exception.");
				ShowErrors(ex);
			}
		}

		/// <summary>
		/// Rebuilds the user filters after "No Filter" in both the View menu and the toolbar menu.
		/// Every item after it is removed, then one item per filter with a UniqueId of at least 0
		/// is added in name order. The active filter is checked, or "No Filter" when none is
		/// active.
		/// </summary>
		private void UpdateFilterMenus()
		{
			System.Data.DataView dview = 
				new System.Data.DataView(this.m_Db.DtabFilters, "UniqueId>=0", "Name", 
				DataViewRowState.CurrentRows);

			int index = this.mitemViewFilters.MenuItems.IndexOf(this.mitemViewFiltersNoFilter);

			while (this.mitemViewFilters.MenuItems.Count - 1 > index)
			{
				this.mitemViewFilters.MenuItems.RemoveAt(this.mitemViewFilters.MenuItems.Count-1);
			}
			foreach (DataRowView row in dview)
			{		
				MenuItem mitemFilter = new MenuItem();
				mitemFilter.Text = (string) row["Name"];
				mitemFilter.Click += new EventHandler(this.mitemFiltersUserDefined_Click);
				if (this.m_CurrentFilter == (int) row["UniqueId"])
				{
					mitemFilter.Checked = true;
				}
				this.mitemViewFilters.MenuItems.Add(mitemFilter);
			}

			index = this.cmFilter.MenuItems.IndexOf(this.mitemCMFilterNoFilter);

			while (this.cmFilter.MenuItems.Count - 1 > index)
			{
				this.cmFilter.MenuItems.RemoveAt(this.cmFilter.MenuItems.Count-1);
			}
			foreach (DataRowView row in dview)
			{		
				MenuItem mitemFilter = new MenuItem();
				mitemFilter.Text = (string) row["Name"];
				mitemFilter.Click += new EventHandler(this.mitemFiltersUserDefined_Click);
				if (this.m_CurrentFilter == (int) row["UniqueId"])
				{
					mitemFilter.Checked = true;
				}
				this.cmFilter.MenuItems.Add(mitemFilter);
			}

			if (m_CurrentFilter == FormListMgr.FilterIdNoFilter)
			{
				this.mitemViewFiltersNoFilter.Checked = true;
				this.mitemCMFilterNoFilter.Checked = true;
			}
		}

		
		private void mitemFiltersUserDefined_Click(object sender, System.EventArgs e)
		{
			MenuItem mitem = sender as System.Windows.Forms.MenuItem;
			this.EnableFilter(mitem);
		}

		/// <summary>
		/// "No Filter" from either menu clears the filter and reloads. Any other item is matched to
		/// a filter by its text; with two filters of the same name the first row wins.
		/// </summary>
		private void EnableFilter(System.Windows.Forms.MenuItem mitem)
		{
			if (mitem != null)
			{
				this.UpdateFilterMenuCheckMarks(mitem.Text);

				if (mitem == mitemViewFiltersNoFilter || mitem == mitemCMFilterNoFilter)
				{ 
					this.m_Options.CurrentFilter = this.m_CurrentFilter = FormListMgr.FilterIdNoFilter;
					this.m_NotesQueryBuilder.ClearFilter(); 
					advancedList1_Reload();
					this.m_Db.Close();
					return;
				}

				foreach (System.Data.DataRow row in this.m_Db.DtabFilters.Rows)
				{		
					if (mitem.Text == (string) row[DayNotezDb.tabNameFilters.FldNameIndex])
					{
						this.m_CurrentFilter = (int) row[DayNotezDb.tabNameFilters.FldIdIndex];
						this.ApplyFilter(row);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Items are matched by text, so the quick filter is passed with its "..." suffix.
		/// </summary>
		private void UpdateFilterMenuCheckMarks(string currentFilterName)
		{
			foreach (MenuItem mi in this.mitemViewFilters.MenuItems)
			{
				if (mi.Text == currentFilterName)
				{
					mi.Checked = true;
				}
				else if (mi.Checked == true)
				{
					mi.Checked = false;
				}
			}
			foreach (MenuItem mi in this.cmFilter.MenuItems)
			{
				if (mi.Text == currentFilterName)
				{
					mi.Checked = true;
				}
				else if (mi.Checked == true)
				{
					mi.Checked = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds the query filter from a filter row and reloads. The private and follow-up
		/// fields are three-way: True and False add a condition, and any other value leaves the
		/// flag free. Text fields are embedded with each ' doubled, and the note text matches
		/// anywhere in the note through LIKE with % on both sides.
		/// </summary>
		private void ApplyFilter(System.Data.DataRow drFilter)
		{
			this.m_NotesQueryBuilder.ClearFilter();
			this.m_CurrentFilterName = (string) drFilter["Name"];
			this.m_Options.CurrentFilter = (int) drFilter["UniqueId"];

			int filterTypeId = (int) drFilter[(int) FormListMgr.FilterFieldIndex.PrivateBmpMatch];

			if (filterTypeId == (int) FormEditFilter.FilterTypes.True)
			{
				this.m_NotesQueryBuilder.AddFilter("(Private != 0)");
			}
			else if (filterTypeId == (int) FormEditFilter.FilterTypes.False)
			{
				this.m_NotesQueryBuilder.AddFilter("((Private IS NULL) OR (Private = 0))");
			}

			filterTypeId = (int) drFilter[(int) FormListMgr.FilterFieldIndex.FollowupBmpMatch];

			if (filterTypeId == (int) FormEditFilter.FilterTypes.True)
			{
				this.m_NotesQueryBuilder.AddFilter("(Followup != 0)");
			}
			else if (filterTypeId == (int) FormEditFilter.FilterTypes.False)
			{
				this.m_NotesQueryBuilder.AddFilter("((Followup IS NULL) OR (Followup = 0))");
			}

			string strFilter = string.Empty;
			strFilter = drFilter[(int) FormListMgr.FilterFieldIndex.Category2] as string;
			if (strFilter != null && strFilter != string.Empty)
			{
				this.m_NotesQueryBuilder.AddFilter("(ContactName = '" + strFilter.Replace("'", "''") + "')");
			}
			strFilter = drFilter[(int) FormListMgr.FilterFieldIndex.Category1] as string;
			if (strFilter != null && strFilter != string.Empty)
			{
				this.m_NotesQueryBuilder.AddFilter("(Keyword = '" + strFilter.Replace("'", "''") + "')");
			}
			strFilter = drFilter[(int) FormListMgr.FilterFieldIndex.NoteText] as string;
			if (strFilter != null && strFilter != string.Empty)
			{
				this.m_NotesQueryBuilder.AddFilter("(NoteText LIKE '%" + strFilter.Replace("'", "''") + "%')");
			}

			this.advancedList1_Reload();
			this.m_Db.Close();

		}

		#endregion

		#region Date Selection Controls and methods

		private void icmdDateToday_Click(object sender, System.EventArgs e)
		{
			RefreshControls(DateTime.Now.Date, true, true);
		}

		private void icmdDateForward_Click(object sender, System.EventArgs e)
		{
			MoveDateForward();
		}

		/// <summary>
		/// With no filter or a day filter it moves one day from the calendar date. With a week,
		/// month or year filter it moves one period from the start of the current range, so a month
		/// filter starting 1 March goes to 1 April. RefreshControls may then move the range to
		/// contain the new date.
		/// </summary>
		void MoveDateForward()
		{
			DateTime dt = DateTime.MinValue;
			switch (m_DateFilterType)
			{
				case DateFilterTypeEnum.None:
				case DateFilterTypeEnum.Day:
				{
					dt = this.monthCalendar1.SelectionStart.AddDays(1);
				}
					break;
				case DateFilterTypeEnum.Week:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddDays(7);
				}
					break;
				case DateFilterTypeEnum.Month:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddMonths(1);
				}
					break;
				case DateFilterTypeEnum.Year:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddYears(1);
				}
					break;
			}
			RefreshControls(dt, true, false);
		}

		private void icmdDateBack_Click(object sender, System.EventArgs e)
		{
			MoveDateBack();
		}

		/// <summary>
		/// Mirror of MoveDateForward; passing false scrolls to the earlier separator when the day
		/// has no notes.
		/// </summary>
		void MoveDateBack()
		{
			DateTime dt = DateTime.MinValue;
			switch (m_DateFilterType)
			{
				case DateFilterTypeEnum.None:
				case DateFilterTypeEnum.Day:
				{
					dt = this.monthCalendar1.SelectionStart.AddDays(-1);
				}
					break;
				case DateFilterTypeEnum.Week:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddDays(-7);
				}
					break;
				case DateFilterTypeEnum.Month:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddMonths(-1);
				}
					break;
				case DateFilterTypeEnum.Year:
				{
					dt = this.m_NotesQueryBuilder.BeginDateFilter.AddYears(-1);
				}
					break;
			}
			RefreshControls(dt, false, false);
		}

		/// <summary>
		/// Needs two rows or more. Starts above the active or selected row, else at the top row,
		/// and skips separators upwards. Landing on a note makes it active, and if that note is now
		/// the top row under a separator, the separator is scrolled into view. Reaching row 0 on a
		/// separator moves nothing.
		/// </summary>
		void MoveUp()
		{
			if (this.advancedList1.DataRows.Count > 1)
			{
				int current = -1;
				if (this.advancedList1.ActiveRowIndex != -1)
				{
					current = this.advancedList1.ActiveRowIndex - 1;
				}
				else if (this.advancedList1.SelectedRow != null)
				{
					current = this.advancedList1.DataRows.IndexOf(this.advancedList1.SelectedRow) - 1;
				}
				if (current < 0)
				{
					current = this.advancedList1.TopRowIndex;
				}
				while (current > 0 && this.advancedList1.DataRows[current].CurrentTemplateIndex == (int) FormDayNotezMain.ALRowTemplateIdsEnum.Separator)
				{
					--current;
				}
				if (this.advancedList1.DataRows[current].CurrentTemplateIndex != (int) FormDayNotezMain.ALRowTemplateIdsEnum.Separator)
				{
					this.advancedList1.ActiveRowIndex = current;
					this.advancedList1.EnsureVisible(current);
					// This check is redundant for this control when selecting highlighted, but not the control in general
					if (current > 0 && this.advancedList1.DataRows[current-1].CurrentTemplateIndex ==
						(int) FormDayNotezMain.ALRowTemplateIdsEnum.Separator && this.advancedList1.TopRowIndex == current)
					{
						this.advancedList1.EnsureVisible(current-1);
					}
				}
			}
		}

		/// <summary>
		/// Starts below the active or selected row, else at the top row, and skips separators
		/// downwards; moving past the last row moves nothing.
		/// </summary>
		void MoveDown()
		{
			if (this.advancedList1.DataRows.Count > 0)
			{
				int current = 0;
				int bottom  = this.advancedList1.DataRows.Count - 1;
				if (this.advancedList1.ActiveRowIndex != -1)
				{
					current = this.advancedList1.ActiveRowIndex + 1;
				}
				else if (this.advancedList1.SelectedRow != null)
				{
					current = this.advancedList1.DataRows.IndexOf(this.advancedList1.SelectedRow) + 1;
				}
				else
				{
					current = this.advancedList1.TopRowIndex;
				}
				while (current < bottom && this.advancedList1.DataRows[current].CurrentTemplateIndex == (int) FormDayNotezMain.ALRowTemplateIdsEnum.Separator)
				{
					++current;
				}
				if (current <= bottom)
				{
					this.advancedList1.ActiveRowIndex = current;
					this.advancedList1.EnsureVisible(this.advancedList1.SelectedRow);
				}
			}
		}

		private void mitemViewFiltersByTimeWeek_Click(object sender, EventArgs e)
		{
			this.m_DateFilterType = DateFilterTypeEnum.Week;
			this.UpdateDateFilterRangeAndRequery();
		}

		private void mitemViewFiltersByTimeMonth_Click(object sender, EventArgs e)
		{
			this.m_DateFilterType = DateFilterTypeEnum.Month;
			this.UpdateDateFilterRangeAndRequery();
		}

		private void mitemViewFiltersByTimeYear_Click(object sender, EventArgs e)
		{
			this.m_DateFilterType = DateFilterTypeEnum.Year;
			this.UpdateDateFilterRangeAndRequery();
		}

		private void mitemViewFiltersByTimeShowAll_Click(object sender, EventArgs e)
		{
			this.m_DateFilterType = DateFilterTypeEnum.None;
			this.UpdateDateFilterRangeAndRequery();
		}

		private void mitemViewFiltersByTimeDay_Click(object sender, EventArgs e)
		{
			this.m_DateFilterType = DateFilterTypeEnum.Day;
			this.UpdateDateFilterRangeAndRequery();
		}

		/// <summary>
		/// Sets the query range and menu check for the date filter from the calendar's date. A week
		/// starts on the configured first day: Thursday with Monday first gives offset 3, with
		/// Saturday first −2 + 7 = 5; the range is that start plus six days. A month runs from the
		/// 1st to the day before the next 1st (1–29 February in a leap year). A year runs 1 January
		/// to 31 December. During loading nothing else happens.
		/// </summary>
		private void UpdateDateFilterRangeAndRequery()
		{
			#region Update Menu Checks
			this.mitemViewFiltersByTimeDay.Checked = false;
			this.mitemViewFiltersByTimeWeek.Checked = false;
			this.mitemViewFiltersByTimeMonth.Checked = false;
			this.mitemViewFiltersByTimeYear.Checked = false;
			this.mitemViewFiltersByTimeShowAll.Checked = false;
			#endregion

			#region Update Query Date Range
			DateTime dt;
			switch (m_DateFilterType)
			{
				case DateFilterTypeEnum.Day:
					m_NotesQueryBuilder.SetDateFilter(monthCalendar1.SelectionStart, 
						monthCalendar1.SelectionStart);
					this.mitemViewFiltersByTimeDay.Checked = true;
					break;
				case DateFilterTypeEnum.Week:
					dt = this.monthCalendar1.SelectionStart;
					int offset = (int) dt.DayOfWeek - (int) this.m_Options.DateTimeFirstDayOfWeek;
					if (offset < 0)
						offset += 7;
					dt = dt.AddDays(-offset);
					this.m_NotesQueryBuilder.SetDateFilter(dt, dt.AddDays(6));
					this.mitemViewFiltersByTimeWeek.Checked = true;
					break;
				case DateFilterTypeEnum.Month:
					dt = new DateTime( this.monthCalendar1.SelectionStart.Year, this.monthCalendar1.SelectionStart.Month, 1, 0, 0, 0);
					this.m_NotesQueryBuilder.SetDateFilter(dt, dt.AddMonths(1).AddDays(-1));
					this.mitemViewFiltersByTimeMonth.Checked = true;
					break;
				case DateFilterTypeEnum.Year:
					dt = new DateTime( this.monthCalendar1.SelectionStart.Year, 1, 1, 0, 0, 0);
					m_NotesQueryBuilder.SetDateFilter(dt, dt.AddYears(1).AddDays(-1));
					this.mitemViewFiltersByTimeYear.Checked = true;
					break;
				case DateFilterTypeEnum.None:
				{
					m_NotesQueryBuilder.ClearDateFilter();
					this.mitemViewFiltersByTimeShowAll.Checked = true;
				}
					break;
			}
			#endregion

			#region Refresh UI and re-query, and save current settings if desired
			if (!m_IsFormLoading)
			{
				m_Options.CurrentDateFilter = (int) m_DateFilterType;
				this.SetDateDisplayText(this.monthCalendar1.SelectionStart);
				advancedList1_Reload();
				m_Db.Close();
			}
			#endregion
		}

		#endregion
		#region FormListMgrFilter

		/// <summary>
		/// The list's connector is closed before the dialog uses the database. After OK the filter
		/// menus are rebuilt and the filter the dialog picked, if any, is applied.
		/// </summary>
		private void mitemViewFiltersManage_Click(object sender, EventArgs e)
		{
			this.advancedList1.DataConnector.Close();

			FormListMgr form = FormListMgr.Form;
			form.List = FormListMgr.ListType.Filters;
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				UpdateFilterMenus();
				if (form.UseFilter != FormListMgr.FilterIdNoFilter)
				{
					System.Data.DataRow dr = this.m_Db.DtabFilters.Rows.Find(form.UseFilter);
					if (dr != null)
					{
						UpdateFilterMenuCheckMarks((string)dr[DayNotezDb.tabNameFilters.FldNameIndex]);
						m_CurrentFilter = form.UseFilter;				
						this.ApplyFilter(dr);
					}
				}
			}
			m_Db.Close();
		}

		#endregion

		#region Detailed View Handler

		/// <summary>
		/// Switches the default template and converts existing rows between Summary and Detailed;
		/// rows using the Selected template keep it.
		/// </summary>
		private void mitemViewDetailedView_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			this.advancedList1.BeginInit();
			this.advancedList1.SuspendRedraw();
			this.mitemViewDetailedView.Checked = !this.mitemViewDetailedView.Checked;
			this.m_Options.CurrentDetailsMode = this.mitemViewDetailedView.Checked;
			if (this.mitemViewDetailedView.Checked)
			{
				this.advancedList1.TemplateIndex = (int) ALRowTemplateIdsEnum.Detailed;
				// update rows already show
				foreach (Row row in this.advancedList1.DataRows)
				{
					if (row.TemplateIndex == (int) ALRowTemplateIdsEnum.Summary)
					{
						row.TemplateIndex = (int) ALRowTemplateIdsEnum.Detailed;
					}
				}
			}
			else
			{
				this.advancedList1.TemplateIndex = (int) ALRowTemplateIdsEnum.Summary;
				// update rows already show
				foreach (Row row in this.advancedList1.DataRows)
				{
					if (row.TemplateIndex == (int) ALRowTemplateIdsEnum.Detailed)
					{
						row.TemplateIndex = (int) ALRowTemplateIdsEnum.Summary;
					}
				}
			}
			this.advancedList1.ResumeRedraw();
			this.advancedList1.EndInit();
			Cursor.Current = Cursors.Default;
		}

		#endregion

		#region mitemToolsCheckForUpdate_Click
		/// <summary>
		/// Starts the updater executable from the Program Files folder, or from a fixed fallback
		/// path when that folder cannot be found. CreateProcess returns 0 on failure, and an
		/// exception leaves ret at 0, so both cases show the error with the path tried.
		/// </summary>
		private void mitemToolsCheckForUpdate_Click(object sender, System.EventArgs e)
		{
			string path = string.Empty;
			int ret = 0;
			try
			{
				string prgFiles = string.Empty;
				try
				{
					prgFiles = OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.ProgramFiles);
				}
				catch {}
				path = ((prgFiles != string.Empty) ? prgFiles : @"\Program Files") + @"\Dordenex\UpdaterPPC.exe";
				ret = CreateProcess(path, "", System.IntPtr.Zero, System.IntPtr.Zero, false, 0, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero);
			}
			catch {}
			if (ret == 0)
			{
				MessageBox.Show(DayNotezForm.DnzGetString("ErrCheckForUpdateFailed") + path, DayNotezForm.DnzGetString("ProgramName"),
					MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}

		private void mitemToolsRegister_Click(object sender, System.EventArgs e)
		{
			this.DisplayRegitrationDialog();			
		}

		/// <summary>
		/// The result is negative (high bit set) while the key is down.
		/// </summary>
		[DllImport("coredll.Dll", CharSet=CharSet.Unicode)] 
		public static extern short GetAsyncKeyState(
			System.Windows.Forms.Keys vKey 
			);

		/// <summary>
		/// Sets up the registration box once, then works out the trial days for the purchase link:
		/// a marker value for a full licence or an expired trial, otherwise the days left. Any
		/// licence check that finds no valid serial number is retried under the eDayNotezPPCOnly
		/// product id, and the original id is restored. A second check fetches the stored serial
		/// number into the box.
		/// </summary>
		private void DisplayRegitrationDialog()
		{
			string serialNum = string.Empty;
			
			string userIdStr = OpenNETCF.EnvironmentEx.UserName;

			if (!this.EntryBoxRegCode.IsInitialized)
			{
				this.EntryBoxRegCode.Initialize();
				this.EntryBoxRegCode.HeaderText = this.GetString("RegDlgHeaderText");
				this.EntryBoxRegCode.TboxDescription = this.GetString("RegDlgDesc");
				this.EntryBoxRegCode.FooterText = this.GetString("RegDlgFooterText");
				
				this.EntryBoxRegCode.CloseOK += new EventHandler(this.EntryBoxRegCode_OK);
				this.EntryBoxRegCode.CloseCancel += new EventHandler(this.EntryBoxRegCode_Cancel);
			}

			int nDaysRemaining = (int) ProductLicense.TrialLengths.NotALicensLockUntilNextUpdateMsg;
			#region if DayNotezPPC2-Only, try to get nDaysRemaining, else
			m_ProductLicense.Check(userIdStr, ref serialNum);
			if (!this.m_ProductLicense.IsValidSerialNumber)
			{ 
				UserSerialNumber.productId_t savedPid= this.m_ProductLicense.ProductId;
				this.m_ProductLicense.ProductId = UserSerialNumber.productId_t.eDayNotezPPCOnly;
				this.m_ProductLicense.Check(userIdStr, ref serialNum);
				this.m_ProductLicense.ProductId = savedPid;
			}
			#endregion

			if (this.m_ProductLicense.FullLicense)
			{
				nDaysRemaining = (int) ProductLicense.TrialLengths.LicenseAlreadyRegistered;	// full license
			}
			else if (this.m_ProductLicense.EvaluationHasExpired == false)
			{
				nDaysRemaining = (int) this.m_ProductLicense.EvalRemainingDays;
			}
			else
			{
				nDaysRemaining = (int) ProductLicense.TrialLengths.TrialHasNowExpired;  // expired license
			}

			this.EntryBoxRegCode.FooterHotLinkText =
				this.m_Options.PurchaseLink +
				@"&Version=" + this.GetType().Assembly.GetName().Version.ToString() + 
				@"&Days=" + nDaysRemaining.ToString();

			this.m_DayNotezState = DayNotezState.PendingLicenseCode;

			#region if DayNotezPPC2-Only, try to get serialNum code, else
			m_ProductLicense.Check(userIdStr, ref serialNum);
			if (!this.m_ProductLicense.IsValidSerialNumber)
			{ 
				UserSerialNumber.productId_t savedPid= this.m_ProductLicense.ProductId;
				this.m_ProductLicense.ProductId = UserSerialNumber.productId_t.eDayNotezPPCOnly;
				this.m_ProductLicense.Check(userIdStr, ref serialNum);
				this.m_ProductLicense.ProductId = savedPid;
			}
			#endregion

			this.EntryBoxRegCode.TboxText = serialNum;
			this.EntryBoxRegCode.Show(this, toolBar1);
			FormDayNotezMain.EnableSIP(true);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Cancelling with no valid licence closes the application. Otherwise the list is shown,
		/// or, while the form is still loading, the state goes back to Loading so
		/// DayNotezMain_Load's finally can finish.
		/// </summary>
		private void EntryBoxRegCode_Cancel(object sender, System.EventArgs e)
		{
			this.EntryBoxRegCode.Hide();
			FormDayNotezMain.EnableSIP(false);
			if (this.m_ProductLicense.IsValid == false)
			{
				Close();
			}
			else if (this.m_IsFormLoading == false)
			{
				this.m_DayNotezState = DayNotezState.Normal;
				advancedList1.Show();
			}
			else
			{
				this.m_DayNotezState = DayNotezState.Loading;
				Cursor.Current = Cursors.WaitCursor;
			}
		}

		/// <summary>
		/// Checks the typed code, retrying under the alternate product id as elsewhere. A code is
		/// accepted when valid and either not an evaluation or an evaluation that has not expired.
		/// Otherwise the branches pick an error message from the code's prefix and whether it is
		/// well formed. A rejected code is selected in full for retyping.
		/// </summary>
		private void EntryBoxRegCode_OK(object sender, System.EventArgs e)
		{
			bool bSavePassEntry = false;
			string strSerialNum = this.EntryBoxRegCode.TboxText;
			if (strSerialNum.Length > 0)
			{
				string outputStr = string.Empty;  // ignored
				string userIdStr = OpenNETCF.EnvironmentEx.UserName;

				// treat a typed letter I as the digit 1
				strSerialNum = strSerialNum.Replace('i', '1'); 
				strSerialNum = strSerialNum.Replace('I', '1'); 

				this.m_ProductLicense.Check(userIdStr, strSerialNum, ref outputStr);
				if (!this.m_ProductLicense.IsValidSerialNumber)
				{ 
					UserSerialNumber.productId_t savedPid = this.m_ProductLicense.ProductId;
					this.m_ProductLicense.ProductId = UserSerialNumber.productId_t.eDayNotezPPCOnly;
					this.m_ProductLicense.Check(userIdStr, strSerialNum, ref outputStr);
					this.m_ProductLicense.ProductId = savedPid;
				}
				if (this.m_ProductLicense.IsValidSerialNumber &&
					(!this.m_ProductLicense.IsEvaluationMode || !this.m_ProductLicense.EvaluationHasExpired))
				{
					this.m_ProductLicense.SetSerialNumber(outputStr);
					bSavePassEntry = true;
				}
				else if (strSerialNum.StartsWith("054") || strSerialNum.StartsWith("057"))
				{
					ShowErrors(DayNotezForm.DnzGetString("ErrPalmRegString"));
				}
				else if (
					this.m_ProductLicense.IsEvaluationMode && 
					this.m_ProductLicense.EvaluationHasExpired && 
					strSerialNum.StartsWith("556"))
				{
					ShowErrors(DayNotezForm.DnzGetString("ErrExpiredRegString"));
				}
				else if (this.m_ProductLicense.GetUserSerialNumber.IsValid(strSerialNum))
				{
					if (userIdStr == string.Empty)
					{
						ShowErrors(DayNotezForm.DnzGetString("ErrUsernameUndefined"));
					}
					else
					{
						ShowErrors(string.Format(DayNotezForm.DnzGetString("ErrNonMatchingRegString"), userIdStr));
					}
				}
				else
				{
					ShowErrors(DayNotezForm.DnzGetString("ErrBadRegString"));
				}
			}
			else
			{
				ShowErrors(DayNotezForm.DnzGetString("ErrEmptyRegString"));
			}
			if (!bSavePassEntry)
			{
				this.EntryBoxRegCode.TboxTextSelectAll();
			}
			else
			{
				MessageBox.Show(DayNotezForm.DnzGetString("RegCodeSavedMsg"), DayNotezForm.DnzGetString("ProgramName"),
					MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				this.EntryBoxRegCode.Hide();
				FormDayNotezMain.EnableSIP(false);
				if (this.m_IsFormLoading == false)
				{
					this.m_DayNotezState = DayNotezState.Normal;
					advancedList1.Show();
				}
				else
				{
					this.m_DayNotezState = DayNotezState.Loading;
					Cursor.Current = Cursors.WaitCursor;
				}
			}

		}

		/// <summary>
		/// Sets up the password box once. The task decides its description and what OK and Cancel
		/// do, and the box always starts empty.
		/// </summary>
		private void DisplayPasswordDialog(PasswordTaskEnum task)
		{
			// init dialog first time
			if (!this.EntryBoxPassword.IsInitialized)
			{
				this.EntryBoxPassword.Initialize();
				this.EntryBoxPassword.HeaderText = this.GetString("ProgramName");
				this.EntryBoxPassword.TboxPasswordChar = '*';
				this.EntryBoxPassword.CloseOK += new EventHandler(this.EntryBoxPassword_OK);
				this.EntryBoxPassword.CloseCancel += new EventHandler(this.EntryBoxPassword_Cancel);
			}
			this.EntryBoxPasswordTask = task;
			this.EntryBoxPassword.TboxDescription = (task == PasswordTaskEnum.PswdStartup) ? 
				this.GetString("PswdDlgDesc") : this.GetString("PswdDlgShowPrivate");
			this.m_DayNotezState = DayNotezState.PendingPassword;
			this.EntryBoxPassword.TboxText = string.Empty;
			this.EntryBoxPassword.Show(this, toolBar1);
			FormDayNotezMain.EnableSIP(true);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Cancelling at startup closes the form. Cancelling the request to show private notes
		/// switches back to hiding them and applies the options.
		/// </summary>
		private void EntryBoxPassword_Cancel(object sender, System.EventArgs e)
		{
			this.EntryBoxPassword.Hide();
			FormDayNotezMain.EnableSIP(false);
			if (this.EntryBoxPasswordTask == PasswordTaskEnum.PswdStartup)
			{
				Close();
			}
			else
			{
				this.m_Options.PrivateMode = DayNotezOptions.PrivateModeEnum.PrivateModeHide;
				this.SaveOptionUpdateUI();
				this.m_Db.Close();
			}
		}

		/// <summary>
		/// On a match during loading, the state goes back to Loading and DayNotezMain_Load finishes
		/// the startup. After loading, the startup task continues with the licence check and the
		/// show-private task applies the options. A mismatch reports an error and selects the text.
		/// </summary>
		private void EntryBoxPassword_OK(object sender, System.EventArgs e)
		{
			if (this.EntryBoxPassword.TboxText == this.m_Options.GetUserPassword())
			{
				this.EntryBoxPassword.Hide();
				FormDayNotezMain.EnableSIP(false);
				if (this.m_IsFormLoading == false)
				{
					this.m_DayNotezState = DayNotezState.Normal;
					if (this.EntryBoxPasswordTask == PasswordTaskEnum.PswdStartup)
					{
						if (!LicensedToUse(15))
						{
							this.DisplayRegitrationDialog();
						}
						else
						{
							advancedList1.Show();
						}
					}
					else
					{
						this.SaveOptionUpdateUI();
					}
					this.m_Db.Close();
				}
				else
				{
					this.m_DayNotezState = DayNotezState.Loading;
					Cursor.Current = Cursors.WaitCursor;
				}
				
			}
			else
			{
				MessageBox.Show(DayNotezForm.DnzGetString("ErrPswdMismatch"), DayNotezForm.DnzGetString("ProgramName"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				this.EntryBoxPassword.TboxTextSelectAll();
			}
		}

		#endregion

		#region mitemToolsAbout_Click
		private void mitemToolsAbout_Click(object sender, System.EventArgs e)
		{
			FormSplashScreen ss = new FormSplashScreen();
			ss.ShowDialog();
			ss.Dispose();
		}

		#endregion

		#region Mouse state properties
		/// <summary>
		/// Read by monthCalendar1_OnDateChanged to decide whether a date change came from a tap.
		/// </summary>
		public bool IsMouseDown
		{
			get { return this.m_MouseDown; }
			set { this.m_MouseDown = value; }
		}
		
		public Point MousePos
		{
			get { return m_MousePos; }	
			set { m_MousePos = value; }
		}
		#endregion

		public bool EnableWM5Menu
		{
			get { return m_EnableWM5Menu; }
		}

        #region Input panel and licensing
        /// <summary>
        /// Opens or closes the soft input panel according to the SIP option. SipAutoClose only ever
        /// closes it, SipNever leaves it alone, and SipAuto follows bOpen. SipAutoMemory reopens it
        /// only if it was open before this program closed it. Closing records whether it was open,
        /// unless the user opened it by hand. Opening forgets that record when the user has since
        /// closed a panel this program opened. Uses s_frmDayNotezMain, set in Main.
        /// </summary>
        public static void EnableSIP( bool bOpen )
        {
        	switch (DayNotezOptions.Options.SIP)
        	{
        		case DayNotezOptions.DisplaySipEnum.SipAutoClose:
        			if (false == bOpen)
        			{
        				s_frmDayNotezMain.inputPanel1.Enabled = bOpen; 
        			}
        			break;
        		case DayNotezOptions.DisplaySipEnum.SipAutoMemory:
        			if (bOpen == true)
        			{
        				if (s_bSipOpenedProgramatically == true)
        				{
        					if (!s_frmDayNotezMain.inputPanel1.Enabled)
        					{
        						DayNotezOptions.Options.SipWasOpened = false;
        						s_bSipOpenedProgramatically = false;
        					}
        				}
        				else
        				{
        					if (DayNotezOptions.Options.SipWasOpened == true)
        					{
        						s_frmDayNotezMain.inputPanel1.Enabled = bOpen;
        						s_bSipOpenedProgramatically = true;
        					}
        				}
        			}
        			else
        			{
        				if (s_bSipOpenedProgramatically == true ||
        					DayNotezOptions.Options.SipWasOpened == false)
        				{
        					DayNotezOptions.Options.SipWasOpened = 
        						s_frmDayNotezMain.inputPanel1.Enabled;
        				}
        				s_frmDayNotezMain.inputPanel1.Enabled = bOpen;
        				s_bSipOpenedProgramatically = false;
        			}
        			break;
        		case DayNotezOptions.DisplaySipEnum.SipNever:
        			break;
        		case DayNotezOptions.DisplaySipEnum.SipAuto:
        			s_frmDayNotezMain.inputPanel1.Enabled = bOpen;
        			s_bSipOpenedProgramatically = bOpen;
        			break;
        	}
        }

        /// <summary>
        /// Returns false after showing why when an evaluation has expired or a full licence does
        /// not match. A running trial with fewer than nagTimeFrame days left only warns, with a
        /// separate message for one day or less. The alternate product id is tried when the first
        /// check finds no valid serial, as in the registration handlers.
        /// </summary>
        public static bool LicensedToUse(int nagTimeFrame)
        {
            bool bLetItGo = true;
            string outputStr = string.Empty;
            string userIdStr = OpenNETCF.EnvironmentEx.UserName.Trim();
            ProductLicense license = DayNotezMain.m_ProductLicense;
            StatusLog.Trace("LicensedToUse: Device owner is <{0}>.", userIdStr);
            license.Check(userIdStr, ref outputStr);
            if (!license.IsValidSerialNumber)
            {
                UserSerialNumber.productId_t savedPid = license.ProductId;
                license.ProductId = UserSerialNumber.productId_t.eDayNotezPPCOnly;
                license.Check(userIdStr, ref outputStr);
                license.ProductId = savedPid;
            }
            if (license.IsEvaluationMode)
            {
                if (license.EvaluationHasExpired)
                {
                    ShowErrors(DnzGetString("ErrEvalExpired"));
                    bLetItGo = false;

                    #region explain why the security code fails
                    if (license.SerialNumber != null)
                    {
                        if (license.SerialNumber.Length == 0)
                        {
                            ShowErrors(DnzGetString("ErrNoSerialNumber"));
                        }
                        else if (license.SerialNumber.ToLower().CompareTo("evaluation") == 0)
                        {
                            ShowErrors(DnzGetString("ErrEvalSerialNumber"));
                        }
                        else if (license.SerialNumber.StartsWith("054") ||
                            license.SerialNumber.StartsWith("057"))
                        {
                            ShowErrors(string.Format(DnzGetString("ErrPalmRegString"), 
                                license.SerialNumber));
                        }
                        else
                        {
                            UserSerialNumber userSerialVerify = license.GetUserSerialNumber;
                            bool bValidExpirationDate;
                            DateTime dtExpires;
                            if (!userSerialVerify.ContainsValidExpirationDate(
                                license.SerialNumber, 
                                out bValidExpirationDate, 
                                out dtExpires) || bValidExpirationDate == false)
                            {
                                if (userSerialVerify.IsValid(license.SerialNumber))
                                {
                                    ShowErrors(string.Format(DnzGetString("ErrRegCodeDoesNotMatch"), 
                                        license.SerialNumber, userIdStr));
                                }
                                else
                                {
                                    ShowErrors(
                                        string.Format(DnzGetString("ErrBadSerialString"), 
                                        license.SerialNumber));
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (license.EvalRemainingDays < nagTimeFrame)
                {
						ShowErrors(string.Format(DnzGetString((license.EvalRemainingDays <= 1) ? "ErrTrialRemaining1Day" : "ErrTrialRemainingDays"), 
							license.EvalRemainingDays));
                }
            }
            else
            {
                if (!license.IsValid)
                {
                    if (license.ContainsMultipleLicenses)
                    {
                        ShowErrors(string.Format(DnzGetString("ErrNoSerialForUser"), userIdStr));
                    }
                    else
                    {
                        ShowErrors(string.Format(
                            DnzGetString("ErrRegCodeDoesNotMatch"), license.SerialNumber, userIdStr));
                    }
                    bLetItGo = false;
                }
            }

            return bLetItGo;
        }

        #endregion

		#region modify display

		/// <summary>
		/// Outside the active date range, the calendar moves to the date and the range is rebuilt
		/// around it with a reload. Inside it, the list scrolls to the date's separator, forward or
		/// backward when the day has none, and the label is updated.
		/// </summary>
		private void RefreshControls(DateTime date, bool bSkipForward, bool bKeepDate)
		{
			if (m_DateFilterType != DateFilterTypeEnum.None && 
				!m_NotesQueryBuilder.IsDateInFilterRange(date))
			{
				this.monthCalendar1.SetDate(date);
				this.UpdateDateFilterRangeAndRequery();
			}
			else
			{
				DateTime dtResult = this.advancedList1_DisplayDateSeparator(date, true, bSkipForward, 0);
				// The date snaps to the shown separator only when the date lies inside the loaded
				// range (the list's oldest day is its last when the newest is shown first) and the
				// caller did not ask to keep it.
				if (dtResult != date && bKeepDate == false && date > ((SeparatorRow) 
					m_SeparatorList[m_Options.ShowNewestFirst ? m_SeparatorList.Count-1 : 0]).SeparatorDate &&
					date < ((SeparatorRow) m_SeparatorList[m_Options.ShowNewestFirst ? 0 : m_SeparatorList.Count-1]).SeparatorDate)
				{
					date = dtResult;
				}
				this.SetDateDisplayText(date);
			}
			
		}

		/// <summary>
		/// Sets the calendar and label for the date filter. A week shows its first day, found as in
		/// UpdateDateFilterRangeAndRequery, with ", yyyy" removed from the pattern; a month removes
		/// " d". If the pattern were "MMM d, yyyy", the week label would use "MMM d" and the month
		/// label "MMM, yyyy".
		/// </summary>
		private void SetDateDisplayText(DateTime date)
		{
			this.monthCalendar1.SetDate(date);
			switch (m_DateFilterType)
			{
				case DateFilterTypeEnum.None:
				case DateFilterTypeEnum.Day:
					this.labelDateDisplay.Text = Regional.FormatDate(date, Regional.MediumShortDatePattern);
					break;
				case DateFilterTypeEnum.Week:
					DateTime dtWeek = date;
					int offset =(int) dtWeek.DayOfWeek - (int) this.m_Options.DateTimeFirstDayOfWeek;
					if (offset < 0)
						offset += 7;
					dtWeek = dtWeek.AddDays(-offset);
					this.labelDateDisplay.Text = "Week of " + Regional.FormatDate(dtWeek, 
						Regional.MediumShortDatePattern.Replace(", yyyy", string.Empty));
					break;
				case DateFilterTypeEnum.Month:
					this.labelDateDisplay.Text = Regional.FormatDate(date, 
						Regional.MediumShortDatePattern.Replace(" d", string.Empty));
					break;
				case DateFilterTypeEnum.Year:
					this.labelDateDisplay.Text = "Year of " + 
						Regional.FormatDate(date, "yyyy");
					break;
			}
		}
		#endregion

		/// <summary>
		/// With a sync batch pending, it waits for the deadline, then tries to lock the database
		/// from sync without waiting; if either fails it returns and the timer fires again. After
		/// applying the batch it clears it. Then it switches the timer to the one-minute interval,
		/// disables it and saves the options. Exceptions are only logged.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			try
			{
				if (m_NextOnTimerListRefresh != DateTime.MaxValue)
				{
					if (this.m_NextOnTimerListRefresh > DateTime.Now)
					{
						return;
					}
					if (!this.m_Db.LockDbEvent(0)) // prevent sync from happening if possible
					{
						return;
					}
					ReloadData(m_SyncModificationList, m_NoteChangedCount, m_bHasCategoriesChanged, m_bHasTemplatesChanged);
					m_SyncModificationList.Clear();
					m_bHasCategoriesChanged = false;
					m_bHasTemplatesChanged = false;
					m_NoteChangedCount = 0;
					StatusLog.Trace("OnTimerTick: Reloaded main form data.");
					m_NextOnTimerListRefresh = DateTime.MaxValue;
				}
				this.m_Timer.Interval = m_IntervalSaveOptions;
				this.m_Timer.Enabled = false;

				this.m_Options.Save();
			}
			catch (Exception ex)
			{
				StatusLog.Trace("OnTimerTick: Caught exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Queues one sync change and counts it unless it is a deletion. Each call pushes the
		/// deadline five seconds ahead, so a burst of changes is applied once, a few seconds after
		/// the last.
		/// </summary>
		public void OnNotifySyncItemModified(DayNotezDb.SyncObjectTypes 
			syncObjectType, int itemId, bool isNew, bool isDeleted)
		{
			this.m_SyncModificationList.Add(new SyncModification(syncObjectType, 
				itemId, isNew, isDeleted));
			if (!isDeleted)
			{
				if (syncObjectType == DayNotezDb.SyncObjectTypes.Note)
				{
					this.m_NoteChangedCount++;
				}
				else if (syncObjectType == DayNotezDb.SyncObjectTypes.Category)
				{
					m_bHasCategoriesChanged = true;
				}
				else if (syncObjectType == DayNotezDb.SyncObjectTypes.Template)
				{
					m_bHasTemplatesChanged = true;
				}
			}
			this.m_NextOnTimerListRefresh = DateTime.Now.AddSeconds(5);

			this.m_Timer.Interval = m_IntervalCallDelayLoad;
			this.m_Timer.Enabled = true;

		}

		/// <summary>
		/// Static access to the single main form; LicensedToUse reads the licence through it.
		/// </summary>
		public static FormDayNotezMain DayNotezMain { get { return FormDayNotezMain.s_frmDayNotezMain;} }
		#region Class Data
        /// <summary>
        /// Full path of the database file, set by DayNotezMain_Load.
        /// </summary>
        public static string s_DbFullName;
		/// <summary>
		/// Whether EnableSIP itself opened the input panel; used by the remembering SIP mode.
		/// </summary>
		static bool s_bSipOpenedProgramatically = false;
		static FormDayNotezMain s_frmDayNotezMain;
		/// <summary>
		/// While set, advancedList1_SaveListPosition leaves the saved position alone; ReloadData
		/// sets it around its updates.
		/// </summary>
		private bool m_ListPositionLocked = false;
		/// <summary>
		/// Set by FormDayNotezMain_Closed; DayNotezMain_Load and OnThreadExit check it.
		/// </summary>
		private bool m_bWasMainClosed = false;
		Point m_ContextMenuMousePos = new Point();

		/// <summary>
		/// Created with the form and set up on first use.
		/// </summary>
		TextEntryBox EntryBoxRegCode = new TextEntryBox();
		TextEntryBox EntryBoxPassword = new TextEntryBox();

		enum PasswordTaskEnum {PswdStartup, PswdShowPrivate};
		PasswordTaskEnum EntryBoxPasswordTask = PasswordTaskEnum.PswdStartup;
		ProductLicense m_ProductLicense = new ProductLicense();

		/// <summary>
		/// Earliest time OnTimerTick may apply the queued sync changes; MaxValue means nothing is
		/// queued.
		/// </summary>
		DateTime	    m_NextOnTimerListRefresh = DateTime.MaxValue;
		ArrayList	    m_SyncModificationList = new System.Collections.ArrayList();
		bool			m_bHasCategoriesChanged = false;
		bool			m_bHasTemplatesChanged = false;
		int				m_NoteChangedCount = 0;

		/// <summary>
		/// Shell folder ids passed to SHGetSpecialFolderPath.
		/// </summary>
		enum CsidlFolders 
		{ 
			Programs = 2,
			Personal = 5,
			Startup = 7,
			StartMenu = 11,
			Fonts = 20,
			Favorites = 22
		}
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool SHGetSpecialFolderPath(
			IntPtr hwndOwner, 
			System.Text.StringBuilder lpszPath, 
			FormDayNotezMain.CsidlFolders nFolder, 
			bool fCreate);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool SHCreateShortcut(
			string lpszShortcut, 
			string target);

		/// <summary>
		/// Windows CE process start; returns nonzero on success.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern int CreateProcess(
			string pszImageName,
			string pszCmdLine,
			IntPtr psaProcess,
			IntPtr psaThread,
			bool fInheritHandles,
			int fdwCreate,
			IntPtr pvEnvironment,
			IntPtr pszCurDir,
			IntPtr psiStartInfo,
			IntPtr pProcInfo);

		#region Mouse state
		private bool m_MouseDown = false;
		private Point	m_MousePos =  new Point(0,0);
		#endregion

		#endregion

	}
}
