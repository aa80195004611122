// Stand-in for Pocket Outlook's folder (PocketOutlook.Folder): the contacts folder.
namespace PocketOutlook
{
	public class Folder
	{
		private ItemCollection m_Items;

		internal Folder()
		{
		}

		public ItemCollection Items
		{
			get
			{
				if (m_Items == null)
				{
					m_Items = new ItemCollection();
				}
				return m_Items;
			}
		}

		public void Dispose()
		{
		}
	}
}
