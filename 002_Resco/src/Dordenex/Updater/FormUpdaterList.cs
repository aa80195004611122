/*
 * Runs a device-side installer form that lists the products of an XML catalogue, works out from
 * registry keys which of them are installed, and downloads and installs the ones the user checks.
 * The list always holds three header rows (required, installed, other titles), and each item row
 * is inserted beneath the header it belongs to. Install marks the checked rows Pending.
 * DoInstallWork then advances m_CurrentState: it downloads one row at a time through the
 * Downloader callbacks and finally hands every downloaded file to Installer as one batch. Before
 * each step a restart XML file and a startup shortcut are written, so a relaunch with /Restart can
 * rebuild the list from the file and resume. Command-line switches choose embedded or web
 * catalogue data, limit the list to the dependencies of one product, and name an application to
 * launch once installation finishes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NatProcessManager;
using Resco.Controls;

namespace Dordenex.Updater
{
	#region FormUpdaterList
	/// <summary>
	/// The program's only form. Its constructor reads CmdLineArgs, so Main must set them before
	/// creating it. The list and its templates are built in the Load handler, and the
	/// catalogue-driven rows are added only when the product data reports that loading is complete.
	/// </summary>
	public class FormUpdaterList : System.Windows.Forms.Form
	{
		#region Member Controls
		/// <summary> 
		/// Required components member variable.
		/// </summary>
		private System.Windows.Forms.MenuItem mitemInstall;
		private System.Windows.Forms.MenuItem mitemMenu;
		/// <summary>
		/// Submenu of install locations. FormUpdaterList_Load gives it one checkable entry per
		/// volume, but it appears in the Menu popup only after ModifyMenus(true) has inserted it.
		/// GetInstallDestination and Install read whichever entry is checked.
		/// </summary>
		private System.Windows.Forms.MenuItem mitemLocation;
		private System.Windows.Forms.MenuItem mitemGetDetails;
		private System.Windows.Forms.MenuItem mitemClose;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Created only on Pocket PC devices in the constructor. AdvancedListSetSize reads it only
		/// under the same device check, so on other devices it stays null without harm.
		/// </summary>
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		/// <summary>
		/// Screen DPI divided by 96, set by InitializeScale. A 192-DPI screen gives 2.0 and a
		/// 96-DPI screen gives 1.0. The field is static so that the static scaling helpers and
		/// IsHighResDisplay can read it.
		/// </summary>
		static protected double s_ScaleX;
		static protected double s_ScaleY;
		#endregion

		#region Member Variables
		/// <summary>
		/// The list that fills the whole form. It is created in InitializeAdvancedList, so every
		/// method that touches it must run after the Load handler has started.
		/// </summary>
		private DordenexAdvancedList m_UpdaterList;
		/// <summary>
		/// Positions of the three header templates in m_UpdaterList.Templates. Each header row uses
		/// the same index for its normal and its selected template, and the KeyDown handler relies
		/// on this to skip headers.
		/// </summary>
		private int m_RTIndexDependenciesHeader;
		private int m_RTIndexInstalledAppsHeader;
		private int m_RTIndexOtherAppsHeader;
		/// <summary>
		/// Separate template objects for each header, so each header can be grown from zero height
		/// on its own when its first item arrives.
		/// </summary>
		private RowTemplate m_RTDependenciesHeader;
		private RowTemplate m_RTInstalledAppsHeader;
		private RowTemplate m_RTOtherAppsHeader;
		/// <summary>
		/// Rows added once, in the order required, installed, other. Item rows are placed by
		/// searching from IndexOf of these rows, so this order must never change.
		/// </summary>
		private Row m_RowDependenciesHeader;
		private Row m_RowInstalledAppsHeader;
		private Row m_RowOtherAppsHeader;
		/// <summary>
		/// Stage that DoInstallWork acts on: it picks the rows whose Status equals this value. The
		/// value moves from None to Pending to DownloadComplete, and ends at Finished or Retry. The
		/// Closing handler and Main also decide from it.
		/// </summary>
		private UpdaterItem.StatusEnum m_CurrentState = UpdaterItem.StatusEnum.None;
		/// <summary>
		/// Set only by the Close menu item. It makes the Closing handler skip the cancel check,
		/// allows cleanup of temporary files, and ends the silent-close wait in DoInstallWork
		/// early.
		/// </summary>
		private bool m_bUserCancel = false;
		private DeviceType m_DeviceType = DeviceType.Unknown;
		/// <summary>
		/// Set by the Closing handler when closing has to cancel work first. InstallCancel then
		/// calls Close itself once the cancel completes, or clears this flag if the user declines.
		/// </summary>
		private bool m_bAppClosing = false;
		/// <summary>
		/// True once a close has been accepted. Loops that pump messages check it so that they stop
		/// touching the disposed list.
		/// </summary>
		private bool m_bAppClosed = false;
		/// <summary>
		/// Result of every Detect method: absent, present but older than required, or present at
		/// the required version or newer.
		/// </summary>
		private enum AppInstallState : int
		{
			NotInstalled,
			UpdateAvailable,
			UpToDate
		};
		/// <summary>
		/// Row currently downloading, or the first row of the install batch. The download and
		/// install callbacks write their results into this row. It is reset to null at the start of
		/// every DoInstallWork pass.
		/// </summary>
		private Row m_ActiveRow;
		private NatProductData m_ProductData = null;
		/// <summary>
		/// Product name from /Product=. When it is set, only that product's dependencies are listed
		/// and the form closes by itself when they are done.
		/// </summary>
		private string m_ProductTarget = string.Empty;
		/// <summary>
		/// Program launched by RunApp. Every argument that follows /Run= is collected into
		/// m_RunAppParams. Both values are saved to the restart file so they survive a relaunch.
		/// </summary>
		private string m_RunApp = string.Empty;
		private string m_RunAppParams = string.Empty;
		/// <summary>
		/// Chooses LoadFromEmbeddedResource over LoadFromWeb in the ProductData getter. It is set
		/// by /Product= and by /NoChkWebConfig.
		/// </summary>
		private bool m_bUseEmbeddedProductsData = false;
		/// <summary>
		/// When true, AddNode lists only rows added as dependencies. Top-level products are treated
		/// as up to date, so only their dependencies get walked.
		/// </summary>
		private bool m_bDependenciesOnly = false;
		/// <summary>
		/// Set by /Restart, then replaced by the result of ReadRestartFile. It stays true only if
		/// the restart file rebuilt at least one row.
		/// </summary>
		private bool m_bRestarting = false;
		/// <summary>
		/// Set on the first InstallCancel call and reset by Install. A second call, for example
		/// from the thread-exit notification, skips the user prompt and goes straight to the
		/// cancel.
		/// </summary>
		private bool m_bCancelRequested = false;
		/// <summary>
		/// True while the updater is replacing itself. DoInstallWork then calls InstallUpdater
		/// instead of the normal batch install, and Install skips the destination prompt.
		/// </summary>
		private bool m_bInstallingUpdater = false;
		/// <summary>
		/// Set after a successful shutdown call through the setup DLL, so the shutdown runs at most
		/// once until the startup call clears the flag again.
		/// </summary>
		private bool m_HasShutdownDayNotez = false;
		/// <summary>
		/// Null until GetDownloadDirectory picks the volume with the most free space.
		/// ReadRestartFile may instead restore it, or reset it to null so that a volume is chosen
		/// again.
		/// </summary>
		private string m_DownloadDir = null;
		/// <summary>
		/// Full paths of finished downloads, each added once. They are written to and read back
		/// from the restart file, and deleted by the Closing handler when the run ends.
		/// </summary>
		private System.Collections.ArrayList m_Downloads = new System.Collections.ArrayList();
		private Downloader m_Downloader;
		private Installer m_Installer;
		/// <summary>
		/// Set by Main before the form is constructed. The constructor iterates over it, so it must
		/// not be null at that point.
		/// </summary>
		private static string[] s_CmdLineArgs = null;

		/// <summary>
		/// Field-name mappings for rows: header rows have a single Description field, the footer a
		/// single StatusMsg field, and item rows use the UpdaterItem fields.
		/// </summary>
		private Mapping m_HeaderMapping = new Mapping(new string[]{"Description"});
		private Mapping m_FooterMapping = new Mapping(new string[]{"StatusMsg"});
		private Mapping m_ItemMapping = new Mapping(UpdaterItem.Mapping);
		// Resources
		private static ResourceManager s_ResMan = null;
		
		/// <summary>
		/// Appended to the Windows folder path. AddAutoRestart creates the shortcut there and
		/// RemoveAutoRestart deletes it.
		/// </summary>
		private static string AutoStartShortcut = "\\Startup\\DordenexUpdater.lnk";
		/// <summary>
		/// Restart file name, always resolved against the executable's own directory through
		/// GetCurrentDirectory.
		/// </summary>
		private static string XmlFilename = "updater.xml";
		private static string XmlRootElement = "Updater";
		private static string XmlAttrState = "State";
		private static string XmlAttrRunApp = "RunApp";
		private static string XmlAttrRunAppParams = "RunAppParams";
		private static string XmlAttrDownloadDir = "DownloadDir";
		private static string XmlElementDownload = "Download";
		private static string XmlAttrDownload  = "DlFile";
		/// <summary>
		/// A download whose file name equals UpdaterPPCName is saved under UpdaterPPCTempName
		/// instead. InstallUpdater is given that temporary name.
		/// </summary>
		private static string UpdaterPPCName = "UpdaterPPC.exe";
		private static string UpdaterPPCTempName = "UpdaterPPC.tmp";
		/// <summary>
		/// Registry base under HKEY_LOCAL_MACHINE. A product's registry name is appended directly,
		/// so the trailing backslash is required.
		/// </summary>
		private static string NatSwRegKey = @"SOFTWARE\Dordenex Software\";
		private static string NatDnzDefaultKey = "DayNotez";
		private static string NatSwInstallValue = "InstallPath";
		/// <summary>
		/// Appended to the install path read from the registry. The leading backslash is needed
		/// because the stored path has none at its end.
		/// </summary>
		private static string DnzSetupDLL = @"\DnzCeSetup.dll";
		#endregion

		/// <summary>
		/// Parses switches in order. Once /Run= has been seen, every later argument is appended to
		/// the run parameters with a leading space. For example, "/DependsCheck /Run=\a.exe -x -y"
		/// sets dependencies-only mode, m_RunApp "\a.exe" and m_RunAppParams " -x -y". A switch
		/// placed after /Run= is therefore passed on to the application and not acted on.
		/// </summary>
		public FormUpdaterList()
		{

			m_DeviceType = GetDeviceType();

			// Parse command-line arguments
			foreach (string strArg in CmdLineArgs)
			{
				if (m_RunApp != string.Empty)
				{
					m_RunAppParams += " " + strArg;
				}
				else if (0 == strArg.CompareTo ("/DependsCheck"))
				{
					m_bDependenciesOnly = true;
				}
				else if (strArg.StartsWith("/Product="))
				{
					// 9 is the length of "/Product=". This switch also selects the embedded data
					// and dependencies-only mode, and then blocks in 500 ms steps until no wceload
					// process is running.
					m_ProductTarget = strArg.Substring(9);
					m_bDependenciesOnly = true;
					m_bUseEmbeddedProductsData = true;
					while (IsWceLoadRunning()) System.Threading.Thread.Sleep(500);
				}
				else if (strArg.StartsWith("/Run="))
				{
					// 5 is the length of "/Run=".
					m_RunApp = strArg.Substring(5);
				}
				else if (0 == strArg.CompareTo ("/NoChkWebConfig"))
				{
					m_bUseEmbeddedProductsData = true;
				}
				else if (strArg.CompareTo("/Restart") == 0)
				{
					m_bRestarting = true;
				}
			}

			// Required for Windows Form Designer support
			InitializeComponent();

			// The input panel exists only on Pocket PC, and its EnabledChanged event resizes the
			// list whenever the soft keyboard is shown or hidden.
			if (m_DeviceType == DeviceType.PocketPC)
			{
				inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
				inputPanel1.EnabledChanged += new EventHandler(inputPanel1_EnabledChanged);
			}

			// A NatStartupException is rethrown unchanged. Any other failure is logged and wrapped
			// in one, so Main always receives that exception type from this step.
			try
			{
				Assembly currAssembly = Assembly.GetExecutingAssembly();
				if (null != currAssembly)
				{
					s_ResMan = new ResourceManager("Dordenex.Updater.Properties.Strings", currAssembly);
					StatusLog.CheckPoint("Updater: Initialized ResourceManager.");
				}
				else
				{
					throw new NatStartupException("Unable to create assembly. Please contact Dordenex support for further information.");
				}
			}
			catch (NatStartupException)
			{
				throw;
			}
			catch (Exception e)
			{
				StatusLog.Log("Updater: Caught exception creating ResourceManager: " + e.Message);
				throw new NatStartupException("Unable to create resource manager. This error has been linked to devices running CE-Star software. Please contact Dordenex support for further information.");
			}
			StatusLog.Trace("Updater: Exiting method.");
		}

		#region InitializeComponent, Main, and IDisposable methods
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Adds no cleanup of its own; it passes disposal straight to the base form.
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mitemInstall = new System.Windows.Forms.MenuItem();
			this.mitemMenu = new System.Windows.Forms.MenuItem();
			this.mitemLocation = new System.Windows.Forms.MenuItem();
			this.mitemGetDetails = new System.Windows.Forms.MenuItem();
			this.mitemClose = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mitemInstall);
			this.mainMenu1.MenuItems.Add(this.mitemMenu);
			// 
			// mitemInstall
			// 
			this.mitemInstall.Text = "Install";
			this.mitemInstall.Enabled = false;
			this.mitemInstall.Click += new System.EventHandler(this.mitemInstall_Click);
			// 
			// mitemMenu
			// 
			this.mitemMenu.Text = "Menu";
			this.mitemMenu.MenuItems.Add(this.mitemGetDetails);
			this.mitemMenu.MenuItems.Add(this.mitemClose);
			this.mitemMenu.Popup += new System.EventHandler(this.mitemMenu_Popup);
			// 
			// mitemLocation
			// 
			this.mitemLocation.Text = "Location";
			this.mitemLocation.Enabled = false;
			// 
			// mitemGetDetails
			// 
			this.mitemGetDetails.Text = "Details...";
			this.mitemGetDetails.Enabled = false;
			this.mitemGetDetails.Click += new System.EventHandler(this.mitemGetDetails_Click);
			// 
			// mitemClose
			// 
			this.mitemClose.Text = "Close";
			this.mitemClose.Enabled = false;
			this.mitemClose.Click += new System.EventHandler(this.mitemClose_Click);
			// 
			// FormUpdaterList
			// 
			this.Menu = this.mainMenu1;
			this.Text = "Dordenex Updater";
			this.Resize += new System.EventHandler(this.FormUpdaterList_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUpdaterList_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.updaterList_KeyDown);
			this.Load += new System.EventHandler(this.FormUpdaterList_Load);
		}

		/// <summary>
		/// Static so that Main can store the arguments before any instance exists.
		/// </summary>
		public static string[] CmdLineArgs
		{
			get { return s_CmdLineArgs; }
			set { s_CmdLineArgs=value; }
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// Any exception from construction or the message loop is caught here. theForm stays
			// null if the constructor itself threw, and every branch below checks for that.
			FormUpdaterList theForm = null;
			try
			{
				Cursor.Current = Cursors.Default;
				CmdLineArgs = args;
				theForm = new FormUpdaterList();
				Application.Run(theForm);				
			}
			catch(Exception e)
			{
				// Logs every exception in the InnerException chain, outermost first.
				StatusLog.LogLastSkippedMsg();
				StatusLog.Log("Main: An unhandled exception has caused the application to shutdown.\n");
				StatusLog.Log("Calling assembly: {0}", Assembly.GetCallingAssembly().FullName);
				for (Exception iter=e; null != iter; iter = iter.InnerException)
				{
					StatusLog.Log("Exception = " + iter.GetType());
					StatusLog.Log("Message = " + iter.Message);
					StatusLog.Log("FullText = " + iter.ToString());
				}
				
				string title = "Dordenex Updater";

				// Pumps pending messages before any dialog is shown.
				Application.DoEvents();
				try
				{
					// Any state from RequiredUpdate through Installing means an install was under
					// way, so the user is warned that components are missing. The wording depends
					// on whether an application was waiting to be launched.
					if (null != theForm && 
						(UpdaterItem.StatusEnum.RequiredUpdate == theForm.CurrentState ||
						(UpdaterItem.StatusEnum.Pending == theForm.CurrentState ||
						 UpdaterItem.StatusEnum.Connecting == theForm.CurrentState ||
						 UpdaterItem.StatusEnum.Downloading == theForm.CurrentState ||
						 UpdaterItem.StatusEnum.DownloadComplete == theForm.CurrentState ||
						 UpdaterItem.StatusEnum.Installing == theForm.CurrentState))
						)
					{						
						if (theForm.ShouldRunApp())
						{
							MessageBox.Show("An unexpected exception occurred and the required component(s) have not been installed. " +
								"Please run the Dordenex setup from your Windows PC to install these component(s) or go to the Dordenex web site " +
								"to download the component(s) directly to your device.", 
								title, 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						}
						else
						{
							MessageBox.Show("An unexpected exception occurred and the software has not been installed. " +
									"Please run the Dordenex setup from your Windows PC to install or go to the Dordenex web site " +
									"to download the software directly to your device.", 
									title, 
									MessageBoxButtons.OK, 
									MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						}
					}
					else if ((null != theForm) && theForm.ShouldRunApp())
					{
						// No install was under way, so the user may still launch the /Run
						// application. No is the default button.
						DialogResult dlgRes = MessageBox.Show(
							"An unexpected exception occurred. Launch the Dordenex application without checking that required components are installed?", 
							title, 
							MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
						if (DialogResult.Yes == dlgRes)
						{
							StatusLog.Log("User selected to run app without finishing Updater check.");
							theForm.RunApp();
						}
					}
					else
					{
						// Fallback when there is neither a form nor a pending launch. The
						// exception message is shown only if the user asks for it.
						DialogResult result = MessageBox.Show("An unhandled exception occurred and the application is shutting down.\n\nShow detailed error information?",
							title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
						if (DialogResult.Yes == result)
						{
							MessageBox.Show("Exception Message: " + e.Message, title);
						}
					}
				}
				catch{}
			}
		}
		#endregion

		#region Initialize Updater List
		/// <summary>
		/// Builds the list control with its footer template only. The item and header templates
		/// come later in InitializeAdvancedListTemplates, and they must be added after this
		/// template because the footer template index is taken here.
		/// </summary>
		private void InitializeAdvancedList()
		{
			InitializeScale();
			// Needs s_ScaleX, so InitializeScale must run first.
			DordenexAdvancedList.ScaleForScreenRes(s_ScaleX);

			// Advanced list always occupies entire form
			m_UpdaterList = new DordenexAdvancedList();
			m_UpdaterList.Parent = this;
			m_UpdaterList.BeginInit();
			m_UpdaterList.Border = false;
			m_UpdaterList.Visible = true;
			m_UpdaterList.Location = new System.Drawing.Point(0,0);
			m_UpdaterList.GridLines = false;
			m_UpdaterList.BackColor = Color.White;
			m_UpdaterList.SelectionMode = Resco.Controls.SelectionMode.NoSelect;
			m_UpdaterList.CellClick += new CellEventHandler(this.updaterList_CellClick);
			m_UpdaterList.KeyDown += new KeyEventHandler(this.updaterList_KeyDown);
			m_UpdaterList.Focus();

			// One-cell footer template whose cell is named after the footer mapping field, so
			// SetStatusMsg can write FooterRow[0].
			RowTemplate transferRT = new RowTemplate();
			TextCell textCell = new TextCell();
			System.Drawing.Font font = new System.Drawing.Font("Tahoma", (float)9.75, System.Drawing.FontStyle.Regular);
			textCell.Alignment = Alignment.MiddleCenter;
			// A width of -1 lets the cell size itself. ScaleAdvancedListForHiRes keeps this value
			// when it scales.
			textCell.Bounds = new System.Drawing.Rectangle(0,0,-1,16);
			textCell.Name = m_FooterMapping[0];
			textCell.TextFont = font;
			transferRT.CellTemplates.Add(textCell);
			transferRT.BackColor = Color.SkyBlue;
			transferRT.Height = 16;
			int transferRTIndex = m_UpdaterList.Templates.Add(transferRT);
			
			// Sized before the control is added, from the input panel's visible area or from the
			// client area.
			AdvancedListSetSize();
			this.Controls.Add(m_UpdaterList);
			// Set footer row
			m_UpdaterList.FooterRow = new HeaderRow(transferRTIndex, new string[]{string.Empty});

			// The footer shows this message until SetStatusMsg clears it in the load-complete
			// handler.
			SetStatusMsg(GetString("StatusPleaseWait"));
		}

		/// <summary>
		/// Defines the two-line item layout and the three header templates, then adds the three
		/// header rows and scales every template for the screen DPI.
		/// </summary>
		private void InitializeAdvancedListTemplates()
		{
			System.Drawing.Font normalFont = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Regular);
			System.Drawing.Font boldFont = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Bold);
			System.Drawing.Font fixedFont = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Regular);

			RowTemplate itemRT = new RowTemplate();
			CheckBoxCell itemCheckBox = new CheckBoxCell();
			TextCell itemName = new TextCell();
			TextCell itemVersion = new TextCell();
			TextCell itemStatus = new TextCell();

			// Bounds rectangle is relative to its parent (row, parent)
			itemCheckBox.Bounds = new System.Drawing.Rectangle(0,3,16,16);
			// Cells bind to row fields by name. The checkbox reads the Enabled field that
			// SwitchCheck toggles and Install inspects.
			itemCheckBox.Name = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled];
			itemCheckBox.CellSource.ColumnName = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled];
			itemRT.CellTemplates.Add(itemCheckBox);

			itemName.Alignment = Alignment.MiddleLeft;
			itemName.Bounds = new System.Drawing.Rectangle(16,3,-1,16);
			itemName.Name = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.DisplayName];
			itemName.TextFont = boldFont;
			itemName.CellSource.ColumnName = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.DisplayName];
			itemRT.CellTemplates.Add(itemName);

			// Resource folder and icon size depend on DPI: 28×28 VGA art above 96 DPI, 16×16
			// standard art otherwise.
			string strPath = "Dordenex.Updater.Graphics." + (IsHighResDisplay()?@"VGA.":"Standard.");
			ImageList imageList = new ImageList();
			imageList.ImageSize = IsHighResDisplay()? new Size(28,28) : new Size(16,16); // Scale for High Res screen
			imageList.Images.Add(new Bitmap(
				System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strPath + "About.bmp")));
			DordenexImageCell imageCell = new DordenexImageCell();
			imageCell.Alignment = Alignment.MiddleCenter;
			imageCell.AutoTransparent = true;
			imageCell.Bounds = new System.Drawing.Rectangle(16,19,16,16);
			imageCell.ImageList = imageList;
			imageCell.Name = "InfoCell";
			// Only this cell binds by column index rather than by name. CellClick identifies it by
			// its name "InfoCell".
			imageCell.CellSource.ColumnIndex = (int)UpdaterItem.ColIndices.Details;
			imageCell.CellSource.SourceType = CellSourceType.ColumnIndex;
			itemRT.CellTemplates.Add(imageCell);

			itemVersion.Alignment = Alignment.MiddleLeft;
			itemVersion.Bounds = new System.Drawing.Rectangle(35,19,-1,16);
			itemVersion.Name = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Version];
			// Shows the version with a "v" prefix, so "1.2.300" is displayed as "v1.2.300".
			itemVersion.FormatString = "v{0}";
			itemVersion.TextFont = fixedFont;
			itemVersion.CellSource.ColumnName = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Version];
			itemRT.CellTemplates.Add(itemVersion);

			itemStatus.Alignment = Alignment.MiddleRight;
			itemStatus.Bounds = new System.Drawing.Rectangle(53,19,-1,16);
			itemStatus.ForeColor = Color.Maroon;
			itemStatus.Name = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.StatusText];
			itemStatus.CellSource.ColumnName = UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.StatusText];
			itemRT.CellTemplates.Add(itemStatus);
			
			// The first line sits at y 3 and the second at y 19, each 16 high. That reaches 35,
			// and 38 leaves a small margin before scaling.
			itemRT.Height = 38;
			m_UpdaterList.TemplateIndex = m_UpdaterList.Templates.Add(itemRT);

			// Selected rows use a navy clone. CellTemplates[4] is the status cell, since cells
			// were added as checkbox, name, image, version, status.
			RowTemplate selectedItemRT = itemRT.Clone();			
			selectedItemRT.BackColor = Color.FromArgb(0,0,144);  // Navy
			selectedItemRT.ForeColor = Color.White;
			selectedItemRT.CellTemplates[4].ForeColor = System.Drawing.Color.Red;
			m_UpdaterList.SelectedTemplateIndex = m_UpdaterList.Templates.Add(selectedItemRT);

			// Row for Install Header
			TextCell transferText = new TextCell();
			// One bold text cell bound to the Description field, shared by all three header
			// templates through Clone.
			transferText.Alignment = Alignment.MiddleLeft;
			transferText.Bounds = new System.Drawing.Rectangle(0,0,-1,16);
			transferText.Name = m_HeaderMapping[0];
			transferText.CellSource.ColumnName = m_HeaderMapping[0];
			transferText.TextFont = (boldFont);

			m_RTDependenciesHeader = new RowTemplate();
			m_RTDependenciesHeader.CellTemplates.Add(transferText);
			m_RTDependenciesHeader.BackColor = Color.LightSteelBlue;
			// Height 0 hides the header until UpdaterListAddItem inserts its first item and gives
			// it a height.
			m_RTDependenciesHeader.Height = 0;
			m_RTDependenciesHeader.HeightBottomBorder = 8;
			m_RTIndexDependenciesHeader = m_UpdaterList.Templates.Add(m_RTDependenciesHeader);

			// Row for Installed Apps Header
			m_RTInstalledAppsHeader = m_RTDependenciesHeader.Clone();
			// Each header gets its own clone so that changing one header's height does not affect
			// the others.
			m_RTIndexInstalledAppsHeader = m_UpdaterList.Templates.Add(m_RTInstalledAppsHeader);

			// Row for Other Apps Header
			m_RTOtherAppsHeader = m_RTDependenciesHeader.Clone();
			m_RTIndexOtherAppsHeader = m_UpdaterList.Templates.Add(m_RTOtherAppsHeader);

			// Header rows pass the same template index twice, so they never switch to the item
			// selected template. The KeyDown handler depends on this.
			m_RowDependenciesHeader = new Row(m_RTIndexDependenciesHeader, m_RTIndexDependenciesHeader,
				new string[]{GetString("HeaderRequired")}, m_HeaderMapping);
			m_UpdaterList.DataRows.Add(m_RowDependenciesHeader);

			m_RowInstalledAppsHeader = new Row(m_RTIndexInstalledAppsHeader, m_RTIndexInstalledAppsHeader,
				new string[]{GetString("HeaderInstalled")}, m_HeaderMapping);
			m_UpdaterList.DataRows.Add(m_RowInstalledAppsHeader);


			m_RowOtherAppsHeader = new Row(m_RTIndexOtherAppsHeader, m_RTIndexOtherAppsHeader,
				new string[]{GetString("HeaderOtherTitles")}, m_HeaderMapping);
			m_UpdaterList.DataRows.Add(m_RowOtherAppsHeader);

			// Runs after all templates, including the footer template from InitializeAdvancedList,
			// have been added, so every one of them is scaled exactly once.
			ScaleAdvancedListForHiRes(m_UpdaterList);
		}

		/// <summary>
		/// Scales the scrollbar width, every template height and bottom border, and every cell
		/// rectangle by the current DPI factors. Widths of -1 are kept.
		/// </summary>
		public static void ScaleAdvancedListForHiRes(AdvancedList list)
		{
			if (null != list)
			{
				// Scale scrollbar
				list.ScrollbarWidth = ScaleX(list.ScrollbarWidth);

				// Scale RowTemplate CellTemplates
				foreach (RowTemplate rowTemplate in list.Templates)
				{
					rowTemplate.Height = ScaleY(rowTemplate.Height);
					rowTemplate.HeightBottomBorder = ScaleY(rowTemplate.HeightBottomBorder);
					foreach (Cell cell in rowTemplate.CellTemplates)
					{
						DordenexCell dordenexCell = cell as DordenexCell;
						DordenexCell neighborCell = null;
						if (null != dordenexCell)
						{
							// Any neighbour link is detached while Bounds is replaced and restored
							// afterwards.
							neighborCell = dordenexCell.NeighborCell;
							dordenexCell.NeighborCell = null;
						}
						Rectangle newBounds = ScaleRect(cell.Bounds);
						// ScaleRect turns a -1 width into -2 at a 2.0 factor (by shifting), so the
						// self-sizing marker is written back here.
						if ((cell.Bounds.Width == -1)) // Let the cell decide how to size itself
						{
							newBounds.Width = -1;
						}
						cell.Bounds = newBounds;
						if (null != neighborCell)
						{
							dordenexCell.NeighborCell = neighborCell;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rounds to the nearest pixel. At a factor of 1.3646 (131 DPI), 16 becomes (int)(21.83 +
		/// 0.5) = 22.
		/// </summary>
		public static int ScaleX(int x)
		{
			return (int)(x * s_ScaleX + 0.5);
		}

		public static int ScaleY(int y)
		{
			return (int)(y * s_ScaleY + 0.5);
		}

		/// <summary>
		/// True when either axis is above 96 DPI. It decides the image art and icon size as well as
		/// whether ScaleRect scales at all.
		/// </summary>
		public static bool IsHighResDisplay()
		{
			return ((s_ScaleX > 1.0) || (s_ScaleY > 1.0));
		}

		/// <summary>
		/// At exactly 2× each value is doubled by a left shift. Other high-DPI factors use rounded
		/// floating-point math. At 96 DPI the rectangle is returned unchanged.
		/// </summary>
		public static Rectangle ScaleRect(Rectangle rect)
		{
			if (s_ScaleX == 2 && s_ScaleY == 2)
			{
				rect = new Rectangle(rect.X << 1, rect.Y << 1, rect.Width << 1, rect.Height << 1);
			}
			else if (IsHighResDisplay()) // Use slower floating-point scaling
			{
				rect = new Rectangle((int)(rect.X * s_ScaleX + 0.5), (int)(rect.Y * s_ScaleY + 0.5), (int)(rect.Width * s_ScaleX + 0.5), (int)(rect.Height * s_ScaleY + 0.5));
			}
			return rect;
		}

		#region DllImportMethods
		[DllImport("coredll.dll")]
		static extern bool SHCreateShortcut(string shortcut, string target);
		[DllImport("coredll.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);
		[DllImport("coredll.dll")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
		[DllImport("coredll.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
		[DllImport("coredll.dll")]
		private static extern bool GetDiskFreeSpaceEx(string directoryName, out long freeBytesAvailable, out long totalBytes, out long totalFreeBytes);
		/// <summary>
		/// All optional pointers are passed as zero, so the process starts with default security,
		/// environment, working directory and startup information.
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

		/// <summary>
		/// Used together to load the setup DLL from the product's install path around the
		/// DnzStartup and DnzShutdown calls.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern System.IntPtr LoadLibrary(string lpLibFileName);
		[DllImport("coredll.dll")]
		public static extern int FreeLibrary(System.IntPtr hModule);

		/// <summary>
		/// Declared by DLL file name only. Loading the module first by its full path lets these
		/// calls find it while it stays loaded.
		/// </summary>
		[DllImport("DnzCESetup.dll")]
		public static extern int DnzStartup();
		[DllImport("DnzCESetup.dll")]
		public static extern int DnzShutdown();
		
		private enum GetDeviceCapsEnum : int
		{
			LOGPIXELSX = 88,
			LOGPIXELSY = 90,
		}
		#endregion

		/// <summary>
		/// Reads the logical pixels per inch of the screen device context and divides by 96. 192
		/// DPI gives 2.0 and 96 DPI gives 1.0.
		/// </summary>
		private void InitializeScale()
		{
			IntPtr hdc = GetDC(IntPtr.Zero);
			s_ScaleX = (double)GetDeviceCaps(hdc, (int)GetDeviceCapsEnum.LOGPIXELSX) / 96L;
			s_ScaleY = (double)GetDeviceCaps(hdc, (int)GetDeviceCapsEnum.LOGPIXELSY) / 96L;
			ReleaseDC(IntPtr.Zero, hdc);
		}
		
		/// <summary>
		/// A tap on the checkbox toggles it, and a tap on the info icon opens a product page. The
		/// tapped row always becomes the active row.
		/// </summary>
		private void updaterList_CellClick(object sender, CellEventArgs e)
		{
			if (UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled] == e.Cell.Name)
			{
				SwitchCheck (e.DataRow, e.Cell.CellSource.ColumnName);
			}
			else if ("InfoCell" == e.Cell.Name)
			{
				string strURL = e.DataRow[(int)UpdaterItem.ColIndices.ProductInfoUrl] as string;
				string strURL2 = e.DataRow[(int)UpdaterItem.ColIndices.ProductChangeLogUrl] as string;
				string strLink = string.Empty;
				if (null == strURL)
				{
					strURL = string.Empty;
				}
				if (null == strURL2)
				{
					strURL2 = string.Empty;
				}
				// Rows below the other-titles header are products that are not installed, so they
				// prefer the product info page. Rows above it prefer the change log. Either one
				// falls back to the other when empty.
				if (m_UpdaterList.DataRows.IndexOf(e.DataRow) > m_UpdaterList.DataRows.IndexOf(m_RowOtherAppsHeader))
				{
					//Transfer Queue. Change Log comes second.
					strLink = strURL != string.Empty? strURL : strURL2;
				}
				else
				{
					//Required Products & Installed Products. Change Log comes first.
					strLink = strURL2 != string.Empty? strURL2 : strURL;
				}
				if (strLink != string.Empty)
				{
					// Starts iexplore with the URL as its command line. Nothing happens when both
					// URLs are empty.
					CreateProcess("iexplore", strLink, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				}
			}
			m_UpdaterList.ActiveRowIndex = e.RowIndex;
		}

		/// <summary>
		/// Shared by the form and the list. Up and Down move only among item rows, and Enter
		/// toggles the active row's checkbox.
		/// </summary>
		private void updaterList_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Down:				
				// Steps forward until the newly active row uses the selected item template, which
				// skips header rows. If the last row is reached and is a header, the selection is
				// cleared to -1.
				if (m_UpdaterList.ActiveRowIndex < m_UpdaterList.DataRows.Count - 1)
				{
					do
					{
						m_UpdaterList.ActiveRowIndex++;
					} while (m_UpdaterList.ActiveRowIndex < m_UpdaterList.DataRows.Count - 1 &&
						m_UpdaterList.SelectedRow.CurrentTemplateIndex != m_UpdaterList.SelectedTemplateIndex);
					if (m_UpdaterList.SelectedRow.CurrentTemplateIndex != m_UpdaterList.SelectedTemplateIndex)
					{
						m_UpdaterList.ActiveRowIndex = -1;
					}
				}
				break;

			case Keys.Up:
				// Walks backward to the nearest item row, stopping at index 1. Index 0 is always
				// the required header. A count of 3 means only the headers exist, so there is
				// nothing to move to.
				if (m_UpdaterList.ActiveRowIndex > 1 && m_UpdaterList.DataRows.Count > 3)
				{
					int index = m_UpdaterList.ActiveRowIndex;
					do
					{
						index--;
					} while (index > 1 && m_UpdaterList.DataRows[index].CurrentTemplateIndex != m_UpdaterList.TemplateIndex);
					if (m_UpdaterList.DataRows[index].CurrentTemplateIndex == m_UpdaterList.TemplateIndex)
					{
						m_UpdaterList.ActiveRowIndex = index;
					}
				}
				else if (m_UpdaterList.ActiveRowIndex == -1 && m_UpdaterList.DataRows.Count > 3)
				{
					// From no selection, Up jumps to the last row.
					m_UpdaterList.ActiveRowIndex = m_UpdaterList.DataRows.Count - 1;
				}
				break;

			case Keys.Enter:
				// Requires an active row; -1 means none is selected.
				if (m_UpdaterList.ActiveRowIndex >= 0)
				{
					SwitchCheck (m_UpdaterList.DataRows[m_UpdaterList.ActiveRowIndex], UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled]);
				}
				break;
			}

		}

		/// <summary>
		/// A boolean value is inverted, and Checked and Unchecked are swapped. Any other check
		/// state, such as the blue marks given to dependencies, is left unchanged, so required rows
		/// cannot be unchecked.
		/// </summary>
		private void SwitchCheck (Row row, string sourceColumn)
		{
			object objChecked = row[sourceColumn];
			if (objChecked is Boolean)
			{
				bool bChecked = (bool) objChecked;
				bChecked = !bChecked;
				row[sourceColumn] = bChecked;
			}
			else if (objChecked is CheckBoxCell.CheckState)
			{
				switch ((CheckBoxCell.CheckState) objChecked)
				{
					case CheckBoxCell.CheckState.Checked:
						row[sourceColumn] = CheckBoxCell.CheckState.Unchecked;
						break;
					case CheckBoxCell.CheckState.Unchecked:
						row[sourceColumn] = CheckBoxCell.CheckState.Checked;
						break;
				}
			}
		}
		/// <summary>
		/// On Pocket PC with the input panel enabled, the list shrinks to the visible desktop.
		/// Otherwise it fills the client area.
		/// </summary>
		private void AdvancedListSetSize()
		{
			if (m_DeviceType == DeviceType.PocketPC && inputPanel1.Enabled)
			{
				m_UpdaterList.Size = new System.Drawing.Size(inputPanel1.VisibleDesktop.Width, inputPanel1.VisibleDesktop.Height);
			}
			else
			{
				m_UpdaterList.Size = this.ClientSize;
				
			}
		}
		#endregion

		#region FormUpdaterList_Load and other member methods
		/// <summary>
		/// Builds the list inside BeginInit/EndInit and fills the location submenu. It then either
		/// starts loading the catalogue or, after a successful restart file read, resumes
		/// installing at once.
		/// </summary>
		private void FormUpdaterList_Load(object sender, System.EventArgs e)
		{
			StatusLog.Trace("FormUpdaterList_Load: Entered method.");
			try
			{
				InitializeAdvancedList();
				// The EndInit and DoEvents pair lets the "please wait" footer paint before the
				// templates are built, but only when no target product is set.
				if (m_ProductTarget == string.Empty)
				{	// Turn off drawing until product data is loaded (only if target product is unknown)
					m_UpdaterList.EndInit();
					Application.DoEvents();
					m_UpdaterList.BeginInit();
				}
				InitializeAdvancedListTemplates();
			}
			finally
			{
				m_UpdaterList.EndInit();
			}
			// The location choice exists only on OS major version 4 or lower, and only when there
			// is more than one entry, meaning main memory plus at least one storage card. The
			// first entry, main memory, starts out checked.
			if (Environment.OSVersion.Version.Major <= 4)
			{
				string[] storageCards = GetStorageCards(true);
				if (1 < storageCards.Length)
				{
					foreach (string card in storageCards)
					{
						MenuItem subItem = new MenuItem();
						subItem.Text = card;
						subItem.Click += new EventHandler(mitemLocationSubMenu_Click);
						mitemLocation.MenuItems.Add(subItem);
					}
					mitemLocation.MenuItems[0].Checked = true;
				}
			}
			// A missing, unreadable or empty restart file turns a /Restart launch into a normal
			// start.
			if (m_bRestarting)
			{
				m_bRestarting = ReadRestartFile();
			}
			if (!m_bRestarting)
			{
				// Reading ProductData creates the data object and starts the load.
				// FormUpdaterList_LoadComplete fills the list when the load finishes.
				NatProductData prodData = ProductData;
				ModifyMenus(true);
			}
			else
			{	// Continue previous installation
				StatusLog.Trace("FormUpdaterList_Load: Continuing previous installation.");
				SetStatusMsg(GetString("StatusInstallingSw"));
				m_CurrentState = UpdaterItem.StatusEnum.Pending;
				mitemInstall.Text = "Cancel";
				mitemInstall.Enabled = true;
				mitemLocation.Enabled = false;
				// m_CurrentState is Pending, so DoInstallWork first downloads any rows that the
				// restart file left Pending, then installs those already downloaded.
				DoInstallWork();
			}
			StatusLog.Trace("FormUpdaterList_Load: Exiting method.");
		}

		/// <summary>
		/// Handler given to the Downloader. An empty LastErr marks the active row as downloaded and
		/// records its destination once; otherwise the row is marked failed. Either way
		/// DoInstallWork moves on to the next Pending row.
		/// </summary>
		private void FormUpdaterList_DownloadComplete(object sender, System.EventArgs e)
		{
			if (m_Downloader.LastErr == string.Empty)
			{
				m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.DownloadComplete;
				m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.DownloadComplete];
				// Skips duplicates, so a retried download of the same file is deleted only once at
				// cleanup.
				int index = m_Downloads.IndexOf(m_Downloader.Destination);
				if (index == -1)
				{
					m_Downloads.Add(m_Downloader.Destination);
				}
			}
			else
			{
				m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.DownloadFailed;
				m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.DownloadFailed];
			}
			DoInstallWork();
		}

		/// <summary>
		/// Re-detects the active row's install state rather than trusting the installer. Only
		/// UpToDate counts as installed, and such a row gets the blue check mark that Install
		/// ignores on a retry.
		/// </summary>
		private void FormUpdaterList_InstallComplete(object sender, System.EventArgs e)
		{
			if (!m_bCancelRequested)
			{
				AppInstallState appState = DetectAppInstallState(m_ActiveRow);
				UpdaterItem.StatusEnum status = (AppInstallState.UpToDate == appState)? 
					UpdaterItem.StatusEnum.Installed : UpdaterItem.StatusEnum.InstalledFailed;
				m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = status;
				m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)status];
				if (UpdaterItem.StatusEnum.Installed == status)
				{
					m_ActiveRow[(int)UpdaterItem.ColIndices.Enabled] = CheckBoxCell.CheckState.CheckMarkOnlyBlue;
				}
				DoInstallWork();
			}
			else
			{	// Canceled
				InstallCancel();
			}
		}

		/// <summary>
		/// The Downloading status text is a format string that receives the downloader's percent
		/// complete.
		/// </summary>
		private void FormUpdaterList_ProgressNotify(object sender, System.EventArgs e)
		{
			m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Downloading;
			m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = string.Format(UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Downloading], m_Downloader.PercentComplete);
		}

		/// <summary>
		/// Passed to Downloader.Cancel. When a cancel cannot finish immediately, this completes it
		/// later; the prompt is skipped because m_bCancelRequested is already set.
		/// </summary>
		private void FormUpdaterList_ThreadExitNotify(object sender, System.EventArgs e)
		{
			InstallCancel();
		}
		
		/// <summary>
		/// Runs when the catalogue has loaded. A target product gets its dependency list. Otherwise
		/// the catalogue's updater entry is checked first, and the full product list is built only
		/// when no newer updater is accepted.
		/// </summary>
		private void FormUpdaterList_LoadComplete(object sender, System.EventArgs e)
		{
			if (!m_bRestarting)
			{
				SetStatusMsg(string.Empty);
				// The startup shortcut goes in before the rows are added, so an interrupted silent
				// install can relaunch.
				if (m_ProductTarget != string.Empty)
				{
					AddAutoRestart();
					AddNode(m_ProductTarget, false, false);
					// Only the three header rows exist, meaning every dependency is already up to
					// date, so the form finishes and closes without showing work.
					if (3 == m_UpdaterList.DataRows.Count)
					{	// No required products (besides updater itself)
						m_CurrentState = UpdaterItem.StatusEnum.Finished;
						Close();
						RemoveAutoRestart();
					}
				}
				else
				{
					foreach(XmlNode node in ProductData.XmlConfig.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
					{
						if (node.Attributes[NatTags.ATTRIBUTE_NAME].Value == NatTags.PRODUCT_NAME_UPDATERPPC_1)
						{
							XmlAttribute xmlAttrVer = node.Attributes[NatTags.ATTRIBUTE_VERSION];
							XmlAttribute xmlAttrBld = node.Attributes[NatTags.ATTRIBUTE_BUILD];
							// Version and build are joined with a dot. Version "1.2" and build
							// "300" give "1.2.300", which is compared with this assembly's
							// version.
							string ver =  ((null != xmlAttrVer)? xmlAttrVer.Value : string.Empty) + "." + 
											((null != xmlAttrBld)? xmlAttrBld.Value.ToString() : string.Empty);
							Version currVersion = this.GetType().Assembly.GetName().Version;
							Version newVersion = new Version(ver);
							if (newVersion > currVersion)
							{
								DialogResult dlgRes = MessageBox.Show(GetString("ErrMsgNewUpdater"), this.Text, 
									MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
								if (DialogResult.OK == dlgRes)
								{
									m_bInstallingUpdater = true;
									// The updater row is added as a dependency and installed at
									// once. DoInstallWork sees m_bInstallingUpdater and uses
									// InstallUpdater.
									AddNode(node, true, false);
									Install();
								}
								else
								{
									Close();
								}
								return;
							}
							break;
						}
					}
					// Reached only when no newer updater exists in the catalogue, or when the
					// catalogue has no updater entry at all.
					AddAllProductNode();
				}
			}
			if (m_CurrentState != UpdaterItem.StatusEnum.Finished)
			{	// AddRestartFile may have already set to Finished
				mitemInstall.Enabled = true;
				mitemLocation.Enabled = true;
				mitemClose.Enabled = true;
			}
		}

		/// <summary>
		/// Can fire before Load has created the list, hence the null check.
		/// </summary>
		private void FormUpdaterList_Resize(object sender, System.EventArgs e)
		{
			if (null != m_UpdaterList)
			{
				AdvancedListSetSize();
			}
		}

		/// <summary>
		/// Adds every product listed for this device type. If the document has no root element, the
		/// user can retry the web load or close.
		/// </summary>
		private void AddAllProductNode()
		{
			XmlNode root = ProductData.XmlConfig.DocumentElement;
			m_UpdaterList.BeginInit();
			try 
			{
				if (null != root)
				{
					foreach (XmlNode child in root.ChildNodes)
					{
						// Pocket PC and Smartphone each read their own product list. Devices of
						// any other type match neither list, so no products are added for them.
						if((DeviceType.PocketPC == m_DeviceType && NatTags.ELEMENT_PRODUCT_LIST_PPC == child.Name) ||
							(DeviceType.Smartphone == m_DeviceType && NatTags.ELEMENT_PRODUCT_LIST_SP == child.Name))
						{
							foreach (XmlNode item in child.ChildNodes)
							{
								XmlAttribute xmlAttrHidden = item.Attributes[NatTags.ATTRIBUTE_HIDDEN];
								// Hidden products are passed on to AddNode, which lists them only
								// when they are already installed.
								bool bHidden = ((null != xmlAttrHidden) ? System.Convert.ToBoolean(xmlAttrHidden.Value) : false);
								AddNode(item.InnerText, false, bHidden);
							}
						}
					}
				}
				else
				{	// in case product data is unavailable or corrupt
					DialogResult dlgRes = MessageBox.Show(GetString("ErrMsgNoProductData"), this.Text, 
						MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					if (DialogResult.Retry == dlgRes)
					{
						// Starts a new web load on the same product data object, whose completion
						// handler is FormUpdaterList_LoadComplete.
						m_ProductData.LoadFromWeb();
					}
					else
					{
						Close();
					}
				}
			}
			finally
			{
				// EndInit is skipped when Close has already run, so the closed form's list is not
				// touched again.
				if (! m_bAppClosed)
				{
					m_UpdaterList.EndInit();
				}
			}
		}

		/// <summary>
		/// Looks up the first catalogue product whose name attribute equals the given name. An
		/// unknown name adds nothing.
		/// </summary>
		private void AddNode(string name, bool bDependency, bool bHidden)
		{
			foreach(XmlNode node in ProductData.XmlConfig.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
			{
				if (node.Attributes[NatTags.ATTRIBUTE_NAME].Value == name)
				{
					AddNode(node, bDependency, bHidden);
					break;
				}
			}
		}
		
		/// <summary>
		/// Adds one catalogue product as a row when the filters allow it, then walks its
		/// dependencies if it is present on the device. Products that are not installed get their
		/// dependencies added later by Install.
		/// </summary>
		private void AddNode(XmlNode node, bool bDependency, bool bHidden)
		{
			AppInstallState appState = AppInstallState.NotInstalled;
			// In dependencies-only mode a top-level product is not listed. It is treated as
			// UpToDate so that its dependencies are still walked.
			if (!m_bDependenciesOnly || bDependency)
			{
				XmlAttribute xmlAttrName = node.Attributes[NatTags.ATTRIBUTE_NAME];
				XmlAttribute xmlAttrVer = node.Attributes[NatTags.ATTRIBUTE_VERSION];
				XmlAttribute xmlAttrBld = node.Attributes[NatTags.ATTRIBUTE_BUILD];
				XmlAttribute xmlAttrRegName = node.Attributes[NatTags.ATTRIBUTE_REGISTRY_NAME];
				XmlAttribute xmlAttrBeta = node.Attributes[NatTags.ATTRIBUTE_BETA];

				string name = (null != xmlAttrName)? xmlAttrName.Value : string.Empty;
				string ver = ((null != xmlAttrVer)? xmlAttrVer.Value : string.Empty) + "." + 
								((null != xmlAttrBld)? xmlAttrBld.Value.ToString() : string.Empty);
				string regName = (null != xmlAttrRegName)? xmlAttrRegName.Value : string.Empty;
				bool isBeta = (null != xmlAttrBeta);

				appState = DetectAppInstallState(name, regName, ver, isBeta);
				// A dependency is listed unless it is already up to date, and a hidden product is
				// listed only once installed. For example, a hidden product that is not installed
				// is skipped, while an old dependency is shown.
				if ((!bDependency || appState != AppInstallState.UpToDate) && (!bHidden || AppInstallState.NotInstalled != appState))
				{
					XmlAttribute xmlAttrPriority = node.Attributes[NatTags.ATTRIBUTE_PRIORITY];
					// Priority defaults to 5 and orders the rows in the required section.
					int priority = (null != xmlAttrPriority) ? System.Convert.ToInt32(xmlAttrPriority.Value) : 5;
					XmlElement dlLink = null;
					string downloadFile = string.Empty;			
					// The package link is chosen by OS major version: 3 selects the ARM link, 4
					// the ARMv4 link, and anything else the ARMv4I link.
					switch(System.Environment.OSVersion.Version.Major)
					{
						case 3:
							dlLink = node[NatTags.ELEMENT_DOWNLOAD_LINK_ARM];
							break;
						case 4:
							dlLink = node[NatTags.ELEMENT_DOWNLOAD_LINK_ARMV4];
							break;					
						default: // 5, Windows Mobile 5 and above
							dlLink = node[NatTags.ELEMENT_DOWNLOAD_LINK_ARMV4I];
							break;
					}
					if (null != dlLink)
					{
						downloadFile = dlLink.InnerText.Trim();
					}
					// A product without a link for this platform gets no row, but its dependencies
					// are still walked below.
					if (string.Empty != downloadFile)
					{
						XmlAttribute xmlAttrDisplayName = node.Attributes[NatTags.ATTRIBUTE_DISPLAYABLE_NAME];
						string displayName = (null != xmlAttrDisplayName)? xmlAttrDisplayName.Value : name;
						XmlAttribute xmlAttrInstallDir = node.Attributes[NatTags.ATTRIBUTE_INSTALL_DIR];
						// The display name defaults to the product name, and the install folder
						// defaults to the display name.
						string installDir = (null != xmlAttrInstallDir)? xmlAttrInstallDir.Value : displayName;
						XmlElement infoLink = node[NatTags.ELEMENT_PRODUCT_INFO];
						string productInfoUrl = (null != infoLink)? infoLink.InnerText.Trim() : string.Empty;
						XmlElement logLink = node[NatTags.ELEMENT_CHANGE_LOG_LINK];
						string productLogUrl = (null != logLink)? logLink.InnerText.Trim() : string.Empty;
						UpdaterItem listItem = new UpdaterItem(name, displayName, ver, downloadFile, productInfoUrl, productLogUrl, installDir, priority, regName, isBeta, s_ResMan);
						UpdaterListAddItem(listItem, bDependency, appState);
					}
				}
			}
			else
			{
				appState = AppInstallState.UpToDate;
			}
			// Dependencies of a product that is not installed are skipped here, because Install
			// adds them only when that product is actually selected.
			if (AppInstallState.NotInstalled != appState)
			{
				AddDependentNodes(node);
			}
		}

		/// <summary>
		/// Finds the named product and adds its missing dependencies, batching list updates between
		/// BeginInit and EndInit.
		/// </summary>
		private void AddDependentNodes (string name)
		{
			m_UpdaterList.BeginInit();
			try
			{
				foreach(XmlNode node in ProductData.XmlConfig.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
				{
					if (node.Attributes[NatTags.ATTRIBUTE_NAME].Value == name)
					{
						AddDependentNodes(node);
						break;
					}
				}
			}
			finally
			{
				m_UpdaterList.EndInit();
			}
		}

		/// <summary>
		/// Each dependency child is added as a required row unless a row with that exact name
		/// already exists. Up-to-date dependencies never get a row, so they are checked again on
		/// each call.
		/// </summary>
		private void AddDependentNodes (XmlNode node)
		{
			foreach (XmlNode depNode in node.ChildNodes)
			{
				if (depNode.Name == NatTags.ELEMENT_DEPENDENCY)
				{
					bool bAlreadyExists = false;
					foreach (Row rItem in m_UpdaterList.DataRows)
					{
						if ((string)rItem[(int)UpdaterItem.ColIndices.Name] == depNode.InnerText)
						{
							bAlreadyExists = true;
							break;
						}
					}
					if (!bAlreadyExists)
					{
						AddNode(depNode.InnerText, true, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string until the ResourceManager exists. ResourceManager.GetString
		/// returns null for an unknown name.
		/// </summary>
		public static string GetString(string strName)
		{
			string strVal = string.Empty;
			if (null != s_ResMan)
			{
				strVal = s_ResMan.GetString(strName);
			}
			return strVal;
		}

		/// <summary>
		/// Re-detects a listed row from its stored fields. The IsBeta field must hold a bool for
		/// the cast to succeed.
		/// </summary>
		private AppInstallState DetectAppInstallState(Row row)
		{
			string name = row.StringData[(int)UpdaterItem.ColIndices.Name];
			string version = row.StringData[(int)UpdaterItem.ColIndices.Version];
			string regName = row.StringData[(int)UpdaterItem.ColIndices.RegName];
			bool isBeta = (bool)row[(int)UpdaterItem.ColIndices.IsBeta];

			return DetectAppInstallState(name, regName, version, isBeta);
		}

		private AppInstallState DetectAppInstallState(XmlNode node)
		{
			XmlAttribute xmlAttrName = node.Attributes[NatTags.ATTRIBUTE_NAME];
			XmlAttribute xmlAttrVer = node.Attributes[NatTags.ATTRIBUTE_VERSION];
			XmlAttribute xmlAttrBld = node.Attributes[NatTags.ATTRIBUTE_BUILD];
			XmlAttribute xmlAttrRegName = node.Attributes[NatTags.ATTRIBUTE_REGISTRY_NAME];
			XmlAttribute xmlAttrBeta = node.Attributes[NatTags.ATTRIBUTE_BETA];

			string name = (null != xmlAttrName)? xmlAttrName.Value : string.Empty;
			string ver = ((null != xmlAttrVer)? xmlAttrVer.Value : string.Empty) + "." + 
							((null != xmlAttrBld)? xmlAttrBld.Value.ToString() : string.Empty);
			string regName = (null != xmlAttrRegName)? xmlAttrRegName.Value : string.Empty;
			bool isBeta = (null != xmlAttrBeta);

			return DetectAppInstallState(name, regName, ver, isBeta);
		}

		/// <summary>
		/// Runtime and database components have dedicated detectors keyed by catalogue product
		/// name. Every other product is looked up under NatSwRegKey plus its registry name.
		/// </summary>
		private AppInstallState DetectAppInstallState(string name, string regName, string version, bool isBeta)
		{
			AppInstallState state;
			if (name == NatTags.PRODUCT_NAME_NETCF_1)
			{
				state = DetectNetcfV1InstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_NETCF_2)
			{
				state = DetectNetcfV2InstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_SQLCE_2)
			{
				state = DetectSqlceInstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_SQLMOBILE_3)
			{
				state = DetectSqlMobileV3InstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_SQLMOBILE_REPL_3)
			{
				state = DetectSqlMobileReplV3InstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_SQLCE_35)
			{
				state = DetectSQLCEV35InstallState(version);
			}
			else if (name == NatTags.PRODUCT_NAME_SQLCE_REPL_35)
			{
				state = DetectSQLCEReplV35InstallState(version);
			}
			else
			{	// all other apps
				state = DetectDordenexAppInstallState(regName, version, isBeta);
			}
			return state;
		}

		/// <summary>
		/// Reads the product's "Version" string value. Only the same major version counts as
		/// installed. For a beta, minor and build must also match exactly.
		/// </summary>
		private AppInstallState DetectDordenexAppInstallState(string regName, string version, bool isBeta)
		{
			RegistryKey	key = Registry.LocalMachine.OpenSubKey(NatSwRegKey + regName);
			AppInstallState state = AppInstallState.NotInstalled;
			if (null != key)
			{
				object valueObj = key.GetValue("Version");
				if (null != valueObj && valueObj is string)
				{
					System.Version curVersion = new System.Version((string)valueObj);
					System.Version newVersion = new System.Version(version);
					// Example for a non-beta: installed 2.1.0 against required 2.0.5 gives
					// UpToDate; 2.0.9 against 2.1.0 gives UpdateAvailable; 3.0 against 2.5 has a
					// different major version and stays NotInstalled.
					if (curVersion.Major == newVersion.Major &&
						(!isBeta || (curVersion.Minor == newVersion.Minor && curVersion.Build == newVersion.Build)))
					{
						if (curVersion >= newVersion)
						{
							if (curVersion.Minor >= newVersion.Minor)
							{
								state = AppInstallState.UpToDate;
							}
						}
						else
						{
							state = AppInstallState.UpdateAvailable;
						}
					}
				}
				key.Close();
				key.Dispose();
			}
			return state;
		}

		/// <summary>
		/// Both runtime versions share one registry check, because each installed runtime version
		/// is stored as a value name under the same key.
		/// </summary>
		private AppInstallState DetectNetcfV1InstallState(string requiredVersion)
		{
			return DetectNetcfInstallState(requiredVersion);
		}

		private AppInstallState DetectNetcfV2InstallState(string requiredVersion)
		{
			return DetectNetcfInstallState(requiredVersion);
		}

		/// <summary>
		/// The starting state is NotInstalled when the required major version is higher than the
		/// running runtime's, and UpdateAvailable otherwise. Then every value name under the key is
		/// tried as a version.
		/// </summary>
		private AppInstallState DetectNetcfInstallState(string requiredVersion)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETCompactFramework");
			Version reqVer = new Version(requiredVersion);
			AppInstallState state = (reqVer.Major>Environment.Version.Major)? AppInstallState.NotInstalled : AppInstallState.UpdateAvailable;
			if (null != key)
			{
				string[] versions = key.GetValueNames();
				foreach(string ver in versions)
				{
					try
					{
						// Value names that do not parse as versions throw and are skipped.
						// Example: required 2.0.7045.0 with a value "2.0.5238.0" gives
						// UpdateAvailable through the same major, while a value "2.0.7045.0" gives
						// UpToDate and stops the search.
						Version currVer = new Version(ver);
						if (currVer >= reqVer) // Equal to or greater version
						{
							state = AppInstallState.UpToDate;
							break;
						}
						else if (reqVer.Major == currVer.Major)
						{
							state = AppInstallState.UpdateAvailable;
						}
					}
					catch{}
				}
				key.Close();
				key.Dispose();
			}
			return state;
		}

		/// <summary>
		/// Registry data alone is not trusted. An UpToDate result is confirmed by loading the
		/// strong-named SQL CE assembly and creating and disposing an SqlCeEngine. Any failure
		/// leaves UpdateAvailable.
		/// </summary>
		private AppInstallState DetectSqlceInstallState(string requiredVersion)
		{
			AppInstallState state = DetectSqlInstallState(requiredVersion, @"SOFTWARE\Microsoft\SQLCE 2.0");
			if (AppInstallState.UpToDate == state)
			{	// Verify SQL CE server is installed
				state = AppInstallState.UpdateAvailable;
				System.Reflection.Assembly assembly;
				try
				{
					assembly = System.Reflection.Assembly.Load("System.Data.SqlServerCe, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=969DB8053D3322AC");
					foreach (Type type in assembly.GetTypes())
					{
						if (type.Name == "SqlCeEngine")
						{
							object classConn = Activator.CreateInstance(type);
							IDisposable dispConn = (classConn as IDisposable);
							if (null != dispConn)
							{
								dispConn.Dispose();
								state = AppInstallState.UpToDate;
							}
							break;
						}
					}
				} 
				catch (Exception)
				{
					return state;
				}
			}
			return state;
		}

		private AppInstallState DetectSqlMobileV3InstallState(string requiredVersion)
		{
			return DetectSqlInstallState(requiredVersion, @"SOFTWARE\Microsoft\SQL Mobile 2005");
		}

		/// <summary>
		/// The native engine's "Version" string under the v3.5 key is checked first. Only when that
		/// key or value is missing does it fall back to the Core key's numeric version values.
		/// </summary>
		private AppInstallState DetectSQLCEV35InstallState(string requiredVersion)
		{
			AppInstallState state = AppInstallState.NotInstalled;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition\v3.5");
			if (null != key)
			{	// Native driver is installed
				object valObj = key.GetValue("Version");
				if (null != valObj && valObj is string)
				{	// Check this before managed driver to address mixed-mode installations
					Version currVer = new Version((string)valObj);
					Version reqVer = new Version(requiredVersion);
					if (currVer >= reqVer)
					{
						state = AppInstallState.UpToDate;
					}
					else
					{
						state = AppInstallState.UpdateAvailable;
					}
				}
				key.Close();
				key.Dispose();
			}
			if (AppInstallState.NotInstalled != state)
			{
				return state;
			}
			return DetectSqlInstallState(requiredVersion, @"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition v3.5 Core");
		}

		/// <summary>
		/// Needs the MajorVersion, MinorVersion and BldNum DWORD values; if any is missing or not
		/// an integer, the result is NotInstalled.
		/// </summary>
		private AppInstallState DetectSqlInstallState(string requiredVersion, string regKeyName)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(regKeyName);
			AppInstallState state = AppInstallState.NotInstalled;
			if (null != key)
			{
				object majorObj = key.GetValue("MajorVersion");
				if (null != majorObj && majorObj is int)
				{
					object minorObj = key.GetValue("MinorVersion");
					if (null != minorObj && minorObj is int)
					{
						object bldObj = key.GetValue("BldNum");
						if (null != bldObj && bldObj is int)
						{
							// The revision is fixed at 0. Values 3, 0, 5300 against a required
							// "3.0.5300" compare as 3.0.5300.0 ≥ 3.0.5300, which is UpToDate,
							// because an unspecified revision sorts lower.
							Version currVer = new Version((int)majorObj, (int)minorObj, (int)bldObj, 0);
							Version reqVer = new Version(requiredVersion);
							if (currVer >= reqVer)
							{
								state = AppInstallState.UpToDate;
							}
							else
							{
								state = AppInstallState.UpdateAvailable;
							}
						}
					}
				}
				key.Close();
				key.Dispose();
			}
			return state;
		}

		/// <summary>
		/// Only a non-zero integer "Instl" value counts. The result is UpToDate or NotInstalled,
		/// never UpdateAvailable.
		/// </summary>
		private AppInstallState DetectSqlMobileReplV3InstallState(string requiredVersion)
		{
			RegistryKey key= Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apps\Microsoft SQL Mobile 2005 Replication");
			AppInstallState state = AppInstallState.NotInstalled;
			if (null != key)
			{
				object valObj;
				valObj = key.GetValue("Instl");
				if (null != valObj && valObj is int && (int)valObj != 0)
				{
					state = AppInstallState.UpToDate;
				}
				key.Close();
				key.Dispose();
			}
			return state;
		}

		/// <summary>
		/// An older replication component is re-judged by the SQL CE 3.5 engine check, whose result
		/// then stands.
		/// </summary>
		private AppInstallState DetectSQLCEReplV35InstallState(string requiredVersion)
		{
			AppInstallState state = DetectSqlInstallState(requiredVersion, @"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition v3.5 Replication");
			if (AppInstallState.UpdateAvailable == state)
			{
				state = DetectSQLCEV35InstallState(requiredVersion);
			}
			return state;
		}
		
		/// <summary>
		/// Finds the product's registry name in the catalogue, falling back to NatDnzDefaultKey. It
		/// then loads the setup DLL from that product's InstallPath and calls DnzShutdown. Failures
		/// are logged, and the guard flag stays false so a later call can try again.
		/// </summary>
		private void ShutdownDayNotez()
		{
			if (m_HasShutdownDayNotez == false)
			{
				try
				{
					string dnzProdName = NatDnzDefaultKey;
					// All product nodes are scanned, so when several match, the last match decides
					// the registry name.
					foreach(XmlNode node in ProductData.XmlConfig.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
					{
						if (node.Attributes[NatTags.ATTRIBUTE_NAME].Value == NatTags.PRODUCT_NAME_DAYNOTEZPPC_1)
						{
							XmlAttribute xmlAttrRegName = node.Attributes[NatTags.ATTRIBUTE_REGISTRY_NAME];
							if (null != xmlAttrRegName)
							{
								dnzProdName = xmlAttrRegName.Value;
							}
						}
					}
					RegistryKey	regKey = Registry.LocalMachine.OpenSubKey(NatSwRegKey + dnzProdName);
					if (null != regKey)
					{
						object valObj = regKey.GetValue(NatSwInstallValue);
						if (null != valObj && valObj is string)
						{	// Shutdown DayNotez before installing
							// The module handle is freed right after the call. The flag is set
							// only when the DLL actually loaded.
							System.IntPtr hLib = LoadLibrary((string)valObj + DnzSetupDLL);
							if (hLib != IntPtr.Zero)
							{
								DnzShutdown();
								FreeLibrary(hLib);
								m_HasShutdownDayNotez = true;
							}
						}
						regKey.Close();
						regKey.Dispose();
					}
				}
				catch (Exception e)
				{
					StatusLog.Log("ShutdownDayNotez: Caught exception: " + e.Message);
				}	
			}
		}

		/// <summary>
		/// Mirror of the shutdown routine: the same key and DLL lookup, but it calls DnzStartup and
		/// clears the guard flag. It runs whether or not a shutdown happened.
		/// </summary>
		private void StartupDayNotez()
		{
			try
			{
				string dnzProdName = NatDnzDefaultKey;
				foreach(XmlNode node in ProductData.XmlConfig.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
				{
					if (node.Attributes[NatTags.ATTRIBUTE_NAME].Value == NatTags.PRODUCT_NAME_DAYNOTEZPPC_1)
					{
						XmlAttribute xmlAttrRegName = node.Attributes[NatTags.ATTRIBUTE_REGISTRY_NAME];
						if (null != xmlAttrRegName)
						{
							dnzProdName = xmlAttrRegName.Value;
						}
					}
				}
				RegistryKey	regKey = Registry.LocalMachine.OpenSubKey(NatSwRegKey + dnzProdName);
				if (null != regKey)
				{
					object valObj = regKey.GetValue(NatSwInstallValue);
					if (null != valObj && valObj is string)
					{	// Restart DayNotez
						System.IntPtr hLib = LoadLibrary((string)valObj + DnzSetupDLL);
						if (hLib != IntPtr.Zero)
						{
							DnzStartup();
							FreeLibrary(hLib);
							m_HasShutdownDayNotez = false;
						}
					}
					regKey.Close();
					regKey.Dispose();
				}
			}
			catch (Exception e)
			{
				StatusLog.Log("StartupDayNotez: Caught exception: " + e.Message);
			}	
		}

		/// <summary>
		/// An empty message hides the footer row; any other message is written to its single cell
		/// and the footer is shown.
		/// </summary>
		private void SetStatusMsg(string message)
		{
			if (message != string.Empty)
			{
				m_UpdaterList.FooterRow[0] = message;
				m_UpdaterList.ShowFooter = true;
			}
			else
			{
				m_UpdaterList.ShowFooter = false;
			}
		}

		/// <summary>
		/// Chooses the checkbox state and status for a new row. Dependencies get a blue X when work
		/// is needed and a blue check mark when up to date. Other products start checked only when
		/// an update is available.
		/// </summary>
		private void UpdaterListAddItem (UpdaterItem item, bool bDependency, AppInstallState appInstallState)
		{
			UpdaterItem.StatusEnum status;			
			CheckBoxCell.CheckState bEnabled;
			if (bDependency)
			{
				bEnabled = 
						AppInstallState.UpToDate != appInstallState? 
							CheckBoxCell.CheckState.XMarkOnlyBlue :
							CheckBoxCell.CheckState.CheckMarkOnlyBlue;
			}
			else
			{
				bEnabled = 
					AppInstallState.UpdateAvailable == appInstallState? 
							CheckBoxCell.CheckState.Checked :
							CheckBoxCell.CheckState.Unchecked; 
			}

			if (AppInstallState.UpToDate == appInstallState)
			{
				status = UpdaterItem.StatusEnum.UpToDate;
			}
			else if (bDependency)
			{
				status = UpdaterItem.StatusEnum.RequiredUpdate;
			}
			else if (AppInstallState.UpdateAvailable == appInstallState)
			{
				status = UpdaterItem.StatusEnum.UpdateAvailable;
			}
			else
			{
				status = UpdaterItem.StatusEnum.None;
			}
							
			UpdaterListAddItem(item, bDependency, appInstallState, bEnabled, status);
		}

		/// <summary>
		/// Places the row in its section: by ascending priority under the required header, and by
		/// name under the installed or other-titles header. It then sets the checkbox, status and
		/// status text. The restart path passes its saved values here directly.
		/// </summary>
		private void UpdaterListAddItem (UpdaterItem item, bool bDependency, AppInstallState appInstallState, CheckBoxCell.CheckState bEnabled, UpdaterItem.StatusEnum status)
		{
			Row row = new Row(m_UpdaterList.TemplateIndex, m_UpdaterList.SelectedTemplateIndex, item, m_ItemMapping);
			if (bDependency)
			{
				// The walk stops at the first row whose priority is not an int or is greater than
				// the new one. Equal priorities keep their insertion order: with 1, 5, 5 already
				// present, a new 5 goes after both. The installed header that follows always ends
				// the walk.
				int	index = m_UpdaterList.DataRows.IndexOf(m_RowDependenciesHeader);
				++index;
				while (true)
				{
					Row r = m_UpdaterList.DataRows[index];
					object priority = r[UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Priority]];
					if (null == priority || !(priority is int) || item.Priority < (int)priority)
					{	// Sort numerically
						break;
					}
					++index;
				}
				// The first item to arrive makes the hidden header visible at height 16 with
				// automatic height.
				if (0 == m_RTDependenciesHeader.Height)
				{
					m_RTDependenciesHeader.CellTemplates[0].AutoHeight = true;
					m_RTDependenciesHeader.AutoHeight = true;
					m_RTDependenciesHeader.Height = 16;
				}
				m_UpdaterList.DataRows.Insert(index, row);
			}
			else if (AppInstallState.NotInstalled == appInstallState)
			{
				// The walk stops at the first row with a greater name or a non-string name,
				// meaning the next header, or at the end of the list. With "Alpha" and "Delta"
				// present, "Beta" goes between them.
				int	index = m_UpdaterList.DataRows.IndexOf(m_RowOtherAppsHeader);
				if (0 == m_RTOtherAppsHeader.Height)
				{
					m_RTOtherAppsHeader.CellTemplates[0].AutoHeight = true;
					m_RTOtherAppsHeader.AutoHeight = true;
					m_RTOtherAppsHeader.Height = 16;
				}
				++index;
				for (; index < m_UpdaterList.DataRows.Count; ++index)
				{
					Row r = m_UpdaterList.DataRows[index];
					object name = r[UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Name]];
					if (null == name || !(name is string) || 0 > item.Name.CompareTo((string)name))
					{	// Sort lexicographically
						break;
					}
				}
				if (index < m_UpdaterList.DataRows.Count)
				{
					m_UpdaterList.DataRows.Insert(index, row);
				}
				else
				{
					m_UpdaterList.DataRows.Add(row);
				}
			}
			else
			{
				int	index = m_UpdaterList.DataRows.IndexOf(m_RowInstalledAppsHeader);
				if (0 == m_RTInstalledAppsHeader.Height)
				{
					m_RTInstalledAppsHeader.CellTemplates[0].AutoHeight = true;
					m_RTInstalledAppsHeader.AutoHeight = true;
					m_RTInstalledAppsHeader.Height = 16;
				}
				++index;
				for (; index < m_UpdaterList.DataRows.Count; ++index)
				{
					Row r = m_UpdaterList.DataRows[index];
					object name = r[UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Name]];
					if (null == name || !(name is string) || 0 > item.Name.CompareTo((string)name))
					{	// Sort lexicographically
						break;
					}
				}
				if (index < m_UpdaterList.DataRows.Count)
				{
					m_UpdaterList.DataRows.Insert(index, row);
				}
				else
				{
					m_UpdaterList.DataRows.Add(row);
				}
			}
			// Set after insertion, because the values are written through the row's indexer.
			row[(int)UpdaterItem.ColIndices.Enabled] = bEnabled;
			row[(int)UpdaterItem.ColIndices.Status] = status;
			row[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)status];

		}
		#endregion

		#region Install methods
		/// <summary>
		/// Marks every checked row Pending, pulling in the dependencies of products that are not
		/// installed. After confirming the destination where needed, it switches the menus to
		/// Cancel and starts DoInstallWork.
		/// </summary>
		private void Install()
		{
			int count = 0;
			bool bInstall = false;
			// The startup shortcut is created before any work, so a reset during download or
			// install relaunches with /Restart.
			AddAutoRestart();
			do
			{
				count = m_UpdaterList.DataRows.Count;
				foreach(Row selRow in m_UpdaterList.DataRows)
				{
					object objEnabled = selRow[(int)UpdaterItem.ColIndices.Enabled];
					object objStatus = selRow[(int)UpdaterItem.ColIndices.Status];
					// Header rows have no Enabled check state and are skipped.
					if (null != objEnabled && null != objStatus && objEnabled is CheckBoxCell.CheckState)
					{
						// Checked, check-mark-only and blue-X rows count as selected. Blue check
						// marks, which are up-to-date or already installed dependencies, do not.
						if ((CheckBoxCell.CheckState)objEnabled == CheckBoxCell.CheckState.Checked ||
							(CheckBoxCell.CheckState)objEnabled == CheckBoxCell.CheckState.CheckMarkOnly ||
							(CheckBoxCell.CheckState)objEnabled == CheckBoxCell.CheckState.XMarkOnlyBlue)
						{
							if (objStatus is UpdaterItem.StatusEnum)
							{
								UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
								selRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Pending;
								selRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Pending];
								bInstall = true;
								// Check for other dependent packages (.NET CF, SQL CE 2, SQL Mobile 3)
								if (UpdaterItem.StatusEnum.None == status)
								{
									// Only rows whose status was None, meaning products that are
									// not installed, pull in dependencies. Rows marked in an
									// earlier pass are now Pending, so they do not add them again.
									object objName = selRow[(int)UpdaterItem.ColIndices.Name];
									if ( null != objName && objName is string)
									{
										AddDependentNodes((string)objName);
										// New rows were inserted mid-scan, so the scan restarts
										// from the top. The do-while ends when a full pass leaves
										// the row count unchanged.
										if (count != m_UpdaterList.DataRows.Count)
										{	// Recheck list items for new dependencies
											break;
										}
									}
								}
							}
						}
					}
				}
			}	while(count != m_UpdaterList.DataRows.Count);
			if (bInstall)
			{
				DialogResult dlgRes = DialogResult.OK;
				// The destination prompt is shown only on OS major version 4 or lower, where the
				// location menu exists, and not when the updater replaces itself.
				if (!m_bInstallingUpdater && 4 >= Environment.OSVersion.Version.Major)
				{
					string text = string.Empty;
					foreach (MenuItem item in mitemLocation.MenuItems)
					{
						if (true == item.Checked)
						{
							text = item.Text;
							break;
						}
					}
					if (text != string.Empty)
					{
						string msgPrompt = string.Format(GetString("ErrMsgConfirmDest"), text);
						dlgRes = MessageBox.Show(msgPrompt, this.Text, 
							MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					}
				}
				if (dlgRes == DialogResult.OK)
				{
					SetStatusMsg(GetString("StatusInstallingSw"));
					m_CurrentState = UpdaterItem.StatusEnum.Pending;
					m_bCancelRequested = false;
					mitemInstall.Text = "Cancel";
					mitemInstall.Enabled = true;
					mitemLocation.Enabled = false;
					ModifyMenus(false);
					// Starts with the first Pending row. The rest is driven by the download and
					// install callbacks.
					DoInstallWork();
				}
			}
			else
			{	// None checked
				MessageBox.Show(GetString("ErrMsgNoneSelected"), this.Text, 
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Asks for confirmation if any row is a required update, then cancels the downloader. It
		/// returns true only when the cancel completed now. A false result keeps the form open
		/// until the downloader reports it has stopped.
		/// </summary>
		private bool InstallCancel()
		{
			bool bCanceled = false;
			// Only the first call prompts. Repeat calls reuse the earlier decision.
			if (!m_bCancelRequested)
			{
				m_bCancelRequested = true;
				foreach(Row selRow in m_UpdaterList.DataRows)
				{
					object objStatus = selRow[(int)UpdaterItem.ColIndices.Status];
					if (objStatus is UpdaterItem.StatusEnum)
					{
						UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
						if (UpdaterItem.StatusEnum.RequiredUpdate == status)
						{
							StatusLog.Trace("InstallCancel: Confirming cancel with user.");
							BringToFront();
							m_bCancelRequested =  DialogResult.Yes == 
								MessageBox.Show(GetString("ErrMsgConfirmCancel"), this.Text, 
								MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
							if (m_bCancelRequested)
							{
								StatusLog.Trace("InstallCancel: User confirmed cancel.");
								break;
							}
							else
							{
								// Declining also withdraws a pending close, so a later cancel will
								// not close the form.
								m_bAppClosing = false;
								break;
							}
						}
					}
				}
			}
			if (m_bCancelRequested)
			{
				StatusLog.Trace("InstallCancel: Canceling installation.");
				SetStatusMsg(GetString("StatusCanceling"));
				bCanceled = true;
				EventHandler cancelHandler = new EventHandler(this.FormUpdaterList_ThreadExitNotify);
				// Downloader.Cancel may not finish at once; a false result means the handler will
				// call back here later.
				if (null != m_Downloader)
				{
					bCanceled &= m_Downloader.Cancel(cancelHandler);
				}
				if (bCanceled)
				{
					m_CurrentState = UpdaterItem.StatusEnum.Finished;
					SetStatusMsg(GetString("StatusAborted"));
					mitemInstall.Text = "Retry";
					mitemInstall.Enabled = true;
					mitemLocation.Enabled = true;
					mitemClose.Enabled = true;
					ModifyMenus(true);
					// Pending rows and rows already downloaded or installing become Canceled, and
					// active downloads become DownloadAborted. Any such row, or one already in
					// those states, switches the form to Retry.
					foreach (Row item in m_UpdaterList.DataRows)
					{
						object objStatus = item[(int)UpdaterItem.ColIndices.Status];
						if (null != objStatus && objStatus is UpdaterItem.StatusEnum)
						{
							UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;							
							if (UpdaterItem.StatusEnum.Pending == status)
							{
								item[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Canceled;
								item[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Canceled];
								m_CurrentState = UpdaterItem.StatusEnum.Retry;
							}
							else if (UpdaterItem.StatusEnum.Connecting == status ||
									UpdaterItem.StatusEnum.Downloading == status)
							{
								item[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.DownloadAborted;
								item[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.DownloadAborted];
								m_CurrentState = UpdaterItem.StatusEnum.Retry;
							}
							else if (UpdaterItem.StatusEnum.Installing == status ||
								UpdaterItem.StatusEnum.DownloadComplete == status)
							{
								item[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Canceled;
								item[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Canceled];
								m_CurrentState = UpdaterItem.StatusEnum.Retry;
							}
							else if (UpdaterItem.StatusEnum.DownloadAborted == status ||
								UpdaterItem.StatusEnum.Canceled == status)
							{
								m_CurrentState = UpdaterItem.StatusEnum.Retry;
							}
						}
					}
					// After a completed cancel nothing resumes, so the relaunch shortcut and
					// restart file are removed.
					RemoveAutoRestart();
					// Set selection header text to blue since this item is done
					m_UpdaterList.Templates[m_UpdaterList.SelectedTemplateIndex].BackColor = System.Drawing.Color.FromArgb(0,0,144);
					if (m_bAppClosing)
					{
						Close();
					}
				}
				else
				{	// Downloader thread and/or WebRequest still active
					// The cancel is still running: only the active row's status is updated, and
					// all menu items are disabled until the thread-exit notification calls this
					// again.
					if (null != m_ActiveRow)
					{
						object objStatus = m_ActiveRow[(int)UpdaterItem.ColIndices.Status];
						if (objStatus is UpdaterItem.StatusEnum)
						{
							UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;							
							if (UpdaterItem.StatusEnum.Connecting == status ||
								UpdaterItem.StatusEnum.Downloading == status)
							{
								m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.DownloadAborted;
								m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.DownloadAborted];
							}
						}
						if (objStatus is UpdaterItem.StatusEnum)
						{
							UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
							if (UpdaterItem.StatusEnum.Installing == status)
							{
								m_ActiveRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Canceled;
								m_ActiveRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Canceled];
							}
						}
					}
					mitemInstall.Enabled = false;
					mitemLocation.Enabled = false;
					mitemGetDetails.Enabled = false;
					mitemClose.Enabled = false;
				}
			}
								
			return bCanceled;
		}

		/// <summary>
		/// Returns "\&lt;card&gt;\" for a checked storage card, or an empty string for main memory
		/// or when no entry is checked. "Storage Card" gives "\Storage Card\", and the row's
		/// install folder is appended to it.
		/// </summary>
		private string GetInstallDestination()
		{
			string strDestDir = string.Empty;
			foreach (MenuItem item in mitemLocation.MenuItems)
			{
				if (true == item.Checked)
				{
					if (item.Text != GetString("MainMemory"))
					{
						strDestDir = @"\" + item.Text + @"\";
					}
					break;
				}
			}
			return strDestDir;
		}

		/// <summary>
		/// One step of the install state machine. In the Pending stage it starts the first Pending
		/// download and returns. Once no Pending rows are left, it moves to DownloadComplete,
		/// installs all downloaded rows in one batch and closes. With nothing left, it finishes as
		/// Finished or Retry.
		/// </summary>
		private void DoInstallWork()
		{
			System.Collections.ArrayList alDownloadFiles = null;
			System.Collections.ArrayList alInstallDirs = null;
			m_ActiveRow = null;
			// Repeats only after switching from Pending to DownloadComplete. Every other path
			// breaks, returns or sets m_ActiveRow.
			while (null == m_ActiveRow)
			{
				foreach (Row selRow in m_UpdaterList.DataRows)
				{
					object objStatus = selRow[(int)UpdaterItem.ColIndices.Status];
					if (objStatus is UpdaterItem.StatusEnum)
					{					
						UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
						if (status == m_CurrentState)
						{
							string location = selRow[(int)UpdaterItem.ColIndices.Link] as string;
							// The saved file name is the part of the link after its last '/'. For
							// example, ".../x/app.cab" gives "app.cab".
							string file = location.Remove(0, location.LastIndexOf('/')+1);
							if (file == UpdaterPPCName)
							{
								file = UpdaterPPCTempName;
							}
							switch(m_CurrentState)
							{
								case UpdaterItem.StatusEnum.Pending:
									StatusLog.Trace("DoInstallWork: Downloading {0}.", selRow[(int)UpdaterItem.ColIndices.DisplayName]);
									// Download file
									m_ActiveRow = selRow;
									selRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Connecting;
									selRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Connecting];
									if (null == m_Downloader)
									{
										m_Downloader = new Downloader(this, new EventHandler(this.FormUpdaterList_DownloadComplete), new EventHandler(this.FormUpdaterList_ProgressNotify));
									}
									// The download goes to the chosen download directory.
									// Completion and progress arrive through the handlers passed
									// to the Downloader when it is created.
									m_Downloader.Download(location, GetDownloadDirectory() + file);
									// Set selected header text to blue since one item is active
									m_UpdaterList.Templates[m_UpdaterList.SelectedTemplateIndex].BackColor = System.Drawing.Color.FromArgb(0,0,176);
									m_UpdaterList.SelectedRow = m_ActiveRow;
									m_UpdaterList.EnsureVisible(m_ActiveRow);
									// Saves the list with this row as Connecting, so a reset
									// restarts its download.
									WriteRestartFile();
									break;
								// The first downloaded row becomes the active row and is shown as
								// Installing. Every downloaded row is added to the batch.
								case UpdaterItem.StatusEnum.DownloadComplete:
									StatusLog.Trace("DoInstallWork: Installing {0}.", selRow[(int)UpdaterItem.ColIndices.DisplayName]);
									if (null == m_ActiveRow)
									{
										m_ActiveRow = selRow;
										selRow[(int)UpdaterItem.ColIndices.Status] = UpdaterItem.StatusEnum.Installing;
										selRow[(int)UpdaterItem.ColIndices.StatusText] = UpdaterItem.StatusTextList[(int)UpdaterItem.StatusEnum.Installing];
										Application.DoEvents();
									}

									if (null == alDownloadFiles)
									{
										alDownloadFiles = new System.Collections.ArrayList();
										alInstallDirs = new System.Collections.ArrayList();
									}
									
									alDownloadFiles.Add(GetDownloadDirectory() + file);
									// The install folder is the destination prefix plus the row's
									// folder, for example "\Storage Card\" + "App", or just "App"
									// for main memory.
									alInstallDirs.Add(GetInstallDestination() + ((string)(selRow[(int)UpdaterItem.ColIndices.InstallDir])));
									// Shutdown DayNotez before installing framework or SQL components
									string objName = selRow[(int)UpdaterItem.ColIndices.Name] as string;
									if (null != objName)
									{
										if (objName == NatTags.PRODUCT_NAME_NETCF_1 ||
											objName == NatTags.PRODUCT_NAME_NETCF_2 ||
											objName == NatTags.PRODUCT_NAME_SQLCE_2 ||
											objName == NatTags.PRODUCT_NAME_SQLMOBILE_3)
										{
											ShutdownDayNotez();
										}
									}
									
									break;
							}
						}
					}
					// In the Pending stage the scan stops at the first row started. In the
					// DownloadComplete stage it continues to collect every downloaded row.
					if (null != m_ActiveRow)
					{
						if (UpdaterItem.StatusEnum.DownloadComplete != m_CurrentState)
						{	// Only one type of install at a time
							break;
						}
					}
				}
				// Installation waits for any running wceload to exit, polling every 500 ms while
				// pumping messages. It gives up if the form closes meanwhile.
				if (UpdaterItem.StatusEnum.DownloadComplete == m_CurrentState && null != alDownloadFiles && alDownloadFiles.Count > 0)
				{	// No incomplete downloads active - install what we have now
					if (null == m_Installer)
					{
						m_Installer = new Installer();
					}
					// Wait for wceload.exe to exit before installing
					if (IsWceLoadRunning())					
					{
						SetStatusMsg(GetString("StatusWaitingOnWceLoad"));
						StatusLog.Log("DoInstallWork: Waiting for wceload process to exit.");
						do
						{
							System.Threading.Thread.Sleep(500);
							Application.DoEvents();
							if (m_bAppClosed)
							{
								return;
							}
						} while (IsWceLoadRunning());
						SetStatusMsg(GetString("StatusInstallingSw"));
						StatusLog.Log("DoInstallWork: Wceload process has exited.");
					}
					// Write file before install occurs to avoid losing context if devices soft reset during install
					if (!m_bInstallingUpdater)
					{	// CeSetupEx starts installation and returns immediately
						WriteRestartFile(); 
						m_Installer.Install(alDownloadFiles, alInstallDirs);
					}
					else
					{	// Install the new updater executable
						m_Installer.InstallUpdater(GetDownloadDirectory() + UpdaterPPCTempName);
					}
					// The form closes right after handing off. The Closing handler keeps the
					// downloads and the helper because the state is DownloadComplete.
					Close();
				}
				else if (null == m_ActiveRow)
				{
					// Nothing is left to download, so the loop runs again in the install stage.
					if (m_CurrentState == UpdaterItem.StatusEnum.Pending)
					{	// No downloads were successfull
						m_CurrentState = UpdaterItem.StatusEnum.DownloadComplete;
						continue;
					}
					else
					{
						// Nothing is left to install. The relaunch files are removed, and any
						// canceled, failed or aborted row turns the result into Retry.
						RemoveAutoRestart();
						m_CurrentState = UpdaterItem.StatusEnum.Finished;
						// Set no active items and set header text to blue
						m_UpdaterList.Templates[m_UpdaterList.SelectedTemplateIndex].BackColor = System.Drawing.Color.FromArgb(0,0,144);
						foreach (Row item in m_UpdaterList.DataRows)
						{
							object objStatus = item[(int)UpdaterItem.ColIndices.Status];
							if (null != objStatus && objStatus is UpdaterItem.StatusEnum)
							{
								UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
								if (status == UpdaterItem.StatusEnum.Canceled ||
									status == UpdaterItem.StatusEnum.InstalledFailed ||
									status == UpdaterItem.StatusEnum.DownloadFailed ||
									status == UpdaterItem.StatusEnum.DownloadAborted)
								{
									m_CurrentState = UpdaterItem.StatusEnum.Retry;
									break;
								}
							}
						}
						// On success the menu is reduced to Close. A normal run reports
						// completion; a /Product= run closes by itself.
						if (m_CurrentState == UpdaterItem.StatusEnum.Finished)
						{
							// Disable minimize until after install is finished
							MinimizeBox = false;
							// Restore either the Run Application or Close menu items
							while (mainMenu1.MenuItems.Count > 0)
							{
								mainMenu1.MenuItems.RemoveAt(0);
							}
							mainMenu1.MenuItems.Add(mitemClose);
							mitemClose.Enabled = true;
							SetStatusMsg(GetString("StatusComplete"));
							if (m_ProductTarget == string.Empty)
							{
								MessageBox.Show(GetString("ErrMsgInstallDone"), this.Text, 
								MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
							}
							else
							{	// Close immediately (for silent installation)
								// Pumps messages for up to 20 × 250 ms, 5 seconds in all, unless
								// the user has chosen Close.
								for (int i = 0; i < 20 && !m_bUserCancel; ++i)
								{	// Wait for MessageBox invalidation and redisplay before CE starts connecting
									Application.DoEvents();
									System.Threading.Thread.Sleep(250);
								}
								Close();
							}
						}
						else 
						{
							// With failures left, the Install item becomes Retry; clicking it
							// resets the state to None and runs Install again.
							mitemInstall.Text = "Retry";
							mitemInstall.Enabled = true;
							mitemLocation.Enabled = true;
							mitemClose.Enabled = true; 
							ModifyMenus(true);
							SetStatusMsg(GetString("StatusUnsuccessful"));
							MessageBox.Show(GetString("ErrMsgInstalledWithErrors"), this.Text, 
								MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						}
						break;
					}
				}
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// The same item means Install, Retry or Cancel depending on the state. Retry resets to
		/// None first, so it runs Install; any other non-None state cancels.
		/// </summary>
		private void mitemInstall_Click (object sender, System.EventArgs e)
		{
			if (UpdaterItem.StatusEnum.Retry == m_CurrentState)
			{
				m_CurrentState = UpdaterItem.StatusEnum.None;
			}
			if (UpdaterItem.StatusEnum.None == m_CurrentState)
			{
				Install();
			}
			else
			{
				InstallCancel();
			}
		}

		/// <summary>
		/// Details is enabled only when a row is active.
		/// </summary>
		private void mitemMenu_Popup(object sender, System.EventArgs e)
		{
			mitemGetDetails.Enabled = (m_UpdaterList.ActiveRowIndex != -1);
		}

		/// <summary>
		/// Asks once, at the first required-update row, whether to exit anyway. The user-cancel
		/// flag lets the Closing handler skip the cancel logic and clean up.
		/// </summary>
		private void mitemClose_Click(object sender, System.EventArgs e)
		{
			bool bClose = true;
			foreach (Row item in m_UpdaterList.DataRows)
			{
				object objStatus = item[(int)UpdaterItem.ColIndices.Status];
				if (null != objStatus && objStatus is UpdaterItem.StatusEnum)
				{
					UpdaterItem.StatusEnum status = (UpdaterItem.StatusEnum)objStatus;
					if (UpdaterItem.StatusEnum.RequiredUpdate == status)
					{
						if (DialogResult.Yes != MessageBox.Show(GetString("ErrMsgExitPrompt"), this.Text, 
							MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
						{
							bClose = false;
							break;
						}
						bClose = true;
						break;
					}
				}
			}
			if (bClose)
			{
				m_bUserCancel = true;
				Close();
			}
		}

		/// <summary>
		/// Makes the location entries behave as radio items: all are unchecked, then the clicked
		/// one is checked.
		/// </summary>
		private void mitemLocationSubMenu_Click(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			if (null != item)
			{
				foreach (MenuItem selected in mitemLocation.MenuItems)
				{
					selected.Checked = false;
				}
				item.Checked = true;
			}
		}

		/// <summary>
		/// Same link choice as the info-icon tap, applied to the selected row.
		/// </summary>
		private void mitemGetDetails_Click(object sender, System.EventArgs e)
		{
			if (null != m_UpdaterList.SelectedRow)
			{
				string strURL = m_UpdaterList.SelectedRow[(int)UpdaterItem.ColIndices.ProductInfoUrl] as string;
				string strURL2 = m_UpdaterList.SelectedRow[(int)UpdaterItem.ColIndices.ProductChangeLogUrl] as string;
				string strLink = string.Empty;
				if (null == strURL)
				{
					strURL = string.Empty;
				}
				if (null == strURL2)
				{
					strURL2 = string.Empty;
				}
				if (m_UpdaterList.DataRows.IndexOf(m_UpdaterList.SelectedRow) > m_UpdaterList.DataRows.IndexOf(m_RowOtherAppsHeader))
				{
					//Transfer Queue. Change Log comes second.
					strLink = strURL != string.Empty? strURL : strURL2;
				}
				else
				{
					//Required Products & Installed Products. Change Log comes first.
					strLink = strURL2 != string.Empty? strURL2 : strURL;
				}
				if (strLink != string.Empty)
				{
					CreateProcess("iexplore", strLink, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				}
			}
		}

		/// <summary>
		/// Unless the user chose Close, or the state is Finished, Retry or DownloadComplete,
		/// closing first attempts a cancel and stays open if the cancel cannot complete yet. After
		/// an accepted close it launches the /Run application on success and deletes temporary
		/// files.
		/// </summary>
		private void FormUpdaterList_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!m_bUserCancel && UpdaterItem.StatusEnum.Finished != m_CurrentState &&
				UpdaterItem.StatusEnum.Retry != m_CurrentState && UpdaterItem.StatusEnum.DownloadComplete != m_CurrentState)
			{
				m_bAppClosing = true;
				e.Cancel = !InstallCancel();
				StatusLog.Trace("FormUpdaterList_Closing: InstallCancel returned " + e.Cancel);
			}
			// Recorded before cleanup so that message-pumping loops see the form as closed.
			m_bAppClosed = !e.Cancel;
			// The application is launched only after a Finished run. A DownloadComplete close,
			// which hands off to the installer, is not logged as a failure.
			if (!e.Cancel && m_RunApp != string.Empty)
			{
				if (UpdaterItem.StatusEnum.Finished == m_CurrentState )
				{
					RunApp();
				}
				else if (m_CurrentState != UpdaterItem.StatusEnum.DownloadComplete)
				{
					StatusLog.Log("Installation not successful; Application not launched: " + m_RunApp);
				}
			}
			// Clean up temp files
			if (!e.Cancel)
			{
				// Downloaded packages are deleted only when the run finished or the user chose
				// Close. A canceled active row's file is excluded.
				if (m_CurrentState == UpdaterItem.StatusEnum.Finished || m_bUserCancel)
				{
					string	lastDownload = null;
					if (null != m_ActiveRow && UpdaterItem.StatusEnum.Canceled == (UpdaterItem.StatusEnum)m_ActiveRow[(int)UpdaterItem.ColIndices.Status])
					{	// Can't delete incomplete download
						string location = m_ActiveRow[(int)UpdaterItem.ColIndices.Link] as string;
						lastDownload = GetDownloadDirectory() + location.Remove(0, location.LastIndexOf('/')+1);
					}
					foreach (object itemDl in m_Downloads)
					{
						string filename = itemDl as string;
						if (filename != null)
						{
							if (lastDownload == null || lastDownload != filename)
							{
								try
								{
									File.Delete(filename);
								}
								catch {}
							}
						}
					}
				}
			}
			// Delete temporary file
			if (!e.Cancel)
			{
				try 
				{
					// Deletes a file with a fixed name from the executable's directory. A missing
					// file or a failed delete is ignored.
					System.IO.File.Delete(System.IO.Path.Combine(GetCurrentDirectory (), "514c36bf-c13e-4091-a3a7-1e566227b20d"));
				}
				catch{}
			}
			// Remove temporary shell
			if (!e.Cancel && m_CurrentState != UpdaterItem.StatusEnum.DownloadComplete)
			{
				// The helper is kept when closing in the DownloadComplete state, because the
				// installation has just been handed off.
				Installer.DeleteHelperApp();
			}
		}

		/// <summary>
		/// Directory of the running module; the restart file and the fixed-name temporary file live
		/// here.
		/// </summary>
		private string GetCurrentDirectory()
		{
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		}

		/// <summary>
		/// Chosen once and cached. Storage cards are tried first, and main memory wins only with
		/// strictly more free space. A 40 MB card against 30 MB of main memory gives "\Storage
		/// Card\". Without cards or readable free space the root "\" remains.
		/// </summary>
		private string GetDownloadDirectory()
		{
			if (null == m_DownloadDir)
			{
				string[] storageCards = GetStorageCards(false);
				long availSize = 0;
				m_DownloadDir = @"\";
				long totalAvailableSize, totalBytes, totalFreeBytes;
				if (null != storageCards)
				{	// The system's available size is CPU dependent and may float
					foreach (string card in storageCards)
					{
						if (GetDiskFreeSpaceEx(card, out totalAvailableSize, out totalBytes, out totalFreeBytes))
						{
							if (totalAvailableSize > availSize)
							{
								availSize = totalAvailableSize;
								m_DownloadDir = @"\" + card + @"\";
							}
						}
					}
				}
				// Always check main memory after storage card.
				string mainMemory = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Personal);
				// Main memory uses its own subfolder under the Personal folder instead of the
				// volume root.
				if (GetDiskFreeSpaceEx(mainMemory, out totalAvailableSize, out totalBytes, out totalFreeBytes))
				{
					if (totalAvailableSize > availSize)
					{
						availSize = totalAvailableSize;
						m_DownloadDir = mainMemory + @"\Dordenex\";
					}
				}
			}
			return m_DownloadDir;
		}

		/// <summary>
		/// Root entries flagged as both Directory and System count as storage cards. A first pass
		/// counts them and a second fills the array, optionally led by the localized main-memory
		/// name. The result is null when there are no entries at all.
		/// </summary>
		private string[] GetStorageCards(bool bIncludeMainMemory) 
		{
			System.IO.DirectoryInfo root = new System.IO.DirectoryInfo(@"\");
			string[] idStrings = null;
			int index = 0;
			System.IO.FileAttributes fileAttrsSys = System.IO.FileAttributes.Directory | System.IO.FileAttributes.System;
			foreach (System.IO.FileSystemInfo folder in root.GetFileSystemInfos())
			{	// Pocket PC and Smart Phone use System attribute as well as hidden
				if ((folder.Attributes & fileAttrsSys) == fileAttrsSys)
				{	// Storage cards are system folders
					index++;
				}
			}
			if (bIncludeMainMemory)
			{
				index++;
			}
			if (index > 0)
			{
				idStrings = new string[index];
				index = 0;

				if (bIncludeMainMemory)
				{
					idStrings[index++] = GetString("MainMemory");
				}
				foreach (System.IO.FileSystemInfo folder in root.GetFileSystemInfos())
				{	// Pocket PC and Smart Phone use System attribute as well as hidden
					// The length check guards against the second directory listing returning more
					// matches than the first.
					if ((folder.Attributes & fileAttrsSys) == fileAttrsSys && index < idStrings.Length)
					{	// Storage cards are system folders
						idStrings[index++] = folder.Name;
					}
				}
			}
			return idStrings;
		}

		/// <summary>
		/// Creates a Startup shortcut that runs this executable with /Restart. The finally only
		/// supplies "\Windows" as a default folder; an exception from GetFolderPath still
		/// propagates.
		/// </summary>
		private void AddAutoRestart()
		{
			string runApp = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			string startup = string.Empty;
			try
			{
				startup = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Windows);
			}
			finally
			{
				if (startup == string.Empty)
				{
					startup = @"\Windows";
				}
			}
			SHCreateShortcut(startup + FormUpdaterList.AutoStartShortcut, "\"" + runApp + "\" " + "/Restart");
		}

		/// <summary>
		/// Deletes both the startup shortcut and the restart file, ignoring errors, so the next
		/// launch starts fresh.
		/// </summary>
		private void RemoveAutoRestart()
		{
			string startup = string.Empty;
			try 
			{
				startup = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Windows);
			}
			finally
			{
				if (startup == string.Empty)
				{
					startup = @"\Windows";
				}
			}
			try
			{
				System.IO.File.Delete(startup + FormUpdaterList.AutoStartShortcut);				
			}
			catch{}
			try
			{
				System.IO.File.Delete(this.GetCurrentDirectory () + @"\" + FormUpdaterList.XmlFilename);
			}
			catch{}
		}

		/// <summary>
		/// Rebuilds the list from the file that WriteRestartFile saved. The root element restores
		/// the state and launch settings, Download elements restore m_Downloads, header elements
		/// set the section for the items that follow, and each complete item element becomes a row.
		/// Returns true only when at least one row was rebuilt.
		/// </summary>
		private bool ReadRestartFile()
		{
			XmlTextReader	xmlReader = null;
			string			tempFileFullPath;
			bool			bReadSuccessful = false;

			tempFileFullPath = GetCurrentDirectory() + @"\" + FormUpdaterList.XmlFilename;
			try
			{
				StatusLog.Trace("ReadRestartFile: Verifying restart file exists.");
				if (File.Exists(tempFileFullPath))
				{
					xmlReader = new XmlTextReader(tempFileFullPath);
					if (null != xmlReader)
					{
						// With no resolver, no external resources referenced by the file are
						// fetched.
						xmlReader.XmlResolver = null;
						// Defaults used until the first header element is read. Header rows
						// precede their items in the file because rows are written in list order.
						AppInstallState appState = AppInstallState.UpdateAvailable;
						bool bIsDependency = true;
						XmlNodeType nType;
						string name, displayName, version, downloadFile, infoLink, changeLogLink, installDir, regName;
						bool isBeta;
						int priority;
						CheckBoxCell.CheckState enabled;
						UpdaterItem.StatusEnum status;

						while (xmlReader.Read())
						{
							nType = xmlReader.NodeType;
							// Fields are reset for every element that has attributes, so values
							// never leak from one item to the next.
							if (nType == XmlNodeType.Element && xmlReader.HasAttributes)
							{
                                // Reset values for each element.
                                
                                name = string.Empty;
                                displayName = string.Empty;
                                version = string.Empty;
                                downloadFile = string.Empty;
                                infoLink = string.Empty;
                                changeLogLink = string.Empty;
                                installDir = string.Empty;
                                regName = string.Empty;
                                isBeta = false;
                                priority = 0;
                                enabled = CheckBoxCell.CheckState.Unchecked;
                                status = UpdaterItem.StatusEnum.None;

								while (xmlReader.MoveToNextAttribute())
								{
									if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Name])
									{
										name = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.DisplayName])
									{
										displayName = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Version])
									{
										version = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Link])
									{
										downloadFile = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.ProductInfoUrl])
									{
										infoLink = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.ProductChangeLogUrl])
									{
										changeLogLink = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.InstallDir])
									{
										installDir = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Priority])
									{
										priority = System.Convert.ToInt32(xmlReader.Value);
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.RegName])
									{
										regName = xmlReader.Value;
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.IsBeta])
									{
										isBeta = System.Convert.ToBoolean(xmlReader.Value);
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled])
									{
										enabled = (CheckBoxCell.CheckState)System.Convert.ToInt32(xmlReader.Value);
									}
									else if (xmlReader.Name == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Status])
									{
										status = (UpdaterItem.StatusEnum)System.Convert.ToInt32(xmlReader.Value);
									}
									else if (xmlReader.Name == m_HeaderMapping[0])
									{	// Header row
										// Headers are recognised by their localized text, so the
										// file must be read with the same language resources it
										// was written with.
										if (xmlReader.Value == GetString("HeaderRequired"))
										{
											bIsDependency = true;
											appState = AppInstallState.UpdateAvailable;
										}
										else if (xmlReader.Value == GetString("HeaderInstalled"))
										{
											bIsDependency = false;
											appState = AppInstallState.UpdateAvailable;
										}
										else if (xmlReader.Value == GetString("HeaderOtherTitles"))
										{
											bIsDependency = false;
											appState = AppInstallState.NotInstalled;
										}
									}
									else if (xmlReader.Name == FormUpdaterList.XmlAttrState)
									{	// State info
										// The state is numeric, as written by WriteRestartFile,
										// and must match the UpdaterItem.StatusEnum values.
										m_CurrentState = (UpdaterItem.StatusEnum)System.Convert.ToInt32(xmlReader.Value);
									}
									else if (xmlReader.Name == FormUpdaterList.XmlAttrRunApp)
									{
										m_RunApp = xmlReader.Value;
									}
									else if (xmlReader.Name == FormUpdaterList.XmlAttrRunAppParams)
									{
										m_RunAppParams = xmlReader.Value;
									}
									else if (xmlReader.Name == FormUpdaterList.XmlAttrDownloadDir)
									{
										m_DownloadDir = xmlReader.Value;
										// We have to wait for Updater's power parameters to update before folder is accessible
										bool bExists = false;
										// Waits up to 60 × 500 ms, 30 seconds in all, for the
										// folder's root volume to become reachable. "\Storage
										// Card\x\" gives the root "\Storage Card". If it never
										// appears, the directory is dropped and chosen again.
										if (m_DownloadDir.Length > 2)
										{
											int index = m_DownloadDir.IndexOf(System.IO.Path.DirectorySeparatorChar, 1, m_DownloadDir.Length-1);
											if (index != -1)
											{
												string root = m_DownloadDir.Substring(0, index);
												for (int i=0; i < 60 && !bExists; i++)
												{
													try 
													{
														bExists = System.IO.Directory.Exists(root);
													} 
													catch {}
													if (!bExists)
													{
														StatusLog.Trace("Cannot access download folder " + m_DownloadDir);
														System.Threading.Thread.Sleep(500);
													}
												}
											}
										}
										if (!bExists)
										{
											m_DownloadDir = null; // Use GetDownloadDirectory to find new root
										}
									}
									else if (xmlReader.Name == FormUpdaterList.XmlAttrDownload)
									{	// Downloaded files
										m_Downloads.Add(xmlReader.Value);
									}
								}
								// A row needs a name, display name, version, link and install
								// folder. Header and root elements fail this test and add no row.
								if (name != string.Empty && displayName != string.Empty && 
									version != string.Empty && downloadFile != string.Empty && installDir != string.Empty)
								{
									// A download that was in flight is restarted from the
									// beginning.
									if (status == UpdaterItem.StatusEnum.Connecting || status == UpdaterItem.StatusEnum.Downloading)
									{	// Restart from beginning of download
										status = UpdaterItem.StatusEnum.Pending;
									}
									else if (status == UpdaterItem.StatusEnum.DownloadComplete || status == UpdaterItem.StatusEnum.Installing)
									{	// Installation was interrupted before completion. Check current installation state
										// An interrupted install is judged by detecting the
										// product on the device. When it is present the row
										// becomes Installed. Otherwise a failed install may be
										// retried: from the cached package if it exists, or by
										// downloading again.
										appState = DetectAppInstallState(name, regName, version, isBeta);
										if (appState == AppInstallState.UpToDate)
										{	// Installation finished sucessfully
											status = UpdaterItem.StatusEnum.Installed;
										}
										else if (status == UpdaterItem.StatusEnum.Installing)
										{	// Last install attempt failed
											DialogResult dlgRes = DialogResult.Yes;
											dlgRes = MessageBox.Show(string.Format(GetString("ErrMsgInstallFailed"), displayName), this.Text, 
												MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
											if (dlgRes == DialogResult.Yes)
											{	// Retry install from cached file if available
												string cabFile = downloadFile.Remove(0, downloadFile.LastIndexOf('/')+1);
												if (System.IO.File.Exists(GetDownloadDirectory() + cabFile))
												{	// Cab file is cached - resume install
													status = UpdaterItem.StatusEnum.DownloadComplete;
												}
												else
												{	// Restart download
													status = UpdaterItem.StatusEnum.Pending;
												}
											}
											else
											{	// Don't install
												status = UpdaterItem.StatusEnum.InstalledFailed;
											}
										}
										else if (status == UpdaterItem.StatusEnum.DownloadComplete)
										{	// Check to see if download completed
											// A row marked downloaded stays so only while its
											// package file still exists in the download directory;
											// otherwise it is downloaded again.
											string cabFile = downloadFile.Remove(0, downloadFile.LastIndexOf('/')+1);
											if (System.IO.File.Exists(GetDownloadDirectory() + cabFile))
											{
												status = UpdaterItem.StatusEnum.DownloadComplete;
											}
											else
											{
												status = UpdaterItem.StatusEnum.Pending;
											}
										}
									}
									UpdaterItem item = new UpdaterItem(name, displayName, version, 
										downloadFile, infoLink, changeLogLink, installDir, priority, regName, isBeta, s_ResMan);
									UpdaterListAddItem(item, bIsDependency, appState, enabled, status);
									bReadSuccessful = true;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				StatusLog.Log("ReadRestartFile: Exception " + e.Message);
				bReadSuccessful = false;
			}
			finally
			{
				if (null != xmlReader)
				{
					xmlReader.Close();
				}
			}
			return bReadSuccessful;
		}

		/// <summary>
		/// Saves the state, launch settings, download directory, finished downloads and every row's
		/// fields, with Status and Enabled as integers. It writes only in the Pending and
		/// DownloadComplete stages and deletes a partly written file on failure.
		/// </summary>
		private void WriteRestartFile()
		{
			string tempFileFullPath = GetCurrentDirectory() + @"\" + FormUpdaterList.XmlFilename;
			try
			{
				if (UpdaterItem.StatusEnum.Pending == m_CurrentState || UpdaterItem.StatusEnum.DownloadComplete == m_CurrentState)
				{
					// Overwrites any earlier file, in UTF-16 encoding.
					XmlTextWriter xmlWriter = new XmlTextWriter(tempFileFullPath, System.Text.Encoding.Unicode);
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartElement(FormUpdaterList.XmlRootElement);
					xmlWriter.WriteAttributeString(FormUpdaterList.XmlAttrState, ((int)m_CurrentState).ToString());
					xmlWriter.WriteAttributeString(FormUpdaterList.XmlAttrRunApp, m_RunApp);
					xmlWriter.WriteAttributeString(FormUpdaterList.XmlAttrRunAppParams, m_RunAppParams);
					xmlWriter.WriteAttributeString(FormUpdaterList.XmlAttrDownloadDir, m_DownloadDir);
					foreach (object item in m_Downloads)
					{
						string filename = item as string;
						if (filename != null)
						{
							xmlWriter.WriteStartElement(FormUpdaterList.XmlElementDownload);
							xmlWriter.WriteAttributeString(FormUpdaterList.XmlAttrDownload, filename);
							xmlWriter.WriteEndElement();

						}
					}
					// Write downloader items to finish
					foreach (Row row in m_UpdaterList.DataRows)
					{
						// Header rows are written too. Their Description attribute is what
						// ReadRestartFile uses to assign the items that follow to a section.
						xmlWriter.WriteStartElement("UpdaterItem");
						for (int i = 0; i < row.FieldNames.FieldCount; ++i)
						{
							if (row.FieldNames[i] == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Status])
							{
								xmlWriter.WriteAttributeString(row.FieldNames[i], ((int)row[i]).ToString());
							}
							else if (row.FieldNames[i] == UpdaterItem.Mapping[(int)UpdaterItem.ColIndices.Enabled])
							{
								xmlWriter.WriteAttributeString(row.FieldNames[i], ((int)((CheckBoxCell.CheckState)row[i])).ToString());
							}
							else
							{
								xmlWriter.WriteAttributeString(row.FieldNames[i], row.StringData[i]);
							}
						}
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
					xmlWriter.Close();
				}
			}
			catch (Exception e)
			{
				StatusLog.Log("WriteRestart: Exception " + e.Message);
				try
				{
					System.IO.File.Delete(tempFileFullPath);
				}
				catch 
				{}
			}
		}
		#endregion

		/// <summary>
		/// Starts the /Run application with its collected parameters and only logs a failure.
		/// </summary>
		public void RunApp()
		{
			bool success = Installer.Run(m_RunApp, m_RunAppParams);
			if(!success)
			{
				StatusLog.Log("Failed to launch application: " + m_RunApp + m_RunAppParams);
			}
		}

		/// <summary>
		/// True when /Run= supplied an application, or when the restart file restored one.
		/// </summary>
		public bool ShouldRunApp()
		{
			return m_RunApp != string.Empty;
		}

		/// <summary>
		/// Adding inserts Location between Details and Close, only when the menu still has its two
		/// starting items and Location has entries. Removing always resets the menu to Details and
		/// Close.
		/// </summary>
		private void ModifyMenus(bool bAddMenus)
		{
			if (bAddMenus)
			{
				if (mitemMenu.MenuItems.Count == 2 && mitemLocation.MenuItems.Count > 0)
				{
					mitemMenu.MenuItems.Clear();
					mitemMenu.MenuItems.Add(mitemGetDetails);
					mitemMenu.MenuItems.Add(mitemLocation);
					mitemMenu.MenuItems.Add(mitemClose);
				}
			}
			else
			{
				mitemMenu.MenuItems.Clear();
				mitemMenu.MenuItems.Add(mitemGetDetails);
				mitemMenu.MenuItems.Add(mitemClose);
			}
		}

		/// <summary>
		/// The first access creates the data object and starts loading from the embedded resource
		/// or the web. FormUpdaterList_LoadComplete is called when loading finishes.
		/// </summary>
		private NatProductData ProductData
		{
			get 
			{
				if (null == m_ProductData)
				{
					m_ProductData = new NatProductData(this, new EventHandler(this.FormUpdaterList_LoadComplete));
					if (m_bUseEmbeddedProductsData)
					{
						m_ProductData.LoadFromEmbeddedResource();
					}
					else
					{
						m_ProductData.LoadFromWeb();
					}
				}
				return m_ProductData;
			}
		}

		/// <summary>
		/// Read by Main to choose its error message after an unhandled exception.
		/// </summary>
		public UpdaterItem.StatusEnum CurrentState
		{
			get { return m_CurrentState; }
		}

		/// <summary>
		/// Compares process file names case-insensitively with wceload.exe. If the process list
		/// cannot be read, it sleeps 500 ms and reports false.
		/// </summary>
		private bool IsWceLoadRunning()
		{
			bool bResult = false;
			try
			{
				ProcessEntry [] processes = ProcessEntry.GetProcesses();
				foreach (ProcessEntry p in processes)
				{
					if (System.IO.Path.GetFileName(p.ExeFile).ToLower() == "wceload.exe")
					{
						bResult = true;
						break;
					}
				}
			}
			catch (Exception e)
			{	// Device could be too tight on resources
				StatusLog.Log("IsWceLoadRunning: Exception caught: " + e.Message);
				System.Threading.Thread.Sleep(500);
			}
			return bResult;
		}

		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			AdvancedListSetSize();
		}

		public enum DeviceType
		{
			Unknown,
			WindowsCE,
			PocketPC,
			Smartphone,
		}

		private enum SystemParameters : uint
		{
			GetPlatformType = 0x101u,
		}

		/// <summary>
		/// SystemParametersInfo used to read the platform type string into a buffer.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
		private static extern bool GetSystemParameterString(SystemParameters sysParam, uint bufferSize, System.Text.StringBuilder stringBuffer, bool updateWinIni);
		
		/// <summary>
		/// Reads the platform type string and maps "smartphone" and "pocketpc", in any case, to
		/// those types. Any other value, including an empty buffer, yields WindowsCE.
		/// </summary>
		public static DeviceType GetDeviceType()
		{
			DeviceType device;
			System.Text.StringBuilder strBuf = new System.Text.StringBuilder(128);
			// The size is given in bytes: 128 characters × 2 bytes each = 256.
			GetSystemParameterString(SystemParameters.GetPlatformType, (uint)(strBuf.Capacity*Marshal.SizeOf(typeof(char))), strBuf, false);
			switch (strBuf.ToString().ToLower())
			{
				case "smartphone":
					device = DeviceType.Smartphone;
					break;
				case "pocketpc":
					device = DeviceType.PocketPC;
					break;
				default:
					device = DeviceType.WindowsCE;
					break;
			}
			return device;
		}
	}
	#endregion
}
