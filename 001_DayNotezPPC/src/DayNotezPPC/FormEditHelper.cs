using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Windows.Forms;

namespace DayNotezPPC
{
	//
	// Base of the note and filter editors: the database, the input panel, auto-completion of
	// text boxes and the pick list that the buttons beside the text boxes open.
	//
	public class FormEditHelper : DayNotezForm
	{
		protected DayNotezDb m_Db = DayNotezDb.Db;
		protected OpenNETCF.WindowsCE.Forms.InputPanelEx2 inputPanel1;

		//
		// One pick list serves every text box of the form. BindPickList fills it and links it to
		// the text box that receives the chosen entry.
		//
		protected ListBox lboxPickList;
		protected TextBox lboxPickList_LinkedTextBox;
		protected Control lboxPickList_LinkedPictureBox;

		// The button that opened the pick list; the list drops below it.
		private Control m_PickListButton;

		public FormEditHelper()
		{
			this.inputPanel1 = OpenNETCF.WindowsCE.Forms.InputPanelEx2.GetPanel;

			this.lboxPickList = new ListBox();
			this.lboxPickList.Visible = false;
			this.lboxPickList.Parent = this;
			this.lboxPickList.Click += new EventHandler(this.lboxPickList_Click);
			this.lboxPickList.KeyPress += new KeyPressEventHandler(this.lboxPickList_KeyPress);
		}

		#region Text boxes

		//
		// Hooks a text box up for the input panel and for auto-completion.
		//
		protected void InitializeTextBox(TextBox tbox)
		{
			tbox.GotFocus += new EventHandler(this.tbox_GotFocus);
			tbox.LostFocus += new EventHandler(this.tbox_LostFocus);
			tbox.KeyPress += new KeyPressEventHandler(this.tbox_KeyPress);
		}

		protected void tbox_GotFocus(object sender, EventArgs e)
		{
			FormDayNotezMain.EnableSIP(true);
		}

		protected void tbox_LostFocus(object sender, EventArgs e)
		{
			FormDayNotezMain.EnableSIP(false);
		}

		//
		// A character typed at the end of the text completes it with the first matching entry,
		// which is left selected so that typing on replaces it.
		//
		private void tbox_KeyPress(object sender, KeyPressEventArgs e)
		{
			TextBox tbox = (TextBox)sender;

			if (char.IsControl(e.KeyChar) || tbox.SelectionStart + tbox.SelectionLength != tbox.Text.Length)
			{
				return;
			}

			string typed = tbox.Text.Substring(0, tbox.SelectionStart) + e.KeyChar;
			string match = GetMatchingEntry(tbox, typed);

			if (match != null && match.Length > typed.Length
				&& String.Compare(match, 0, typed, 0, typed.Length, true) == 0)
			{
				tbox.Text = typed + match.Substring(typed.Length);
				tbox.SelectionStart = typed.Length;
				tbox.SelectionLength = match.Length - typed.Length;
				// Setting Text clears Modified, which the editors read to see what to save.
				tbox.Modified = true;
				e.Handled = true;
			}
		}

		//
		// Returns the entry that completes textEntry in the text box sender, or null.
		//
		protected virtual string GetMatchingEntry(object sender, string textEntry)
		{
			return null;
		}

		//
		// Fills list with the distinct non-empty values of field in table that start with
		// prefix, sorted. The connection stays open: closing it raises Closing, on which the note
		// editor saves, so the forms close it at their own save points.
		//
		protected void GetDistinctFields(string prefix, string table, string field, ArrayList list)
		{
			SqlCeCommand cmdCe = null;
			SqlCeDataReader dreader = null;

			list.Clear();
			try
			{
				cmdCe = m_Db.Command("SELECT DISTINCT " + field + " FROM " + table +
					" WHERE " + field + " LIKE @prefix ORDER BY " + field);
				cmdCe.Parameters.Add("@prefix", SqlDbType.NVarChar).Value = prefix + "%";
				dreader = cmdCe.ExecuteReader();
				while (dreader.Read())
				{
					string value = dreader[0] as string;
					if (value != null && value.Length > 0)
					{
						list.Add(value);
					}
				}
			}
			catch (SqlCeException ex)
			{
				m_Db.ShowErrors(ex, String.Empty);
			}
			finally
			{
				if (dreader != null) dreader.Dispose();
				if (cmdCe != null) cmdCe.Dispose();
			}
		}

		#endregion

		#region Pick list

		//
		// Fills and shows the pick list for the button control, see FormEditNote.BindPickList.
		//
		protected virtual void BindPickList(Control control)
		{
		}

		protected void pbox_MouseUp(object sender, MouseEventArgs e)
		{
			m_PickListButton = sender as Control;
			BindPickList(m_PickListButton);
		}

		//
		// Places the pick list below the button that opened it, height pixels high (less if the
		// client area ends sooner), from the button to the right margin.
		//
		protected void lboxPickList_SetBounds(int height)
		{
			Point topLeft = new Point(0, 0);

			if (m_PickListButton != null && m_PickListButton.Parent != null)
			{
				topLeft = PointToClient(m_PickListButton.Parent.PointToScreen(
					new Point(m_PickListButton.Left, m_PickListButton.Bottom)));
			}
			this.lboxPickList.Bounds = new Rectangle(topLeft.X, topLeft.Y,
				ClientSize.Width - topLeft.X - ScaleX(8),
				Math.Min(height, ClientSize.Height - topLeft.Y));
		}

		protected void lboxPickList_Hide(object sender, EventArgs e)
		{
			this.lboxPickList.Visible = false;
		}

		//
		// The chosen entry replaces the text of the linked text box.
		//
		private void lboxPickList_Click(object sender, EventArgs e)
		{
			if (this.lboxPickList.SelectedIndex != -1 && this.lboxPickList_LinkedTextBox != null)
			{
				TextBox tbox = this.lboxPickList_LinkedTextBox;

				tbox.Text = this.lboxPickList.GetItemText(this.lboxPickList.SelectedItem);
				tbox.Modified = true;
				this.lboxPickList.Visible = false;
				tbox.Focus();
				tbox.SelectionStart = tbox.Text.Length;
			}
		}

		private void lboxPickList_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				lboxPickList_Click(sender, e);
				e.Handled = true;
			}
			else if (e.KeyChar == (char)Keys.Escape)
			{
				this.lboxPickList.Visible = false;
				e.Handled = true;
			}
		}

		#endregion
	}
}
