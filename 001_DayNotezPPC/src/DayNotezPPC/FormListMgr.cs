/*
 * A form that edits one of three named lists (categories, filters or templates), chosen through
 * List before it loads, using a single shared instance. Load binds the list box to a name-sorted
 * DataView over the matching table of the database singleton, builds that list's menu and begins a
 * transaction. New and Rename switch the form into an edit mode that shows a name box and the soft
 * input panel, and Add or Rename commits the edit. Adds, renames and deletes change the in-memory
 * table at once, while sync-table entries and category merges are batched in sorted id lists.
 * SaveData applies those batches, writes the table back and commits, or rolls back on error; it
 * runs when the form closes and when the database raises Closing.
 */
namespace DayNotezPPC
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;
	using System.Data.SqlServerCe;
	using OpenNETCF.WindowsCE.Forms;

	public partial class FormListMgr : DayNotezForm
	{
		/// <summary>
		/// Special ids for the lists. Unfiled (0) is the default merge target when a category is
		/// deleted, and the category view only shows ids above it; the negative values are never
		/// real rows, because the filter and template views only show ids of 0 or more.
		/// </summary>
		public static int CategoryIdUnfiled = 0;
		public static int CategoryIdEditCategories = -2;
		public static int CategoryIdAllCategories = -3;
		/// <summary>
		/// mitemNew_Click copies these name length limits into tboxName.MaxLength for the list
		/// being edited.
		/// </summary>
		public static int CategoryNameMaxLen = 40;
		public static int TemplateIdUndefined = -1;
		public static int TemplateIdNoneSelected = -2;
		public static int TemplateNameMaxLen = 64;
		public static int FilterIdNoFilter = -1;
		public static int FilterIdQuickFilter = -2;
		public static  int FilterNameMaxLen = 20;
		
		/// <summary>
		/// One batched delete. It holds the id of the removed row and, for categories, where that
		/// row's notes and templates are to be moved when SaveData runs.
		/// </summary>
		private class ItemDeleteInfo : IComparer
		{
			public int m_DeleteId;
			/// <summary>
			/// A non-negative value is a merge target whose notes and templates must both be moved.
			/// A complemented (negative) value means the category had no notes at delete time, so
			/// SaveData only moves templates. Complementing keeps the target recoverable: ~0 is -1
			/// and ~-1 is 0.
			/// </summary>
			public int m_MergeToId;
			
			/// <summary>
			/// Compares by delete id only, so the same object can act as comparer for BinarySearch
			/// over m_DeletedIdList and keep that list sorted and free of duplicate ids.
			/// </summary>
			public virtual int Compare(object a, object b)
			{
				int aa = ((ItemDeleteInfo)a).m_DeleteId;
				int bb = ((ItemDeleteInfo)b).m_DeleteId;
				
				return aa.CompareTo(bb);
			}
		}
		
		public enum ListType
		{
			Categories,
			Filters,
			Templates
		}
		
		/// <summary>
		/// Normal shows the list and main menu. Adding and Renaming show the name panel with the
		/// Add or Rename button and swap in the Cancel-only menu.
		/// </summary>
		private enum FormMode
		{
			Normal,
			Adding,
			Renaming
		}
		
		// singleton instance of our form
		private static FormListMgr s_Form;

		/////////////////////////////////////////////////////////////////////////////
		
		DayNotezDb m_Db;
		
		private FormMode m_Mode = FormMode.Normal;
		private ListType m_ListType = ListType.Categories;
		private System.Windows.Forms.TextBox tboxName;
		private System.Windows.Forms.Panel panelEditControl;
		DataView m_dviewCategories;
		DataView m_dviewTemplates;
		DataView m_dviewFilters;
		
		/// <summary>
		/// Id of the filter picked with Use. Load resets it to FilterIdNoFilter for the filter
		/// list, and callers read it through UseFilter after the dialog returns.
		/// </summary>
		int m_UseFilter;
		/// <summary>
		/// Set by SaveData when at least one category deletion was applied, so callers reading
		/// ReloadAdvList know category references in notes and templates may have changed.
		/// </summary>
		bool m_ReloadAdvList;
		
		private OpenNETCF.WindowsCE.Forms.InputPanelEx2 inputPanel1;
		private System.Windows.Forms.Button cmdRename;
		private System.Windows.Forms.Button cmdAdd;
		private System.Windows.Forms.Label labelName;
		
		private System.Windows.Forms.ListBox lboxNameList;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MainMenu menuAddRename;
		protected System.Windows.Forms.MenuItem mitemUse;
		protected System.Windows.Forms.MenuItem mitemNew;
		protected System.Windows.Forms.MenuItem mitemEdit;
		protected System.Windows.Forms.MenuItem mitemRename;
		protected System.Windows.Forms.MenuItem mitemDelete;
		private System.Windows.Forms.MenuItem mitemCancel;
		
		/// <summary>
		/// Sorted id batches kept until SaveData. Added and modified hold category ids as ints.
		/// Deleted holds ItemDeleteInfo objects, for categories or for templates, depending on the
		/// list type.
		/// </summary>
		ArrayList	m_DeletedIdList;
		ArrayList	m_AddedIdList;
		ArrayList	m_ModifiedIdList;
		
		/// <summary>
		/// Tell FormListMgr_PositionControls to reserve room for the input panel or edit panel
		/// before they are actually enabled or visible, so a layout pass during the switch already
		/// leaves space for them.
		/// </summary>
		private bool m_PendingSipEnable;
		private bool m_PendingEditEnable;
		
		/// <summary>
		/// Only builds controls and empty batches. Event hooks, the data view and the transaction
		/// are set up in FormListMgr_Load, because the list type is only known then.
		/// </summary>
		public FormListMgr()
		{
			// Our database singleton
			m_Db = DayNotezDb.Db;
			
			InitializeComponent();
			
			ScaleComponentsForHiRes(Controls);
			
			m_AddedIdList = new ArrayList();
			m_ModifiedIdList = new ArrayList();
			m_DeletedIdList = new ArrayList();

			m_PendingSipEnable = false;
			m_PendingEditEnable = false;
			
			Text = GetString("ProgramName");
			panelEditControl.Visible = false;

			Menu = mainMenu1;		// Show the menu
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tboxName = new System.Windows.Forms.TextBox();
			this.panelEditControl = new System.Windows.Forms.Panel();
			this.lboxNameList = new System.Windows.Forms.ListBox();
			this.inputPanel1 = OpenNETCF.WindowsCE.Forms.InputPanelEx2.GetPanel;
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mitemUse = new System.Windows.Forms.MenuItem();
			this.mitemNew = new System.Windows.Forms.MenuItem();
			this.mitemEdit = new System.Windows.Forms.MenuItem();
			this.mitemRename = new System.Windows.Forms.MenuItem();
			this.mitemDelete = new System.Windows.Forms.MenuItem();
			this.labelName = new System.Windows.Forms.Label();
			this.cmdAdd = new System.Windows.Forms.Button();
			this.cmdRename = new System.Windows.Forms.Button();
			this.menuAddRename = new System.Windows.Forms.MainMenu();
			this.mitemCancel = new System.Windows.Forms.MenuItem();
			// 
			// tboxName
			// 
			this.tboxName.Location = new System.Drawing.Point(0, 20);
			this.tboxName.MaxLength = 20;
			this.tboxName.Size = new System.Drawing.Size(160, 22);
			this.tboxName.Text = "";
			this.tboxName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tboxName_KeyPress);
			// 
			// panelEditControl
			// 
			this.panelEditControl.Controls.Add(this.tboxName);
			this.panelEditControl.Controls.Add(this.labelName);
			this.panelEditControl.Controls.Add(this.cmdAdd);
			this.panelEditControl.Controls.Add(this.cmdRename);
			this.panelEditControl.Location = new System.Drawing.Point(4, 214);
			this.panelEditControl.Size = new System.Drawing.Size(232, 46);
			// 
			// lboxNameList
			// 
			this.lboxNameList.Location = new System.Drawing.Point(4, 32);
			this.lboxNameList.Size = new System.Drawing.Size(232, 184);
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
			this.inputPanel1.InputMethodChanged += new System.EventHandler(this.inputPanel1_InputMethodChanged);
			// 
			// mitemUse
			// 
			this.mitemUse.Text = "&Use";
			this.mitemUse.Click += new System.EventHandler(this.mitemUse_Click);
			// 
			// mitemNew
			// 
			this.mitemNew.Text = "&New";
			this.mitemNew.Click += new System.EventHandler(this.mitemNew_Click);
			// 
			// mitemEdit
			// 
			this.mitemEdit.Text = "&Edit";
			this.mitemEdit.Click += new System.EventHandler(this.mitemEdit_Click);
			// 
			// mitemRename
			// 
			this.mitemRename.Text = "&Rename";
			this.mitemRename.Click += new System.EventHandler(this.mitemRename_Click);
			// 
			// mitemDelete
			// 
			this.mitemDelete.Text = "&Delete";
			this.mitemDelete.Click += new System.EventHandler(this.mitemDelete_Click);
			// 
			// labelName
			// 
			this.labelName.Size = new System.Drawing.Size(232, 20);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Location = new System.Drawing.Point(196, 21);
			this.cmdAdd.Size = new System.Drawing.Size(36, 20);
			this.cmdAdd.Text = "Add";
			this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
			// 
			// cmdRename
			// 
			this.cmdRename.Location = new System.Drawing.Point(168, 21);
			this.cmdRename.Size = new System.Drawing.Size(64, 20);
			this.cmdRename.Text = "Rename";
			this.cmdRename.Click += new System.EventHandler(this.cmdRename_Click);
			// 
			// menuAddRename
			// 
			this.menuAddRename.MenuItems.Add(this.mitemCancel);
			// 
			// mitemCancel
			// 
			this.mitemCancel.Text = "&Cancel";
			this.mitemCancel.Click += new System.EventHandler(this.mitemCancel_Click);
			// 
			// FormListMgr
			// 
			this.Controls.Add(this.panelEditControl);
			this.Controls.Add(this.lboxNameList);
			this.Resize += new System.EventHandler(this.FormListMgr_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormListMgr_Closing);
			this.Load += new System.EventHandler(this.FormListMgr_Load);
			this.Closed += new System.EventHandler(this.FormListMgr_Closed);
		}
		#endregion
		
		/// <summary>
		/// Adds a trimmed, non-empty name that is not already in the view as a new category row and
		/// queues its id for a sync-table add. A duplicate name shows a warning and returns while
		/// still in Adding mode, so the user can correct the text.
		/// </summary>
		private void AddCategory()
		{
			string newName = tboxName.Text.Trim();
			
			if (newName != String.Empty)
			{
				if (m_dviewCategories.Find(newName) < 0)
				{
					try
					{
						DataRow			rowNew;
						DateTime		dtmTemp = DateTime.Now;

						rowNew = m_Db.DtabCategories.NewRow();
						rowNew["CategoryName"] = newName;
						rowNew["LastModified"] = dtmTemp;
						rowNew["Created"] = dtmTemp;

						m_Db.DtabCategories.Rows.Add(rowNew);
						
						// The id is read back from the row after it joins the table, since the new
						// row is not given one here.
						int nCategoryId = (int) rowNew["CategoryId"];
						
						// BinarySearch returns the complement of the insertion point when the id
						// is missing. For example, in [3, 8] the id 5 gives ~1, so Insert(1)
						// yields [3, 5, 8] and the list stays sorted without duplicates.
						int index = m_AddedIdList.BinarySearch(0, m_AddedIdList.Count, nCategoryId, null);
						if (index < 0)
						{
							m_AddedIdList.Insert(~index, nCategoryId);
						}
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
					}
				}
				else
				{
					MessageBox.Show(GetString("CategoryExist"),
					                GetString("ProgramName"),
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Warning,
					                MessageBoxDefaultButton.Button1);

					// try again, don't escape from edit mode
					tboxName.Focus();
					return;
				}
			}
			
			// Reached after a successful add, after a caught error, or with an empty name; all
			// three leave edit mode without adding anything in the empty case.
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Only checks that the name is new in the filter view. The filter editor dialog, given the
		/// name and the view, then creates and edits the filter itself.
		/// </summary>
		private void AddFilter()
		{
			string newName = tboxName.Text.Trim();
			
			if (newName != String.Empty)
			{
				if (m_dviewFilters.Find(newName) < 0)
				{
					try
					{
						FormEditFilter	formFilter = FormEditFilter.Form;
						
						formFilter.NewFilter(newName, m_dviewFilters);
						formFilter.ShowDialog(this);
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
					}
				}
				else
				{
					MessageBox.Show(GetString("FilterExist"),
					                GetString("ProgramName"),
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Warning,
					                MessageBoxDefaultButton.Button1);

					// try again, don't escape from edit mode
					tboxName.Focus();
					return;
				}
			}
			
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Opens the note editor on a new template. On OK the template row is added to the table or
		/// updated by the id the editor reports, and in both cases it is marked unchanged.
		/// </summary>
		private void AddTemplate()
		{
			string newName = tboxName.Text.Trim();
			
			if (newName != String.Empty)
			{
				if (m_dviewTemplates.Find(newName) < 0)
				{
					try
					{
						FormEditNote	formEditTemplate = FormEditNote.Form;
						
						formEditTemplate.NewTemplate(newName);
						DialogResult	userButton = formEditTemplate.ShowDialog(this);
						
						// Cancelling the editor adds no row here, but the form still leaves edit
						// mode below.
						if (userButton == DialogResult.OK)
						{
							int			newId = formEditTemplate.Id;
							DateTime	dtmTemp = DateTime.Now;
							
							DataRow rowTemp = m_Db.DtabTemplates.Rows.Find(newId);
							if (rowTemp == null)
							{
								rowTemp = m_Db.DtabTemplates.NewRow();
								rowTemp["UniqueId"] = newId;
								rowTemp["Name"] = newName;
								rowTemp["LastModified"] = dtmTemp;
								rowTemp["Created"] = dtmTemp;
								
								m_Db.DtabTemplates.Rows.Add(rowTemp);
								
								// The editor template form creates new templates for itself, 
								// make sure the associated data knows the template exists without saving
								rowTemp.AcceptChanges();
							}
							else
							{
								rowTemp["Name"] = newName;
								rowTemp["LastModified"] = dtmTemp;
								rowTemp["Created"] = dtmTemp;

								// AcceptChanges sets the row state to Unchanged, as in the branch
								// above, so the new name and dates are not marked as pending edits
								// in the table.
								rowTemp.AcceptChanges();
							}
						}
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
					}
				}
				else
				{
					MessageBox.Show(GetString("TemplateExist"),
					                GetString("ProgramName"),
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Warning,
					                MessageBoxDefaultButton.Button1);

					// try again, don't escape from edit mode
					tboxName.Focus();
					return;
				}
			}
			
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Dispatches the Add button to the add routine for the current list; FormListMgr_Closing
		/// also calls it with null event args.
		/// </summary>
		private void cmdAdd_Click(object sender, System.EventArgs e)
		{
			switch (m_ListType)
			{
				case ListType.Categories:
					AddCategory();
					break;
					
				case ListType.Filters:
					AddFilter();
					break;
					
				case ListType.Templates:
					AddTemplate();
					break;
			}
		}
		
		private void cmdRename_Click(object sender, System.EventArgs e)
		{
			switch (m_ListType)
			{
				case ListType.Categories:
					RenameCategory();
					break;
					
				case ListType.Filters:
					RenameFilter();
					break;
					
				case ListType.Templates:
					RenameTemplate();
					break;
			}
		}
		
		/// <summary>
		/// Deletes the selected category row from the in-memory table and queues an ItemDeleteInfo
		/// saying where its notes and templates go. A plain delete passes CategoryIdUnfiled and
		/// asks the user first. A merge from RenameCategory passes the surviving category, whose
		/// Yes was already given there.
		/// </summary>
		private void DeleteCategory(int mergedCategoryId)
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				DialogResult	deleteResult = DialogResult.Yes;
				object			objHitCount = null;
				ItemDeleteInfo	itemToDelete = new ItemDeleteInfo();

				itemToDelete.m_DeleteId = (int) lboxNameList.SelectedValue;
				itemToDelete.m_MergeToId = mergedCategoryId;
				
				try
				{
					// A non-negative index means this id is already queued, so it is neither
					// looked up in Notes nor queued again.
					int index = m_DeletedIdList.BinarySearch(0, m_DeletedIdList.Count, itemToDelete, itemToDelete);
					
					// The Notes query runs only for ids not yet queued; a null result is taken to
					// mean no note uses the category.
					if (index < 0)
					{
						// Is the category in use?
						objHitCount = m_Db.ExecuteScalar("SELECT Category FROM Notes WHERE (Category=" + itemToDelete.m_DeleteId + ")");
					}
					
					// The confirmation is shown only for a plain delete; merges keep deleteResult
					// at Yes.
					if (mergedCategoryId == CategoryIdUnfiled)
					{
						bool bCategIsTarget = true;

						// A category with no notes still gets the stronger warning if an earlier
						// queued delete merges into it, whether that target was stored plain or
						// complemented.
						if (objHitCount == null)
						{
							bCategIsTarget = false;
							
							// Check to see if another category will merge with this cateogry, its
							// target stored as it is or complemented
							for (int i = 0; i < m_DeletedIdList.Count; i++)
							{
								ItemDeleteInfo	item = (ItemDeleteInfo) m_DeletedIdList[i];
								if ((itemToDelete.m_DeleteId == item.m_MergeToId) || (itemToDelete.m_DeleteId == ~item.m_MergeToId))
								{
									bCategIsTarget = true;
									break;
								}
							}
						}
						
						if (bCategIsTarget)
						{
							deleteResult = MessageBox.Show(GetString("CategoryDeleteWarningWithNotes"),
							                               GetString("ProgramName"),
							                               MessageBoxButtons.YesNo,
							                               MessageBoxIcon.Warning, 
							                               MessageBoxDefaultButton.Button1);
						}
						else
						{					
							deleteResult = MessageBox.Show(GetString("CategoryDeleteWarning"),
							                               GetString("ProgramName"),
							                               MessageBoxButtons.YesNo,
							                               MessageBoxIcon.Warning, 
							                               MessageBoxDefaultButton.Button1);
						}
					}
					
					if (deleteResult == DialogResult.Yes)
					{
						// find item in the memory copy of the datatable
						DataRow rowDelete = m_Db.DtabCategories.Rows.Find(itemToDelete.m_DeleteId);
						if (rowDelete != null)
						{
							// remove it from the datatable
							rowDelete.Delete();
							
							// Only a newly queued delete is inserted; its merge target is
							// complemented when the Notes query found no use.
							if (index < 0)
							{
								if (objHitCount == null)
								{
									// For example, deleting category 7 with no notes into Unfiled
									// stores ~0 = -1. SaveData then skips the notes update and
									// moves templates of 7 to ~-1 = 0.
									itemToDelete.m_MergeToId = ~mergedCategoryId;
								}

								// Batch up the ids to merge to
								m_DeletedIdList.Insert(~index, itemToDelete);
							}
							
							// Any earlier delete that merged into the category now being removed
							// is redirected to this delete's target, so no batched merge points at
							// a deleted id; a complemented target stays complemented.
							for (int i = 0; i < m_DeletedIdList.Count; i++)
							{
								ItemDeleteInfo	item = (ItemDeleteInfo) m_DeletedIdList[i];
								
								// For example, if 5 was queued to merge into 9 and 9 is now
								// deleted into 0, item 5 changes from 9 to 0, or from ~9 (-10) to
								// ~0 (-1) when complemented.
								if (itemToDelete.m_DeleteId == item.m_MergeToId)
								{
									item.m_MergeToId = mergedCategoryId;
								}
								else if (itemToDelete.m_DeleteId == ~item.m_MergeToId)
								{
									item.m_MergeToId = ~mergedCategoryId;
								}
							}
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
			}
		}
		
		/// <summary>
		/// Deletes the selected filter row from the in-memory table after a Yes; nothing is
		/// batched, because SaveData writes filters only through UpdateFilters.
		/// </summary>
		private void DeleteFilter()
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				try
				{
					DialogResult	deleteResult = MessageBox.Show(GetString("FilterDeleteWarning"),
					                                               GetString("ProgramName"),
					                                               MessageBoxButtons.YesNo,
					                                               MessageBoxIcon.Warning, 
					                                               MessageBoxDefaultButton.Button1);

					if (deleteResult == DialogResult.Yes)
					{
						// find item in the memory copy of the datatable
						DataRow rowDelete = m_Db.DtabFilters.Rows.Find(lboxNameList.SelectedValue);
						if (rowDelete != null)
						{
							// remove it from the datatable
							rowDelete.Delete();
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
			}
		}
		
		/// <summary>
		/// Deletes the selected template row after a Yes and queues its id, so SaveData can mark
		/// the template deleted in the sync table.
		/// </summary>
		private void DeleteTemplate()
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				try
				{
					DialogResult	deleteResult = MessageBox.Show(GetString("TemplateDeleteWarning"),
					                                               GetString("ProgramName"),
					                                               MessageBoxButtons.YesNo,
					                                               MessageBoxIcon.Warning, 
					                                               MessageBoxDefaultButton.Button1);

					if (deleteResult == DialogResult.Yes)
					{
						// The id is read before the row goes: the list then no longer holds it.
						object[]		keyValues = new object[]{lboxNameList.SelectedValue};
						// find item in the memory copy of the datatable
						DataRow rowDelete = m_Db.DtabTemplates.Rows.Find(keyValues[0]);
						if (rowDelete != null)
						{
							// remove it from the datatable
							rowDelete.Delete();

							// Batch up the templates id's to delete
							ItemDeleteInfo	item = new ItemDeleteInfo();

							// Only m_DeleteId is set; m_MergeToId stays 0 and is not read for
							// templates.
							item.m_DeleteId = (int)keyValues[0];
							
							int index = m_DeletedIdList.BinarySearch(0, m_DeletedIdList.Count, item, item);
							
							if (index < 0)
							{
								m_DeletedIdList.Insert(~index, item);
							}
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
			}
		}
		
		/// <summary>
		/// Creates the form on first use and returns the same instance afterwards. Set List before
		/// showing it, because FormListMgr_Load reads the list type to choose the view, menu and
		/// prompts.
		/// </summary>
		public static FormListMgr Form
		{
			get
			{
				// Instantiate a singleton form
				if (s_Form == null)
				{
					s_Form = new FormListMgr();
				}

				return s_Form;
			}
		}
		
		/// <summary>
		/// Saves and commits the batched changes before unhooking from the database events, and
		/// hides the input panel.
		/// </summary>
		private void FormListMgr_Closed(object sender, System.EventArgs e)
		{
			SaveData();
			
			m_Db.Opening -= new EventHandler(Db_Opening);
			m_Db.Closing -= new EventHandler(Db_Closing);

			inputPanel1.Enabled = false;
		}
		
		/// <summary>
		/// Writes the current list's pending work inside the transaction begun in Load or
		/// Db_Opening, then commits. For categories the order is sync adds, sync modifies, merges
		/// and sync deletes, then UpdateCategories and Commit. Any exception shows its errors and
		/// attempts a rollback instead of propagating.
		/// </summary>
		private void SaveData()
		{
			switch (m_ListType)
			{
				case ListType.Categories:
					try
					{
						// For newly added categories, update the SyncObject table
						foreach (int id in m_AddedIdList)
						{
							m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Category, id,
							                           true, false);
						}
						m_AddedIdList.Clear();
						
						// For modified categories, update the SyncObject table
						foreach (int id in m_ModifiedIdList)
						{
							m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Category, id, 
							                           false, false);
						}
						m_ModifiedIdList.Clear();
						
						// For deleted categories, update the SyncObject table, 
						// update templates and notes to merged categories
						m_ReloadAdvList = m_DeletedIdList.Count > 0;
						
						foreach (ItemDeleteInfo itemToMerge in m_DeletedIdList)
						{
							int newCategoryId = itemToMerge.m_MergeToId;

							// A non-negative target moves the deleted category's notes as well as
							// its templates. A negative one is complemented back and only
							// templates move, because the category had no notes.
							if (itemToMerge.m_MergeToId >= 0)
							{
								// update notes of this category to the new merge id
								m_Db.ExecuteScalar(
									"UPDATE Notes SET Category = " + itemToMerge.m_MergeToId + 
									" WHERE (Category = " + itemToMerge.m_DeleteId + ")");
							}
							else
							{
								newCategoryId = ~itemToMerge.m_MergeToId;
							}

							// update templates of this category to the new merged category
							m_Db.ExecuteScalar(
								"UPDATE Templates SET Category = " + newCategoryId + 
								" WHERE (Category = " + itemToMerge.m_DeleteId + ")");

							// Update sync table to remove the category
							m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Category, itemToMerge.m_DeleteId,
							                           false, true);
						}
						
						// Emptied before UpdateCategories and Commit, so a later save does not
						// replay these merges.
						m_DeletedIdList.Clear();
						m_Db.UpdateCategories();
						m_Db.Commit();
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							// Any rollback failure is swallowed so that closing the form never
							// throws from here.
							m_Db.Rollback();
						} catch {}
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							m_Db.Rollback();
						} catch {}
					}
					
					break;
					
				case ListType.Filters:
					try
					{
						// Filters have no batches; all their adds, renames and deletes are already
						// in the in-memory table.
						m_Db.UpdateFilters();
						m_Db.Commit();
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							m_Db.Rollback();
						} catch {}
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							m_Db.Rollback();
						} catch {}
					}

					break;
					
				case ListType.Templates:
					try
					{
						// For deleted templates, update the SyncObject table
						foreach (ItemDeleteInfo itemToDelete in m_DeletedIdList)
						{
							// Each queued template id is marked deleted in the sync table before
							// the table update and commit.
							m_Db.UpdateSyncObjectTable(DayNotezDb.SyncObjectTypes.Template, itemToDelete.m_DeleteId, 
							                           false, true);
						}
						m_DeletedIdList.Clear();

						m_Db.UpdateTemplates();
						m_Db.Commit();
					}
					catch (SqlCeException errs)
					{
						m_Db.ShowErrors(errs, string.Empty);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							m_Db.Rollback();
						} catch {}
					}
					catch (Exception other)
					{
						FormDayNotezMain.ShowErrors(other);
						
						// We don't want to throw an exception here. 
						// Roll back changes and suffer the consequences.
						try {
							m_Db.Rollback();
						} catch {}
					}

					break;
			}
		}
		
		/// <summary>
		/// Starts a new transaction when the database reopens, since Db_Closing has committed or
		/// rolled back the previous one.
		/// </summary>
		private void Db_Opening(object sender, EventArgs e)
		{
			m_Db.BeginTransaction();
		}
		
		/// <summary>
		/// Saves pending changes whenever the database closes while this form has its handlers
		/// attached.
		/// </summary>
		private void Db_Closing(object sender, EventArgs e)
		{
			SaveData();
		}

		/// <summary>
		/// Hooks the database events, then configures the form for m_ListType. Each view is sorted
		/// by name so DataView.Find can look rows up by name, which the add and rename duplicate
		/// checks depend on. Each branch ends by beginning the transaction that SaveData commits.
		/// </summary>
		private void FormListMgr_Load(object sender, System.EventArgs e)
		{
			m_Db.Opening += new EventHandler(Db_Opening);
			m_Db.Closing += new EventHandler(Db_Closing);

			switch (m_ListType)
			{
				case ListType.Categories:
					// The "CategoryId > 0" filter hides Unfiled and the negative special ids, so
					// only user categories can be renamed or deleted.
					m_dviewCategories = new DataView(m_Db.DtabCategories, 
						"CategoryId> " + FormListMgr.CategoryIdUnfiled,
						"CategoryName", DataViewRowState.CurrentRows);

					m_dviewCategories.AllowEdit = true;
					m_dviewCategories.AllowNew = true;
					m_dviewCategories.AllowDelete = true;

					lboxNameList.DataSource = m_dviewCategories;
					lboxNameList.DisplayMember = "CategoryName";
					lboxNameList.ValueMember = "CategoryId";

					if (lboxNameList.Items.Count > 0)
					{
						lboxNameList.SelectedIndex = 0;
					}
					
					// Adjust the menu items
					mainMenu1.MenuItems.Clear();
					mainMenu1.MenuItems.Add(mitemNew);
					mainMenu1.MenuItems.Add(mitemRename);
					mainMenu1.MenuItems.Add(mitemDelete);

					m_DialogTitle = GetString("DlgTitleEditCat");
					
					labelName.Text = GetString("CategoryPrompt");

					m_Db.BeginTransaction();
					break;
					
				case ListType.Filters:
					m_dviewFilters = new DataView(m_Db.DtabFilters, 
					                             "UniqueId>=0",
					                             "Name", DataViewRowState.CurrentRows);

					m_dviewFilters.AllowEdit = true;
					m_dviewFilters.AllowNew = true;
					m_dviewFilters.AllowDelete = true;

					lboxNameList.DataSource = m_dviewFilters;
					lboxNameList.DisplayMember = "Name";
					lboxNameList.ValueMember = "UniqueId";

					if (lboxNameList.Items.Count > 0)
					{
						lboxNameList.SelectedIndex = 0;
					}
					
					// Adjust the menu items
					mainMenu1.MenuItems.Clear();
					mainMenu1.MenuItems.Add(mitemUse);
					mainMenu1.MenuItems.Add(mitemNew);
					mainMenu1.MenuItems.Add(mitemEdit);
					mainMenu1.MenuItems.Add(mitemRename);
					mainMenu1.MenuItems.Add(mitemDelete);
					
					// Cleared so that leaving the filter list without Use reports no filter.
					m_UseFilter = FilterIdNoFilter;

					m_DialogTitle = GetString("DlgTitleEditFilter");
					
					labelName.Text = GetString("FilterPrompt");

					m_Db.BeginTransaction();
					break;
					
				case ListType.Templates:
					m_dviewTemplates = new DataView(m_Db.DtabTemplates, 
					                                "UniqueId>=0",
					                                "Name", DataViewRowState.CurrentRows);

					m_dviewTemplates.AllowEdit = true;
					m_dviewTemplates.AllowNew = true;
					m_dviewTemplates.AllowDelete = true;

					lboxNameList.DataSource = m_dviewTemplates;
					lboxNameList.DisplayMember = "Name";
					lboxNameList.ValueMember = "UniqueId";

					if (lboxNameList.Items.Count > 0)
					{
						lboxNameList.SelectedIndex = 0;
					}
					
					// Adjust the menu items
					mainMenu1.MenuItems.Clear();
					mainMenu1.MenuItems.Add(mitemNew);
					mainMenu1.MenuItems.Add(mitemEdit);
					mainMenu1.MenuItems.Add(mitemRename);
					mainMenu1.MenuItems.Add(mitemDelete);
					
					m_DialogTitle = GetString("DlgTitleEditTemplate");
					labelName.Text = GetString("TemplatePrompt");

					m_Db.BeginTransaction();
					break;
			}
		}
		
		/// <summary>
		/// Must be set before the form loads; changing it afterwards does not rebind the list.
		/// </summary>
		public ListType List 
		{  
			get
			{
				return m_ListType;
			}
			
			set
			{
				m_ListType = value;
			}
		}
		
		/// <summary>
		/// Sizes the list box to the client area less any space for the input panel and edit panel,
		/// then docks the edit panel under the list. The pending flags count panels that are about
		/// to appear.
		/// </summary>
		private void FormListMgr_PositionControls()
		{			
			try {
				if (this.IsDisposed == false)
				{
					bool scrolllist = false;
					// For example, a client height of 268 with the list at top 32 gives 268 - 32 -
					// 4 = 232. An 80-pixel input panel leaves 152, and the 46-pixel edit panel
					// leaves 106. A client width of 240 with left 4 gives 232.
					int newheight = (ClientSize.Height - lboxNameList.Top) - 4;
					int newwidth = (ClientSize.Width - (lboxNameList.Left*2));

					if (inputPanel1.Enabled || m_PendingSipEnable) 
					{
						newheight -= inputPanel1.Bounds.Height;
					}

					if (panelEditControl.Visible || m_PendingEditEnable)
					{
						newheight -= panelEditControl.Height;
					}

					// When renaming and the list is about to shrink, the selected row is scrolled
					// to the top afterwards so the item being renamed stays visible.
					if ((lboxNameList.Height > newheight) && (m_Mode == FormMode.Renaming))
					{
						scrolllist = true;
					}

					lboxNameList.Size =  new System.Drawing.Size(newwidth, newheight);
					
					if (panelEditControl.Visible)
					{
						panelEditControl.Top = lboxNameList.Top + newheight + 2;
						panelEditControl.Width = newwidth;
						// Both buttons are right-aligned. For example, at width 232 Add is placed
						// at 196, so the name box is 192 wide in Adding mode.
						cmdAdd.Left  = newwidth - cmdAdd.Width;
						cmdRename.Left  = newwidth - cmdRename.Width;
						// Set width of edit field up to the visible button
						tboxName.Width = (m_Mode == FormMode.Adding ? cmdAdd.Left : 
					                                            cmdRename.Left) - 4;
					}

					if (scrolllist) 
					{
						lboxNameList.TopIndex = lboxNameList.SelectedIndex;
					}
				}
			}
			catch (System.ObjectDisposedException)
			{
				StatusLog.Trace("FormListMgr_PositionControls: Caught ObjectDisposedException exception.");
			}
		}
		
		private void FormListMgr_Resize(object sender, System.EventArgs e)
		{
			FormListMgr_PositionControls();
		}
		
		/// <summary>
		/// Applies m_Mode to the menu, edit panel, list box and input panel. In the edit modes the
		/// panel is shown before the input panel is enabled, and layout then runs from
		/// inputPanel1_EnabledChanged, or directly if the input panel was already up. Normal mode
		/// hides both and restores the main menu.
		/// </summary>
		private void EnableMenus()
		{
			if (m_Mode == FormMode.Adding)
			{
				Menu = menuAddRename;
				
				// Show the edit control before showing the sip
				m_PendingSipEnable = !inputPanel1.Enabled;
				// Set only while the panel becomes visible, so any layout pass triggered then
				// already counts its height.
				m_PendingEditEnable = true;

				cmdAdd.Visible = true;
				cmdRename.Visible = false;
				panelEditControl.Visible = true;
				
				m_PendingEditEnable = false;

				tboxName.Focus();
				lboxNameList.Enabled = false;
				
				// Enabling the input panel raises EnabledChanged, which clears the pending flag
				// and lays out; calling layout here as well would be redundant.
				if (m_PendingSipEnable)
				{
					inputPanel1.Enabled = true;
				}
				else
				{
					FormListMgr_PositionControls();
				}
			}
			else if (m_Mode == FormMode.Renaming)
			{
				Menu = menuAddRename;
				
				// Show the edit control before showing the sip
				m_PendingSipEnable = !inputPanel1.Enabled;
				m_PendingEditEnable = true;

				cmdAdd.Visible = false;
				cmdRename.Visible = true;
				panelEditControl.Visible = true;
				
				m_PendingEditEnable = false;
				
				tboxName.Focus();
				lboxNameList.Enabled = false;
				
				if (m_PendingSipEnable)
				{
					inputPanel1.Enabled = true;
				}
				else
				{
					FormListMgr_PositionControls();
				}
			}
			else
			{
				// Hiding the edit panel and input panel before re-enabling the list returns focus
				// and input to the list.
				panelEditControl.Visible = false;
				lboxNameList.Focus();
				inputPanel1.Enabled = false;
				
				lboxNameList.Enabled = true;
				Menu = mainMenu1;
			}
		}
		
		/// <summary>
		/// The input panel has now changed state, so the pending reservation is cleared and the
		/// controls are laid out by its real size.
		/// </summary>
		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			m_PendingSipEnable = false;
			FormListMgr_PositionControls();
		}
		
		private void inputPanel1_InputMethodChanged(object sender, System.EventArgs e)
		{
			FormListMgr_PositionControls();
		}
		
		/// <summary>
		/// Records the selected filter id and sets DialogResult to OK, which ends the modal dialog;
		/// UseFilter then returns that id.
		/// </summary>
		private void mitemUse_Click(object sender, System.EventArgs e)
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				m_UseFilter = (int) lboxNameList.SelectedValue;
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBoxSelectItemWarning();
			}			
		}
		
		/// <summary>
		/// Enters Adding mode with an empty name box limited to the current list's name length.
		/// </summary>
		private void mitemNew_Click(object sender, System.EventArgs e)
		{
			switch (m_ListType)
			{
				case ListType.Filters:
					tboxName.MaxLength = FilterNameMaxLen;
					break;
					
				case ListType.Templates:
					tboxName.MaxLength = TemplateNameMaxLen;
					break;
					
				case ListType.Categories:
					tboxName.MaxLength = CategoryNameMaxLen;
					break;
			}
			
			m_Mode = FormMode.Adding;
			tboxName.Text = string.Empty;
			EnableMenus();
		}
		
		/// <summary>
		/// Opens the filter or note editor on the selected item. The categories menu has no Edit
		/// item, so no categories case is needed.
		/// </summary>
		private void mitemEdit_Click(object sender, System.EventArgs e)
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				try
				{
					switch (m_ListType)
					{
						case ListType.Filters:
							FormEditFilter	formFilter = FormEditFilter.Form;
						
							formFilter.LoadFilter((int)lboxNameList.SelectedValue, lboxNameList.Text, m_dviewFilters);
							formFilter.ShowDialog(this);
							break;

						case ListType.Templates:
							FormEditNote	formEditTemplate = FormEditNote.Form;
							
							formEditTemplate.LoadTemplate((int)lboxNameList.SelectedValue, lboxNameList.Text);
							formEditTemplate.ShowDialog(this);
							break;
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
			}
			else
			{			
				MessageBoxSelectItemWarning();
			}
		}
		
		/// <summary>
		/// Enters Renaming mode with the current name preselected, so typing replaces it.
		/// </summary>
		private void mitemRename_Click(object sender, System.EventArgs e)
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				m_Mode = FormMode.Renaming;
				tboxName.Text = lboxNameList.Text;
				EnableMenus();
				tboxName.SelectAll();
			}
			else
			{
				MessageBoxSelectItemWarning();
			}
		}

		private void MessageBoxSelectItemWarning()
		{
			string warningMsg = string.Empty;

			if (m_ListType == ListType.Categories)
			{
				warningMsg = GetString("SelectCategoryWarning");
			}
			else if (m_ListType == ListType.Filters)
			{
				warningMsg = GetString("SelectFilterWarning");
			}
			else if (m_ListType == ListType.Templates)
			{
				warningMsg = GetString("SelectTemplateWarning");
			}

			MessageBox.Show(warningMsg,
			                GetString("ProgramName"),
			                MessageBoxButtons.OK,
			                MessageBoxIcon.Warning,
			                MessageBoxDefaultButton.Button1);
		}
		
		/// <summary>
		/// Categories are deleted into Unfiled; the other lists have no merge target.
		/// </summary>
		private void mitemDelete_Click(object sender, System.EventArgs e)
		{
			if (lboxNameList.SelectedIndex != -1)
			{
				switch (m_ListType)
				{
					case ListType.Categories:
						DeleteCategory(CategoryIdUnfiled);
						break;
						 
					case ListType.Filters:
						DeleteFilter();
						break;
					
					case ListType.Templates:
						DeleteTemplate();
						break;
				}
			}
			else
			{
				MessageBoxSelectItemWarning();
			}
		}
		
		private void mitemCancel_Click(object sender, System.EventArgs e)
		{
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Renames the selected category in place and queues its id for a sync-table modify. If the
		/// new name already belongs to another category, a confirmed merge deletes the selected one
		/// into it; declining keeps Renaming mode. An unchanged or empty name just leaves edit
		/// mode.
		/// </summary>
		private void RenameCategory()
		{
			string newName = tboxName.Text.Trim();
			
			if ((lboxNameList.SelectedIndex != -1) && 
				(newName != string.Empty) && (newName != lboxNameList.Text))
			{
				try
				{
					int		indexOriginal;
					
					// The list box text is the current name, and the view is sorted by name, so
					// Find returns the selected row's position in the view.
					indexOriginal = m_dviewCategories.Find(lboxNameList.Text);
					if (indexOriginal >= 0)
					{
						int		indexNew;
						
						indexNew = m_dviewCategories.Find(newName);
						if (indexNew < 0)
						{
							int		nCategoryId;

							nCategoryId = (int) m_dviewCategories[indexOriginal]["CategoryId"];
							
							// Update the fields for this category
							m_dviewCategories[indexOriginal].BeginEdit();
							m_dviewCategories[indexOriginal]["CategoryName"] = newName;
							m_dviewCategories[indexOriginal]["LastModified"] = DateTime.Now;
							m_dviewCategories[indexOriginal].EndEdit();
							
							// Kept sorted and unique by the same complement-of-BinarySearch insert
							// as the added list.
							int index = m_ModifiedIdList.BinarySearch(0, m_ModifiedIdList.Count, nCategoryId, null);
							if (index < 0)
							{
								m_ModifiedIdList.Insert(~index, nCategoryId);
							}	
						}
						else
						{
							DialogResult	itemResult = MessageBox.Show(GetString("CategoryMergeWarning"),
							                                GetString("ProgramName"),
							                                MessageBoxButtons.YesNo,
							                                MessageBoxIcon.Warning, 
							                                MessageBoxDefaultButton.Button1);

							if (itemResult == DialogResult.Yes)
							{							
								// Merge categories, categories are deleted here, 
								// not on database save
								DeleteCategory((int) m_dviewCategories[indexNew]["CategoryId"]);
							}
							else
							{
								tboxName.Focus();
								return;
							}
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
				
				CurrencyManager	cm;
				
				cm = (CurrencyManager)this.BindingContext[m_dviewCategories];
				// Refreshing the binding's CurrencyManager makes the list box show the new name
				// and its new sorted position.
				cm.Refresh();
			}
			
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Renames the selected filter in the view unless the name is empty, unchanged or already
		/// taken; a taken name warns and keeps Renaming mode.
		/// </summary>
		private void RenameFilter()
		{
			string newName = tboxName.Text.Trim();
			
			if ((lboxNameList.SelectedIndex != -1) && 
				(newName != string.Empty) && (newName != lboxNameList.Text))
			{
				try
				{
					int		indexOriginal;
					
					indexOriginal = m_dviewFilters.Find(lboxNameList.Text);
					if (indexOriginal >= 0)
					{
						int		indexNew;
						
						indexNew = m_dviewFilters.Find(newName);
						if (indexNew < 0)
						{
							// Update the fields for this filter
							m_dviewFilters[indexOriginal].BeginEdit();
							m_dviewFilters[indexOriginal]["Name"] = newName;
 							m_dviewFilters[indexOriginal].EndEdit();
						}
						else
						{
							MessageBox.Show(GetString("FilterExist"),
							                GetString("ProgramName"),
							                MessageBoxButtons.OK,
							                MessageBoxIcon.Warning,
							                MessageBoxDefaultButton.Button1);

							tboxName.Focus();
							return;
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
				
				CurrencyManager	cm;
				
				cm = (CurrencyManager)this.BindingContext[m_dviewFilters];
				cm.Refresh();
			}
			
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Same flow as RenameFilter for templates, also stamping LastModified; the change reaches
		/// the database through UpdateTemplates in SaveData.
		/// </summary>
		private void RenameTemplate()
		{
			string newName = tboxName.Text.Trim();
			
			if ((lboxNameList.SelectedIndex != -1) && 
				(newName != string.Empty) && (newName != lboxNameList.Text))
			{
				try
				{
					int		indexOriginal;
					
					indexOriginal = m_dviewTemplates.Find(lboxNameList.Text);
					if (indexOriginal >= 0)
					{
						int		indexNew;
						
						indexNew = m_dviewTemplates.Find(newName);
						if (indexNew < 0)
						{
							// Update the fields for this template
							m_dviewTemplates[indexOriginal].BeginEdit();
							m_dviewTemplates[indexOriginal]["Name"] = newName;
							m_dviewTemplates[indexOriginal]["LastModified"] = DateTime.Now;
 							m_dviewTemplates[indexOriginal].EndEdit();
						}
						else
						{
							MessageBox.Show(GetString("TemplateExist"),
							                GetString("ProgramName"),
							                MessageBoxButtons.OK,
							                MessageBoxIcon.Warning,
							                MessageBoxDefaultButton.Button1);

							tboxName.Focus();
							return;
						}
					}
				}
				catch (SqlCeException errs)
				{
					m_Db.ShowErrors(errs, string.Empty);
				}
				catch (Exception other)
				{
					FormDayNotezMain.ShowErrors(other);
				}
				
				CurrencyManager	cm;
				
				cm = (CurrencyManager)this.BindingContext[m_dviewTemplates];
				cm.Refresh();
			}
			
			m_Mode = FormMode.Normal;
			EnableMenus();
		}
		
		/// <summary>
		/// Enter in the name box acts like the visible Add or Rename button for the current mode
		/// and list.
		/// </summary>
		private void tboxName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == (char) Keys.Enter)
			{
				switch (m_Mode)
				{
					case FormMode.Adding:
						switch (m_ListType)
						{
							case ListType.Categories:
								AddCategory();
								break;
							
							case ListType.Filters:
								AddFilter();
								break;
								
							case ListType.Templates:
								AddTemplate();
								break;
						}
						break;

					case FormMode.Renaming:
						switch (m_ListType)
						{
							case ListType.Categories:
								RenameCategory();
								break;
							
							case ListType.Filters:
								RenameFilter();
								break;
								
							case ListType.Templates:
								RenameTemplate();
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Closing while adding or renaming first commits that edit and cancels this close, so the
		/// form closes only on a later attempt from Normal mode.
		/// </summary>
		private void FormListMgr_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			switch (m_Mode)
			{
				case FormMode.Adding:
					cmdAdd_Click(sender, null);
					e.Cancel = true;
					break;
				case FormMode.Renaming:
					cmdRename_Click(sender, null);
					e.Cancel = true;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// The filter chosen with Use, or FilterIdNoFilter if the filter list was left another way.
		/// </summary>
		public int UseFilter
		{
			get
			{
				return m_UseFilter;
			}
		}
		
		/// <summary>
		/// True when the last category save applied at least one deletion or merge.
		/// </summary>
		public bool ReloadAdvList
		{
			get
			{
				return m_ReloadAdvList;
			}
		}
	}
}
