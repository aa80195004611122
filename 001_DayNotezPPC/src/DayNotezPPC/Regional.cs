using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DayNotezPPC
{
	public class Regional
	{
		static DateTimeFormatInfo m_DTFI;
		static bool m_bInitialized = false;

		public static DateTimeFormatInfo DTFI
		{
			get
			{
				// Built once on first use, so regional changes made while the app runs are not
				// picked up.
				if (!m_bInitialized)
				{
					// Some devices report a culture whose DateTimeFormat is unavailable
					CultureInfo ci = CultureInfo.CurrentCulture;
					DateTimeFormatInfo dtfi = null;
					try { dtfi = ci.DateTimeFormat; }
					catch
					{
						try { dtfi = CultureInfo.InvariantCulture.DateTimeFormat; }
						catch {}
						if (dtfi == null)
						{
							// Rethrows the original culture error only when the invariant fallback
							// also fails.
							throw;
						}
					}
					// The clone is a writable copy, so changing ShortTimePattern leaves the
					// culture's own object untouched.
					m_DTFI = (DateTimeFormatInfo)dtfi.Clone();
					// Drops the seconds from the long time pattern, e.g. "h:mm:ss tt" becomes
					// "h:mm tt"; patterns without separator plus "ss" stay as they are.
					m_DTFI.ShortTimePattern = m_DTFI.LongTimePattern.Replace(m_DTFI.TimeSeparator + "ss", string.Empty);
					m_bInitialized = true;
				}

				return m_DTFI;
			}
		}

		public static string FormatDate(DateTime date, string formatSpec)
		{
			return date.ToString(formatSpec, DTFI);
		}

		public static string LongDatePattern
		{
			get
			{
				return DTFI.LongDatePattern;
			}
		}

		public static string MediumDatePattern
		{
			get
			{
				// For example, "dddd, MMMM dd, yyyy" becomes "ddd, MMM dd, yyyy".
				return DTFI.LongDatePattern.Replace("dddd", "ddd").Replace("MMMM", "MMM");
			}
		}

		public static string MediumShortDatePattern
		{
			get
			{
				// The weekday is removed before "dd" is shortened; otherwise "dddd" would turn
				// into "dd". "dddd, MMMM dd, yyyy" becomes "MMM d, yyyy".
				return DTFI.LongDatePattern.Replace("dddd, ", "").Replace("dddd ", "").Replace("MMMM", "MMM").Replace("dd", "d");
			}
		}

		public static string ShortDatePattern
		{
			get
			{
				return DTFI.ShortDatePattern;
			}
		}

		// The logic for calendar, like show minutes, is that use option settings to determine display, but the server time is configurable, so ignore the option setting
		public static string ShortTimePattern(bool useOptionSettings)
		{
			string shortTimePattern = DTFI.ShortTimePattern;
			if (useOptionSettings)
			{
				if (!DayNotezOptions.Options.DisplayTime)
				{
					shortTimePattern = string.Empty;
				}
				else if (!DayNotezOptions.Options.ShowMinutes)
				{
					// For example, "h:mm tt" becomes "h tt".
					shortTimePattern = shortTimePattern.Replace(DTFI.TimeSeparator+"mm", string.Empty).Replace(DTFI.TimeSeparator+"ss", string.Empty);
					// a single-character pattern would be read as a standard format, so pad it
					if (shortTimePattern.Length == 1)
					{
						shortTimePattern += " ";
					}
				}
			}

			// Some cultures (e.g. ru-RU) give a pattern ending in "tM", which doesn't work with shortTime.ToString()
			if (shortTimePattern.EndsWith("tM"))
			{
				shortTimePattern = shortTimePattern.Replace("tM", "t\\M");// Escaping the M
			}
			return shortTimePattern;
		}
	}

	/// <summary>
	/// Every call opens, appends and closes the log file, and errors are swallowed, so logging
	/// never throws to the caller.
	/// </summary>
	public class StatusLog
	{
		private static bool s_Enabled = true;		// ENABLED by default to catch early startup logic
		private static bool s_TraceEnabled = false;
		private static bool s_PerformanceEnabled = false;
		private static string s_ProgramDir;
		private static string s_LogFileName = "DnzLog.txt";
		// The reason for remembering the last name is that this is called many times, and we don't want to waste time doing unnecessary FS calls.
		private static string s_LogDirPath = string.Empty;
		private static string s_LogFullName = string.Empty;

		// Performance counter values
		private static long s_PerformanceFrequency;
		private static long s_PerformanceCounterAtStartup;
		private static long s_PerformanceCounterLast;
		private static NumberFormatInfo s_NumFormatInfo;

		// Last message that was not written to the log
		private static string s_LastFormatString;
		private static object[] s_LastFormatArgs;

		static StatusLog() 
		{
			s_ProgramDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
			ResetTimer();
			if (s_PerformanceEnabled)
			{
				s_NumFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
				s_NumFormatInfo.NumberDecimalDigits = 0;
			}
		}

		#region 	Public methods

		public static void Trace(string format)
		{
			if (s_TraceEnabled)
			{
				Log(format);
			}
			else
			{
				// Kept so LogLastSkippedMsg can write it later.
				s_LastFormatString = format;
				s_LastFormatArgs = null;
			}
		}

		public static void Trace(string format, params object[] arg)
		{
			if (s_TraceEnabled)
			{
				Log(format, arg);
			}
			else
			{
				s_LastFormatString = format;
				s_LastFormatArgs = arg;
			}
		}
		
		public static void Log(string format)
		{
			// The text is still parsed as a composite format, so literal braces must be doubled.
			Log(format, new object[0]);
		}

		public static void Log(string format, params object[] arg)
		{
			StreamWriter myFile = null;
			try
			{
				if (s_Enabled)
				{
					// The full path is rebuilt only when the documents folder setting changes. Options
					// may not be readable yet during early startup: the folder then stays as it is.
					string docsDir = s_LogDirPath;
					try { docsDir = DayNotezOptions.Options.AppDocsDirectory; }
					catch {}
					if (s_LogFullName == string.Empty || s_LogDirPath != docsDir)
					{
						s_LogDirPath = docsDir;
						// if Options not available, default to the program dir
						if (s_LogDirPath == string.Empty)
						{
							s_LogDirPath = s_ProgramDir;
						}
						s_LogFullName = Path.Combine(s_LogDirPath, s_LogFileName);
					}
					try 
					{ 
						if (!Directory.Exists(s_LogDirPath))
						{
							Directory.CreateDirectory(s_LogDirPath);
						}
					} 
					catch {}

					if (Directory.Exists(s_LogDirPath))
					{
						// Opened in append mode, so earlier entries are kept.
						myFile = new StreamWriter(s_LogFullName, true);
						if (myFile != null)
						{
							// The ShortDate is a bit long
							myFile.Write(Regional.FormatDate(System.DateTime.Now, "M/d/yyyy HH:mm:ss"));
							myFile.WriteLine(format, arg);
						}
					}
				}
				else
				{
					// Store these in case the module is enabled at a later time
					s_LastFormatString = format;
					s_LastFormatArgs = arg;
				}
			}
			catch {}
			finally
			{
				if (myFile != null)
				{
					myFile.Close();
				}
			}
		}

		/// Logs elapsed milliseconds since startup and split time since the last logged measurement.
		public static void LogElapsedTime(string description)
		{
			if (s_PerformanceEnabled)
			{
				bool bDone = false;
				try
				{
					if (s_PerformanceFrequency != 0)
					{
						long nCounterNow = OpenNETCF.Win32.Core.QueryPerformanceCounter();
						if (nCounterNow != 0)
						{
							// Multiplying before dividing keeps millisecond precision, e.g.
							// 7,372,800 ticks at 3,686,400 per second gives 2000 ms.
							long nTotalElapsedTime = (nCounterNow - s_PerformanceCounterAtStartup) * 1000 / s_PerformanceFrequency;
							long nSplitTime = (nCounterNow - s_PerformanceCounterLast) * 1000 / s_PerformanceFrequency;

							string formatMsg = "Elapsed {0} ms: SplitTime {1} ms: {2}";
							object[] argMsg = new object[3] { nTotalElapsedTime.ToString("N", s_NumFormatInfo).PadLeft(7), nSplitTime.ToString("N", s_NumFormatInfo).PadLeft(6), description };
							Log(formatMsg, argMsg);
							// The next split is measured from this logged point.
							s_PerformanceCounterLast = nCounterNow;
							bDone = true;
						}
					}
				}
				catch {}
				// Without a usable counter, only the description is written.
				if (!bDone)
				{
					Log(description);
				}
			}
			else
			{
				s_LastFormatString = description;
				s_LastFormatArgs = null;
			}
		}

		public static void CheckPoint(string format)
		{
			CheckPoint(format, null);
		}

		public static void CheckPoint(string format, params object[] arg)
		{
			s_LastFormatString = format;
			s_LastFormatArgs = arg;
		}

		public static void LogLastSkippedMsg()
		{
			// Null arguments become an empty array before formatting.
			Log("LogLastSkippedMsg: " + s_LastFormatString, s_LastFormatArgs == null ? new object[0] : s_LastFormatArgs);
		}


		/// Capture the start and split times (but don't log anything about it)		
		public static void ResetTimer()
		{
			if (s_PerformanceEnabled)
			{
				try
				{
					s_PerformanceFrequency = OpenNETCF.Win32.Core.QueryPerformanceFrequency();
					s_PerformanceCounterAtStartup = s_PerformanceCounterLast = OpenNETCF.Win32.Core.QueryPerformanceCounter();
				}
				catch
				{
					// A zero frequency makes LogElapsedTime log without timings.
					s_PerformanceFrequency = 0;
					s_PerformanceCounterAtStartup = 0;
				}
			}
		}

		public static bool Enabled
		{
			get { return s_Enabled; }
			set	{ s_Enabled = value; }
		}

		#endregion
	}
}
