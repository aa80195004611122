// Stand-in for Pocket Outlook's item collection (PocketOutlook.ItemCollection) of the contacts
// folder. A plain stand-in: the contacts are read from the device file \My Documents\Contacts.txt
// (on this machine /My Documents/Contacts.txt), UTF-8, one contact a line: the name the contact
// is filed under (FileAs, e.g. "Smith, John"), then any further fields to show (phone numbers,
// e-mail, address), separated by tabs. Empty lines and lines starting with '#' are skipped.
// The items are sorted by FileAs, ignoring case, as Pocket Outlook keeps them.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PocketOutlook
{
	public class ItemCollection
	{
		private const string ContactsFile = @"\My Documents\Contacts.txt";
		private ArrayList m_Contacts = new ArrayList();

		internal ItemCollection()
		{
			string path = ContactsFile.Replace('\\', Path.DirectorySeparatorChar);
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					if (line.Trim().Length > 0 && !line.StartsWith("#"))
					{
						m_Contacts.Add(new Contact(line.Split('\t')));
					}
				}
			}
			m_Contacts.Sort(new FileAsComparer());
		}

		public int Count
		{
			get { return m_Contacts.Count; }
		}

		// Supports the restrictions "[FileAs] = \"x\"" and "[FileAs] >= \"x\"" (ignoring case):
		// the first contact in FileAs order that meets it, or null.
		public object Find(string restriction)
		{
			Match match = Regex.Match(restriction, "^\\[FileAs\\]\\s*(>=|=)\\s*\"(.*)\"$");
			if (!match.Success)
			{
				throw new ArgumentException("Unsupported restriction: " + restriction, "restriction");
			}
			foreach (Contact contact in m_Contacts)
			{
				int order = CaseInsensitiveComparer.Default.Compare(contact.FileAs, match.Groups[2].Value);
				if (order == 0 || (order > 0 && match.Groups[1].Value == ">="))
				{
					return contact;
				}
			}
			return null;
		}

		// Adds the FileAs of the items start to end (counted from 1) to the list.
		public void GetContactFileAsList(int start, int end, ref ArrayList list)
		{
			for (int i = start; i <= end; i++)
			{
				list.Add(((Contact) m_Contacts[i - 1]).FileAs);
			}
		}

		public void Dispose()
		{
		}

		private class FileAsComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return CaseInsensitiveComparer.Default.Compare(((Contact) x).FileAs, ((Contact) y).FileAs);
			}
		}
	}
}
