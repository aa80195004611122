// Stand-in for SQL Server CE (System.Data.SqlServerCe): SqlCeCommand, SqlCeParameter and
// SqlCeParameterCollection, handing on to SQLite through Mono.Data.Sqlite. The SQL stays as the
// callers give it; only SQL CE's dialect is translated when the command runs:
// - "x INTEGER IDENTITY" in CREATE TABLE becomes "x INTEGER PRIMARY KEY AUTOINCREMENT" (ids are
//   never reused) and its PRIMARY KEY table constraint is dropped; NVARCHAR/NTEXT columns get
//   COLLATE NOCASE, since SQL CE compares text without regard to case (SQLite: ASCII letters only);
// - @@IDENTITY becomes last_insert_rowid(), and ExecuteScalar returns it as SqlDecimal;
// - "?" markers are bound by position, "@name" markers by name;
// - values are stored as SQLite sorts and compares them against SQL CE style literals: DateTime as
//   text 'yyyy-MM-dd HH:mm:ss[.fffffff]', Boolean as 0/1.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeCommand : DbCommand
	{
		private static readonly Regex s_CreateTable = new Regex(@"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase);
		private static readonly Regex s_Text = new Regex(@"\bNVARCHAR\s*\(\s*\d+\s*\)|\bNTEXT\b", RegexOptions.IgnoreCase);
		private static readonly Regex s_Identity = new Regex(@"(\w+)\s+INT(?:EGER)?\s+IDENTITY(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);

		private string m_CommandText = string.Empty;
		private SqlCeConnection m_Connection;
		private SqlCeParameterCollection m_Parameters = new SqlCeParameterCollection();

		public SqlCeCommand()
		{
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			m_Connection = connection;
		}

		public override string CommandText
		{
			get { return m_CommandText; }
			set { m_CommandText = value ?? string.Empty; }
		}

		public override int CommandTimeout { get; set; }

		/// <summary>
		/// CommandType is stored but Build never reads it, so every command runs CommandText as
		/// SQL. SQL Server CE instead opens the named base table when CommandType is TableDirect.
		/// </summary>
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public override bool DesignTimeVisible { get; set; }

		public new SqlCeConnection Connection
		{
			get { return m_Connection; }
			set { m_Connection = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return m_Connection; }
			set { m_Connection = (SqlCeConnection)value; }
		}

		public new SqlCeParameterCollection Parameters
		{
			get { return m_Parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return m_Parameters; }
		}

		public new SqlCeTransaction Transaction { get; set; }

		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (SqlCeTransaction)value; }
		}

		public override void Cancel()
		{
		}

		/// <summary>
		/// Statements are prepared by SQLite each time they run.
		/// </summary>
		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlCeParameter();
		}

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = Build())
			{
				return SqlCeException.Run(() => cmd.ExecuteNonQuery());
			}
		}

		/// <summary>
		/// First column of the first row, or null when there is no row.
		/// </summary>
		public override object ExecuteScalar()
		{
			using (SqlCeDataReader reader = ExecuteReader())
			{
				if (!reader.Read())
					return null;
				object value = reader.GetValue(0);
				if (!(value is DBNull) && m_CommandText.IndexOf("@@IDENTITY", StringComparison.OrdinalIgnoreCase) >= 0)
					return new SqlDecimal(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
				return value;
			}
		}

		public new SqlCeDataReader ExecuteReader()
		{
			return (SqlCeDataReader)ExecuteDbDataReader(CommandBehavior.Default);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			SqliteCommand cmd = Build();
			try
			{
				return new SqlCeDataReader(cmd, SqlCeException.Run(() => cmd.ExecuteReader(behavior)));
			}
			catch
			{
				cmd.Dispose();
				throw;
			}
		}

		private SqliteCommand Build()
		{
			if (m_Connection == null)
				throw new InvalidOperationException("The command has no connection.");
			SqliteCommand cmd = m_Connection.Inner.CreateCommand();
			cmd.CommandText = Translate(cmd.Parameters);
			return cmd;
		}

		/// <summary>
		/// SQL CE's dialect to SQLite's, binding the markers found outside quoted text.
		/// </summary>
		private string Translate(SqliteParameterCollection target)
		{
			string sql = m_CommandText;
			if (s_CreateTable.IsMatch(sql))
			{
				sql = s_Text.Replace(sql, "$0 COLLATE NOCASE");
				Match m = s_Identity.Match(sql);
				if (m.Success)
				{
					sql = s_Identity.Replace(sql, "$1 INTEGER PRIMARY KEY AUTOINCREMENT", 1);
					sql = Regex.Replace(sql, @",\s*CONSTRAINT\s+\w+\s+PRIMARY\s+KEY\s*\(\s*" + m.Groups[1].Value + @"\s*\)",
						string.Empty, RegexOptions.IgnoreCase);
				}
			}

			StringBuilder result = new StringBuilder(sql.Length + 16);
			int position = 0;
			for (int i = 0; i < sql.Length; i++)
			{
				char ch = sql[i];
				if (ch == '\'' || ch == '"' || ch == '[')
				{
					int end = sql.IndexOf(ch == '[' ? ']' : ch, i + 1);
					if (end < 0)
						end = sql.Length - 1;
					result.Append(sql, i, end - i + 1);
					i = end;
				}
				else if (ch == '?')
				{
					if (position >= m_Parameters.Count)
						throw new SqlCeException(SqlCeException.Generic, "A parameter is missing. [ Parameter ordinal = " + (position + 1) + " ]");
					string name = "@_" + position;
					target.AddWithValue(name, ToSqlite(m_Parameters[position].Value));
					position++;
					result.Append(name);
				}
				else if (ch == '@')
				{
					int end = i + 1;
					while (end < sql.Length && (sql[end] == '@' || char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
						end++;
					string name = sql.Substring(i, end - i);
					if (string.Compare(name, "@@IDENTITY", StringComparison.OrdinalIgnoreCase) == 0)
					{
						result.Append("last_insert_rowid()");
					}
					else
					{
						int index = m_Parameters.IndexOf(name);
						if (index < 0)
							throw new SqlCeException(SqlCeException.Generic, "A parameter is missing. [ Parameter name = " + name + " ]");
						if (!target.Contains(name))
							target.AddWithValue(name, ToSqlite(m_Parameters[index].Value));
						result.Append(name);
					}
					i = end - 1;
				}
				else
				{
					result.Append(ch);
				}
			}
			return result.ToString();
		}

		private static object ToSqlite(object value)
		{
			if (value == null || value is DBNull)
				return DBNull.Value;
			if (value is bool)
				return (bool)value ? 1L : 0L;
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
			if (value is Enum || value is uint || value is ulong || value is ushort || value is byte || value is sbyte)
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			if (value is decimal || value is float)
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (value is char)
				return value.ToString();
			return value;
		}
	}

	/// <summary>
	/// DbType and SqlDbType are kept as set; values are bound by their own type and the column's
	/// declared type decides how SQLite stores them.
	/// </summary>
	public sealed class SqlCeParameter : DbParameter
	{
		public SqlCeParameter()
		{
		}

		public SqlCeParameter(string name, SqlDbType dataType)
		{
			ParameterName = name;
			SqlDbType = dataType;
		}

		public SqlCeParameter(string name, object value)
		{
			ParameterName = name;
			Value = value;
		}

		public override DbType DbType { get; set; } = DbType.String;

		public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }

		public override string ParameterName { get; set; } = string.Empty;
		public override int Size { get; set; }

		public override string SourceColumn { get; set; } = string.Empty;
		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}

	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		private List<SqlCeParameter> m_List = new List<SqlCeParameter>();

		internal SqlCeParameterCollection()
		{
		}

		public new SqlCeParameter this[int index]
		{
			get { return m_List[index]; }
			set { m_List[index] = value; }
		}

		public new SqlCeParameter this[string parameterName]
		{
			get { return m_List[CheckedIndex(parameterName)]; }
			set { m_List[CheckedIndex(parameterName)] = value; }
		}

		public SqlCeParameter Add(SqlCeParameter value)
		{
			m_List.Add(value);
			return value;
		}

		public SqlCeParameter Add(string parameterName, SqlDbType type) { return Add(new SqlCeParameter(parameterName, type)); }
		public SqlCeParameter Add(string parameterName, object value) { return Add(new SqlCeParameter(parameterName, value)); }
		public override int Count => m_List.Count;
		public override object SyncRoot => m_List;

		public override int Add(object value)
		{
			m_List.Add((SqlCeParameter)value);
			return m_List.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear() { m_List.Clear(); }
		public override bool Contains(object value) { return m_List.Contains(value as SqlCeParameter); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)m_List).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return m_List.GetEnumerator(); }
		protected override DbParameter GetParameter(int index) { return m_List[index]; }
		protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
		public override int IndexOf(object value) { return m_List.IndexOf(value as SqlCeParameter); }

		/// <summary>
		/// Names match with or without the leading @, ignoring case.
		/// </summary>
		public override int IndexOf(string parameterName)
		{
			string name = (parameterName ?? string.Empty).TrimStart('@');
			return m_List.FindIndex(p => string.Compare((p.ParameterName ?? string.Empty).TrimStart('@'), name,
				StringComparison.OrdinalIgnoreCase) == 0);
		}

		public override void Insert(int index, object value) { m_List.Insert(index, (SqlCeParameter)value); }
		public override void Remove(object value) { m_List.Remove(value as SqlCeParameter); }
		public override void RemoveAt(int index) { m_List.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { m_List.RemoveAt(CheckedIndex(parameterName)); }
		protected override void SetParameter(int index, DbParameter value) { m_List[index] = (SqlCeParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { m_List[CheckedIndex(parameterName)] = (SqlCeParameter)value; }

		private int CheckedIndex(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException("Parameter not found: " + parameterName);
			return index;
		}
	}
}
