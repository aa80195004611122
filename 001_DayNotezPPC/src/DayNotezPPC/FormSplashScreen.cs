/*
 * Shows the application's about and splash screen, laying out a fixed panel of labels and a logo
 * that the form keeps centred as it resizes. The constructor builds the controls, scales them for
 * the display, and loads a logo bitmap from embedded resources. The resource folder it uses
 * depends on whether the display is high resolution. Taps on the two link labels are routed
 * through the link panel's hit test, which starts a browser process. On load, the form fills in
 * the runtime version and a licence line based on a two-step licence check.
 */
using System;
using System.Runtime;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// Summary description for FormSplashScreen.
	/// </summary>
	public class FormSplashScreen : Form
	{
		private ImageButton pBoxDordenexLogo;
		private Label labelDordenexDayNotez;
		private Label labelVersion;
		private Label labelCopyright;
		private Label labelDordenex;
		private Label labelAllRightsReserved;
		private MainMenu mainMenu1;
		private Label labelDordenexWebSite;
		private Label labelSupportEmail;
		private Panel panelHotLinks;
		private Panel panelMain;
		private Label labelCFVersion;
		private Label labelExpirationWarning;
		public FormSplashScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs after InitializeComponent so that the fixed bounds set there already exist when
			// scaling is applied.
			DayNotezForm.ScaleComponentsForHiRes( Controls );

			// set the image for the dordenex logo
			System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			// The resource name is the assembly name, then ".Graphics.", then "VGA." or
			// "Standard.", then the file name.
			string logoFolderName = a.GetName().Name + ".Graphics." +
				( DayNotezForm.IsHighResDisplay() ? "VGA." : "Standard." );
			pBoxDordenexLogo.Image =
				new Bitmap( a.GetManifestResourceStream( logoFolderName + "DordenexN.gif" ) );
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
			System.Resources.ResourceManager resources =
				new System.Resources.ResourceManager( typeof( FormSplashScreen ) );
			this.pBoxDordenexLogo = new ImageButton();
			this.labelDordenexDayNotez = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.labelDordenex = new System.Windows.Forms.Label();
			this.labelAllRightsReserved = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.labelDordenexWebSite = new System.Windows.Forms.Label();
			this.labelSupportEmail = new System.Windows.Forms.Label();
			this.panelHotLinks = new System.Windows.Forms.Panel();
			this.panelMain = new System.Windows.Forms.Panel();
			this.labelCFVersion = new System.Windows.Forms.Label();
			this.labelExpirationWarning = new System.Windows.Forms.Label();
			this.labelExpirationWarning.Parent = this.panelMain;
			this.panelMain.Parent = this;
			this.labelCFVersion.Parent = this.panelMain;
			this.pBoxDordenexLogo.Parent = this.panelMain;
			this.labelVersion.Parent = this.panelMain;
			this.labelCopyright.Parent = this.panelMain;
			this.labelDordenex.Parent = this.panelMain;
			this.labelAllRightsReserved.Parent = this.panelMain;
			this.panelHotLinks.Parent = this.panelMain;
			this.labelDordenexDayNotez.Parent = this.panelMain;
			this.labelDordenexWebSite.Parent = this.panelHotLinks;
			this.labelSupportEmail.Parent = this.panelHotLinks;
			
			this.pBoxDordenexLogo.Bounds = new System.Drawing.Rectangle( 0, 8, 64, 56 );
			this.pBoxDordenexLogo.DisablePush = true;
			this.labelDordenexDayNotez.Font = new System.Drawing.Font( "Tahoma", 14.25F, System.Drawing.FontStyle.Regular );
			this.labelDordenexDayNotez.Bounds = new System.Drawing.Rectangle( 64, 6, 160, 24 );
			this.labelDordenexDayNotez.Text = "Dordenex DayNotez";
			this.labelVersion.Bounds = new System.Drawing.Rectangle( 67, 34, 157, 20 );
			this.labelVersion.Text = "Version " + this.GetType().Assembly.GetName().Version;
			this.labelCopyright.Bounds = new System.Drawing.Rectangle( 0, 66, 224, 16 );
			this.labelCopyright.Text = "Copyright © 2005 - 2007";
			this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelDordenex.Font = new System.Drawing.Font( "Tahoma", 11.25F, System.Drawing.FontStyle.Regular );
			this.labelDordenex.Bounds = new System.Drawing.Rectangle( 0, 83, 224, 16 );
			this.labelDordenex.Text = "Dordenex Software, Inc.";
			this.labelDordenex.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelAllRightsReserved.Bounds = new System.Drawing.Rectangle( 0, 104, 224, 16 );
			this.labelAllRightsReserved.Text = "All Rights Reserved";
			this.labelAllRightsReserved.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelDordenexWebSite.Font = new System.Drawing.Font( "Tahoma", 9F, System.Drawing.FontStyle.Italic );
			this.labelDordenexWebSite.ForeColor = System.Drawing.Color.Blue;
			this.labelDordenexWebSite.Bounds = new System.Drawing.Rectangle( 44, 0, 136, 18 );
			this.labelDordenexWebSite.Text = "http://www.dordenex.example";
			this.labelDordenexWebSite.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelSupportEmail.Font = new System.Drawing.Font( "Tahoma", 9F, System.Drawing.FontStyle.Italic );
			this.labelSupportEmail.ForeColor = System.Drawing.Color.Blue;
			this.labelSupportEmail.Bounds = new System.Drawing.Rectangle( 42, 18, 140, 18 );
			this.labelSupportEmail.Text = "support@dordenex.example";
			this.labelSupportEmail.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.panelHotLinks.Bounds = new System.Drawing.Rectangle( 0, 130, 224, 48 );
			this.panelHotLinks.MouseUp +=
				new System.Windows.Forms.MouseEventHandler( this.panelHotLinks_MouseUp );
			this.labelDordenexWebSite.MouseUp += new System.Windows.Forms.MouseEventHandler( this.labelHotLink_MouseUp );
			this.labelSupportEmail.MouseUp += new System.Windows.Forms.MouseEventHandler( this.labelHotLink_MouseUp );
			this.panelMain.Bounds = new System.Drawing.Rectangle( 8, 0, 224, 255 );
			this.labelCFVersion.Bounds = new System.Drawing.Rectangle( 0, 232, 224, 20 );
			this.labelCFVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelExpirationWarning.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular );
			this.labelExpirationWarning.Bounds = new System.Drawing.Rectangle( 0, 192, 224, 40 );
			this.labelExpirationWarning.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			
			this.Menu = this.mainMenu1;
			this.Text = "DayNotez";
			this.Resize += new System.EventHandler( this.FormSplashScreen_Resize );
			this.Load += new System.EventHandler( this.FormSplashScreen_Load );
		}
		#endregion

		// Import the "CreateProcess" win API entry point
		[System.Runtime.InteropServices.DllImport( "coredll.dll", EntryPoint = "CreateProcess" )]
		public static extern int CreateProcess( string pszImageName, string pszCmdLine,
					IntPtr psaProcess, IntPtr psaThread, bool fInheritHandles,
					int fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo,
					IntPtr pProcInfo );

		/// <summary>
		/// Bounds of both labels are in panel coordinates, so the tap point must also be in panel
		/// coordinates. A tap outside both labels does nothing.
		/// </summary>
		private void panelHotLinks_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( labelDordenexWebSite.Bounds.Contains( e.X, e.Y ) )
			{
				CreateProcess( "iexplore", labelDordenexWebSite.Text, IntPtr.Zero, IntPtr.Zero, false,
					0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero );
			}
			else if ( labelSupportEmail.Bounds.Contains( e.X, e.Y ) )
			{
				// Prefixing "MailTo:" makes the browser hand the address to the mail handler.
				CreateProcess( "iexplore", "MailTo:" + labelSupportEmail.Text, IntPtr.Zero, IntPtr.Zero, false,
					0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero );
			}
		}

		// A device label passes taps on to its parent panel; a WinForms label keeps them, so they
		// are handed on in the panel's coordinates.
		private void labelHotLink_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Control label = (Control) sender;
			// Shifts the label-relative point by the label's offset. For example, a tap at (10,5)
			// on the e-mail label at (42,18) becomes (52,23), which falls inside that label's
			// bounds.
			panelHotLinks_MouseUp( panelHotLinks, new MouseEventArgs( e.Button, e.Clicks, e.X + label.Left, e.Y + label.Top, e.Delta ) );
		}

		private void FormSplashScreen_Resize(object sender, System.EventArgs e)
		{
			// With a client width of 240 and a panel width of 224, Left becomes 8. A client
			// narrower than 224 gives a negative Left.
			panelMain.Left = ( ClientSize.Width - panelMain.Width ) / 2;
		}

		private void FormSplashScreen_Load(object sender, System.EventArgs e)
		{
			FormDayNotezMain.EnableSIP( false );

			// The link handlers read the label text at tap time, so rewriting it here changes what
			// a later tap launches.
			if ( DayNotezOptions.Options.PurchaseLink.IndexOf( "PalmOne" ) != -1 )
			{
				labelDordenexWebSite.Text = "apps.partner.example";
				labelSupportEmail.Text = "support@partner.example";
			}

            // The resource string supplies the wording, and {0} receives the runtime version.
            labelCFVersion.Text = String.Format( DayNotezForm.DnzGetString( "NetCFVersion" ),
                System.Environment.Version.ToString() );

			// initialize the product license object and see if this license is valid
			ProductLicense license = new ProductLicense(
				"DayNotez",
				UserSerialNumber.productId_t.eDayNotezPPC,
                30,
				"Size9", "Dordenex Software" );

			// Passed by ref to Check, which may fill it in; the second Check receives whatever the
			// first one left there.
			string userSerialNumber = String.Empty;
			string deviceUserName = OpenNETCF.EnvironmentEx.UserName;
            StatusLog.Trace("LicensedToUse: Device owner is <{0}>.", deviceUserName );

			license.Check( deviceUserName, ref userSerialNumber );

			// first check for PalmPPC license since this is the most licensed
			if ( !license.IsValidSerialNumber )
			{
				// then check for Pocket PC license
				license.ProductId = UserSerialNumber.productId_t.eDayNotezPPCOnly;
				// Retried under the second product ID only when the first ID gave no valid serial
				// number.
				license.Check( deviceUserName, ref userSerialNumber );
			}

			// display warning if this user has been granted an evaluation license
			if ( license.IsEvaluationMode )
			{
				if ( !license.EvaluationHasExpired )
				{
					labelExpirationWarning.Text = String.Format( "Evaluation will expire in {0} days.",
						license.EvalRemainingDays );
				}
				else
				{
					labelExpirationWarning.Text = String.Format( "Evaluation period has expired." );
				}

				// Tested whether or not the evaluation has expired, so the text turns red whenever
				// fewer than ten days remain.
				if ( license.EvalRemainingDays < 10 )
					labelExpirationWarning.ForeColor = Color.Red;

				labelExpirationWarning.Show();
			}
			else if ( license.IsValid )
			{
				labelExpirationWarning.Text = String.Format( "This product is licensed to: {0}",
					deviceUserName );

				labelExpirationWarning.Show();
			}
            else
            {
                // Hidden when the user has neither an evaluation nor a valid licence.
                labelExpirationWarning.Hide();
            }
        }
	}
}
