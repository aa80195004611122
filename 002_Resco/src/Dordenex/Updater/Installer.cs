using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NatProcessManager;

namespace Dordenex.Updater
{
	/// <summary>
	/// Hands the downloaded CABs to the device's CAB installer, one after another:
	///   wceload /noui /dir "&lt;install folder&gt;" "&lt;cab file&gt;"
	/// A relative install folder is taken under \Program Files. The installs run on a foreground
	/// thread that outlives the updater's window; after the last one the updater is started again
	/// with /Restart to check the results, as the Startup shortcut does after a reset.
	/// </summary>
	public class Installer
	{
		private const string CabInstaller = "wceload";
		private const string CabInstallerExe = "wceload.exe";
		private ArrayList m_Files;
		private ArrayList m_InstallDirs;

		[DllImport("coredll.dll")]
		private static extern int CreateProcess(string pszImageName, string pszCmdLine, IntPtr psaProcess, IntPtr psaThread,
			bool fInheritHandles, int fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo, IntPtr pProcInfo);

		public void Install(ArrayList files, ArrayList installDirs)
		{
			m_Files = files;
			m_InstallDirs = installDirs;
			new Thread(new ThreadStart(ThreadInstall)).Start();
		}

		/// <summary>
		/// Replaces the running updater with the downloaded one and starts it.
		/// </summary>
		public void InstallUpdater(string path)
		{
			string exe = UpdaterPath;
			File.Delete(exe);	// The running updater keeps its open copy
			File.Move(path, exe);
			Run(exe, string.Empty);
		}

		public static bool Run(string app, string args)
		{
			return 0 != CreateProcess(app, args.Trim(), IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// The installs run inside the updater's own process, so no helper program is left behind.
		/// </summary>
		public static void DeleteHelperApp()
		{
		}

		private static string UpdaterPath
		{
			get { return Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName; }
		}

		private void ThreadInstall()
		{
			for (int i = 0; i < m_Files.Count; ++i)
			{
				string dir = (string)m_InstallDirs[i];
				if (!dir.StartsWith(@"\"))
				{
					dir = @"\Program Files\" + dir;
				}
				StatusLog.Log("Installer: Installing {0} to {1}.", m_Files[i], dir);
				if (!Run(CabInstaller, "/noui /dir \"" + dir + "\" \"" + m_Files[i] + "\""))
				{
					StatusLog.Log("Installer: Unable to start " + CabInstaller);
					continue;
				}
				do
				{
					Thread.Sleep(500);
				} while (IsCabInstallerRunning());
			}
			Run(UpdaterPath, "/Restart");
		}

		private static bool IsCabInstallerRunning()
		{
			foreach (ProcessEntry p in ProcessEntry.GetProcesses())
			{
				if (Path.GetFileName(p.ExeFile).ToLower() == CabInstallerExe)
				{
					return true;
				}
			}
			return false;
		}
	}
}
