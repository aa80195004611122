// Stand-in for SQL Server CE (System.Data.SqlServerCe): SqlCeConnection, SqlCeTransaction and
// SqlCeEngine, handing on to SQLite through Mono.Data.Sqlite. The database file (.sdf) is an
// SQLite file.
// Encryption is NOT done (plain stand-in for that part): SQLite here cannot encrypt, so the
// "Password" and "encrypt database" keywords are accepted and ignored and the file stays plain.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		private string m_ConnectionString = string.Empty;
		private SqliteConnection m_Inner;

		public SqlCeConnection()
		{
		}

		public override string ConnectionString
		{
			get { return m_ConnectionString; }
			set { m_ConnectionString = value ?? string.Empty; }
		}

		/// <summary>
		/// The file path given as Data Source, as the callers use it.
		/// </summary>
		public override string Database
		{
			get { return SqlCeEngine.GetDataSource(m_ConnectionString); }
		}

		public override string DataSource
		{
			get { return Database; }
		}

		public override string ServerVersion
		{
			get { return "3.5"; }
		}

		public override ConnectionState State
		{
			get { return m_Inner == null ? ConnectionState.Closed : m_Inner.State; }
		}

		internal SqliteConnection Inner
		{
			get
			{
				if (State != ConnectionState.Open)
					throw new InvalidOperationException("The connection is not open.");
				return m_Inner;
			}
		}

		public override void Open()
		{
			if (State != ConnectionState.Closed)
				throw new InvalidOperationException("The connection is already open.");
			if (m_Inner != null)
				m_Inner.Dispose();
			m_Inner = SqlCeEngine.OpenFile(Database, true);
		}

		public override void Close()
		{
			if (m_Inner != null)
				m_Inner.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public new SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		public new SqlCeTransaction BeginTransaction()
		{
			return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			SqliteConnection inner = Inner;
			return new SqlCeTransaction(this, SqlCeException.Run(() => inner.BeginTransaction()));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Inner != null)
			{
				m_Inner.Dispose();
				m_Inner = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// SQLite transactions belong to the connection, so every command on it takes part, whether
	/// or not its Transaction property is set.
	/// </summary>
	public sealed class SqlCeTransaction : DbTransaction
	{
		private SqlCeConnection m_Connection;
		private SqliteTransaction m_Inner;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
		{
			m_Connection = connection;
			m_Inner = inner;
		}

		protected override DbConnection DbConnection
		{
			get { return m_Connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return m_Inner.IsolationLevel; }
		}

		public override void Commit()
		{
			SqlCeException.Run(() => { m_Inner.Commit(); return 0; });
		}

		public override void Rollback()
		{
			SqlCeException.Run(() => { m_Inner.Rollback(); return 0; });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class SqlCeEngine : IDisposable
	{
		public SqlCeEngine()
		{
		}

		public string LocalConnectionString { get; set; }

		/// <summary>
		/// Makes a new, empty SQLite file; fails if the file already exists.
		/// </summary>
		public void CreateDatabase()
		{
			string path = GetDataSource(LocalConnectionString);
			if (File.Exists(path))
				throw new SqlCeException(SqlCeException.FileExists, "The database file already exists. [ File name = " + path + " ]");
			using (SqliteConnection conn = OpenFile(path, false))
			{
				// Writes the file header, so the new file is a real (empty) database.
				Execute(conn, "PRAGMA user_version = 1; PRAGMA user_version = 0;", null);
			}
		}

		/// <summary>
		/// Writes a compacted copy of the LocalConnectionString database to the Data Source of
		/// destConnectionString; the destination must not exist.
		/// </summary>
		public void Compact(string destConnectionString)
		{
			string source = GetDataSource(LocalConnectionString);
			string dest = GetDataSource(destConnectionString);
			if (File.Exists(dest))
				throw new SqlCeException(SqlCeException.FileExists, "The database file already exists. [ File name = " + dest + " ]");
			using (SqliteConnection conn = OpenFile(source, true))
			{
				Execute(conn, "VACUUM INTO @dest", NativePath(dest));
			}
		}

		public void Dispose()
		{
		}

		private static void Execute(SqliteConnection conn, string sql, string dest)
		{
			using (SqliteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				if (dest != null)
					cmd.Parameters.AddWithValue("@dest", dest);
				SqlCeException.Run(() => cmd.ExecuteNonQuery());
			}
		}

		/// <summary>
		/// Data Source of an SQL CE connection string. The key is looked up by hand, because the
		/// password may hold characters that a connection string parser rejects.
		/// </summary>
		internal static string GetDataSource(string connectionString)
		{
			foreach (string part in (connectionString ?? string.Empty).Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && string.Compare(part.Substring(0, eq).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase) == 0)
					return part.Substring(eq + 1).Trim().Trim('"', '\'');
			}
			return string.Empty;
		}

		/// <summary>
		/// Device paths use backslashes; Mono maps them for managed file access only, SQLite
		/// opens the file itself.
		/// </summary>
		private static string NativePath(string path)
		{
			return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
		}

		internal static SqliteConnection OpenFile(string path, bool mustExist)
		{
			if (mustExist && !File.Exists(path))
				throw new SqlCeException(SqlCeException.FileNotFound, "The database file cannot be found. Check the path to the database. [ File name = " + path + " ]");
			SqliteConnection conn = new SqliteConnection("Data Source=" + NativePath(path));
			try
			{
				SqlCeException.Run(() => { conn.Open(); return 0; });
			}
			catch
			{
				conn.Dispose();
				throw;
			}
			return conn;
		}
	}
}
