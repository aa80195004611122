namespace DayNotezPPC
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Data;

    /// <summary>
    /// Summary description for FormEditFilter.
    /// </summary>
    public partial class FormEditFilter : FormEditHelper
    {
        private Label label1;
		private TextBox tboxMatchText;
		private CheckBox chkCaseSensitive;
		private CheckBox chkMatchWholeWord;
		private Label label2;
		private ImageButton pboxKeyword;
		private TextBox tboxKeyword;
		private Label label3;
		private ImageButton pboxContact;
		private TextBox tboxContact;
        private MainMenu mainMenu1;
        private Label label4;
        private Label label5;
        private ComboBox comboFollowup;
        private ComboBox comboPrivate;
        private Button cmdClearFilter;
        private Button cmdCancel;

        //
        // Managed by this form for binding to controls.
        //
        private DataRowView m_drvRow;
        private CurrencyManager m_CurrencyManager;
        System.Collections.ArrayList m_Keywords;
        System.Collections.ArrayList m_Contacts;

        private static FormEditFilter s_Form;

        /// <summary>
        /// Constructor - Manages singleton filter edit form.
        /// </summary>
        public FormEditFilter()
        {
            m_Keywords = new System.Collections.ArrayList();
            m_Contacts = new System.Collections.ArrayList();

            //
            // Required for Windows Form Designer support
            //            
            InitializeComponent();

            // Scaling runs after InitializeComponent so that the designer positions exist to
            // scale.
            DayNotezForm.ScaleComponentsForHiRes(base.Controls);

            // Play a trick loading a bitmap from the assembly, we could just get them from a file but this is more fun
            Assembly myAssembly     = Assembly.GetExecutingAssembly();
            string directoryname    = "Graphics." + (DayNotezForm.IsHighResDisplay() ? "VGA." : "Standard.");
            string namespaceandname = myAssembly.GetName().Name + "." + directoryname;
            // Both buttons share one Bitmap taken from the VGA or Standard resource folder, chosen
            // by the display resolution.
            pboxKeyword.Image       = pboxContact.Image = new Bitmap(myAssembly.GetManifestResourceStream(namespaceandname + "Diamond.bmp"));

            InitializeTextBox(tboxKeyword);
            InitializeTextBox(tboxContact);            

            tboxMatchText.GotFocus  += new EventHandler(tbox_GotFocus);
            tboxMatchText.LostFocus += new EventHandler(tbox_LostFocus);

            this.Text               = GetString("ProgramName");

            // MaxLength is replaced by the database column size, overriding the designer's value
            // of 64.
            tboxKeyword.MaxLength   = DayNotezDb.tabNameNotes.Sizes[(int)DayNotezDb.tabNameNotes.FieldOrdinal.Keyword];
            tboxContact.MaxLength   = DayNotezDb.tabNameNotes.Sizes[(int)DayNotezDb.tabNameNotes.FieldOrdinal.ContactName];
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            base.Dispose(disposing);         
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormEditFilter));
            this.label1 = new System.Windows.Forms.Label();
            this.tboxMatchText = new System.Windows.Forms.TextBox();
            this.chkCaseSensitive = new System.Windows.Forms.CheckBox();
            this.chkMatchWholeWord = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pboxKeyword = new DayNotezPPC.ImageButton();
            this.tboxKeyword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pboxContact = new DayNotezPPC.ImageButton();
            this.tboxContact = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label4 = new System.Windows.Forms.Label();
            this.comboFollowup = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.comboPrivate = new System.Windows.Forms.ComboBox();
            this.cmdClearFilter = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.label1.Parent = this;
            this.tboxMatchText.Parent = this;
            this.chkCaseSensitive.Parent = this;
            this.chkMatchWholeWord.Parent = this;
            this.label2.Parent = this;
            this.pboxKeyword.Parent = this;
            this.tboxKeyword.Parent = this;
            this.label3.Parent = this;
            this.pboxContact.Parent = this;
            this.tboxContact.Parent = this;
            this.label4.Parent = this;
            this.comboFollowup.Parent = this;
            this.label5.Parent = this;
            this.comboPrivate.Parent = this;
            this.cmdClearFilter.Parent = this;
            this.cmdCancel.Parent = this;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(8, 31);
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.Text = "Match Text:";
            // 
            // tboxMatchText
            // 
            this.tboxMatchText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.tboxMatchText.MaxLength = 80;
            this.tboxMatchText.Location = new System.Drawing.Point(8, 46);
            this.tboxMatchText.Size = new System.Drawing.Size(224, 20);
            this.tboxMatchText.Text = "";
            // 
            // chkCaseSensitive
            // 
            this.chkCaseSensitive.Location = new System.Drawing.Point(24, 216);
            this.chkCaseSensitive.Size = new System.Drawing.Size(104, 20);
            this.chkCaseSensitive.Text = "Case Sensitive";
            this.chkCaseSensitive.Visible = false;
            // 
            // chkMatchWholeWord
            // 
            this.chkMatchWholeWord.Location = new System.Drawing.Point(24, 240);
            this.chkMatchWholeWord.Size = new System.Drawing.Size(120, 16);
            this.chkMatchWholeWord.Text = "Match whole word";
            this.chkMatchWholeWord.Visible = false;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 71);
            this.label2.Size = new System.Drawing.Size(64, 16);
            this.label2.Text = "Keyword:";
            // 
            // pboxKeyword
            // 
            this.pboxKeyword.Location = new System.Drawing.Point(80, 71);
            this.pboxKeyword.Size = new System.Drawing.Size(16, 16);
            this.pboxKeyword.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbox_MouseUp);
            this.pboxKeyword.ToolTip = "Open filtered keyword list";
            // 
            // tboxKeyword
            // 
            this.tboxKeyword.MaxLength = 64;
            this.tboxKeyword.Location = new System.Drawing.Point(96, 69);
            this.tboxKeyword.Size = new System.Drawing.Size(136, 20);
            this.tboxKeyword.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 95);
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.Text = "Contact:";
            // 
            // pboxContact
            // 
            this.pboxContact.Location = new System.Drawing.Point(80, 95);
            this.pboxContact.Size = new System.Drawing.Size(16, 16);
            this.pboxContact.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbox_MouseUp);
            this.pboxContact.ToolTip = "Open filtered contact list";
            // 
            // tboxContact
            // 
            this.tboxContact.MaxLength = 64;
            this.tboxContact.Location = new System.Drawing.Point(96, 93);
            this.tboxContact.Size = new System.Drawing.Size(136, 20);
            this.tboxContact.Text = "";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
            this.label4.Location = new System.Drawing.Point(8, 116);
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.Text = "Followup:";
            // 
            // comboFollowup
            // 
            this.comboFollowup.Items.Add("<Any>");
            this.comboFollowup.Items.Add("On");
            this.comboFollowup.Items.Add("Off");
            this.comboFollowup.Location = new System.Drawing.Point(8, 132);
            // The device's combo box is a drop-down list: it holds only its items.
            this.comboFollowup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
            this.label5.Location = new System.Drawing.Point(129, 116);
            this.label5.Size = new System.Drawing.Size(39, 13);
            this.label5.Text = "Private:";
            // 
            // comboPrivate
            // 
            this.comboPrivate.Items.Add("<Any>");
            this.comboPrivate.Items.Add("On");
            this.comboPrivate.Items.Add("Off");
            this.comboPrivate.Location = new System.Drawing.Point(132, 132);
            this.comboPrivate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // cmdClearFilter
            // 
            this.cmdClearFilter.Location = new System.Drawing.Point(80, 160);
            this.cmdClearFilter.Text = "Clear";
            this.cmdClearFilter.Click += new System.EventHandler(this.cmdClearFilter_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(160, 160);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // FormEditFilter
            // 
            this.Menu = this.mainMenu1;
            this.Text = "FormEditFilter";
            this.Click += new System.EventHandler(this.lboxPickList_Hide);
            this.Load += new System.EventHandler(this.FormEditFilter_Load);
            this.Closed += new System.EventHandler(this.FormEditFilter_Closed);
        }
        #endregion

        /// <summary>
        /// Called when the Form's HANDLE is created.  This is a good place to give focus
        /// to a particular control on the form.
        /// </summary>
        private void FormEditFilter_Load(object sender, System.EventArgs e)
        {
            tboxMatchText.Focus();
        }

        /// <summary>
        /// Called when the Form is actually closed.
        /// </summary>
        private void FormEditFilter_Closed(object sender, System.EventArgs e)
        {
            // The Cancel button has already cancelled the edit and unbound the controls, so saving
            // is only for other ways of closing.
            if (DialogResult != DialogResult.Cancel)
            {
                SaveFilter();
            }
        }

        /// <summary>
        /// Called to load an existing filter from the DataView and bind it to the controls.
        /// </summary>
        public void LoadFilter(Int32 uniqueId, string filterName, DataView dviewFilters)
        {
            // Find searches the view's sort key, so this only locates the filter by name if the
            // view is sorted on Name; -1 means not found.
            Int32 iRecPos = dviewFilters.Find(filterName);

            // Special Handling -
            //
            // If this is the quick filter, we want to save whatever name the user specified
            // since this causes the full screen filter to be opened by the sort/filter button.

            if( iRecPos == -1
             && uniqueId == FormListMgr.FilterIdQuickFilter) 
            {
                // Access the current filter record -
                for( iRecPos = 0; iRecPos < dviewFilters.Count; ++iRecPos)
                {
                    // UniqueId is unboxed straight to Int32, so a null or non-Int32 value in that
                    // column throws here.
                    if( uniqueId == (Int32)dviewFilters[iRecPos]["UniqueId"]) 
                    {
                        // Take on the name specified by the user -
                        dviewFilters[iRecPos]["Name"] = filterName;
                        // The new name re-sorts the view, so the row is found again under it.
                        iRecPos = dviewFilters.Find(filterName);
                        break;
                    }
                }
                // The loop ran off the end without a UniqueId match, so restore -1 to send the
                // not-found path below.
                if( iRecPos == dviewFilters.Count)
                {
                    iRecPos = -1;
                }
            }

            if (iRecPos != -1)
            {
                // Position and Current act on the form's one CurrencyManager for this view, which
                // is the same one the bindings added later use.
                m_CurrencyManager = this.BindingContext[dviewFilters] as CurrencyManager;
                if (m_CurrencyManager != null)
                {                    
                    m_CurrencyManager.Position = iRecPos;
                    m_drvRow = m_CurrencyManager.Current as DataRowView;
                    // BeginEdit holds changes on this row until SaveFilter ends the edit or Cancel
                    // rolls them back.
                    m_drvRow.BeginEdit();
                }
            }
            else
            {
                // No row of an earlier load is edited or saved in its place.
                m_CurrencyManager = null;
                m_drvRow = null;
                StatusLog.Log("LoadFilter: Cannot find filter to load. ID=<{0}> Name=<{1}>", uniqueId, filterName);
            }            
            
            // Controls are bound even when no row was found; they then show whichever row the
            // manager is on, and SaveFilter writes none of them back.
            BindControls(dviewFilters);

            m_DialogTitle = GetString("DlgTitleEditFilter") + ": " + filterName;
        }

        /// <summary>
        /// Called to add a new filter row and bind it to the controls.
        /// </summary>
        public void NewFilter(string filterName, DataView dviewFilters)
        {
            m_CurrencyManager = this.BindingContext[dviewFilters] as CurrencyManager;
            if (m_CurrencyManager != null)
            {
                // AddNew appends a row and moves Current to it, so the Name set below lands on the
                // new filter.
                m_CurrencyManager.AddNew();
                m_drvRow = m_CurrencyManager.Current as DataRowView;
                if (m_drvRow != null)
                {
                    m_drvRow.BeginEdit();
                    m_drvRow["Name"] = filterName;
                }
                else
                {
                    StatusLog.Log("NewFilter: AddNew did not return a DataRowView object.");
                }
            }
            else
            {
                StatusLog.Log("NewFilter: Could not obtain CurrencyManager handle.");
            }            

            BindControls(dviewFilters);

            m_DialogTitle = GetString("DlgTitleEditFilter") + ": " + filterName;
        }
		
		/// <summary>
		/// Call this function before re-binding the controls to another table/recordset.
		/// </summary>
		public void UnbindControls()
		{
			// Mono: a binding cleared from its control still writes the control's value into its old row
			foreach (Control c in new Control[] { tboxMatchText, tboxKeyword, tboxContact, chkCaseSensitive, chkMatchWholeWord, comboFollowup, comboPrivate })
				foreach (Binding b in c.DataBindings)
					b.DataSourceUpdateMode = DataSourceUpdateMode.Never;
			tboxMatchText.DataBindings.Clear();
			tboxKeyword.DataBindings.Clear();
			tboxContact.DataBindings.Clear();			
			chkCaseSensitive.DataBindings.Clear();
			chkMatchWholeWord.DataBindings.Clear();
			comboFollowup.DataBindings.Clear();
			comboPrivate.DataBindings.Clear();
		}

        /// <summary>
        /// Simple function to bind controls to the right columns in the filters view.
        /// </summary>
        public void BindControls(DataView dviewFilters)
        {
            // BindControls adds a binding each time it is called, so it must follow
            // UnbindControls, or a first use, every time.
            tboxMatchText.DataBindings.Add("Text", dviewFilters, "SearchText");
            tboxKeyword.DataBindings.Add("Text", dviewFilters, "Keyword");
            tboxContact.DataBindings.Add("Text", dviewFilters, "ContactName");
            chkCaseSensitive.DataBindings.Add("Checked", dviewFilters, "CaseSensitive");
            chkMatchWholeWord.DataBindings.Add("Checked", dviewFilters, "MatchWord");
            // The Followup and Private columns hold the combo index: 0 is <Any>, 1 is On and 2 is
            // Off, in the order the items are added.
            comboFollowup.DataBindings.Add("SelectedIndex", dviewFilters, "Followup");
            comboPrivate.DataBindings.Add("SelectedIndex", dviewFilters, "Private");
        }

		/// <summary>
		/// Ends the edit on the current filter row and unbinds the controls.
        /// </summary>
        public Int32 SaveFilter()
        {
            // Read before EndEdit and unbinding; if LoadFilter found no row, there is no filter.
            Int32 iUniqueId = m_drvRow != null ? (Int32)m_drvRow["UniqueId"] : FormListMgr.FilterIdNoFilter;

            if (m_CurrencyManager != null)
            {
                // The controls' values are written into the row first (Mono's EndCurrentEdit does
                // not pull them); EndEdit then commits the row itself.
                foreach (Control c in Controls) foreach (Binding b in c.DataBindings) b.WriteValue();
                m_CurrencyManager.EndCurrentEdit();	 
            }           
            m_drvRow?.EndEdit();
			
            // Bindings are cleared so the next LoadFilter or NewFilter can bind again without
            // adding a second binding to the same property.
            UnbindControls();
			
            return iUniqueId;
        }

        public static FormEditFilter Form
        {
            get
            {
                // A single instance is created on first use and reused; it is not thread-guarded.
                if (s_Form == null)
                {
                    s_Form = new FormEditFilter();
                }
                return s_Form;
            }
        }
		
		protected override string GetMatchingEntry(object sender, string textEntry)
		{		
			if (sender == tboxKeyword)
			{
				GetDistinctFields(textEntry, "Notes", "Keyword", m_Keywords);
				if (m_Keywords.Count > 0)
				{
					// The first distinct match becomes the auto-completion; null means nothing to
					// complete.
					return m_Keywords[0] as string;
				}
			}
			else if (sender == tboxContact)
			{
				GetDistinctFields(textEntry, "Notes", "ContactName", m_Contacts);
				if (m_Contacts.Count > 0)
				{
					return m_Contacts[0] as string;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Binds the pick list box, which is created just once and then serves all of the text boxes on this
		/// form.
		/// </summary>
		/// <param name="control"></param>
		protected override void BindPickList(Control control)
		{
			if (control == pboxKeyword)
			{
				// When auto-completion has selected a suffix, only the typed prefix before the
				// selection is searched, for example "Acm" in "Acme" with "e" selected.
				int searchBounds = (tboxKeyword.SelectionLength > 0) ? tboxKeyword.SelectionStart : tboxKeyword.Text.Length;
				// With a zero selection length, searchBounds is the whole text length, so
				// Substring returns the full text.
				GetDistinctFields(tboxKeyword.Text.Substring(0, searchBounds), "Notes", "Keyword", m_Keywords);
				if (m_Keywords.Count > 0)
				{
					lboxPickList.DataSource = m_Keywords;
					lboxPickList_SetBounds(64);
					// Refresh makes the list box show the rebuilt contents of the same ArrayList
					// after GetDistinctFields has refilled it.
					CurrencyManager mgr = this.BindingContext[m_Keywords] as CurrencyManager;
					mgr.Refresh();
					lboxPickList.Visible = true;
					lboxPickList.BringToFront();
					lboxPickList.Focus();
					
					// The linked text box and picture box tell the shared pick list which field
					// receives the chosen entry.
					lboxPickList_LinkedTextBox = tboxKeyword;
					lboxPickList_LinkedPictureBox = pboxKeyword;
				}
				else
				{
					lboxPickList.Visible = false;
				}
			}
			else if (control == pboxContact)
			{
				int searchBounds = (tboxContact.SelectionLength > 0) ? tboxContact.SelectionStart : tboxContact.Text.Length;
				GetDistinctFields(tboxContact.Text.Substring(0, searchBounds), "Notes", "ContactName", m_Contacts);
				if (m_Contacts.Count > 0)
				{
					lboxPickList.DataSource = m_Contacts;
					lboxPickList_SetBounds(64);
					CurrencyManager mgr = this.BindingContext[m_Contacts] as CurrencyManager;
					mgr.Refresh();
					lboxPickList.Visible = true;
					lboxPickList.BringToFront();
					lboxPickList.Focus();
					
					lboxPickList_LinkedTextBox = tboxContact;
					lboxPickList_LinkedPictureBox = pboxContact;
				}
				else
				{
					lboxPickList.Visible = false;
				}
			}
		}

        private void cmdClearFilter_Click(object sender, System.EventArgs e)
        {
            this.tboxMatchText.Text = String.Empty;
            this.tboxKeyword.Text = String.Empty;
            this.tboxContact.Text = String.Empty;
            this.chkCaseSensitive.Checked = false;
            this.chkMatchWholeWord.Checked = false;
            this.comboFollowup.SelectedIndex = (int)FilterTypes.Any;
            this.comboPrivate.SelectedIndex = (int)FilterTypes.Any;

            // Each row column is set as well as its control, so the cleared values reach the row
            // even if the binding doesn't push them.
            if (this.m_drvRow == null) return;
            this.m_drvRow["SearchText"] = String.Empty;
            this.m_drvRow["Keyword"] = String.Empty;
            this.m_drvRow["ContactName"] = String.Empty;
            this.m_drvRow["CaseSensitive"] = false;
            this.m_drvRow["MatchWord"] = false;
            // Index 0 is <Any>, matching the SelectedIndex binding.
            this.m_drvRow["Followup"] = (Int32)FilterTypes.Any;
            this.m_drvRow["Private"] = (Int32)FilterTypes.Any;
        }
        
        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            this.m_drvRow?.CancelEdit();
            this.UnbindControls();
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
