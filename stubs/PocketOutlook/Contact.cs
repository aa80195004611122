// Stand-in for Pocket Outlook's contact (PocketOutlook.Contact): one line of the contacts file
// (see ItemCollection). A plain stand-in: Display shows the contact's fields in a message box in
// place of the device's contact card.
using System.Windows.Forms;

namespace PocketOutlook
{
	public class Contact
	{
		private string[] m_Fields;

		internal Contact(string[] fields)
		{
			m_Fields = fields;
		}

		public string FileAs
		{
			get { return m_Fields[0].Trim(); }
		}

		public void Display()
		{
			MessageBox.Show(string.Join("\r\n", m_Fields), this.FileAs);
		}

		public void Dispose()
		{
		}
	}
}
