/*
 * Edits the character format of a RichInk selection through one shared dialog instance. The caller
 * fills the dialog from a RichInkCharacterFormat with LoadSettings, lets the user edit it, and
 * then calls SaveSettings. SaveSettings writes back only the values the user changed and raises
 * the matching Set flags. The constructor lists the installed font families and adds the localized
 * colour names in s_Colors order, so a colour's combo index is its index in that array. Both
 * LoadSettings and SaveSettings depend on that ordering. Font sizes come from the fixed list in
 * InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static OpenNETCF.Windows.Forms.RichInk;

namespace DayNotezPPC
{
	/// <summary>
	/// Character format of the selected text: font, size, bold, italic, underline and colour.
	/// </summary>
	public class FormCharacterFormat : DayNotezPPC.DayNotezForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboFontName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboFontSize;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboColor;
		private System.Windows.Forms.CheckBox chkBold;
		private System.Windows.Forms.CheckBox chkItalic;
		private System.Windows.Forms.CheckBox chkUnderline;
		/// <summary>
		/// Assigned only by the Form getter. The same controls are reused on every showing, so
		/// LoadSettings must run before each showing to replace what the user left there last time.
		/// </summary>
		private static FormCharacterFormat	s_Form = null;
		/// <summary>
		/// The colours in the order of comboColor's items.
		/// </summary>
		private static readonly RichInkFontColor[] s_Colors = new RichInkFontColor[] {
			RichInkFontColor.Aqua, RichInkFontColor.Black, RichInkFontColor.Blue,
			RichInkFontColor.Fuchsia, RichInkFontColor.Gray, RichInkFontColor.Green,
			RichInkFontColor.Lime, RichInkFontColor.Maroon, RichInkFontColor.Navy,
			RichInkFontColor.Olive, RichInkFontColor.Purple, RichInkFontColor.Red,
			RichInkFontColor.Silver, RichInkFontColor.Teal, RichInkFontColor.White,
			RichInkFontColor.Yellow };

		public FormCharacterFormat()
		{
			InitializeComponent();
			// This runs after InitializeComponent because it works on the Controls collection that
			// InitializeComponent fills.
			DayNotezPPC.DayNotezForm.ScaleComponentsForHiRes(Controls);
			m_DialogTitle = GetString("DlgTitleCharacterFormat");
			this.Text = GetString("ProgramName");

			foreach (FontFamily family in FontFamily.Families)
			{
				comboFontName.Items.Add(family.Name);
			}
			foreach (RichInkFontColor color in s_Colors)
			{
				// The resource key is built from the enum name, so RichInkFontColor.Red looks up
				// "SysColorRed". A colour added to s_Colors needs a matching string resource.
				comboColor.Items.Add(GetString("SysColor" + color.ToString()));
			}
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
			this.comboFontName = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboFontSize = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboColor = new System.Windows.Forms.ComboBox();
			this.chkBold = new System.Windows.Forms.CheckBox();
			this.chkItalic = new System.Windows.Forms.CheckBox();
			this.chkUnderline = new System.Windows.Forms.CheckBox();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(8, 33);
			this.label1.Size = new System.Drawing.Size(100, 13);
			this.label1.Text = "Font:";
			// 
			// comboFontName
			// 
			this.comboFontName.Location = new System.Drawing.Point(8, 48);
			this.comboFontName.Size = new System.Drawing.Size(224, 22);
			// The device's combo box is a drop-down list: it holds only its items.
			this.comboFontName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(8, 80);
			this.label2.Size = new System.Drawing.Size(69, 13);
			this.label2.Text = "Size:";
			// 
			// comboFontSize
			// 
			this.comboFontSize.Items.AddRange(new object[] {8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36, 48, 72});
			this.comboFontSize.Location = new System.Drawing.Point(8, 96);
			this.comboFontSize.Size = new System.Drawing.Size(107, 22);
			this.comboFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(125, 80);
			this.label3.Size = new System.Drawing.Size(100, 13);
			this.label3.Text = "Color:";
			// 
			// comboColor
			// 
			this.comboColor.Location = new System.Drawing.Point(125, 96);
			this.comboColor.Size = new System.Drawing.Size(107, 22);
			this.comboColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// chkBold
			// 
			this.chkBold.Location = new System.Drawing.Point(8, 130);
			this.chkBold.Size = new System.Drawing.Size(100, 20);
			this.chkBold.Text = "Bold";
			// 
			// chkItalic
			// 
			this.chkItalic.Location = new System.Drawing.Point(8, 154);
			this.chkItalic.Size = new System.Drawing.Size(100, 20);
			this.chkItalic.Text = "Italic";
			// 
			// chkUnderline
			// 
			this.chkUnderline.Location = new System.Drawing.Point(8, 178);
			this.chkUnderline.Size = new System.Drawing.Size(100, 20);
			this.chkUnderline.Text = "Underline";
			// 
			// FormCharacterFormat
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboFontName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboFontSize);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboColor);
			this.Controls.Add(this.chkBold);
			this.Controls.Add(this.chkItalic);
			this.Controls.Add(this.chkUnderline);
			this.Text = "FormCharacterFormat";

		}
		#endregion

		/// <summary>
		/// Fills the controls from the selection. A font, size or colour not in the lists leaves
		/// that combo blank.
		/// </summary>
		public void LoadSettings(OpenNETCF.Windows.Forms.RichInk.RichInkCharacterFormat format)
		{
			FormDayNotezMain.EnableSIP(false);
			// A font name that is not installed gives IndexOf -1, and setting SelectedIndex to -1
			// leaves the combo blank.
			comboFontName.SelectedIndex = comboFontName.Items.IndexOf(format.FontName);
			// A size outside the fixed list gives -1 and a blank combo. For example, 13 is not
			// listed and gives -1; 14 is listed and gives index 5.
			comboFontSize.SelectedIndex = comboFontSize.Items.IndexOf(format.FontSize);
			comboColor.SelectedIndex = Array.IndexOf(s_Colors, format.Color);
			// Any weight heavier than Normal shows as checked, not just Bold.
			chkBold.Checked = format.FontWeight > RichInkFontWeight.Normal;
			chkItalic.Checked = format.Italic;
			chkUnderline.Checked = format.Underline;
			comboFontName.Focus();
		}

		/// <summary>
		/// A blank combo leaves that property untouched, and a Set flag is raised only when the
		/// value differs. Returns true if this call changed something.
		/// </summary>
		public bool SaveSettings(OpenNETCF.Windows.Forms.RichInk.RichInkCharacterFormat format)
		{
			bool changed = false;
			// A blank combo, as left by an unknown font on load, is skipped. This keeps the
			// selection's own font instead of clearing it.
			if (comboFontName.SelectedIndex != -1
				&& format.FontName != (string)comboFontName.SelectedItem)
			{
				format.FontName = (string)comboFontName.SelectedItem;
				format.SetFontName = true;
				changed = true;
			}
			if (comboFontSize.SelectedIndex != -1
				&& format.FontSize != (int)comboFontSize.SelectedItem)
			{
				format.FontSize = (int)comboFontSize.SelectedItem;
				format.SetFontSize = true;
				changed = true;
			}
			if (comboColor.SelectedIndex != -1
				&& format.Color != s_Colors[comboColor.SelectedIndex])
			{
				format.Color = s_Colors[comboColor.SelectedIndex];
				format.SetColor = true;
				changed = true;
			}
			// The weight is only changed when the checkbox disagrees with "heavier than Normal". A
			// heavier-than-Bold weight that stays checked is kept, unchecking writes Normal, and
			// checking a Normal weight writes Bold.
			if ((format.FontWeight > RichInkFontWeight.Normal) != chkBold.Checked)
			{
				format.FontWeight = chkBold.Checked ? RichInkFontWeight.Bold : RichInkFontWeight.Normal;
				format.SetFontWeight = true;
				changed = true;
			}
			if (format.Italic != chkItalic.Checked)
			{
				format.Italic = chkItalic.Checked;
				format.SetItalic = true;
				changed = true;
			}
			if (format.Underline != chkUnderline.Checked)
			{
				format.Underline = chkUnderline.Checked;
				format.SetUnderline = true;
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// One shared instance is created on first use and reused.
		/// </summary>
		public static FormCharacterFormat Form
		{
			get
			{
				if (s_Form == null)
				{
					s_Form = new FormCharacterFormat();
				}
				return s_Form;
			}
		}
	}
}
