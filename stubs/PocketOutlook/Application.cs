// Stand-in for the device's Pocket Outlook object model (PocketOutlook.Application): a plain
// stand-in that has only the contacts folder, read from a file on the device (see ItemCollection).
using System;

namespace PocketOutlook
{
	public class Application
	{
		private const int FolderContacts = 10;

		public void Logon()
		{
		}

		public void Logoff()
		{
		}

		public Folder GetDefaultFolder(int folder)
		{
			if (folder != FolderContacts)
			{
				throw new ArgumentOutOfRangeException("folder", "Only the contacts folder (10) is available.");
			}
			return new Folder();
		}

		public void Dispose()
		{
		}
	}
}
