/*
 * Exercises the updater form in this process. The constructor points the registry's CatalogUrl at
 * a local Server and clears the demo product keys. Start sets the command line, shows the form and
 * pumps messages until the list is loaded. Tests then call menu and list handlers by name, and
 * check the list rows, the paths the Server saw, and the file named by DNZ_IEXPLORE_LOG. Installs
 * start a second updater process, which EndSpawnedUpdater finds through /proc and kills. Dispose
 * removes the registry keys, the log file and the restart file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Dordenex.Updater;
using Microsoft.Win32;
using Resco.Controls;
using Xunit;

namespace DayNotez.Tests
{
	/// <summary>
	/// The Dordenex Updater's jobs, run in this process as a user runs them, against an update
	/// server (HttpListener on 127.0.0.1) that serves a catalog and the stand-in CABs of
	/// stubs/update-server. Shares the DayNotez fixture's registry (MONO_REGISTRY_PATH is read once
	/// per process) and writes only the updater's key and the Demo* product keys.
	/// </summary>
	[Collection("DayNotez")]
	public class UpdaterTests : IDisposable
	{
		const string SwKey = @"SOFTWARE\Dordenex Software\";
		static readonly string[] Products = { "DemoTool", "DemoViewer", "DemoRuntime" };
		/// <summary>
		/// Five steps up from the test build output reach the folder that holds the stubs.
		/// </summary>
		static readonly string ServerDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/update-server"));
		static readonly string ExePath = typeof(FormUpdaterList).Assembly.Location;
		/// <summary>
		/// A log path unique to each test instance. The tests read the URLs and arguments of
		/// iexplore launches back from this file.
		/// </summary>
		readonly string m_IeLog = Path.Combine(Path.GetTempPath(), "upd-ie-" + Guid.NewGuid().ToString("N"));
		readonly Server m_Server = new Server();
		FormUpdaterList m_Form;

		public UpdaterTests(DayNotezApp app)
		{
			// Set in this process's environment, so programs it starts inherit it.
			Environment.SetEnvironmentVariable("DNZ_IEXPLORE_LOG", m_IeLog);
			// With false, DeleteSubKeyTree does not throw when the key is missing, so a clean
			// registry is fine.
			foreach (string p in Products) Registry.LocalMachine.DeleteSubKeyTree(SwKey + p, false);
			using (var key = Registry.LocalMachine.CreateSubKey(SwKey + "Updater"))
			{
				key.SetValue("CatalogUrl", m_Server.Url + "catalog.xml");
			}
			// xUnit makes a new instance for each test, so the catalog is read fresh and changes
			// made by one test never reach another.
			m_Server.Catalog = File.ReadAllText(Path.Combine(ServerDir, "catalog.xml"));
		}

		public void Dispose()
		{
			// Close answers a prompt and clicks Close, so it is done only while the form is still
			// shown.
			if (m_Form != null && m_Form.Visible) Close();
			if (m_Form != null) m_Form.Dispose();
			m_Server.Dispose();
			foreach (string p in Products) Registry.LocalMachine.DeleteSubKeyTree(SwKey + p, false);
			Registry.LocalMachine.DeleteSubKeyTree(SwKey + "Updater", false);
			File.Delete(m_IeLog);
			File.Delete(Path.Combine(Path.GetDirectoryName(ExePath), "updater.xml"));
		}

		static void SetInstalled(string regName, string version)
		{
			using (var key = Registry.LocalMachine.CreateSubKey(SwKey + regName)) key.SetValue("Version", version);
		}

		/// <summary>
		/// Checks done, then pumps messages so the form's pending work moves on, over and over.
		/// After the given number of seconds (15 by default) it fails with "timed out".
		/// </summary>
		static void WaitFor(Func<bool> done, int seconds = 15)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); )
			{
				Assert.True(DateTime.Now < end, "timed out");
				DayNotezApp.Pump();
			}
		}

		/// <summary>Starts the updater with the arguments and waits until its list is loaded.</summary>
		FormUpdaterList Start(params string[] args)
		{
			FormUpdaterList.CmdLineArgs = args;
			m_Form = new FormUpdaterList();
			m_Form.Show();
			// The list counts as loaded once Close is enabled. It also stops waiting if the form
			// has disposed itself, as it does when it closes or restarts on its own.
			WaitFor(() => m_Form.IsDisposed || Menu("mitemClose").Enabled);
			return m_Form;
		}

		void Close()
		{
			// Yes answers the "exit anyway" prompt that appears while a required component is
			// missing.
			DayNotezApp.Answer(DialogResult.Yes, () => DayNotezApp.Click(m_Form, "mitemClose_Click"));
		}

		MenuItem Menu(string name) { return (MenuItem)DayNotezApp.Get(m_Form, name); }

		AdvancedList List { get { return (AdvancedList)DayNotezApp.Get(m_Form, "m_UpdaterList"); } }

		/// <summary>
		/// Single throws when no row, or more than one row, has that name.
		/// </summary>
		Row Row(string name) { return List.DataRows.Cast<Row>().Single(r => (string)r["Name"] == name); }

		/// <summary>The list as the user reads it: header texts, and "Text vVersion Status [check state]" rows.</summary>
		List<string> Lines()
		{
			var lines = new List<string>();
			foreach (Row r in List.DataRows)
			{
				if (r["Name"] == null) { if (List.Templates[r.TemplateIndex].Height > 0) lines.Add((string)r["Description"]); }
				else lines.Add(r["Text"] + " v" + r["Version"] + " " + r["StatusText"] + " [" + r["Enabled"] + "]");
			}
			return lines;
		}

		UpdaterItem.StatusEnum Status(string name) { return (UpdaterItem.StatusEnum)Row(name)["Status"]; }

		/// <summary>The updater started again with /Restart by the installer: ends it, keeping the restart file.</summary>
		static void EndSpawnedUpdater(string args)
		{
			// /proc/<pid>/cmdline separates arguments with NUL, so the target is "mono", the exe
			// path and, if given, the arguments, joined by NUL. The trailing NUL is trimmed before
			// comparing.
			string cmd = "mono\0" + ExePath + (args == "" ? "" : "\0" + args);
			WaitFor(() =>
			{
				// Only /proc entries whose name starts with a digit are processes. A process that
				// ends while being read throws IOException and is skipped.
				foreach (string dir in Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])))
				{
					try
					{
						if (File.ReadAllText(dir + "/cmdline").TrimEnd('\0') == cmd)
						{
							System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
							return true;
						}
					}
					catch (IOException) { }
				}
				return false;
			}, 30);
		}

		[Fact]
		public void ListShowsRequiredInstalledAndOtherTitlesAndCloseAsksWhileARequiredOneIsMissing()
		{
			SetInstalled("DemoTool", "1.1.0.0");
			SetInstalled("DemoViewer", "1.0.0.0");
			Start();
			// Groups: Required, then Installed, then Other. DemoTool at 1.1 against 1.2 in the
			// catalog is checked for update; DemoViewer at the catalog's version is unchecked.
			Assert.Equal(new[] {
				"Required Components", "Demo Runtime v1.0.0.0 Required [XMarkOnlyBlue]",
				"Installed Software", "Demo Tool v1.2.0.0 Update available [Checked]", "Demo Viewer v1.0.0.0 Up to date [Unchecked]",
				"Other Titles", "DayNotez v1.0.0.0  [Unchecked]" }, Lines());

			// No keeps the form open and returns the single prompt text; Yes then closes it.
			var texts = DayNotezApp.Answer(DialogResult.No, () => DayNotezApp.Click(m_Form, "mitemClose_Click"));
			Assert.Contains("Exit anyway?", texts.Single());
			Assert.False(m_Form.IsDisposed);
			DayNotezApp.Answer(DialogResult.Yes, () => DayNotezApp.Click(m_Form, "mitemClose_Click"));
			Assert.True(m_Form.IsDisposed);
		}

		[Fact]
		public void InstallDownloadsTheCheckedProductAndItsDependencyHandsThemToWceloadAndRestartShowsThemInstalled()
		{
			Start();
			List.ActiveRowIndex = List.DataRows.IndexOf(Row("DemoViewer"));
			// Enter on the active row toggles its check box to Checked.
			DayNotezApp.Call(m_Form, "updaterList_KeyDown", null, new KeyEventArgs(Keys.Enter));
			Assert.Equal(CheckBoxCell.CheckState.Checked, Row("DemoViewer")["Enabled"]);

			DayNotezApp.Click(m_Form, "mitemInstall_Click");
			WaitFor(() => m_Form.IsDisposed);
			// The required runtime first (priority), one at a time, saved under the link's file name.
			Assert.Equal(new[] { "/catalog.xml", "/DemoRuntime.cab", "/DemoViewer.cab" }, m_Server.Requests);
			Assert.Equal(UpdaterItem.StatusEnum.DownloadComplete, Status("DemoViewer"));
			string dlDir = (string)DayNotezApp.Get(m_Form, "m_DownloadDir");
			// The download directory uses backslashes, so they are turned into slashes to test the
			// file here.
			Assert.True(File.Exists(dlDir.Replace('\\', '/') + "DemoViewer.cab"));
			string restartFile = Path.Combine(Path.GetDirectoryName(ExePath), "updater.xml");
			string restart = File.ReadAllText(restartFile);

			// The spawned "/Restart" updater is killed. The restart file is then written back with
			// the content read before it ran, as UTF-16, for the in-process restart.
			EndSpawnedUpdater("/Restart");
			File.WriteAllText(restartFile, restart, System.Text.Encoding.Unicode);
			var texts = DayNotezApp.Answer(DialogResult.OK, () => Start("/Restart"));
			Assert.Contains("The software has been installed.", texts.Single());
			Assert.Equal(UpdaterItem.StatusEnum.Installed, Status("DemoViewer"));
			Assert.Equal(UpdaterItem.StatusEnum.Installed, Status("DemoRuntime"));
			DayNotezApp.Click(m_Form, "mitemClose_Click");
			// Closing after the restart must delete the downloaded CAB.
			Assert.False(File.Exists(dlDir.Replace('\\', '/') + "DemoViewer.cab"));
		}

		[Fact]
		public void A404AndADroppedConnectionGiveDownloadFailedAndRetryDownloadsAgain()
		{
			SetInstalled("DemoTool", "1.1.0.0");
			// DemoTool and DemoRuntime get a 404. DemoViewer promises 100000 bytes, sends 1000 and
			// drops the connection.
			m_Server.Fail["/DemoTool.cab"] = m_Server.Fail["/DemoRuntime.cab"] = ctx => { ctx.Response.StatusCode = 404; ctx.Response.Close(); };
			m_Server.Fail["/DemoViewer.cab"] = ctx =>
			{
				ctx.Response.ContentLength64 = 100000;
				ctx.Response.OutputStream.Write(new byte[1000], 0, 1000);
				ctx.Response.Abort();
			};
			Start();
			DayNotezApp.Call(m_Form, "SwitchCheck", Row("DemoViewer"), "Enabled");
			var texts = DayNotezApp.Answer(DialogResult.OK, () =>
			{
				DayNotezApp.Click(m_Form, "mitemInstall_Click");
				// OK answers the failure notice. The Install item reading "Retry" marks the end of
				// the run.
				WaitFor(() => Menu("mitemInstall").Text == "Retry");
			});
			Assert.Contains("Tap Retry", texts.Single());
			Assert.Equal(UpdaterItem.StatusEnum.DownloadFailed, Status("DemoTool"));
			Assert.Equal(UpdaterItem.StatusEnum.DownloadFailed, Status("DemoViewer"));
			Assert.Equal("Download failed", Row("DemoViewer")["StatusText"]);

			int count = m_Server.Requests.Count;
			DayNotezApp.Answer(DialogResult.OK, () =>
			{
				DayNotezApp.Click(m_Form, "mitemInstall_Click");
				WaitFor(() => Menu("mitemInstall").Text == "Retry");
			});
			// Retry must request all three CABs again. They are sorted because only the set of
			// paths is checked.
			Assert.Equal(new[] { "/DemoRuntime.cab", "/DemoTool.cab", "/DemoViewer.cab" }, m_Server.Requests.Skip(count).OrderBy(s => s));
		}

		[Fact]
		public void CancelDuringADownloadAbortsItAndCancelsThePendingOnes()
		{
			SetInstalled("DemoTool", "1.1.0.0");
			// The runtime download is held open after 1000 of 100000 bytes, which the list shows
			// as "Downloading 1%". It stays there until release is set, for at most 10 s.
			var release = new ManualResetEvent(false);
			m_Server.Fail["/DemoRuntime.cab"] = ctx =>
			{
				ctx.Response.ContentLength64 = 100000;
				ctx.Response.OutputStream.Write(new byte[1000], 0, 1000);
				ctx.Response.OutputStream.Flush();
				release.WaitOne(10000);
				ctx.Response.Abort();
			};
			Start();
			DayNotezApp.Call(m_Form, "SwitchCheck", Row("DemoViewer"), "Enabled");
			DayNotezApp.Click(m_Form, "mitemInstall_Click");
			WaitFor(() => (string)Row("DemoRuntime")["StatusText"] == "Downloading 1%");
			Assert.Equal("Cancel", Menu("mitemInstall").Text);

			// While downloading, the Install item reads "Cancel", so a second click cancels.
			// release then lets the server drop the held connection.
			DayNotezApp.Click(m_Form, "mitemInstall_Click");
			release.Set();
			WaitFor(() => Menu("mitemInstall").Text == "Retry");
			Assert.Equal(UpdaterItem.StatusEnum.DownloadAborted, Status("DemoRuntime"));
			Assert.Equal(UpdaterItem.StatusEnum.Canceled, Status("DemoTool"));
			Assert.Equal(UpdaterItem.StatusEnum.Canceled, Status("DemoViewer"));
			// Canceled items are never fetched: the viewer's CAB is not requested.
			Assert.DoesNotContain("/DemoViewer.cab", m_Server.Requests);
		}

		[Fact]
		public void DetailsAndTheInfoIconOpenTheChangeLogOfInstalledAndTheInfoPageOfOtherTitlesAndLocationChoosesTheCard()
		{
			SetInstalled("DemoTool", "1.1.0.0");
			Start();
			List.SelectedRow = Row("DemoTool");
			DayNotezApp.Click(m_Form, "mitemGetDetails_Click");
			Row viewer = Row("DemoViewer");
			// Cell template 2 of the viewer's row is the info icon the click reports.
			Cell info = List.Templates[viewer.TemplateIndex].CellTemplates[2];
			DayNotezApp.Call(m_Form, "updaterList_CellClick", null, new CellEventArgs(viewer, info, List.DataRows.IndexOf(viewer), 2, 0));
			// Both launches go through the log: the installed tool's change log and the other
			// title's info page.
			WaitFor(() => File.Exists(m_IeLog) && File.ReadAllLines(m_IeLog).Length == 2);
			Assert.Equal(new[] { m_Server.Url + "DemoTool-log.html", m_Server.Url + "DemoViewer.html" }, File.ReadAllLines(m_IeLog).OrderBy(s => s));

			// A device with a storage card offers Location, and installs there.
			MenuItem location = Menu("mitemLocation");
			foreach (string place in new[] { "Main Memory", "Storage Card" })
			{
				// Binds the form's private mitemLocationSubMenu_Click to each new item by name.
				var item = new MenuItem(place, (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), m_Form, "mitemLocationSubMenu_Click"));
				location.MenuItems.Add(item);
			}
			location.MenuItems[0].Checked = true;
			// ModifyMenus(true) must now place the Location menu on the main menu.
			DayNotezApp.Call(m_Form, "ModifyMenus", true);
			Assert.Contains(location, Menu("mitemMenu").MenuItems.Cast<MenuItem>());
			location.MenuItems[1].PerformClick();
			// Picking the second item must make the card the install destination.
			Assert.Equal(@"\Storage Card\", DayNotezApp.Call(m_Form, "GetInstallDestination"));
		}

		[Fact]
		public void ANewerUpdaterInTheCatalogIsDownloadedAndReplacesTheRunningOne()
		{
			// The running exe's own bytes are served as the newer updater, so after the swap the
			// file must be byte for byte the same.
			byte[] exe = File.ReadAllBytes(ExePath);
			// Raising the updater's catalog version from 1.0.0 to 1.0.1 makes the catalog offer a
			// newer updater.
			m_Server.Catalog = m_Server.Catalog.Replace("Name=\"UpdaterPPC\" DisplayName=\"Dordenex Updater\" Version=\"1.0.0\"",
				"Name=\"UpdaterPPC\" DisplayName=\"Dordenex Updater\" Version=\"1.0.1\"");
			m_Server.Fail["/UpdaterPPC.exe"] = ctx => { ctx.Response.OutputStream.Write(exe, 0, exe.Length); ctx.Response.Close(); };
			// The form downloads, shows the notice and disposes itself; both steps run inside
			// Answer so the notice is answered OK.
			var texts = DayNotezApp.Answer(DialogResult.OK, () => { Start(); WaitFor(() => m_Form.IsDisposed); });
			Assert.Contains("A newer version of the Dordenex Updater", texts.First());
			Assert.Equal(new[] { "/catalog.xml", "/UpdaterPPC.exe" }, m_Server.Requests.Take(2));
			EndSpawnedUpdater("");
			Assert.Equal(exe, File.ReadAllBytes(ExePath));
			// The temporary download must be gone once the swap is done.
			Assert.False(File.Exists(((string)DayNotezApp.Get(m_Form, "m_DownloadDir")).Replace('\\', '/') + "UpdaterPPC.tmp"));
		}

		[Fact]
		public void CommandLineDependsCheckAndProductListOnlyMissingDependenciesAndRunStartsTheAppWhenDone()
		{
			SetInstalled("DemoViewer", "1.0.0.0");
			Start("/DependsCheck");
			// With only the viewer installed, /DependsCheck lists just the missing required
			// runtime.
			Assert.Equal(new[] { "Required Components", "Demo Runtime v1.0.0.0 Required [XMarkOnlyBlue]" }, Lines());
			Close();

			// /Product= uses the embedded catalog: DayNotez needs the .NET CF and SQL Mobile.
			Start("/Product=DayNotezPPC");
			Assert.Equal(new[] { "NETCF2", "SQLMobile3" }, List.DataRows.Cast<Row>().Select(r => r["Name"] as string).Where(n => n != null));
			Close();

			// Nothing missing: it closes by itself, then starts the app with the parameters.
			Start("/Product=NETCF2", "/Run=iexplore", "after", "update");
			WaitFor(() => m_Form.IsDisposed && File.Exists(m_IeLog));
			Assert.Equal("after update", File.ReadAllText(m_IeLog).Trim());
			// Nothing was missing, so only the catalog was fetched.
			Assert.Equal(new[] { "/catalog.xml" }, m_Server.Requests);
		}

		[Fact]
		public void NoChkWebConfigListsTheEmbeddedCatalogWithoutAsking()
		{
			Start("/NoChkWebConfig");
			Assert.Contains("DayNotez v1.0.0.0  [Unchecked]", Lines());
			// /NoChkWebConfig must make no request at all, not even for the catalog.
			Assert.Empty(m_Server.Requests);
		}

		[Theory]
		[InlineData("1.2.0.0", "1.2.0.0", false, "UpToDate")]
		[InlineData("1.2.5.0", "1.2.0.0", false, "UpToDate")]
		[InlineData("1.1.0.0", "1.2.0.0", false, "UpdateAvailable")]
		[InlineData("2.0.0.0", "1.2.0.0", false, "NotInstalled")]
		[InlineData("1.1.0.0", "1.2.0.0", true, "NotInstalled")]
		[InlineData("1.2.0.0", "1.2.0.5", true, "UpdateAvailable")]
		[InlineData(null, "1.2.0.0", false, "NotInstalled")]
		public void InstallStateComparesTheRegistryVersionWithTheCatalogs(string installed, string offered, bool beta, string state)
		{
			if (installed != null) SetInstalled("DemoTool", installed);
			// The form is built with an empty command line and never shown, to call
			// DetectAppInstallState on its own.
			FormUpdaterList.CmdLineArgs = new string[0];
			m_Form = new FormUpdaterList();
			Assert.Equal(state, DayNotezApp.Call(m_Form, "DetectAppInstallState", "DemoTool", "DemoTool", offered, beta).ToString());
		}

		/// <summary>
		/// The update server: catalog.xml from Catalog, special answers from Fail, other files from
		/// stubs/update-server. Requests lists the paths asked for, in order.
		/// </summary>
		class Server : IDisposable
		{
			readonly HttpListener m_Listener = new HttpListener();
			public readonly string Url;
			public string Catalog;
			public readonly Dictionary<string, Action<HttpListenerContext>> Fail = new Dictionary<string, Action<HttpListenerContext>>();
			readonly List<string> m_Requests = new List<string>();

			public Server()
			{
				// Port 0 makes the system pick a free loopback port. The probe is stopped so
				// HttpListener can take that port for Url.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				m_Listener.Prefixes.Add(Url);
				m_Listener.Start();
				// A background thread, so it never keeps the test process alive.
				new Thread(Serve) { IsBackground = true }.Start();
			}

			/// <summary>
			/// Returns a copy taken under the lock, so callers can enumerate it while answer
			/// threads keep adding.
			/// </summary>
			public List<string> Requests { get { lock (m_Requests) return new List<string>(m_Requests); } }

			void Serve()
			{
				while (m_Listener.IsListening)
				{
					HttpListenerContext ctx;
					// GetContext throws once Dispose has closed the listener, and that ends the
					// loop.
					try { ctx = m_Listener.GetContext(); }
					catch (Exception) { return; }
					// Each request gets its own thread, so a held response, as in the cancel test,
					// does not block the others.
					new Thread(() => Answer(ctx)) { IsBackground = true }.Start();
				}
			}

			void Answer(HttpListenerContext ctx)
			{
				string path = ctx.Request.Url.AbsolutePath;
				lock (m_Requests) m_Requests.Add(path);
				try
				{
					Action<HttpListenerContext> fail;
					// A Fail handler writes, closes or aborts the response itself.
					if (Fail.TryGetValue(path, out fail)) { fail(ctx); return; }
					// The path starts with "/", so it joins straight onto ServerDir.
					byte[] body = path == "/catalog.xml" ? System.Text.Encoding.UTF8.GetBytes(Catalog) : File.ReadAllBytes(ServerDir + path);
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
				catch (Exception) { ctx.Response.Abort(); }
			}

			public void Dispose() { m_Listener.Close(); }
		}
	}
}
