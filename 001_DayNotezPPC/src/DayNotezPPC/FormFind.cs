/*
 * Borderless dialog that asks for a search term and closes with OK only when the term is
 * non-empty. The caller then reads FindText. The dialog is scaled for high resolution when built
 * and re-centred on load and on every resize. The soft input panel is shown on load and hidden on
 * any close, including Cancel. Paint draws a black frame and a separator under the header panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DayNotezPPC
{
	public class FormFind : DayNotezForm
	{
		private System.Windows.Forms.TextBox tboxFindText;
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelHeader;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;

		public FormFind()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Scaling needs the controls created by InitializeComponent, so it must come after it.
			ScaleComponentsForHiRes(Controls);
            this.ClientSize = ScaleSize(this.ClientSize);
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
			this.label1 = new System.Windows.Forms.Label();
			this.tboxFindText = new System.Windows.Forms.TextBox();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.panelHeader = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();

			this.panelHeader.Parent = this;
			this.cmdCancel.Parent = this;
			this.cmdOk.Parent = this;
			this.tboxFindText.Parent = this;
			this.label1.Parent = this;
			this.label2.Parent = this.panelHeader;

			// label1
			this.label1.Bounds = new System.Drawing.Rectangle(8, 34, 32, 20);
			this.label1.Text = "Find:";

			// tboxFindText
			this.tboxFindText.Bounds = new System.Drawing.Rectangle(48, 31, 144, 22);
			this.tboxFindText.Text = "";
			this.tboxFindText.KeyUp += new KeyEventHandler(tboxFindText_KeyUp);

			// cmdOk
			this.cmdOk.Location = new Point(20, 63);
			this.cmdOk.Text = "Ok";
			this.cmdOk.Click += new EventHandler(cmdOk_Click);

			// cmdCancel
			this.cmdCancel.Location = new Point(108, 63);
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new EventHandler(cmdCancel_Click);

			// panelHeader
			this.panelHeader.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.panelHeader.Bounds = new System.Drawing.Rectangle(1, 1, 198, 21);

			// label2
			this.label2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
			this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label2.Bounds = new System.Drawing.Rectangle(4, 4, 192, 16);
			this.label2.Text = "Find";

			// this
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ClientSize = new System.Drawing.Size(200, 90);
			this.Menu = this.mainMenu1;
			this.Text = "DayNotez Find";
			this.Resize += new System.EventHandler(this.FormFind_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormFind_Closing);
			this.Load += new System.EventHandler(FormFind_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormFind_Paint);

		}
		#endregion


		private void cmdCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void cmdOk_Click(object sender, EventArgs e)
		{
			// An empty term keeps the dialog open and shows an error instead.
			if (tboxFindText.Text.Length > 0)
			{
			    DialogResult = DialogResult.OK;
			    Close();
			}
			else
			    FormDayNotezMain.ShowErrors(DnzGetString("ErrEmptyFindString"));
		}

		private void FormFind_Load(object sender, EventArgs e)
		{
			CenterDialog();
			// Selecting the text means a term set through FindText before showing is replaced by
			// the first keystroke.
			tboxFindText.SelectAll();
			tboxFindText.Focus();
			FormDayNotezMain.EnableSIP(true);
		}

		private void tboxFindText_KeyUp(object sender, KeyEventArgs e)
		{
			// As with the OK button, an empty term doesn't close the dialog; no message here, since
			// the Enter that closes a message box comes back up here.
			if (e.KeyCode == Keys.Enter && tboxFindText.Text.Length > 0)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void FormFind_Paint(object sender, PaintEventArgs e)
		{
			Pen			pen		= new Pen(Color.Black);
			Graphics	g		= e.Graphics;
			// The width and height are reduced by one so the right and bottom edges of the frame
			// land inside the form.
			Rectangle	rect	= new Rectangle(0, 0, Bounds.Width - 1, Bounds.Height - 1);
			g.DrawRectangle(pen, rect);
			// With the designer bounds (1, 1, 198, 21), the separator runs at y = 22, just below
			// the header.
			g.DrawLine(pen, 0, panelHeader.Bounds.X + panelHeader.Bounds.Height, 
						Bounds.X + Bounds.Width, panelHeader.Bounds.X + panelHeader.Bounds.Height);
			pen.Dispose();
		}

		private void CenterDialog()
		{
			// For example, a 240-pixel-wide screen and a 200-pixel-wide form give x = 20.
			Location = new Point((Screen.PrimaryScreen.Bounds.Width  - Bounds.Width)  / 2, 
								 (Screen.PrimaryScreen.Bounds.Height - Bounds.Height) / 2);
		}

		private void FormFind_Resize(object sender, EventArgs e)
		{
			CenterDialog();
		}

		private void FormFind_Closing(object sender, CancelEventArgs e)
		{
			// Closing fires for both OK and Cancel, so this always undoes the EnableSIP(true) from
			// Load.
			FormDayNotezMain.EnableSIP(false);	
		}

		#region Properties

		public string FindText
		{
			get { return tboxFindText.Text; }
			set { tboxFindText.Text = value; }
		}


		#endregion

	}
}
