using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Dordenex.Updater;

namespace NatProcessManager
{
	/// <summary>
	/// Loads the product catalog (format in NatTags) from the update server or from the copy
	/// embedded in the updater, then calls loadComplete on the owner's thread. A catalog that
	/// cannot be loaded leaves XmlConfig empty (no DocumentElement).
	/// The server's address is the string value CatalogUrl under HKLM\SOFTWARE\Dordenex Software\Updater;
	/// relative links in either catalog are resolved against it.
	/// </summary>
	public class NatProductData
	{
		private const string RegKey = @"SOFTWARE\Dordenex Software\Updater";
		private const string RegValueCatalogUrl = "CatalogUrl";
		private const string EmbeddedCatalog = "Dordenex.Updater.ProductData.xml";
		private Control m_Owner;
		private EventHandler m_LoadComplete;
		private XmlDocument m_XmlConfig = new XmlDocument();

		public NatProductData(Control owner, EventHandler loadComplete)
		{
			m_Owner = owner;
			m_LoadComplete = loadComplete;
		}

		public XmlDocument XmlConfig
		{
			get { return m_XmlConfig; }
		}

		/// <summary>
		/// Downloads the catalog on a worker thread; loadComplete is invoked when done.
		/// </summary>
		public void LoadFromWeb()
		{
			Thread thread = new Thread(new ThreadStart(ThreadLoadFromWeb));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Loads the embedded catalog; loadComplete is posted to the owner's message queue.
		/// </summary>
		public void LoadFromEmbeddedResource()
		{
			m_XmlConfig = Load(false);
			m_Owner.BeginInvoke(m_LoadComplete, new object[] { this, EventArgs.Empty });
		}

		private void ThreadLoadFromWeb()
		{
			m_XmlConfig = Load(true);
			try
			{
				m_Owner.Invoke(m_LoadComplete, new object[] { this, EventArgs.Empty });
			}
			catch (InvalidOperationException)
			{	// Owner closed while loading
			}
		}

		private XmlDocument Load(bool bFromWeb)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				string url = null;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegKey))
				{
					if (null != key)
					{
						url = key.GetValue(RegValueCatalogUrl) as string;
					}
				}
				if (bFromWeb)
				{
					if (null == url)
					{
						throw new InvalidOperationException(@"No " + RegValueCatalogUrl + @" value under HKLM\" + RegKey);
					}
					using (WebResponse resp = WebRequest.Create(url).GetResponse())
					{
						doc.Load(resp.GetResponseStream());
					}
				}
				else
				{
					doc.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedCatalog));
				}
				if (null != url)
				{
					ResolveLinks(doc, new Uri(url));
				}
			}
			catch (Exception e)
			{
				StatusLog.Log("NatProductData: Unable to load the product catalog: " + e.Message);
				doc = new XmlDocument();
			}
			return doc;
		}

		private static void ResolveLinks(XmlDocument doc, Uri baseUri)
		{
			Uri link;
			foreach (XmlNode product in doc.GetElementsByTagName(NatTags.ELEMENT_PRODUCT))
			{
				foreach (XmlNode child in product.ChildNodes)
				{
					string text = child.InnerText.Trim();
					if (child is XmlElement && NatTags.ELEMENT_DEPENDENCY != child.Name && string.Empty != text &&
						Uri.TryCreate(baseUri, text, out link))
					{
						child.InnerText = link.AbsoluteUri;
					}
				}
			}
		}
	}
}
