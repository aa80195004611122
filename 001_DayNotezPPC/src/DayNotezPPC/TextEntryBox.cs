using System;
using System.Drawing;
using System.Windows.Forms;

namespace DayNotezPPC
{
	/// <summary>
	/// A modeless entry box (registration code, password) shown over its owner form: a header,
	/// a description, one text box with OK and Cancel, and a footer with a web link. The owner
	/// handles CloseOK and CloseCancel and hides the box itself.
	/// </summary>
	public class TextEntryBox : System.Windows.Forms.Panel
	{
		private Label labelHeader;
		private Label labelDescription;
		private TextBox tboxText;
		private Button cmdOK;
		private Button cmdCancel;
		private Label labelFooter;
		private Label labelFooterHotLink;

		private bool m_bIsInitialized = false;
		// The owner's toolbar, disabled while the box is shown.
		private ToolBar m_ToolBar;
		// The owner's menu bar items that were enabled, disabled while the box is shown.
		private System.Collections.ArrayList m_MenuItems = new System.Collections.ArrayList();

		public event EventHandler CloseOK;
		public event EventHandler CloseCancel;

		/// <summary>
		/// Creates the controls; done once, before the texts are set.
		/// </summary>
		public void Initialize()
		{
			this.Visible = false;
			this.labelHeader = new Label();
			this.labelDescription = new Label();
			this.tboxText = new TextBox();
			this.cmdOK = new Button();
			this.cmdCancel = new Button();
			this.labelFooter = new Label();
			this.labelFooterHotLink = new Label();
			this.labelHeader.Parent = this;
			this.labelDescription.Parent = this;
			this.tboxText.Parent = this;
			this.cmdOK.Parent = this;
			this.cmdCancel.Parent = this;
			this.labelFooter.Parent = this;
			this.labelFooterHotLink.Parent = this;

			this.labelHeader.Font = new Font("Tahoma", 9F, FontStyle.Bold);
			this.labelHeader.ForeColor = SystemColors.ActiveCaption;
			this.labelHeader.Bounds = new Rectangle(8, 6, 224, 18);
			this.labelDescription.Bounds = new Rectangle(8, 30, 224, 48);
			this.tboxText.Bounds = new Rectangle(8, 80, 224, 22);
			this.tboxText.KeyPress += new KeyPressEventHandler(this.tboxText_KeyPress);
			this.cmdOK.Bounds = new Rectangle(88, 108, 68, 22);
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
			this.cmdCancel.Bounds = new Rectangle(164, 108, 68, 22);
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
			this.labelFooter.Bounds = new Rectangle(8, 140, 224, 56);
			this.labelFooterHotLink.Font = new Font("Tahoma", 8.25F, FontStyle.Italic);
			this.labelFooterHotLink.ForeColor = Color.Blue;
			this.labelFooterHotLink.UseMnemonic = false;
			this.labelFooterHotLink.Bounds = new Rectangle(8, 198, 224, 56);
			this.labelFooterHotLink.Click += new EventHandler(this.labelFooterHotLink_Click);

			DayNotezForm.ScaleComponentsForHiRes(this.Controls);
			m_bIsInitialized = true;
		}

		public bool IsInitialized
		{
			get { return m_bIsInitialized; }
		}

		public string HeaderText
		{
			get { return this.labelHeader.Text; }
			set { this.labelHeader.Text = value; }
		}

		public string TboxDescription
		{
			get { return this.labelDescription.Text; }
			set { this.labelDescription.Text = value; }
		}

		public string FooterText
		{
			get { return this.labelFooter.Text; }
			set { this.labelFooter.Text = value; }
		}

		/// <summary>
		/// The web address the footer link shows and opens.
		/// </summary>
		public string FooterHotLinkText
		{
			get { return this.labelFooterHotLink.Text; }
			set { this.labelFooterHotLink.Text = value; }
		}

		public string TboxText
		{
			get { return this.tboxText.Text; }
			set { this.tboxText.Text = value; }
		}

		public char TboxPasswordChar
		{
			get { return this.tboxText.PasswordChar; }
			set { this.tboxText.PasswordChar = value; }
		}

		public void TboxTextSelectAll()
		{
			this.tboxText.Focus();
			this.tboxText.SelectAll();
		}

		/// <summary>
		/// Shows the box over the whole client area of owner and disables toolBar and the owner's
		/// menu bar until the box is hidden again.
		/// </summary>
		public void Show(Form owner, ToolBar toolBar)
		{
			this.Parent = owner;
			this.Bounds = owner.ClientRectangle;
			m_ToolBar = toolBar;
			if (m_ToolBar != null)
			{
				m_ToolBar.Enabled = false;
			}
			if (owner.Menu != null)
			{
				foreach (MenuItem item in owner.Menu.MenuItems)
				{
					if (item.Enabled)
					{
						item.Enabled = false;
						m_MenuItems.Add(item);
					}
				}
			}
			this.Visible = true;
			this.BringToFront();
			this.tboxText.Focus();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (!this.Visible)
			{
				if (m_ToolBar != null)
				{
					m_ToolBar.Enabled = true;
					m_ToolBar = null;
				}
				foreach (MenuItem item in m_MenuItems)
				{
					item.Enabled = true;
				}
				m_MenuItems.Clear();
			}
			base.OnVisibleChanged(e);
		}

		private void cmdOK_Click(object sender, EventArgs e)
		{
			if (CloseOK != null)
			{
				CloseOK(this, EventArgs.Empty);
			}
		}

		private void cmdCancel_Click(object sender, EventArgs e)
		{
			if (CloseCancel != null)
			{
				CloseCancel(this, EventArgs.Empty);
			}
		}

		private void tboxText_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the text box works as OK.
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				cmdOK_Click(sender, e);
			}
		}

		private void labelFooterHotLink_Click(object sender, EventArgs e)
		{
			if (this.labelFooterHotLink.Text.Length > 0)
			{
				FormSplashScreen.CreateProcess("iexplore", this.labelFooterHotLink.Text, IntPtr.Zero, IntPtr.Zero, false,
					0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			}
		}
	}
}
