/*
 * Holds one product entry for the updater list and presents its fields as a fixed record of 14
 * values, so that collection-based code can read it like a row. Mapping lists the field names, and
 * MappingIndex and ColIndices give their positions. CopyTo and ItemIterator hand out the values in
 * that same order. StatusText looks up a static string table that the first constructed item fills
 * from resources. Status stays None after construction, because this class exposes no way to
 * change it.
 */
using System;
using Resco.Controls;
using System.Resources;
using System.Collections;

namespace Dordenex.Updater
{
	public class UpdaterItem : ICollection, IEnumerable
	{
		#region Fields

		bool				m_IsBeta;
		string				m_ChangeLogLink;
		string				m_DownloadLink;
		CheckBoxCell.CheckState m_Enabled;
		int                 m_InfoImageIndex;
		string				m_InstallDir;
		string				m_Name;
		int					m_Priority;
		string				m_ProductInfoLink;
		string				m_RegistryName;
		StatusEnum			m_Status;
		string				m_Text;
		string				m_Version;

		#endregion 

		#region Public Methods

		public UpdaterItem(string name, string text, string version, string downloadLink, string productInfoLink, string changeLogLink, string installDir, int priority, string registryName, bool isBeta, ResourceManager resman )
		{
			m_Status = StatusEnum.None;

			m_Name				= name;
			m_Priority			= priority;
			m_RegistryName      = registryName;
			m_IsBeta            = isBeta;
			m_Text				= text;
			m_Version			= version;
			m_DownloadLink		= downloadLink;
			m_ProductInfoLink	= productInfoLink;
			m_ChangeLogLink		= changeLogLink;
			m_InstallDir		= installDir;

			m_Enabled			= CheckBoxCell.CheckState.Checked;
            // A value of 0 means at least one of the two links differs from string.Empty, and 1
            // means both are empty. A null link is not equal to string.Empty, so null also gives
            // 0.
            m_InfoImageIndex    = productInfoLink != string.Empty || changeLogLink != string.Empty ? 0 : 1;

			// Set the texts shown for each status
			if (null == StatusTextList)
			{
				// Only the first constructed item fills this shared table, using its own resman;
				// resource managers passed later are ignored. The entries are indexed by
				// StatusEnum value, so their order must follow that enum. DownloadComplete (7)
				// shows the StatusMsgPendingInstall text, and Finished (14) and Retry (15) map to
				// null.
				StatusTextList = new string [] {
					 string.Empty,
					 resman.GetString("StatusMsgUpToDate"),
					 resman.GetString("StatusMsgUpdateAvailable"),
					 resman.GetString("StatusMsgRequiredUpdate"),
					 resman.GetString("StatusMsgPending"),
					 resman.GetString("StatusMsgConnecting"),
					 resman.GetString("StatusMsgDownloading"),
					 resman.GetString("StatusMsgPendingInstall"),
                     resman.GetString("StatusMsgDownloadFailed"),
					 resman.GetString("StatusMsgInstalling"),
					 resman.GetString("StatusMsgInstalled"),
					 resman.GetString("StatusMsgInstallFailed"),
					 resman.GetString("StatusMsgDownloadAborted"),
					 resman.GetString("StatusMsgCanceled"),
					 null,
					 null,
            };
			}
		}
		#region misc properties

		public string ChangeLogLink				{ get {return m_ChangeLogLink;} }
		public string DownloadLink				{ get {return m_DownloadLink;} }
        public CheckBoxCell.CheckState Enabled	{ get {return m_Enabled;}  set { m_Enabled = value;} }
		public int InfoImageIndex				{ get {return m_InfoImageIndex;} }
		public string InstallDir				{ get {return m_InstallDir;} }
		public bool IsBeta						{ get {return m_IsBeta;} }
		public string Name						{ get {return m_Name;} }
		public int Priority						{ get {return m_Priority;} }
		public string ProductInfoLink			{ get {return m_ProductInfoLink;} }
		public string RegistryName				{ get {return m_RegistryName;} }
		public StatusEnum Status				{ get {return m_Status;} }
        /// <summary>
        /// StatusText indexes the static table by the numeric status. For example, None (0) yields
        /// the empty string and Retry (15) yields null.
        /// </summary>
        public string StatusText                { get { return StatusTextList[(int)m_Status]; } }
		public string Text						{ get {return m_Text;} }
		public string Version					{ get {return m_Version;} }

		#endregion

		#region filename property

		public string Filename
		{
			get 
			{
				// Filename drops everything up to and including the last '/', so "a/b/setup.cab"
				// becomes "setup.cab". With no slash, LastIndexOf returns -1 and the +1 makes it
				// remove nothing, so the whole link is returned.
				return m_DownloadLink.Remove(0, m_DownloadLink.LastIndexOf('/') + 1);
			}
		}
		#endregion

		#endregion

		#region ICollection Members

		/// <summary>
		/// The index i is not used: values always go to slots 0 to 13 by MappingIndex. The first
		/// check requires the array length to equal the Mapping length exactly. The second check
		/// fails once Mapping no longer has the 14 entries that the SetValue calls below write.
		/// </summary>
		public void CopyTo(Array array, int i)
		{
			if (array.Length != UpdaterItem.Mapping.Length)
			{
				throw new ArgumentException("UpdaterItem: Array size does not match number of mapping fields.");
			}

			if (14 != UpdaterItem.Mapping.Length)
			{
				throw new ArgumentException("UpdaterItem: Mapping fields changed; verify CopyTo method was updated.");
			}

			array.SetValue(Name,			(int)MappingIndex.Name);
			array.SetValue(Text,			(int)MappingIndex.Text);
			array.SetValue(Version,			(int)MappingIndex.Version);
			array.SetValue(Enabled,			(int)MappingIndex.Enabled);
			array.SetValue(DownloadLink,	(int)MappingIndex.DownloadLink);
			array.SetValue(ProductInfoLink,	(int)MappingIndex.ProductInfoLink);
			array.SetValue(ChangeLogLink,	(int)MappingIndex.ChangeLogLink);
			array.SetValue(InstallDir,		(int)MappingIndex.InstallDir);
			array.SetValue(Status,			(int)MappingIndex.Status);
			array.SetValue(StatusText,		(int)MappingIndex.StatusText);
			array.SetValue(Priority,		(int)MappingIndex.Priority);
			array.SetValue(RegistryName,    (int)MappingIndex.RegistryName);
			array.SetValue(IsBeta,			(int)MappingIndex.IsBeta);
			array.SetValue(InfoImageIndex,	(int)MappingIndex.InfoImageIndex);
		}

		/// <summary>
		/// Count is the number of fields per item, not a number of items.
		/// </summary>
		public int Count
		{
			get { return UpdaterItem.Mapping.Length;}
		}

		public bool IsSynchronized
		{
			get { return true; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IEnumerable Members


		/// <summary>
		/// Each enumeration yields the field values in Mapping order, starting from a fresh
		/// iterator.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return new ItemIterator(this);
		}

		#endregion

		/// <summary>
		/// These positions must stay in step with Mapping, with CopyTo and with the switch in
		/// ItemIterator.Current.
		/// </summary>
		public enum MappingIndex
		{
			Name			= 0,
			Text			= 1,
			Version			= 2,
			Enabled			= 3,
			DownloadLink	= 4,
			ProductInfoLink	= 5,
			ChangeLogLink	= 6,
			InstallDir		= 7,
			Status			= 8,
			StatusText		= 9,
			Priority		= 10,
			RegistryName	= 11,
			IsBeta			= 12,
			InfoImageIndex	= 13

		};

		/// <summary>
		/// The MappingIndex columns under the names FormUpdaterList uses.
		/// </summary>
		public enum ColIndices
		{
			Name = (int)MappingIndex.Name, DisplayName = (int)MappingIndex.Text, Version = (int)MappingIndex.Version,
			Enabled = (int)MappingIndex.Enabled, Link = (int)MappingIndex.DownloadLink, ProductInfoUrl = (int)MappingIndex.ProductInfoLink,
			ProductChangeLogUrl = (int)MappingIndex.ChangeLogLink, InstallDir = (int)MappingIndex.InstallDir, Status = (int)MappingIndex.Status,
			StatusText = (int)MappingIndex.StatusText, Priority = (int)MappingIndex.Priority, RegName = (int)MappingIndex.RegistryName,
			IsBeta = (int)MappingIndex.IsBeta, Details = (int)MappingIndex.InfoImageIndex
		};

		#region Properties

		/// <summary>
		/// The length of this array controls Count, the size check in CopyTo and the point where
		/// ItemIterator.MoveNext stops.
		/// </summary>
		public static string [] Mapping = new string [] { 
            "Name", "Text", "Version", "Enabled", "DownloadLink", "ProductInfoLink", "ChangeLogLink", 
            "InstallDir", "Status", "StatusText", "Priority", "RegistryName", "IsBeta", "InfoImageIndex"};

		// Status order is important, they need to appear in a progressive sequence
		// where later stages indicate success of the earlier stages.
		public enum StatusEnum
		{
			None			=  0,
			UpToDate		=  1,
			UpdateAvailable	=  2,
            RequiredUpdate  =  3,
			Pending			=  4,
			Connecting		=  5,
			Downloading		=  6,
			DownloadComplete=  7,
			DownloadFailed	=  8,
			Installing		=  9,
			Installed		= 10,
			InstalledFailed	= 11,
            DownloadAborted = 12,
			Canceled		= 13,
			// Only report, should never be assigned
			Finished		= 14,
			Retry			= 15,
		}

	/// <summary>
	/// This table is shared by every item and stays null until the first UpdaterItem is
	/// constructed.
	/// </summary>
	public static string [] StatusTextList;

		#endregion

		/// <summary>
		/// The iterator starts at index -1, before the first field. After the 14th field, MoveNext
		/// returns false and sets the index back to -1, so a later MoveNext starts again at Name
		/// without calling Reset. Reading Current at -1 throws InvalidOperationException.
		/// </summary>
		public class ItemIterator : IEnumerator
		{
			public  ItemIterator(UpdaterItem item)
			{
				this.updaterItem = item;
			}
			public bool MoveNext()
			{
				++index;
				if (index < UpdaterItem.Mapping.Length)
				{
					return true;
				}
				index = -1;
				return false;
			}

			public object Current
			{
				get
				{
					if (index <= -1)
					{
						throw new InvalidOperationException();
					}

					object ret = null;
					switch(index)
					{
						case 0:  ret = updaterItem.Name; break;
						case 1:  ret = updaterItem.Text; break;
						case 2:  ret = updaterItem.Version; break;
						case 3:  ret = updaterItem.Enabled; break;
						case 4:  ret = updaterItem.DownloadLink; break;
						case 5:  ret = updaterItem.ProductInfoLink; break;
						case 6:  ret = updaterItem.ChangeLogLink; break;
						case 7:  ret = updaterItem.InstallDir; break;
						case 8:  ret = updaterItem.Status; break;
						case 9:  ret = updaterItem.StatusText; break;
						case 10: ret = updaterItem.Priority; break;
						case 11: ret = updaterItem.RegistryName; break;
						case 12: ret = updaterItem.IsBeta; break;
						case 13: ret = updaterItem.InfoImageIndex; break;

						// This branch throws only when an index is still inside Mapping but has no
						// case above, which happens if Mapping grows and this switch is not
						// extended.
						default:
							if (index < UpdaterItem.Mapping.Length)
                                throw new ArgumentException("UpdaterItem iterator error");
							break;
					}
					return ret;
				}
			}

			public void Reset()
			{
				index = -1;
			}

			UpdaterItem updaterItem;
			int index = -1;
		}
	}
}
