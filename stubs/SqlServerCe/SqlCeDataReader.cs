// Stand-in for SQL Server CE (System.Data.SqlServerCe): SqlCeDataReader, SqlCeDataAdapter and
// SqlCeCommandBuilder, handing on to SQLite through Mono.Data.Sqlite. Values come back in the
// types SQL CE gives for the declared column types (INTEGER -> Int32, SMALLINT -> Int16,
// BIT -> Boolean, DATETIME -> DateTime, NTEXT/NVARCHAR -> String, IMAGE -> byte[]), and the
// schema tables used by FillSchema and the command builder carry the same types.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataReader : DbDataReader
	{
		private SqliteCommand m_Command;
		private SqliteDataReader m_Reader;
		private Type[] m_Types;

		internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			m_Command = command;
			m_Reader = reader;
			SetTypes();
		}

		private void SetTypes()
		{
			m_Types = new Type[m_Reader.FieldCount];
			for (int i = 0; i < m_Types.Length; i++)
				m_Types[i] = MapType(m_Reader.GetDataTypeName(i), m_Reader.GetFieldType(i));
		}

		/// <summary>
		/// A column without a declared type (an expression such as "-1 As X") gives Int32 for an
		/// integer, as SQL CE does.
		/// </summary>
		private static Type MapType(string declared, Type sqliteType)
		{
			string name = (declared ?? string.Empty).ToUpperInvariant();
			int paren = name.IndexOf('(');
			if (paren >= 0)
				name = name.Substring(0, paren);
			switch (name.Trim())
			{
				case "INT":
				case "INTEGER":
					return typeof(int);
				case "SMALLINT":
					return typeof(short);
				case "BIT":
					return typeof(bool);
				case "DATETIME":
					return typeof(DateTime);
				case "IMAGE":
					return typeof(byte[]);
				case "NTEXT":
				case "NVARCHAR":
					return typeof(string);
				case "":
					return sqliteType == typeof(long) ? typeof(int) : sqliteType;
				default:
					return sqliteType;
			}
		}

		public override object GetValue(int ordinal)
		{
			object value = SqlCeException.Run(() => m_Reader.GetValue(ordinal));
			Type type = m_Types[ordinal];
			if (value is DBNull || value.GetType() == type)
				return value;
			if (value is long && type == typeof(int) && ((long)value < int.MinValue || (long)value > int.MaxValue))
				return value;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public override bool Read()
		{
			return SqlCeException.Run(() => m_Reader.Read());
		}

		public override bool NextResult()
		{
			bool more = SqlCeException.Run(() => m_Reader.NextResult());
			SetTypes();
			return more;
		}

		public override void Close()
		{
			if (!m_Reader.IsClosed)
			{
				m_Reader.Close();
				m_Command.Dispose();
			}
		}

		public override DataTable GetSchemaTable()
		{
			DataTable table = SqlCeException.Run(() => m_Reader.GetSchemaTable());
			table.Columns[SchemaTableColumn.DataType].ReadOnly = false;
			for (int i = 0; i < table.Rows.Count && i < m_Types.Length; i++)
				table.Rows[i][SchemaTableColumn.DataType] = m_Types[i];
			return table;
		}

		public override int Depth => 0;
		public override int FieldCount => m_Types.Length;
		public override bool HasRows => m_Reader.HasRows;
		public override bool IsClosed => m_Reader.IsClosed;
		public override int RecordsAffected => m_Reader.RecordsAffected;
		public override string GetName(int ordinal) { return m_Reader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return m_Reader.GetOrdinal(name); }
		public override string GetDataTypeName(int ordinal) { return m_Reader.GetDataTypeName(ordinal); }
		public override Type GetFieldType(int ordinal) { return m_Types[ordinal]; }
		public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
		public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
		public override string GetString(int ordinal) { return (string)GetValue(ordinal); }

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] data = (byte[])GetValue(ordinal);
			if (buffer == null)
				return data.Length;
			int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
			Array.Copy(data, dataOffset, buffer, bufferOffset, count);
			return count;
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			string data = (string)GetValue(ordinal);
			if (buffer == null)
				return data.Length;
			int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
			data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
			return count;
		}
	}

	public sealed class SqlCeDataAdapter : DbDataAdapter
	{
		internal event EventHandler<RowUpdatingEventArgs> RowUpdating;

		public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
		{
			SelectCommand = new SqlCeCommand(selectCommandText, selectConnection);
		}

		public new SqlCeCommand SelectCommand
		{
			get { return (SqlCeCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (RowUpdating != null)
				RowUpdating(this, value);
		}
	}

	/// <summary>
	/// The INSERT/UPDATE/DELETE statements are generated by DbCommandBuilder from the select's
	/// schema (base table, key columns), with @pN markers.
	/// </summary>
	public sealed class SqlCeCommandBuilder : DbCommandBuilder
	{
		public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
		{
			DataAdapter = adapter;
			ConflictOption = ConflictOption.OverwriteChanges;	// finds a changed row by its key, as the device does
		}

		/// <summary>
		/// The empty body leaves every generated parameter at SqlCeParameter's defaults. SQL Server
		/// CE's builder instead sets each parameter's type from the schema row.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
		}

		protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture); }
		protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
		protected override string GetParameterPlaceholder(int parameterOrdinal) { return GetParameterName(parameterOrdinal); }

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			if (adapter == DataAdapter)
				((SqlCeDataAdapter)adapter).RowUpdating -= Adapter_RowUpdating;
			else
				((SqlCeDataAdapter)adapter).RowUpdating += Adapter_RowUpdating;
		}

		private void Adapter_RowUpdating(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
	}
}
