/*
 * Implements the Options dialog: a four-tab form that copies a DayNotezOptions object into
 * controls, lets the user edit them, and writes them back. The caller is expected to call
 * LoadOptions before the form loads, because the Load handler relies on the password that
 * LoadOptions reads. It also expects SaveOptions afterwards, which copies the controls into the
 * options and writes any changed category colors to the database. Color swatches work by giving
 * every list row its own cloned RowTemplate, so a row's color lives in that template's first cell.
 * The template list, category view, working password and context-menu target are state shared by
 * several handlers.
 */
using System;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Xml;
using OpenNETCF.Windows.Forms;
using Day = OpenNETCF.Windows.Forms.Day;

using Resco.Controls;

namespace DayNotezPPC
{
    /// <summary>
    /// The form is exposed through the static Form property, which keeps a single live instance and
    /// builds a new one once the old one is disposed.
    /// </summary>
    public class FormToolsOptions : DayNotezForm, System.IDisposable
    {
        #region generated code
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage General;
        private System.Windows.Forms.TabPage New;
        private System.Windows.Forms.TabPage Password;
        private System.Windows.Forms.TabPage Colors;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tboxCurrentPasword;
        private System.Windows.Forms.TextBox tboxNewPasword;
        private System.Windows.Forms.Button cmdSavePassword;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox chkShowMinutes;
        private System.Windows.Forms.CheckBox chkHidePrivate;
        private System.Windows.Forms.CheckBox chkShowNewestFirst;
        private System.Windows.Forms.ComboBox comboTemplateList;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboNewRoundBy;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkNewUseTodaysDate;
        private System.Windows.Forms.ComboBox comboDbLocation;
        private System.Windows.Forms.ComboBox comboFirstDayOfWeek;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// Each row in this list gets its own template, added by advlistCategoryColors_ValidateData
        /// when the category view is bound.
        /// </summary>
        private Resco.Controls.AdvancedList advlistCategoryColors;
        /// <summary>
        /// Holds four fixed rows: Unselected, Selected, Find Highlight and Grouping Row. The
        /// constructor gives them templates 1 to 4 in that order, while template 0 stays as the
        /// shared prototype.
        /// </summary>
        private Resco.Controls.AdvancedList advlistColors;
        private OpenNETCF.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.ContextMenu cmALColors;
        private System.Windows.Forms.MenuItem mitemMakeTransparent;
        private System.Windows.Forms.MenuItem mitemSetAllDefaultColors;
        private System.Windows.Forms.MenuItem mitemPickColor;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox tboxInputMode;
        private System.Windows.Forms.TextBox tboxCursorOffset;
        private System.Windows.Forms.CheckBox chkDisplayTime;
        public FormToolsOptions()
        {
            //=========================================================
            // This call is required by the Windows Form Designer.
            // Do not modify the InitializeComponent() code below.
            //=========================================================
            StatusLog.Trace("FormToolOptions: Constructor called.");
            // The designer code must run first, because everything below dereferences the controls
            // it creates.
            InitializeComponent();
            StatusLog.Trace("FormToolOptions: InitializeComponent called.");
            DayNotezForm.ScaleComponentsForHiRes(Controls);
            StatusLog.Trace("FormToolOptions: ScaleComponentsForHiRes called.");
            // The tab pages get the shared DayNotezForm paint handler, so each page is drawn like
            // the base form.
            this.General.Paint     += new PaintEventHandler(this.DayNotezForm_Paint); 
            this.New.Paint         += new PaintEventHandler(this.DayNotezForm_Paint); 
            this.Password.Paint    += new PaintEventHandler(this.DayNotezForm_Paint); 
            this.Colors.Paint      += new PaintEventHandler(this.DayNotezForm_Paint); 
            StatusLog.Trace("FormToolOptions: Paint events initialized.");

           //------------------------------------------------------- 
           // Additional components initialization done by us
           //------------------------------------------------------- 
           m_Db = DayNotezDb.Db; 

           DataView dviewTemplates;
           
           // Rows are sorted by Name and only current rows are included, so deleted template rows
           // never appear.
           dviewTemplates = new DataView(m_Db.DtabTemplates, null, "Name", DataViewRowState.CurrentRows);
           StatusLog.Trace("FormToolOptions: dviewTemplates created.");

           comboTemplateList.DataSource = dviewTemplates;
           comboTemplateList.DisplayMember = "Name";
           comboTemplateList.ValueMember = "UniqueId";
           // Both read-only boxes bind to the same DataView that the combo uses as its DataSource.
           // They therefore share its position and show the ViewMode and CursorLocation of
           // whichever template is selected, with no change handler needed.
           tboxInputMode.DataBindings.Add(new Binding("Text", comboTemplateList.DataSource,
                                          "ViewMode"));
           tboxCursorOffset.DataBindings.Add(new Binding("Text", comboTemplateList.DataSource,
                                          "CursorLocation"));
           StatusLog.Trace("FormToolOptions: comboTemplateList datasource bound.");
           // The Format handlers turn raw column values into display text, including "N/A" for
           // DBNull.
           tboxInputMode.DataBindings[0].Format                += new ConvertEventHandler(this.tboxInputMode_Format);
           tboxCursorOffset.DataBindings[0].Format             += new ConvertEventHandler(this.tboxCursorOffset_Format);

           // Each data row gets a private clone of template 0, so changing one swatch's BackColor
           // affects only that row. Add returns the new index, 1 for the first row up to 4 for the
           // last. LoadOptions, SaveOptions and SetDefaultColors hard-code those indices.
           RowTemplate rtemplate;
           foreach (Row row in advlistColors.DataRows)
            {
               rtemplate = advlistColors.Templates[0].Clone();
               row.TemplateIndex = row.SelectedTemplateIndex = advlistColors.Templates.Add(rtemplate);
           }
           StatusLog.Trace("FormToolOptions: RowTemplates created.");
        }
        //------------------------------------------------------------------------------ 
        protected override void Dispose(bool disposing)
        {
            StatusLog.Trace("FormToolsOptions::Dispose called; Disposing <{0}>.", disposing.ToString());
            // The advanced lists are disposed explicitly only on the disposing path. The fields
            // are nulled on both paths before the base class releases everything else.
            if (disposing)
            {
                advlistColors.Dispose();
                advlistCategoryColors.Dispose();
            }
            advlistColors = null;
            advlistCategoryColors = null;
            base.Dispose(disposing);
        }
        //------------------------------------------------------------------------------ 
        private void InitializeComponent()
        {
            RowTemplate template = new RowTemplate();
            DordenexCell cell1 = new DordenexCell();
            DordenexTextCell cell2 = new DordenexTextCell();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.General = new System.Windows.Forms.TabPage();
            this.comboFirstDayOfWeek = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.comboDbLocation = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowMinutes = new System.Windows.Forms.CheckBox();
            this.chkHidePrivate = new System.Windows.Forms.CheckBox();
            this.chkShowNewestFirst = new System.Windows.Forms.CheckBox();
            this.chkDisplayTime = new System.Windows.Forms.CheckBox();
            this.New = new System.Windows.Forms.TabPage();
            this.chkNewUseTodaysDate = new System.Windows.Forms.CheckBox();
            this.comboTemplateList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboNewRoundBy = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TabPage();
            this.tboxCurrentPasword = new System.Windows.Forms.TextBox();
            this.cmdSavePassword = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.tboxNewPasword = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.Colors = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.advlistCategoryColors = new Resco.Controls.DordenexAdvancedList();
            this.cmALColors = new System.Windows.Forms.ContextMenu();
            this.mitemPickColor = new System.Windows.Forms.MenuItem();
            this.mitemMakeTransparent = new System.Windows.Forms.MenuItem();
            this.mitemSetAllDefaultColors = new System.Windows.Forms.MenuItem();
            this.advlistColors = new Resco.Controls.DordenexAdvancedList();
            this.label8 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.colorDialog1 = new OpenNETCF.Windows.Forms.ColorDialog();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.tboxInputMode = new System.Windows.Forms.TextBox();
            this.tboxCursorOffset = new System.Windows.Forms.TextBox();
            //
            // tabControl1
            //
            this.tabControl1.Parent = this;
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 272);
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            //
            // General
            //
            this.General.Parent = this.tabControl1;
            this.General.Bounds = new Rectangle(4, 4, 232, 246);
            this.General.Text = "General";
            this.comboFirstDayOfWeek.Parent = this.General;
            this.comboFirstDayOfWeek.Items.Add("Sunday");
            this.comboFirstDayOfWeek.Items.Add("Monday");
            this.comboFirstDayOfWeek.Bounds = new Rectangle(8, 107, 218, 22);
            // The device's combo box is a drop-down list: it holds only its items.
            this.comboFirstDayOfWeek.DropDownStyle = ComboBoxStyle.DropDownList;
            this.label6.Parent = this.General;
            this.label6.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label6.Bounds = new Rectangle(8, 93, 112, 13);
            this.label6.Text = "First day of week:";
            this.comboDbLocation.Parent = this.General;
            this.comboDbLocation.Bounds = new Rectangle(8, 144, 218, 22);
            this.comboDbLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            this.label1.Parent = this.General;
            this.label1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label1.Bounds = new Rectangle(8, 130, 112, 13);
            this.label1.Text = "Database location:";
            this.chkShowMinutes.Parent = this.General;
            this.chkShowMinutes.Location = new Point(120, 33);
            this.chkShowMinutes.Text = "Show minutes";
            this.chkHidePrivate.Parent = this.General;
            this.chkHidePrivate.Bounds = new Rectangle(8, 73, 208, 16);
            this.chkHidePrivate.Text = "Hide private entries";
            this.chkShowNewestFirst.Parent = this.General;
            this.chkShowNewestFirst.Bounds = new Rectangle(8, 53, 208, 16);
            this.chkShowNewestFirst.Text = "Show newest entry first";
            this.chkDisplayTime.Parent = this.General;
            this.chkDisplayTime.Bounds = new Rectangle(8, 33, 88, 16);
            this.chkDisplayTime.Text = "Display time";
            this.chkDisplayTime.Click += new EventHandler(this.chkDisplayTime_Click); 
            //
            // New
            //
            this.New.Parent = this.tabControl1;
            this.New.Bounds = new Rectangle(4, 4, 232, 246);
            this.New.Text = "New";
            this.chkNewUseTodaysDate.Parent = this.New;
            this.chkNewUseTodaysDate.Checked = true;
            this.chkNewUseTodaysDate.CheckState = CheckState.Checked;
            this.chkNewUseTodaysDate.Bounds = new Rectangle(8, 33, 112, 16);
            this.chkNewUseTodaysDate.Text = "Use todays date";
            this.comboTemplateList.Parent = this.New;
            this.comboTemplateList.Bounds = new Rectangle(8, 107, 218, 22);
            this.comboTemplateList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.label2.Parent = this.New;
            this.label2.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label2.Bounds = new Rectangle(8, 54, 136, 12);
            this.label2.Text = "Round time to nearest:";
            this.comboNewRoundBy.Parent = this.New;
            this.comboNewRoundBy.Items.Add("No Rounding");
            this.comboNewRoundBy.Items.Add("Quarter Hour");
            this.comboNewRoundBy.Items.Add("Half Hour");
            this.comboNewRoundBy.Items.Add("Hour");
            this.comboNewRoundBy.Bounds = new Rectangle(8, 68, 218, 22);
            this.comboNewRoundBy.DropDownStyle = ComboBoxStyle.DropDownList;
            this.label3.Parent = this.New;
            this.label3.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label3.Bounds = new Rectangle(8, 93, 136, 14);
            this.label3.Text = "Apply template:";
            //
            // Password
            //
            this.Password.Parent = this.tabControl1;
            this.Password.Bounds = new Rectangle(4, 4, 232, 246);
            this.Password.Text = "Password";
            this.tboxCurrentPasword.Parent = this.Password;
            this.tboxCurrentPasword.PasswordChar = '*';
            this.tboxCurrentPasword.Bounds = new Rectangle(120, 33, 104, 22);
            this.tboxCurrentPasword.Text = "";
            this.cmdSavePassword.Parent = this.Password;
            this.cmdSavePassword.Bounds = new Rectangle(182, 107, 42, 20);
            this.cmdSavePassword.Text = "Save";
            this.cmdSavePassword.Click += new EventHandler(this.cmdSavePassword_Click);
            this.label5.Parent = this.Password;
            this.label5.Bounds = new Rectangle(8, 36, 112, 16);
            this.label5.Text = "Current password:";
            this.tboxNewPasword.Parent = this.Password;
            this.tboxNewPasword.Bounds = new Rectangle(120, 70, 104, 22);
            this.tboxNewPasword.Text = "";
            this.label4.Parent = this.Password;
            this.label4.Bounds = new Rectangle(8, 73, 96, 16);
            this.label4.Text = "New password:";
            //
            // Colors
            //
            this.Colors.Parent = this.tabControl1;
            this.Colors.Bounds = new Rectangle(4, 4, 232, 246);
            this.Colors.Text = "Colors";
            this.label7.Parent = this.Colors;
            this.label7.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label7.Bounds = new Rectangle(8, 126, 216, 14);
            this.label7.Text = "Category background colors:";
            this.advlistCategoryColors.Parent = this.Colors;
            this.advlistCategoryColors.ContextMenu = this.cmALColors;
            this.advlistCategoryColors.SelectionMode = Resco.Controls.SelectionMode.NoSelect;
            this.advlistCategoryColors.Bounds = new Rectangle(8, 140, 224, 97);
            this.advlistCategoryColors.ValidateData += new ValidateDataEventHandler(this.advlistCategoryColors_ValidateData);
            this.advlistCategoryColors.KeyDown += new KeyEventHandler(this.advlist_KeyDown);
            this.advlistCategoryColors.GotFocus += new EventHandler(this.advlist_GotFocus);
            this.advlistCategoryColors.LostFocus += new EventHandler(this.advlist_LostFocus);
            this.advlistCategoryColors.CellClick += new CellEventHandler(this.advlist_CellClick);
            this.cmALColors.MenuItems.Add(this.mitemPickColor); 
            this.cmALColors.MenuItems.Add(this.mitemMakeTransparent); 
            this.cmALColors.MenuItems.Add(this.mitemSetAllDefaultColors); 
            this.cmALColors.Popup += new EventHandler(this.cmALColors_Popup); 
            this.mitemPickColor.Text = "Pick Color...";
            this.mitemPickColor.Click += new EventHandler(this.mitemPickColor_Click); 
            this.mitemMakeTransparent.Text = "Make Transparent";
            this.mitemMakeTransparent.Click += new EventHandler(this.mitemMakeTransparent_Click); 
            this.mitemSetAllDefaultColors.Text = "Restore Default Colors";
            this.mitemSetAllDefaultColors.Click += new EventHandler(this.mitemSetAllDefaultColors_Click);
            this.advlistColors.Parent = this.Colors;
            this.advlistColors.ContextMenu = this.cmALColors;
            this.advlistColors.DataRows.Add(new Row(0, 0, new string[2] { "", "Unselected" }));
            this.advlistColors.DataRows.Add(new Row(0, 0, new string[2] { "", "Selected" }));
            this.advlistColors.DataRows.Add(new Row(0, 0, new string[2] { "", "Find Highlight" }));
            this.advlistColors.DataRows.Add(new Row(0, 0, new string[2] { "", "Grouping Row" }));
            this.advlistColors.SelectionMode = Resco.Controls.SelectionMode.NoSelect;
            this.advlistColors.Bounds = new Rectangle(8, 49, 224, 68);
            cell1.AutoHeight = false;
            cell1.Border = BorderType.Inset;
            cell1.Bounds = new Rectangle(3, 3, 10, 10);
            cell1.Name = "Coloring";
            cell2.AutoHeight = false;
            cell2.Bounds = new Rectangle(16, 0, -1, 16);
            cell2.Name = "Item";
            cell1.NeighborCell = cell2;
            template.CellTemplates.Add(cell1);
            template.CellTemplates.Add(cell2);
            this.advlistColors.Templates.Add(template);
            this.advlistColors.KeyDown += new KeyEventHandler(this.advlist_KeyDown);
            this.advlistColors.GotFocus += new EventHandler(this.advlist_GotFocus);
            this.advlistColors.LostFocus += new EventHandler(this.advlist_LostFocus);
            this.advlistColors.CellClick += new CellEventHandler(this.advlist_CellClick);
            this.label8.Parent = this.Colors;
            this.label8.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label8.Bounds = new Rectangle(8, 35, 216, 14);
            this.label8.Text = "List background colors:";
            this.label9.Parent = this.New;
            this.label9.Font = new Font("Tahoma", 9F, FontStyle.Regular);
            this.label9.Bounds = new Rectangle(8, 178, 177, 16);
            this.label9.Text = "Cursor location (Template):";
            this.label10.Parent = this.New;
            this.label10.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
            this.label10.Bounds = new Rectangle(8, 132, 152, 14);
            this.label10.Text = "Default input mode (Template):";
            this.tboxInputMode.Parent = this.New;
            this.tboxInputMode.ReadOnly = true;
            this.tboxInputMode.Bounds = new Rectangle(8, 146, 218, 22);
            this.tboxInputMode.Text = "";
            this.tboxCursorOffset.Parent = this.New;
            this.tboxCursorOffset.ReadOnly = true;
            this.tboxCursorOffset.TextAlign = HorizontalAlignment.Right;
            this.tboxCursorOffset.Bounds = new Rectangle(190, 175, 36, 22);
            this.tboxCursorOffset.Text = "";
            //
            // mainMenu1
            //
            this.Menu = mainMenu1;
            // 
            // This
            // 
            this.Text = "Options";
            this.Resize += new System.EventHandler(this.FormToolsOptions_Resize);
            this.Load += new System.EventHandler(this.FormToolsOptions_Load);
        }
        #endregion

        #region member variables
        /// <summary>
        /// Shared database object, taken from DayNotezDb.Db in the constructor. It supplies the
        /// template and category tables and receives the category updates in SaveOptions.
        /// </summary>
        protected DayNotezDb            m_Db;
        /// <summary>
        /// Working copy of the user password. LoadOptions fills it, cmdSavePassword_Click changes
        /// it, and SaveOptions writes it back. It is never compared against stored data, only
        /// against this copy.
        /// </summary>
        protected string                m_Password;
        /// <summary>
        /// Category rows bound to advlistCategoryColors, built again on every Load. SaveOptions
        /// indexes it by the list's row index, so the two are assumed to share the same order.
        /// </summary>
        protected DataView              m_dviewCategories;
        private static FormToolsOptions s_Form;
        /// <summary>
        /// Set by cmALColors_Popup and read by the menu item handlers. It holds the menu's mouse
        /// point in the chosen list's own client coordinates, so the item handlers can hit-test the
        /// same cell again.
        /// </summary>
        private Point                   m_ContextMenuMousePos;
        /// <summary>
        /// The list the context menu was opened over, or null when the popup point missed both
        /// lists. In that case the menu item handlers do nothing.
        /// </summary>
        private AdvancedList            m_ContextMenuAdvList;
        #endregion

        #region class public methods
        public void LoadOptions(DayNotezOptions options)
        {
            StatusLog.Trace("LoadOptions called.");
            this.chkDisplayTime.Checked     = options.DisplayTime;
            chkShowMinutes.Checked          = options.ShowMinutes;
            chkShowNewestFirst.Checked      = options.ShowNewestFirst;
            // Any private mode other than HidePrivateEntries shows as unchecked, and SaveOptions
            // maps unchecked to ShowPrivateEntries.
            chkHidePrivate.Checked          = (options.PrivateMode == DayNotezOptions.PrivateModeEnum.HidePrivateEntries);
            comboFirstDayOfWeek.SelectedIndex 
                = (options.DayFirstDayOfWeek == Day.Sunday)? 0:1;
            chkNewUseTodaysDate.Checked     = options.NewNoteUseTodaysDate;
            // If the saved template id no longer exists in the view, SelectedIndex stays -1. The
            // fallback below then selects TemplateIdNoneSelected, so SaveOptions has a value to
            // cast.
            comboTemplateList.SelectedValue = options.NewNoteTemplateId;
            StatusLog.Trace("LoadOptions: Control values initialized.");
            if (comboTemplateList.SelectedIndex == -1)
            {
                comboTemplateList.SelectedValue = FormListMgr.TemplateIdNoneSelected;
                StatusLog.Trace("LoadOptions: comboTemplateList values initialized.");
            }
            // A RoundBy value not listed here leaves the combo's selection unchanged.
            switch (options.NewNoteTimeRoundBy)
            {
            case DayNotezOptions.RoundByEnum.None:
                comboNewRoundBy.SelectedIndex = 0;
                break;
            case DayNotezOptions.RoundByEnum.QuarterHour:
                comboNewRoundBy.SelectedIndex = 1;
                break;
            case DayNotezOptions.RoundByEnum.HalfHour:
                comboNewRoundBy.SelectedIndex = 2;
                break;
            case DayNotezOptions.RoundByEnum.Hour:
                comboNewRoundBy.SelectedIndex = 3;
                break;
            }
            StatusLog.Trace("LoadOptions: comboNewRoundBy values initialized.");

            // The minutes box only means something when the time is displayed, so it is hidden
            // when Display time is unchecked.
            chkShowMinutes.Visible = this.chkDisplayTime.Checked;
            
            m_Password                      = options.GetUserPassword();
            StatusLog.Trace("LoadOptions: user password initialized.");
            // Templates 1 to 4 belong to the Unselected, Selected, Find Highlight and Grouping Row
            // rows, because the constructor cloned them in row order. Colors are stored as ARGB
            // ints and rebuilt with FromArgb.
            advlistColors.Templates[1].CellTemplates[0].BackColor = Color.FromArgb(options.ListColorUnselected);
            advlistColors.Templates[2].CellTemplates[0].BackColor = Color.FromArgb(options.ListColorSelected);
            advlistColors.Templates[3].CellTemplates[0].BackColor = Color.FromArgb(options.ListColorFindHighlight);
            advlistColors.Templates[4].CellTemplates[0].BackColor = Color.FromArgb(options.ListColorGroupSeparator);
            StatusLog.Trace("LoadOptions: advlistColors initialized.");
            colorDialog1.CustomColors = options.GetColorPickerCustomColors();
            StatusLog.Trace("LoadOptions: colorDialog1 initialized.");
        }
        //------------------------------------------------------------------------------ 
        public bool SaveOptions(DayNotezOptions options)
        {
            StatusLog.Trace("SaveOptions called.");
            // Values flow back in the reverse of LoadOptions. Each checkbox and combo is mapped to
            // its option, and the password and list colors come from the working copies on this
            // form.
            options.DisplayTime           = this.chkDisplayTime.Checked;
            StatusLog.Trace("SaveOptions: Saved DisplayTime.");
            options.ShowMinutes           = chkShowMinutes.Checked;
            StatusLog.Trace("SaveOptions: Saved ShowMinutes.");
            options.ShowNewestFirst       = chkShowNewestFirst.Checked;
            options.PrivateMode 
                = (chkHidePrivate.Checked)? 
                   DayNotezOptions.PrivateModeEnum.HidePrivateEntries
                  :DayNotezOptions.PrivateModeEnum.ShowPrivateEntries;
            // Index 0 means Sunday and any other index, including -1, means Monday.
            options.DayFirstDayOfWeek     = (comboFirstDayOfWeek.SelectedIndex == 0)? Day.Sunday : Day.Monday;
            StatusLog.Trace("SaveOptions: Saved DayFirstDayOfWeek.");
            options.NewNoteUseTodaysDate  = chkNewUseTodaysDate.Checked;
            // The combo's ValueMember is UniqueId, so SelectedValue is the template's id. The cast
            // needs an entry to be selected, which LoadOptions sets up.
            options.NewNoteTemplateId     = (int)comboTemplateList.SelectedValue;
            StatusLog.Trace("SaveOptions: Saved NewNoteTemplateId.");
            // An index of -1 matches no case, which leaves NewNoteTimeRoundBy unchanged.
            switch (comboNewRoundBy.SelectedIndex)
            {
            case 0:
                options.NewNoteTimeRoundBy = DayNotezOptions.RoundByEnum.None;
                break;
            case 1:
                options.NewNoteTimeRoundBy = DayNotezOptions.RoundByEnum.QuarterHour;
                break;
            case 2:
                options.NewNoteTimeRoundBy = DayNotezOptions.RoundByEnum.HalfHour;
                break;
            case 3:
                options.NewNoteTimeRoundBy = DayNotezOptions.RoundByEnum.Hour;
                break;
            }
            StatusLog.Trace("SaveOptions: Saved NewNoteTimeRoundBy.");
            options.SetUserPassword(m_Password);
            StatusLog.Trace("SaveOptions: Saved UserPassword.");
            // ToArgb packs alpha into the int, so a transparent color survives the round trip
            // through FromArgb in LoadOptions.
            options.ListColorUnselected           = advlistColors.Templates[1].CellTemplates[0].BackColor.ToArgb();
            options.ListColorSelected             = advlistColors.Templates[2].CellTemplates[0].BackColor.ToArgb();
            options.ListColorFindHighlight         = advlistColors.Templates[3].CellTemplates[0].BackColor.ToArgb();
            options.ListColorGroupSeparator       = advlistColors.Templates[4].CellTemplates[0].BackColor.ToArgb();
            StatusLog.Trace("SaveOptions: Saved ListColor.");

            int     rowIndex;
            int     colorArgb;
            int     colorDataRow;

            // Row i of the list is assumed to be row i of m_dviewCategories, since the list is
            // bound to that view. The view is sorted by CategoryName, so writing CategoryColor
            // does not reorder it during the loop.
            for (rowIndex = 0; rowIndex< advlistCategoryColors.DataRows.Count; rowIndex ++) 
            {
                StatusLog.Trace("SaveOptions: rowIndex {0}.", rowIndex.ToString());
                colorArgb = advlistCategoryColors.DataRows[rowIndex].Template.CellTemplates[0].BackColor.ToArgb();

                StatusLog.Trace("SaveOptions: colorArgb {0}.", colorArgb.ToString());

                // Check to see if colors are different before saving the color; switching to 
                // 'transparent' causes an update when there is no change to the rows
                colorDataRow = Color.Transparent.ToArgb();
                // A DBNull color counts as Transparent. For example, a category with no stored
                // color whose swatch is still Transparent compares equal and is not written.
                if (m_dviewCategories[rowIndex]["CategoryColor"] is int)
                {
                    colorDataRow = (int)m_dviewCategories[rowIndex]["CategoryColor"];
                    StatusLog.Trace("SaveOptions: Read db color {0}.", colorDataRow);
                }
                if (colorArgb != colorDataRow) 
                {
                    StatusLog.Trace("SaveOptions: Saving color {0}.", colorArgb);
                    // The edit stamps LastModified together with the color. After it, the category
                    // is marked in the sync object table, but only for rows whose color actually
                    // changed.
                    m_dviewCategories[rowIndex].BeginEdit();
                    m_dviewCategories[rowIndex]["CategoryColor"] = colorArgb;
                    m_dviewCategories[rowIndex]["LastModified"]  = DateTime.Now;
                    m_dviewCategories[rowIndex].EndEdit();
                    StatusLog.Trace("SaveOptions: Saved color");
                    m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Category, 
                        (int)m_dviewCategories[rowIndex]["CategoryId"], false, false); 
                }
            }
            StatusLog.Trace("SaveOptions: Updating categories.");
            // Pending category edits are committed in one call, and its result is what the caller
            // receives.
            return m_Db.UpdateCategories();
        }
        #endregion

        #region class public properties
        public static FormToolsOptions Form
        {
            get 
            {
                // A closed form is disposed, so the next access builds a new instance and runs the
                // constructor's data binding again.
                if (s_Form == null || s_Form.IsDisposed) 
                    s_Form = new FormToolsOptions(); 
                return s_Form; 
            }
        }
        //------------------------------------------------------------------------------ 
        public string DbLocation
        {
            get 
            {
                // The location is exchanged as the combo's Text; DbLocations supplies the list of
                // choices.
                return comboDbLocation.Text;
            }
            set 
            {
                comboDbLocation.Text = value;
            }
        }
        //------------------------------------------------------------------------------ 
        public string[] DbLocations
        {
            set 
            {
                // Removes items one at a time from the front until the list is empty, then refills
                // it in the order given. Only a setter is provided, so callers cannot read the
                // list back.
                while (comboDbLocation.Items.Count > 0)
                    comboDbLocation.Items.RemoveAt(0);
                foreach (string str in value)
                    comboDbLocation.Items.Add(str);
            }
        }
        #endregion

        #region control event handlers
        private void FormToolsOptions_Load(object sender, EventArgs e)
        {
            StatusLog.Trace("FormToolsOptions_Load called.");
            // Load runs each time the form is shown, so the first tab and its title are reset here
            // rather than in the constructor.
            tabControl1.SelectedIndex = 0;
            m_DialogTitle = GetString("DlgTitleOptsGeneral");
            this.tboxCurrentPasword.Text = string.Empty;
            this.tboxNewPasword.Text     = String.Empty; 
            // When no password is set, the current-password field and its label are disabled.
            // Because the box stays empty, the comparison in cmdSavePassword_Click then succeeds
            // against the empty password. m_Password must already be set by LoadOptions here.
            label5.Enabled               = this.tboxCurrentPasword.Enabled 
                                         = (m_Password != string.Empty);
            StatusLog.Trace("FormToolsOptions_Load: password tab initialized.");
            // Templates are cleared before the list is bound again. Binding fires
            // advlistCategoryColors_ValidateData once per row, and each call adds one template, so
            // without the clear they would pile up on every showing.
            this.advlistCategoryColors.Templates.Clear();
            StatusLog.Trace("FormToolsOptions_Load: advlistCategoryColors templates cleared.");
            // Only categories whose id is at least CategoryIdUnfiled are listed, sorted by name.
            // SaveOptions depends on this exact order.
            m_dviewCategories
                = new DataView(m_Db.DtabCategories, "CategoryId>= " + FormListMgr.CategoryIdUnfiled, 
                               "CategoryName", DataViewRowState.CurrentRows);
            StatusLog.Trace("FormToolsOptions_Load: m_dviewCategories initialized.");
            this.advlistCategoryColors.TemplateIndex = 0;
            this.advlistCategoryColors.SelectedTemplateIndex = 0;
            // Binding the DataSource is what triggers ValidateData for each row, so each
            // category's template and swatch color are created here.
            this.advlistCategoryColors.DataSource = this.m_dviewCategories;
            StatusLog.Trace("FormToolsOptions_Load: advlistCategoryColors datasource bound.");
        }
        //------------------------------------------------------------------------------ 
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            StatusLog.Trace("tabControl1_SelectedIndexChanged called");
            // Case numbers follow the tab order General, New, Password, Colors; any other index
            // leaves the title as it is.
            switch (this.tabControl1.SelectedIndex)
            {
            case 0:
                m_DialogTitle = GetString("DlgTitleOptsGeneral");
                break;
            case 1:
                m_DialogTitle = GetString("DlgTitleOptsNewNote");
                break;
            case 2:
                m_DialogTitle = GetString("DlgTitleOptsPassword");
                break;
            case 3:
                m_DialogTitle = GetString("DlgTitleOptsCatColors");
                break;
            }
            
        }
        //------------------------------------------------------------------------------ 
        private void FormToolsOptions_Resize(object sender, EventArgs e)
        {
            try 
            {
            Int32   clientHeight = this.ClientSize.Height;
            Int32   clientWidth  = this.ClientSize.Width;

            // The tab control fills the client area. The pages are inset by 4 scaled units and
            // lose 26 scaled units of height, which leaves room for the tab strip.
            tabControl1.Size 
                = new Size(clientWidth, clientHeight);
            Rectangle clientRect  
                = new Rectangle(ScaleX(4), ScaleY(4),
                                clientWidth - ScaleX(8), clientHeight - ScaleY(26));

            General.Bounds = clientRect;            
            New.Bounds = clientRect;            
            Password.Bounds =  clientRect;            
            Colors.Bounds = clientRect;            

            int     colorGroupWidth;
            int     categoryGroupHeight;
            int     listGroupHeight;

            // In the wide layout the controls go in two columns. For example, if ScaleX(n) returns
            // n and the width is 320, the left column is 152 wide. The right column starts at x
            // 168, and colorGroupWidth is (312 - 24) / 2 = 144.
            if (clientWidth > ScaleX(300))
            {
                label1.Bounds = new Rectangle(ScaleX(8), ScaleY(93), 
                                              clientWidth/2 - ScaleX(8), ScaleY(13));
                comboDbLocation.Bounds = new Rectangle(ScaleX(8), ScaleY(107), 
                                                       clientWidth/2 - ScaleX(8), ScaleY(22));
                label6.Bounds = new Rectangle(clientWidth/2 + ScaleX(8), ScaleY(93), 
                                              clientWidth/2 - ScaleX(8), ScaleY(13));
                comboFirstDayOfWeek.Bounds 
                              = new Rectangle(clientWidth/2 + ScaleX(8), ScaleY(107), 
                                              clientWidth/2 - ScaleX(8), ScaleY(22));
                tboxInputMode.Bounds  = new Rectangle(ScaleX(8), ScaleY(146), 
                                                       clientWidth/2 - ScaleX(16), ScaleY(22));
                this.label9.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
                this.label9.Bounds = new Rectangle(clientWidth/2 + ScaleX(8), ScaleY(132), 
                                                       clientWidth/2 - ScaleX(12), ScaleY(13));
                tboxCursorOffset.Bounds  = new Rectangle(clientWidth/2 + ScaleX(8), ScaleY(146), 
                                                       clientWidth/2 - ScaleX(16), ScaleY(22));

                // Colors.Bounds already holds clientRect here, so its size follows the new client
                // size.
                colorGroupWidth = (Colors.Bounds.Width - ScaleX(24))/2;
                categoryGroupHeight = Colors.Bounds.Height - ScaleY(51);
                label8.Bounds = new Rectangle(ScaleX(8), ScaleY(33), colorGroupWidth, ScaleY(14));
                advlistColors.Bounds = new Rectangle(ScaleX(8), ScaleY(47), colorGroupWidth, ScaleY(68));
                label7.Bounds = new Rectangle(colorGroupWidth + ScaleX(16), ScaleY(33), colorGroupWidth, ScaleY(14));
                advlistCategoryColors.Bounds = new Rectangle(colorGroupWidth + ScaleX(14), ScaleY(47), 
                                                             colorGroupWidth, categoryGroupHeight);
            }
            else
            {
                // The narrow layout restores the designer positions, scaled, including the larger
                // label9 font that the wide layout replaced.
                label1.Bounds = ScaleRect(new Rectangle(8, 130, 112, 13));
                comboDbLocation.Bounds = ScaleRect(new Rectangle(8, 144, 218, 22));
                label6.Bounds = ScaleRect(new Rectangle(8, 93, 112, 13));
                comboFirstDayOfWeek.Bounds = ScaleRect(new Rectangle(8, 107, 218, 22));
                tboxInputMode.Bounds  = ScaleRect(new Rectangle(8, 146, 218, 22));
                this.label9.Font = new Font("Tahoma", 9F, FontStyle.Regular);
                this.label9.Bounds = ScaleRect(new Rectangle(8, 178, 177, 16));
                tboxCursorOffset.Bounds  = ScaleRect(new Rectangle(190, 175, 36, 22));
                
                // The fixed-colors list is capped at 68 scaled units, and the category list takes
                // the rest. If ScaleY(n) returns n and the page is 246 high, the list height is
                // min(209 / 2 - 14, 68) = 68. The category list then gets 246 - 72 - 68 = 106, and
                // label7 sits at 47 + 68 + 7 = 122.
                listGroupHeight 
                    = Math.Min((Colors.Bounds.Height - ScaleY(37))/2 - ScaleY(14), ScaleY(68));
                categoryGroupHeight = Colors.Bounds.Height - ScaleY(72) - listGroupHeight;
                label8.Bounds = ScaleRect(new Rectangle(8, 33, 216, 14));
                advlistColors.Bounds = new Rectangle(ScaleX(8), ScaleY(47), ScaleX(224), listGroupHeight);
                label7.Bounds = new Rectangle(ScaleX(8), advlistColors.Bounds.Y + advlistColors.Bounds.Height + ScaleY(7),
                                              ScaleX(216), ScaleY(14));
                advlistCategoryColors.Bounds 
                              = new Rectangle(ScaleX(8), label7.Bounds.Y + ScaleY(14), 
                                              ScaleX(224), categoryGroupHeight);
            }
        
            // The template detail fields are hidden when the client area is no taller than
            // ScaleY(189), since they would not fit.
            bool    visibleFlag = (clientHeight > ScaleY(189));
            this.label9.Visible = visibleFlag;
            this.label10.Visible = visibleFlag;
            this.tboxInputMode.Visible = visibleFlag;
            this.tboxCursorOffset.Visible = visibleFlag;
            } catch (Exception exc) 
            {
                StatusLog.Trace("FormToolsOptions_Resize: Caught Exception exception.");
                FormDayNotezMain.ShowErrors(exc);
            } catch 
            {
                StatusLog.Trace("FormToolsOptions_Resize: Caught an exception.");
            }
        }
        //------------------------------------------------------------------------------ 
        private void chkDisplayTime_Click(object sender, EventArgs e)
        {
            chkShowMinutes.Visible = this.chkDisplayTime.Checked;
        }
        //------------------------------------------------------------------------------ 
        private void cmdSavePassword_Click(object sender, EventArgs e)
        {
            StatusLog.Trace("cmdSavePassword_Click called");
            // The new password takes effect only in m_Password. Nothing is stored until
            // SaveOptions calls SetUserPassword. A blank new password clears it and disables the
            // current-password field.
            if (this.tboxCurrentPasword.Text == this.m_Password)
            {
                m_Password = this.tboxNewPasword.Text;
                label5.Enabled = this.tboxCurrentPasword.Enabled = (m_Password != String.Empty);
                MessageBox.Show(GetString("PswdChanged"), GetString("ProgramName"));
                this.tboxCurrentPasword.Text = string.Empty;
                this.tboxNewPasword.Text = string.Empty;
            } 
            else
            {
                MessageBox.Show(GetString("ErrCurPswdMismatch"), GetString("ProgramName"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }
        //------------------------------------------------------------------------------ 
        private void advlistCategoryColors_ValidateData(object sender, ValidateDataArgs e)
        {
            StatusLog.Trace("advlistCategoryColors_ValidateData called");
            // Each category row gets its own clone of the fixed-colors prototype template, so both
            // lists draw the same swatch and label cells. The clone's first cell then receives the
            // stored color, or Transparent when the column is DBNull.
            RowTemplate rowTemplate 
                = advlistColors.Templates[0].Clone();
            e.DataRow.TemplateIndex = e.DataRow.SelectedTemplateIndex
                                    = advlistCategoryColors.Templates.Add(rowTemplate);
            // Colors are saved both in DataSet/DataView and in advlistCategoryColors.
            // Did not save to category object to avoid multiple database updates.
            if (e.DataRow["CategoryColor"] is int)
                rowTemplate.CellTemplates[0].BackColor
                    = Color.FromArgb((int)e.DataRow["CategoryColor"]);
            else
                rowTemplate.CellTemplates[0].BackColor = Color.Transparent;
        }
        //------------------------------------------------------------------------------ 
        private void advlist_CellClick(object sender, CellEventArgs e)
        {
            StatusLog.Trace("advlist_CellClick called");
            AdvancedList advlist = sender as AdvancedList;
            if (advlist != null) 
            {
                // A tap both highlights the row and opens the color picker right away.
                advlist_ActivateRow(advlist, e.RowIndex);
                advlist_PickColor(advlist.SelectedRow);
            }
        }   
        //------------------------------------------------------------------------------ 
        private void advlist_ActivateRow(AdvancedList advlist, int rowIndex)
        {
            StatusLog.Trace("advlist_ActivateRow called");
            // Only one row is highlighted across both lists: activating a row in one list resets
            // the active row of the other to black on white.
            if (advlist != this.advlistColors) 
            {
                if (this.advlistColors.ActiveRowIndex != -1) 
                {
                    advlistColors.SelectedRow.Template.ForeColor = Color.Black; 
                    advlistColors.SelectedRow.Template.BackColor = Color.White; 
                }
            } 
            else 
            {
                if (advlist != this.advlistCategoryColors && advlistCategoryColors.ActiveRowIndex != -1) 
                {
                    advlistCategoryColors.SelectedRow.Template.ForeColor = Color.Black; 
                    advlistCategoryColors.SelectedRow.Template.BackColor = Color.White; 
                }
            }

            advlist.Focus();
            // A previously active row in the same list is reset unless it is the row being
            // activated again. A rowIndex of -1 only clears the highlight without choosing a new
            // row.
            if (advlist.ActiveRowIndex != -1 && advlist.ActiveRowIndex != rowIndex) 
            {
                advlist.SelectedRow.Template.ForeColor = Color.Black; 
                advlist.SelectedRow.Template.BackColor = Color.White; 
            }
            if (rowIndex != -1) 
            {
                advlist.ActiveRowIndex = rowIndex; 
                // The highlight is set on the row's own template ForeColor and BackColor. The
                // swatch color is in CellTemplates[0].BackColor, so the highlight does not change
                // it.
                advlist.SelectedRow.Template.ForeColor = Color.White; 
                advlist.SelectedRow.Template.BackColor = Color.Navy; 
            }
        }   
        //------------------------------------------------------------------------------ 
        private void advlist_PickColor(Row row)
        {
            StatusLog.Trace("advlist_PickColor called");
            if (row != null) 
            {
                // The dialog opens showing the row's current swatch color. A cancel leaves the
                // swatch unchanged, but focus is restored either way.
                colorDialog1.Color = row.Template.CellTemplates[0].BackColor;
                if (colorDialog1.ShowDialog() == DialogResult.OK) 
                {
                    row.Template.CellTemplates[0].BackColor = colorDialog1.Color;
                }
                row.Parent.Parent.Focus();
            }
        }
        //------------------------------------------------------------------------------ 
        private void advlist_KeyDown(object sender, KeyEventArgs e)
        {
            AdvancedList advlist = sender as AdvancedList;
            if (advlist != null) 
            {
                switch (e.KeyCode)
                {
                // Right is listed only so it matches a case and triggers no action.
                case Keys.Right:
                    break;
                case Keys.Down:
                    // Moves are bounded by the row count. For example, with 4 rows and row 3
                    // active, Down does nothing, and with row 0 active, Up does nothing.
                    if (advlist.ActiveRowIndex < advlist.DataRows.Count -1 ) 
                        advlist_ActivateRow(advlist, advlist.ActiveRowIndex + 1);
                    break;
                case Keys.Up:
                    if (advlist.ActiveRowIndex > 0) 
                        advlist_ActivateRow(advlist, advlist.ActiveRowIndex - 1);
                    break;
                case Keys.Enter:
                    advlist_PickColor(advlist.SelectedRow);
                    break;
                }
            }
        }
        //------------------------------------------------------------------------------ 
        private void advlist_GotFocus(object sender, EventArgs e)
        {
            AdvancedList advlist = sender as AdvancedList;
            if (advlist != null && advlist.ActiveRowIndex != -1) 
            {
                // Restores the navy highlight on the active row when the list regains focus.
                advlist_ActivateRow(advlist, advlist.ActiveRowIndex);
            }
        }
        //------------------------------------------------------------------------------ 
        private void advlist_LostFocus(object sender, EventArgs e)
        {
            AdvancedList advlist = sender as AdvancedList;
            if (advlist.ActiveRowIndex != -1) 
            {
                // Without focus the active row stays marked, in InactiveBorder instead of navy.
                advlist.SelectedRow.Template.ForeColor = Color.Black; 
                advlist.SelectedRow.Template.BackColor = SystemColors.InactiveBorder; 
            }
        }
        //------------------------------------------------------------------------------ 
        private void SetDefaultColors()
        {
            StatusLog.Trace("SetDefaultColors called");
            // A newly constructed DayNotezOptions provides the default list colors.
            DayNotezOptions opts = new DayNotezOptions();
                
            advlistColors.Templates[1].CellTemplates[0].BackColor = Color.FromArgb(opts.ListColorUnselected);
            advlistColors.Templates[2].CellTemplates[0].BackColor = Color.FromArgb(opts.ListColorSelected);
            advlistColors.Templates[3].CellTemplates[0].BackColor = Color.FromArgb(opts.ListColorFindHighlight);
            advlistColors.Templates[4].CellTemplates[0].BackColor = Color.FromArgb(opts.ListColorGroupSeparator);
            
            // Colors are saved both in dataset/dataview and in advlistCategoryColors.
            // Did not save to category object to avoid multiple database updates.
            foreach(RowTemplate template in advlistCategoryColors.Templates) 
            {
                template.CellTemplates[0].BackColor = Color.Transparent;
            }
        }
        //------------------------------------------------------------------------------ 
        private void cmALColors_Popup(object sender, EventArgs e)
        {
            // One context menu serves both lists. The popup point decides which list, and which
            // row, the menu items act on. The point is converted to form coordinates and tested
            // against each list's Bounds.
            m_ContextMenuAdvList = null;
            Point mousePos = this.PointToClient(DordenexAdvancedList.CMMousePosition);
            if (this.advlistColors.Bounds.Contains(mousePos.X, mousePos.Y)) 
            {
                m_ContextMenuMousePos = this.advlistColors.PointToClient(DordenexAdvancedList.CMMousePosition);
                m_ContextMenuAdvList  = this.advlistColors; 
            } 
            else if (this.advlistCategoryColors.Bounds.Contains(mousePos.X, mousePos.Y)) 
            {
                m_ContextMenuMousePos = this.advlistCategoryColors.PointToClient(DordenexAdvancedList.CMMousePosition);
                m_ContextMenuAdvList  = this.advlistCategoryColors; 
            }    
            if (m_ContextMenuAdvList != null) 
            {
                bool         enableItem = false;
                CellEventArgs cellArgs 
                    = m_ContextMenuAdvList.GetCellAtPoint(m_ContextMenuMousePos);
                if (cellArgs.RowIndex != -1) 
                {
                    advlist_ActivateRow(m_ContextMenuAdvList, cellArgs.RowIndex); 
                    // Make Transparent is enabled only for a category row whose swatch is not
                    // already transparent; rows of the fixed-colors list never enable it. When the
                    // popup misses both lists, the item keeps its previous state.
                    if (m_ContextMenuAdvList == this.advlistCategoryColors && 
                        m_ContextMenuAdvList.DataRows[cellArgs.RowIndex].Template.CellTemplates[0].BackColor
                        != Color.Transparent) 
                        enableItem = true;
                }
            
                mitemMakeTransparent.Enabled = enableItem;
            }    
        }
        //------------------------------------------------------------------------------ 
        private void mitemPickColor_Click(object sender, EventArgs e)
        {
            StatusLog.Trace("mitemPickColor_Click called");
            if (m_ContextMenuAdvList != null) 
            {
                // The cell is found again from the point stored at popup time, so the action
                // applies to the row under the menu rather than to the focused row.
                CellEventArgs cellArgs 
                    = m_ContextMenuAdvList.GetCellAtPoint(m_ContextMenuMousePos);
                if (cellArgs.RowIndex != -1) 
                    advlist_PickColor(m_ContextMenuAdvList.DataRows[cellArgs.RowIndex]);
            }    
        }
        //------------------------------------------------------------------------------ 
        private void mitemMakeTransparent_Click(object sender, EventArgs e)
        {
            StatusLog.Trace("mitemPickColor_Click called");
            if (m_ContextMenuAdvList != null) 
            {
                CellEventArgs cellArgs 
                    = m_ContextMenuAdvList.GetCellAtPoint(m_ContextMenuMousePos);
                if (cellArgs.RowIndex != -1) 
                {
                    // Only the swatch in the list changes here; SaveOptions writes it to the
                    // category row.
                    m_ContextMenuAdvList.DataRows[cellArgs.RowIndex].Template.CellTemplates[0].BackColor
                        = Color.Transparent;
                }
            }    
        }
        //------------------------------------------------------------------------------ 
        private void mitemSetAllDefaultColors_Click(object sender, EventArgs e)
        {
            StatusLog.Trace("mitemSetAllDefaultColors_Click called");
            // Cancel is the default button, so confirming needs an explicit OK before all colors
            // are replaced.
            if (MessageBox.Show(DnzGetString("ResetDefaultColors"), DnzGetString("ProgramName"),
                                MessageBoxButtons.OKCancel, 
                                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.OK)
                SetDefaultColors();
        }
        //------------------------------------------------------------------------------ 
        private void tboxInputMode_Format(object sender, ConvertEventArgs e)
        {
            // Known RichInkView values are replaced by their names. The value 1 and any unlisted
            // number stay as the raw number, and a missing or DBNull value shows "N/A".
            if (e.Value != null && !(e.Value is DBNull))
                switch ((int)e.Value)
                {
                case (int)RichInk.RichInkView.Typing:
                    e.Value = "Typing"; 
                    break;
                case 1:
                    break;
                case (int)RichInk.RichInkView.Writing:
                    e.Value = "Writing"; 
                    break;
                case (int)RichInk.RichInkView.Drawing:
                    e.Value = "Drawing"; 
                    break;
                }
            else
            {
                e.Value = "N/A"; 
            }
        }
        //------------------------------------------------------------------------------ 
        private void tboxCursorOffset_Format(object sender, ConvertEventArgs e)
        {
            // The cursor offset is shown as text, or "N/A" when the template has no value.
            if (e.Value != null && !(e.Value is DBNull))
                e.Value = e.Value.ToString(); 
            else
            {
                e.Value = "N/A"; 
            }
        }
        /// <summary>
        /// The explicit interface call goes to the base Dispose, which reaches the Dispose(bool)
        /// override above with disposing set to true.
        /// </summary>
        void System.IDisposable.Dispose() { base.Dispose(); }
        #endregion

    }
}
