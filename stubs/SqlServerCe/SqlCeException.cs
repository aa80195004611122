// Stand-in for SQL Server CE (System.Data.SqlServerCe): SqlCeException, SqlCeErrorCollection and
// SqlCeError. SQLite's errors are raised as SqlCeException with one SqlCeError whose NativeError
// is the SQL CE code the callers know (corrupt file, sharing violation, ...).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeException : DbException
	{
		internal const int Corrupt = 25017;
		internal const int SharingViolation = 25035;
		internal const int FileNotFound = 25046;
		internal const int FileExists = 25114;
		internal const int Generic = 25000;

		// E_FAIL, which DayNotezDb.Open retries as a locked file; other errors report
		// DB_E_ERRORSINCOMMAND.
		private const int E_FAIL = unchecked((int)0x80004005);
		private const int DB_E_ERRORSINCOMMAND = unchecked((int)0x80040E14);

		private SqlCeErrorCollection m_Errors;

		internal SqlCeException(int nativeError, string message)
			: base(message)
		{
			HResult = (nativeError == SharingViolation || nativeError == FileNotFound) ? E_FAIL : DB_E_ERRORSINCOMMAND;
			m_Errors = new SqlCeErrorCollection(new SqlCeError(HResult, nativeError, message));
		}

		public SqlCeErrorCollection Errors
		{
			get { return m_Errors; }
		}

		internal static SqlCeException From(SqliteException e)
		{
			int native;
			switch (e.ErrorCode)
			{
				case SQLiteErrorCode.Corrupt:
				case SQLiteErrorCode.NotADatabase:
					native = Corrupt;
					break;
				case SQLiteErrorCode.Busy:
				case SQLiteErrorCode.Locked:
				case SQLiteErrorCode.CantOpen:
				case SQLiteErrorCode.Perm:
					native = SharingViolation;
					break;
				default:
					native = Generic;
					break;
			}
			return new SqlCeException(native, e.Message.Replace("\r", "").Replace('\n', ' '));
		}

		/// <summary>
		/// Runs a call into SQLite and raises its errors as SqlCeException.
		/// </summary>
		internal static T Run<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (SqliteException e)
			{
				throw From(e);
			}
		}
	}

	public sealed class SqlCeErrorCollection : IEnumerable
	{
		private List<SqlCeError> m_Errors = new List<SqlCeError>();

		internal SqlCeErrorCollection(SqlCeError error)
		{
			m_Errors.Add(error);
		}

		public IEnumerator GetEnumerator()
		{
			return m_Errors.GetEnumerator();
		}
	}

	public sealed class SqlCeError
	{
		internal SqlCeError(int hresult, int nativeError, string message)
		{
			HResult = hresult;
			NativeError = nativeError;
			Message = message;
		}

		public int HResult { get; }

		public int NativeError { get; }

		public string Message { get; }

		public string Source
		{
			get { return "System.Data.SqlServerCe"; }
		}

		public int[] NumericErrorParameters { get; } = new int[3];

		public string[] ErrorParameters { get; } = new string[] { string.Empty, string.Empty, string.Empty };
	}
}
