// Replaces the Resco AdvancedList library (Resco.Controls), written from its callers in this
// repository: the list's built-in database connector (AdvancedList.DbConnector). It runs its
// Command with ExecuteReader and hands the records out one by one through IDataConnector.
namespace Resco.Controls
{
	using System.Collections;
	using System.Data;

	public class DbConnector : IDataConnector
	{
		IDbCommand m_Command;
		IDataReader m_Reader;
		Mapping m_Mapping;
		object[] m_Current;

		/// <summary>
		/// The query to read. Setting it closes a reader that is still open.
		/// </summary>
		public IDbCommand Command
		{
			get { return m_Command; }
			set
			{
				Close();
				m_Command = value;
			}
		}

		public bool Open()
		{
			Close();
			if(m_Command == null)
				return false;
			m_Reader = m_Command.ExecuteReader();
			string[] names = new string[m_Reader.FieldCount];
			for(int i = 0; i < names.Length; i++)
				names[i] = m_Reader.GetName(i);
			m_Mapping = new Mapping(names);
			return true;
		}

		public void Close()
		{
			m_Current = null;
			if(m_Reader != null)
			{
				IDataReader reader = m_Reader;
				m_Reader = null;
				reader.Dispose();
			}
		}

		public bool MoveNext()
		{
			if(m_Reader == null || !m_Reader.Read())
			{
				m_Current = null;
				return false;
			}
			m_Current = new object[m_Reader.FieldCount];
			m_Reader.GetValues(m_Current);
			return true;
		}

		public IList Current
		{
			get { return m_Current; }
		}

		public bool IsOpen
		{
			get { return m_Reader != null && !m_Reader.IsClosed; }
		}

		public Mapping Mapping
		{
			get { return m_Mapping; }
		}

		public void Dispose()
		{
			Close();
		}
	}
}
