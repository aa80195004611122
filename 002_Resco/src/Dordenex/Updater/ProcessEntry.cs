using System;
using System.Collections;
using System.IO;

namespace NatProcessManager
{
	/// <summary>
	/// A running process, read from /proc. ExeFile is the program file: the first of the first two
	/// command-line words that ends in .exe (so "mono X.exe" gives X.exe), else the process name
	/// plus .exe (a script "wceload" gives wceload.exe).
	/// </summary>
	public class ProcessEntry
	{
		private string m_ExeFile;

		private ProcessEntry(string exeFile)
		{
			m_ExeFile = exeFile;
		}

		public string ExeFile
		{
			get { return m_ExeFile; }
		}

		public static ProcessEntry[] GetProcesses()
		{
			ArrayList list = new ArrayList();
			int pid;
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				if (int.TryParse(Path.GetFileName(dir), out pid))
				{
					try
					{
						string[] args = File.ReadAllText(dir + "/cmdline").Split('\0');
						string exeFile = File.ReadAllText(dir + "/comm").Trim() + ".exe";
						for (int i = 0; i < 2 && i < args.Length; ++i)
						{
							if (args[i].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
							{
								exeFile = args[i];
								break;
							}
						}
						list.Add(new ProcessEntry(exeFile));
					}
					catch (Exception)
					{	// Process has exited
					}
				}
			}
			return (ProcessEntry[])list.ToArray(typeof(ProcessEntry));
		}
	}
}
