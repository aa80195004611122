using System;
using System.IO;
using System.Reflection;

namespace Dordenex.Updater
{
	/// <summary>
	/// Starts a log file of activity.
	/// Each call opens the file in append mode and closes it again, so every line written so
	/// far is on disk even if the program ends abruptly.
	/// </summary>
	public class StatusLog
	{

		#region static fields

		private static bool			s_Enabled				= true;
		private static bool			s_TraceEnabled			= false;
		private static bool			s_PerformanceEnabled	= false;
		
		/// <summary>
		/// Folder of the running program; the log sits beside it unless s_LogDirPath is set first.
		/// </summary>
		private static string		s_ProgramDir			= Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		private static string		s_LogFileName			= "Updater.txt";
		private static string		s_LogDirPath			= string.Empty;
		private static string		s_LogFullName			= string.Empty;

		private static System.Globalization.NumberFormatInfo    s_NumFormatInfo;
		/// <summary>
		/// The last message that was recorded but not written. LogLastSkippedMsg writes it later.
		/// </summary>
		private static string		s_LastFormatString;
		private static object[]		s_LastFormatArgs;

		#endregion static fields

		static StatusLog()
		{
			if (s_PerformanceEnabled)
			{
				s_NumFormatInfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
				s_NumFormatInfo.NumberDecimalDigits   = 0;
			}
		}

		/// <summary>
		/// With tracing off, the message is only kept as the last skipped one.
		/// </summary>
		public static void Trace(string format)
		{
			if (s_TraceEnabled)
			{
				Log(format);
			}
			else
			{
				s_LastFormatString	= format;
				s_LastFormatArgs	= null;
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
				s_LastFormatString	= format;
				s_LastFormatArgs	= arg;
			}
		}

		public static void Log(string format)
		{
			Log(format, new object[0]);
		}

		/// <summary>
		/// Never throws: any failure, including a bad format string, is swallowed so logging cannot
		/// break the caller.
		/// </summary>
		public static void Log(string format, params object[] arg)
		{
			StreamWriter sw = null;
			
			try
			{
				if (s_Enabled)
				{
					// The full path is resolved once, on the first enabled write, and reused after
					// that.
					if (s_LogFullName == string.Empty)
					{
						if (s_LogDirPath == string.Empty)
						{
							s_LogDirPath = s_ProgramDir;
						}
						s_LogFullName = Path.Combine(s_LogDirPath, s_LogFileName);
					}

					// create the log directory if needed
					try
					{
						if (!Directory.Exists(s_LogDirPath))
						{
							Directory.CreateDirectory(s_LogDirPath);
						}
					}
					catch { }

					sw = new StreamWriter(s_LogFullName, true);	// true = append to file
					// Timestamp prefix, e.g. "3/7/2009 14:05:09 " for 2:05:09 pm.
					sw.Write("{0:M/d/yyyy HH:mm:ss} ", DateTime.Now);
					sw.WriteLine(format, arg);
				}
				else
				{
					// While logging is disabled, the message is still kept for LogLastSkippedMsg.
					s_LastFormatString	= format;
					s_LastFormatArgs	= arg;
				}
			}
			catch{}
			finally
			{
				if (sw != null)
					sw.Close();
			}
		}

		public static void CheckPoint(string format)					
		{ 
			CheckPoint(format, (object[])null); 
		}
		/// <summary>
		/// Records a message without writing it. Only the latest one is kept.
		/// </summary>
		public static void CheckPoint(string format, params object[] arg)
		{
			s_LastFormatString  = format;
			s_LastFormatArgs	= arg;
		}

		public static void LogLastSkippedMsg()
		{
			// Null arguments become an empty array. If nothing was ever recorded, only the prefix
			// is written.
			Log("LogLastSkippedMsg: " + s_LastFormatString, s_LastFormatArgs == null ? new object[0] : s_LastFormatArgs);
		}	

		public static bool Enabled
		{
			get { return s_Enabled; }
			set { s_Enabled = value; }
		}

	}
}
