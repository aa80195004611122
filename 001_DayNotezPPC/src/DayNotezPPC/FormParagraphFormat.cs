/*
 * Runs a dialog that edits a rich-ink paragraph format: alignment, bullet, left and right indents,
 * and a signed first-line indent. LoadSettings copies a format into the controls and shows mixed
 * alignment as a blank combo and a mixed bullet as an indeterminate check. SaveSettings writes
 * back only values that differ and sets the matching Set flag for each. The static Form property
 * returns a single shared instance, so LoadSettings is what refreshes it before each use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static OpenNETCF.Windows.Forms.RichInk;

namespace DayNotezPPC
{
	/// <summary>
	/// Summary description for FormParagraphFormat.
	/// </summary>
	public class FormParagraphFormat : DayNotezPPC.DayNotezForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboAlignment;
		private System.Windows.Forms.CheckBox chkBullet;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nupdownIndentLeft;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox comboSpecial;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown nupdownBy;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.NumericUpDown nupdownIndentRight;
		/// <summary>
		/// Holds the instance handed out by Form; the dialog is reused, so its controls keep their
		/// last values until LoadSettings overwrites them.
		/// </summary>
		private static FormParagraphFormat	s_Form = null;

		public FormParagraphFormat()
		{
			InitializeComponent();
			DayNotezPPC.DayNotezForm.ScaleComponentsForHiRes(Controls);
			m_DialogTitle = GetString("DlgTitleParagraphFormat");
			this.Text = GetString("ProgramName");
		}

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
			this.comboAlignment = new System.Windows.Forms.ComboBox();
			this.chkBullet = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.nupdownIndentLeft = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.nupdownIndentRight = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.comboSpecial = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.nupdownBy = new System.Windows.Forms.NumericUpDown();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(8, 39);
			this.label1.Size = new System.Drawing.Size(64, 20);
			this.label1.Text = "Alignment:";
			// 
			// comboAlignment
			// 
			this.comboAlignment.Items.Add("Left");
			this.comboAlignment.Items.Add("Right");
			this.comboAlignment.Items.Add("Center");
			this.comboAlignment.Location = new System.Drawing.Point(72, 35);
			this.comboAlignment.Size = new System.Drawing.Size(74, 22);
			// The device's combo box is a drop-down list: it holds only its items.
			this.comboAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// chkBullet
			// 
			this.chkBullet.Location = new System.Drawing.Point(161, 36);
			this.chkBullet.Size = new System.Drawing.Size(64, 20);
			this.chkBullet.Text = "Bulleted";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(8, 61);
			this.label2.Size = new System.Drawing.Size(224, 12);
			this.label2.Text = "Indentation (tenth inch units)";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(8, 87);
			this.label3.Size = new System.Drawing.Size(32, 20);
			this.label3.Text = "Left:";
			// 
			// nupdownIndentLeft
			// 
			this.nupdownIndentLeft.Location = new System.Drawing.Point(61, 83);
			this.nupdownIndentLeft.Maximum = new System.Decimal(new int[] {
																			  55,
																			  0,
																			  0,
																			  0});
			this.nupdownIndentLeft.Size = new System.Drawing.Size(171, 20);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(8, 114);
			this.label4.Size = new System.Drawing.Size(40, 20);
			this.label4.Text = "Right:";
			// 
			// nupdownIndentRight
			// 
			this.nupdownIndentRight.Location = new System.Drawing.Point(61, 110);
			this.nupdownIndentRight.Maximum = new System.Decimal(new int[] {
																			   55,
																			   0,
																			   0,
																			   0});
			this.nupdownIndentRight.Size = new System.Drawing.Size(171, 20);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(8, 142);
			this.label5.Size = new System.Drawing.Size(48, 20);
			this.label5.Text = "Special:";
			// 
			// comboSpecial
			// 
			this.comboSpecial.Items.Add("(None)");
			this.comboSpecial.Items.Add("First line");
			this.comboSpecial.Items.Add("Hanging");
			this.comboSpecial.Location = new System.Drawing.Point(61, 137);
			this.comboSpecial.Size = new System.Drawing.Size(171, 22);
			this.comboSpecial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboSpecial.SelectedValueChanged += new System.EventHandler(this.comboSpecial_SelectedValueChanged);
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(8, 168);
			this.label6.Size = new System.Drawing.Size(40, 20);
			this.label6.Text = "By:";
			// 
			// nupdownBy
			// 
			this.nupdownBy.Location = new System.Drawing.Point(61, 164);
			this.nupdownBy.Maximum = new System.Decimal(new int[] {
																	  55,
																	  0,
																	  0,
																	  0});
			this.nupdownBy.Size = new System.Drawing.Size(171, 20);
			// 
			// FormParagraphFormat
			// 
			this.Controls.Add(this.nupdownBy);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.comboSpecial);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.nupdownIndentRight);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.nupdownIndentLeft);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.chkBullet);
			this.Controls.Add(this.comboAlignment);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "FormParagraphFormat";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormParagraphFormat_Paint);

		}
		#endregion
    
		public void LoadSettings(OpenNETCF.Windows.Forms.RichInk.RichInkParagraphFormat format)
		{
			FormDayNotezMain.EnableSIP(false);
			// A mixed alignment shows as no selection, and SaveSettings skips a blank combo, so
			// each paragraph keeps its own alignment. The index is cast straight to the alignment
			// enum, which makes the item order Left, Right, Center the enum's numeric order.
			if (format.MultipleAlignment == false)
				comboAlignment.SelectedIndex = (int)format.Alignment;
			else
				comboAlignment.SelectedIndex = -1;

			SetCheckState(chkBullet, format.MixedBullet, format.Bullet);
			nupdownIndentLeft.Value = format.IndentLeft;
			nupdownIndentRight.Value = format.IndentRight;
			// The signed first-line indent becomes a type and a magnitude. For example, -3 selects
			// Hanging with By 3, and saving Hanging with By 3 negates it back to -3, so no change
			// is flagged.
			if (format.IndentFirstLine == 0)
			{
				comboSpecial.SelectedIndex = 0;
				nupdownBy.Value = 0;
			}
			else if (format.IndentFirstLine > 0)
			{
				comboSpecial.SelectedIndex = 1;
				nupdownBy.Value = format.IndentFirstLine;
			}
			else
			{
				comboSpecial.SelectedIndex = 2;
				nupdownBy.Value = Decimal.Negate(format.IndentFirstLine);
			}
			comboAlignment.Focus();
		}

		/// <summary>
		/// A mixed bullet turns on ThreeState and shows Indeterminate, which SaveSettings reads as
		/// "leave alone." Otherwise ThreeState is turned off so the user can only toggle between
		/// checked and unchecked.
		/// </summary>
		void SetCheckState(CheckBox box, bool isIndeterminate, bool isChecked)
		{
			if (isIndeterminate == false)
			{
				box.Checked = isChecked;
				box.ThreeState = false;
			}
			else
			{
				box.ThreeState = true;
				box.CheckState = CheckState.Indeterminate;
			}
		}

		public bool SaveSettings(OpenNETCF.Windows.Forms.RichInk.RichInkParagraphFormat format)
		{
			if ((comboAlignment.SelectedIndex != -1)
				&& ((int)format.Alignment != comboAlignment.SelectedIndex))
			{
				format.Alignment = (RichInkParagraphAlignment)comboAlignment.SelectedIndex;
				format.SetAlignment = true;
			}

			if ((chkBullet.CheckState != CheckState.Indeterminate)
				&& (format.Bullet != chkBullet.Checked))
			{
				format.Bullet = chkBullet.Checked;
				format.SetBullet = true;
			}

			if (format.IndentLeft != nupdownIndentLeft.Value)
			{
				format.IndentLeft = nupdownIndentLeft.Value;
				format.SetIndentLeft = true;
			}

			if (format.IndentRight != nupdownIndentRight.Value)
			{
				format.IndentRight = nupdownIndentRight.Value;
				format.SetIndentRight = true;
			}

			switch (comboSpecial.SelectedIndex)
			{
				case 0:	// no special value
					if (format.IndentFirstLine != 0)
					{
						format.IndentFirstLine = 0;
						format.SetIndentFirstLine = true;
					}
					break;
				case 1:	// First line - add to base
					if (format.IndentFirstLine != nupdownBy.Value)
					{
						format.IndentFirstLine = nupdownBy.Value;
						format.SetIndentFirstLine = true;
					}
					break;
				case 2:	// Hanging  - subtract from base
					decimal newVal = Decimal.Negate(nupdownBy.Value);
					if (format.IndentFirstLine != newVal)
					{
						format.IndentFirstLine = newVal;
						format.SetIndentFirstLine = true;
					}
					break;
			}

			// This test reads every Set flag on the format, including any that were already true
			// when it was passed in.
			if ((format.SetAlignment == false)
				&& (format.SetBullet == false)
				&& (format.SetIndentLeft == false)
				&& (format.SetIndentRight == false)
				&& (format.SetIndentFirstLine == false))
				return false;
			else
				return true;
		}

		/// <summary>
		/// Choosing (None) clears By so no stale amount is shown; SaveSettings ignores By in that
		/// case anyway.
		/// </summary>
		private void comboSpecial_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (comboSpecial.SelectedIndex == 0)
				nupdownBy.Value = 0;
		}

		public static FormParagraphFormat Form
		{
			get
			{
				if (s_Form == null)
				{
					s_Form = new FormParagraphFormat();
				}
				return s_Form;
			}
		}

		/// <summary>
		/// Draws a gray rule under the indentation heading, at scaled y 76, spanning the screen
		/// width minus a scaled 8-pixel margin on each side.
		/// </summary>
		private void FormParagraphFormat_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics g = e.Graphics;
			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Gray);
			g.DrawLine(pen, ScaleX(8), ScaleY(76), 
				System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - ScaleX(8), ScaleY(76));
			pen.Dispose();
		}
	}
}
