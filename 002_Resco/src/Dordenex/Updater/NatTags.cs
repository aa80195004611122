using System;

namespace NatProcessManager
{
	/// <summary>
	/// Element, attribute and product names of the product catalog that NatProductData loads.
	/// Catalog format (any root element; the updater walks it in FormUpdaterList):
	///   &lt;Catalog&gt;
	///     &lt;ProductListPPC&gt;                          products offered on a Pocket PC, one element each,
	///       &lt;Item Hidden="False"&gt;DayNotezPPC&lt;/Item&gt;  InnerText = a product Name; Hidden "True"/"False"
	///     &lt;/ProductListPPC&gt;                         (no comments inside the lists)
	///     &lt;ProductListSP&gt;...&lt;/ProductListSP&gt;        the same for a Smartphone
	///     &lt;Product Name="DayNotezPPC" Version="1.0.0" Build="100" RegistryName="DayNotez"
	///              DisplayName="DayNotez" InstallDir="DayNotez" Priority="5" Beta=""&gt;
	///       &lt;DownloadArm&gt;, &lt;DownloadArmV4&gt;, &lt;DownloadArmV4i&gt;  CAB link for CE 3, CE 4, CE 5 and later
	///       &lt;ProductInfo&gt;, &lt;ChangeLog&gt;               web pages (optional)
	///       &lt;Dependency&gt;NETCF2&lt;/Dependency&gt;         0..n, InnerText = another product Name
	///     &lt;/Product&gt;
	///   &lt;/Catalog&gt;
	/// Name is required on every Product; Version + "." + Build must parse as a System.Version;
	/// DisplayName, InstallDir, Priority (default 5) and Beta (present = beta) are optional.
	/// RegistryName is the key under HKLM\SOFTWARE\Dordenex Software\ holding Version and InstallPath.
	/// Links may be relative: NatProductData resolves them against the catalog's address.
	/// </summary>
	public class NatTags
	{
		public const string ELEMENT_PRODUCT_LIST_PPC		= "ProductListPPC";
		public const string ELEMENT_PRODUCT_LIST_SP			= "ProductListSP";
		public const string ELEMENT_PRODUCT					= "Product";
		public const string ELEMENT_DOWNLOAD_LINK_ARM		= "DownloadArm";
		public const string ELEMENT_DOWNLOAD_LINK_ARMV4		= "DownloadArmV4";
		public const string ELEMENT_DOWNLOAD_LINK_ARMV4I	= "DownloadArmV4i";
		public const string ELEMENT_PRODUCT_INFO			= "ProductInfo";
		public const string ELEMENT_CHANGE_LOG_LINK			= "ChangeLog";
		public const string ELEMENT_DEPENDENCY				= "Dependency";

		public const string ATTRIBUTE_NAME					= "Name";
		public const string ATTRIBUTE_VERSION				= "Version";
		public const string ATTRIBUTE_BUILD					= "Build";
		public const string ATTRIBUTE_REGISTRY_NAME			= "RegistryName";
		public const string ATTRIBUTE_DISPLAYABLE_NAME		= "DisplayName";
		public const string ATTRIBUTE_INSTALL_DIR			= "InstallDir";
		public const string ATTRIBUTE_PRIORITY				= "Priority";
		public const string ATTRIBUTE_BETA					= "Beta";
		public const string ATTRIBUTE_HIDDEN				= "Hidden";

		public const string PRODUCT_NAME_UPDATERPPC_1		= "UpdaterPPC";
		public const string PRODUCT_NAME_DAYNOTEZPPC_1		= "DayNotezPPC";
		public const string PRODUCT_NAME_NETCF_1			= "NETCF1";
		public const string PRODUCT_NAME_NETCF_2			= "NETCF2";
		public const string PRODUCT_NAME_SQLCE_2			= "SQLCE2";
		public const string PRODUCT_NAME_SQLMOBILE_3		= "SQLMobile3";
		public const string PRODUCT_NAME_SQLMOBILE_REPL_3	= "SQLMobileRepl3";
		public const string PRODUCT_NAME_SQLCE_35			= "SQLCE35";
		public const string PRODUCT_NAME_SQLCE_REPL_35		= "SQLCERepl35";
	}
}
