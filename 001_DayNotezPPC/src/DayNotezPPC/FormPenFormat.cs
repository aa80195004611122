/*
 * Runs a dialog that edits a rich-ink pen format: stroke colour, fill colour and weight. Both
 * colour combos are bound to static PairList arrays, built once and shared by every instance, that
 * pair a RichInkFontColor with display text from GetString. The fill list adds Transparent, which
 * stands for an unfilled stroke: LoadSettings shows Transparent whenever Filled is 0, and
 * SaveSettings turns a Transparent choice into Filled 0 and any other colour into Filled 1. Mixed
 * values show as a blank combo, which SaveSettings leaves untouched. Weight is mapped between
 * combo index and RichInkPenWeight by matching switches in both directions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static OpenNETCF.Windows.Forms.RichInk;

namespace DayNotezPPC
{
	/// <summary>
	/// Summary description for FormPenFormat.
	/// </summary>
	public class FormPenFormat : DayNotezPPC.DayNotezForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboFillColor;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboWeight;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboPenColor;
		private static FormPenFormat	s_Form = null;
		/// <summary>
		/// Built by the first constructor that finds it null and reused by every later instance, so
		/// the GetString text is fixed at that first build.
		/// </summary>
		private static PairList[]		m_PenColorList = null;
		private static PairList[]		m_PenFillList = null;

		/// <summary>
		/// Binds one colour to its display text; the combos find the public Value and String
		/// properties by name through DisplayMember and ValueMember, so renaming them breaks the
		/// binding.
		/// </summary>
		private struct PairList
		{
			private object	m_Value;
			private string	m_String;

			public PairList(object theValue, string theString)
			{
				m_Value = theValue;
				m_String = theString;
			}

			public object Value
			{
				get { return m_Value; }
			}

			public string String
			{
				get { return m_String; }
			}
		}

		public FormPenFormat()
		{
			InitializeComponent();
			DayNotezPPC.DayNotezForm.ScaleComponentsForHiRes(Controls);
			m_DialogTitle = GetString("DlgTitlePenFormat");
			this.Text = GetString("ProgramName");

			if (m_PenColorList == null)
			{
				PairList[] newList = new PairList[16];
				newList[0] = new PairList(RichInkFontColor.Aqua, GetString("SysColorAqua"));
				newList[1] = new PairList(RichInkFontColor.Black, GetString("SysColorBlack"));
				newList[2] = new PairList(RichInkFontColor.Blue, GetString("SysColorBlue"));
				newList[3] = new PairList(RichInkFontColor.Fuchsia, GetString("SysColorFuchsia"));
				newList[4] = new PairList(RichInkFontColor.Gray, GetString("SysColorGray"));
				newList[5] = new PairList(RichInkFontColor.Green, GetString("SysColorGreen"));
				newList[6] = new PairList(RichInkFontColor.Lime, GetString("SysColorLime"));
				newList[7] = new PairList(RichInkFontColor.Maroon, GetString("SysColorMaroon"));
				newList[8] = new PairList(RichInkFontColor.Navy, GetString("SysColorNavy"));
				newList[9] = new PairList(RichInkFontColor.Olive, GetString("SysColorOlive"));
				newList[10] = new PairList(RichInkFontColor.Purple, GetString("SysColorPurple"));
				newList[11] = new PairList(RichInkFontColor.Red, GetString("SysColorRed"));
				newList[12] = new PairList(RichInkFontColor.Silver, GetString("SysColorSilver"));
				newList[13] = new PairList(RichInkFontColor.Teal, GetString("SysColorTeal"));
				newList[14] = new PairList(RichInkFontColor.White, GetString("SysColorWhite"));
				newList[15] = new PairList(RichInkFontColor.Yellow, GetString("SysColorYellow"));
				m_PenColorList = newList;
			}
			// With ValueMember set to Value, SelectedValue yields the RichInkFontColor itself,
			// which LoadSettings assigns and SaveSettings casts back.
			comboPenColor.DataSource = m_PenColorList;
			comboPenColor.DisplayMember = "String";
			comboPenColor.ValueMember = "Value";

			if (m_PenFillList == null)
			{
				// Has the same sixteen colours in the same order as the pen list, plus Transparent
				// at index 16, which only the fill combo offers.
				PairList[] newList1 = new PairList[17];
				newList1[0] = new PairList(RichInkFontColor.Aqua, GetString("SysColorAqua"));
				newList1[1] = new PairList(RichInkFontColor.Black, GetString("SysColorBlack"));
				newList1[2] = new PairList(RichInkFontColor.Blue, GetString("SysColorBlue"));
				newList1[3] = new PairList(RichInkFontColor.Fuchsia, GetString("SysColorFuchsia"));
				newList1[4] = new PairList(RichInkFontColor.Gray, GetString("SysColorGray"));
				newList1[5] = new PairList(RichInkFontColor.Green, GetString("SysColorGreen"));
				newList1[6] = new PairList(RichInkFontColor.Lime, GetString("SysColorLime"));
				newList1[7] = new PairList(RichInkFontColor.Maroon, GetString("SysColorMaroon"));
				newList1[8] = new PairList(RichInkFontColor.Navy, GetString("SysColorNavy"));
				newList1[9] = new PairList(RichInkFontColor.Olive, GetString("SysColorOlive"));
				newList1[10] = new PairList(RichInkFontColor.Purple, GetString("SysColorPurple"));
				newList1[11] = new PairList(RichInkFontColor.Red, GetString("SysColorRed"));
				newList1[12] = new PairList(RichInkFontColor.Silver, GetString("SysColorSilver"));
				newList1[13] = new PairList(RichInkFontColor.Teal, GetString("SysColorTeal"));
				newList1[14] = new PairList(RichInkFontColor.White, GetString("SysColorWhite"));
				newList1[15] = new PairList(RichInkFontColor.Yellow, GetString("SysColorYellow"));
				newList1[16] = new PairList(RichInkFontColor.Transparent, GetString("SysColorTransparent"));
				m_PenFillList = newList1;
			}
			comboFillColor.DataSource = m_PenFillList;
			comboFillColor.DisplayMember = "String";
			comboFillColor.ValueMember = "Value";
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
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboWeight = new System.Windows.Forms.ComboBox();
			this.comboPenColor = new System.Windows.Forms.ComboBox();
			this.comboFillColor = new System.Windows.Forms.ComboBox();
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(8, 80);
			this.label3.Size = new System.Drawing.Size(69, 13);
			this.label3.Text = "Weight:";
			// 
			// comboWeight
			// 
			this.comboWeight.Items.Add("Fine");
			this.comboWeight.Items.Add("Normal");
			this.comboWeight.Items.Add("Bold");
			this.comboWeight.Items.Add("Thick");
			this.comboWeight.Location = new System.Drawing.Point(8, 96);
			this.comboWeight.Size = new System.Drawing.Size(107, 22);
			// The device's combo box is a drop-down list: it holds only its items.
			this.comboWeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// comboPenColor
			// 
			this.comboPenColor.Location = new System.Drawing.Point(8, 48);
			this.comboPenColor.Size = new System.Drawing.Size(107, 22);
			this.comboPenColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(8, 33);
			this.label4.Size = new System.Drawing.Size(37, 13);
			this.label4.Text = "Color:";
			// 
			// comboFillColor
			// 
			this.comboFillColor.Location = new System.Drawing.Point(125, 48);
			this.comboFillColor.Size = new System.Drawing.Size(107, 22);
			this.comboFillColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(125, 33);
			this.label1.Size = new System.Drawing.Size(100, 13);
			this.label1.Text = "Fill Color:";
			// 
			// FormPenFormat
			// 
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboPenColor);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboFillColor);
			this.Controls.Add(this.comboWeight);
			this.Controls.Add(this.label3);
			this.Text = "FormPenFormat";

		}
		#endregion
    
		public void LoadSettings(OpenNETCF.Windows.Forms.RichInk.RichInkPenFormat format)
		{
			FormDayNotezMain.EnableSIP(false);
			// A single colour is matched by value against the bound list; a mixed selection is
			// blanked so SaveSettings skips it unless the user picks a colour.
			if (format.MultipleColor == false)
				comboPenColor.SelectedValue = format.Color;
			else
			{
				comboPenColor.SelectedIndex = -1;
				comboPenColor.SelectedIndex = -1;
			}
			if (format.MultipleFillColor == false)
				comboFillColor.SelectedValue = (format.Filled != 0
					? format.FillColor : RichInkFontColor.Transparent);
			else
			{
				comboFillColor.SelectedIndex = -1;
				comboFillColor.SelectedIndex = -1;
			}
			if (format.MultipleWeight == false)
			{
				// The four cases follow the item order Fine, Normal, Bold, Thick, with Heavy shown
				// as Thick. Any other weight leaves the combo's earlier selection in place.
				switch (format.Weight)
				{
					case RichInkPenWeight.Fine:
						comboWeight.SelectedIndex = 0;
						break;
					case RichInkPenWeight.Normal:
						comboWeight.SelectedIndex = 1;
						break;
					case RichInkPenWeight.Bold:
						comboWeight.SelectedIndex = 2;
						break;
					case RichInkPenWeight.Heavy:
						comboWeight.SelectedIndex = 3;
						break;
				}
			}
			else
				comboWeight.SelectedIndex = -1;
		}

		/// <summary>
		/// A blank combo leaves that property untouched. A value is written when it differs from
		/// the one shown (an unfilled stroke shows Transparent) or when the selection was mixed, so
		/// picking one colour applies it to every stroke. Returns true only if this call changed
		/// something.
		/// </summary>
		public bool SaveSettings(OpenNETCF.Windows.Forms.RichInk.RichInkPenFormat format)
		{
			bool changed=false;
			if (comboPenColor.SelectedIndex != -1)
			{
				if (format.Color != (RichInkFontColor)comboPenColor.SelectedValue
					|| format.MultipleColor == true)
				{
					format.Color = (RichInkFontColor)comboPenColor.SelectedValue;
					format.SetColor = true;
					changed = true;
				}
			}
			if (comboFillColor.SelectedIndex != -1)
			{
				// The comparison uses the same Transparent-for-unfilled view as LoadSettings. For
				// example, if a stroke is filled red and the user picks Transparent, FillColor
				// becomes Transparent and Filled drops to 0 with SetFilled raised. Picking Blue
				// for an unfilled stroke sets Filled to 1.
				if ((format.Filled != 0 ? format.FillColor : RichInkFontColor.Transparent) != (RichInkFontColor)comboFillColor.SelectedValue
					|| format.MultipleFillColor == true)
				{
					format.FillColor = (RichInkFontColor)comboFillColor.SelectedValue;
					format.SetFillColor = true;
					if (format.FillColor == RichInkFontColor.Transparent)
					{
						if (format.Filled != 0)
						{
							format.Filled = 0;
							format.SetFilled = true;
						}
					}
					else if (format.Filled != 1)
					{
						format.Filled = 1;
						format.SetFilled = true;
					}
					changed = true;
				}
			}
			if (comboWeight.SelectedIndex != -1)
			{
				RichInkPenWeight weight = RichInkPenWeight.Normal;
				// The combo holds four items, so every index that is not blank reaches one of
				// these cases, and the Normal default is only a starting value.
				switch (comboWeight.SelectedIndex)
				{
					case 0:
						weight = RichInkPenWeight.Fine;
						break;
					case 1:
						weight = RichInkPenWeight.Normal;
						break;
					case 2:
						weight = RichInkPenWeight.Bold;
						break;
					case 3:
						weight = RichInkPenWeight.Heavy;
						break;
				}
				if (format.Weight != weight
					|| format.MultipleWeight == true)
				{
					format.Weight = weight;
					format.SetWeight = true;
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Returns the one lazily created dialog; its colour lists and selections persist between
		/// uses, and LoadSettings refreshes them.
		/// </summary>
		public static FormPenFormat Form
		{
			get
			{
				if (s_Form == null)
				{
					s_Form = new FormPenFormat();
				}
				return s_Form;
			}
		}
	}
}
