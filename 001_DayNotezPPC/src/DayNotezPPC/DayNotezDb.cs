/*
 * Manages one SQL Server CE connection to the notes database. It creates the encrypted file and
 * its tables, opens it with a password derived at run time, and caches Categories, Filters and
 * Templates as DataTables in one DataSet, which are written back through command-builder adapters.
 * Access to the file is shared with an outside sync process through a named auto-reset event: Open
 * and CheckConnectionState acquire it before opening, and Close or Dispose release it. A sync
 * notification closes the connection at once, unless LockDbFromSync is holding it, in which case
 * the close is deferred. Writes recorded through UpdateSyncObjectTable set m_SyncRequired, and
 * Close then touches a marker file in NotifySyncSSP. The file is compacted before opening once its
 * scheduled date has passed.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using OpenNETCF;
using OpenNETCF.Threading;
using OpenNETCF.Windows.Forms;

namespace DayNotezPPC
{
	public partial class DayNotezDb
	{
        /// <summary>
        /// Seed text for GetKey. The connection password is computed from it each time
        /// GetConnectionString runs, so changing this value makes existing database files
        /// unreadable.
        /// </summary>
        private static string s_Key = "DATABASE-KEY-PLACEHOLDER-0";
        /// <summary>
        /// Static, so the one-time schema check in Open runs once per process, not once per
        /// instance or per file opened.
        /// </summary>
        private static bool bIsDbVersionChecked = false;

		/// <summary>
		/// The single shared connection. CheckConnectionState reopens it on demand whenever it is
		/// found closed.
		/// </summary>
		protected SqlCeConnection	m_DbConn;
		/// <summary>
		/// The command most recently created by Command(). BuildInsertStatement,
		/// BuildUpdateStatement and UpdateSyncObjectTable fill its parameters after building it,
		/// and UpdateSyncObjectTable disposes it when done.
		/// </summary>
		protected SqlCeCommand		m_Command;
		/// <summary>
		/// Used only inside CreateNotezDatabase. Keeping it separate from m_Command means its
		/// prepared insert survives the UpdateSyncObjectTable calls made between rows, because
		/// those replace and dispose m_Command.
		/// </summary>
		protected SqlCeCommand		m_Command2;
		/// <summary>
		/// Holds the Categories, Filters and Templates tables together. The HasChanges checks in
		/// the Update methods therefore see pending edits in any of the three tables.
		/// </summary>
		private DataSet				m_DataSet;
		private DataTable			m_dtabCategories;
		/// <summary>
		/// Each adapter is paired with a command builder that generates the insert, update and
		/// delete commands its Update call uses.
		/// </summary>
		private SqlCeDataAdapter	m_daptCategories;
		private SqlCeCommandBuilder	m_cbldCategories;
		private DataTable			m_dtabTemplates;
		private SqlCeDataAdapter	m_daptTemplates;
		private SqlCeCommandBuilder	m_cbldTemplates;
		private DataTable			m_dtabFilters;
		private SqlCeDataAdapter	m_daptFilters;
		private SqlCeCommandBuilder	m_cbldFilters;
		/// <summary>
		/// The open transaction, if any. UpdateCategories, UpdateFilters, UpdateTemplates and
		/// ReloadDataTables attach it to their select commands only for the length of the call.
		/// </summary>
		private SqlCeTransaction	m_Transaction = null;

		/// <summary>
		/// Set after each successful write to SyncObjects. It is cleared only when NotifySyncSSP
		/// completes without an exception.
		/// </summary>
		bool	m_SyncRequired = false;
		/// <summary>
		/// While true, a sync notification does not close the database, and UnlockDbEvent keeps the
		/// event held.
		/// </summary>
		bool	m_LockDbFromSync = false;
		/// <summary>
		/// Records that a sync notification arrived while the lock was held. LockDbFromSync(false)
		/// then performs the close that was postponed.
		/// </summary>
		bool	m_DeferredLockDuringSync = false;

        /// <summary>
        /// Lazily opened handle to the named event; see DbEventWaitHandle.
        /// </summary>
        private OpenNETCF.Threading.EventWaitHandle m_DbEventWaitHandle = null;
        /// <summary>
        /// True while this instance holds the named event. It prevents a second wait on the
        /// auto-reset event, which would block against itself.
        /// </summary>
        private bool            m_bDbEventLocked = false;

        #region table name constants & structures
		// table name constants & structures

		public struct tabNameCategories
		{
			/// <summary>
			/// Table name, column names and ordinals for Categories. Each *Index constant is a
			/// position in the parallel Fields, Types and Sizes arrays.
			/// </summary>
			public const string	TableName = "Categories";
			public const string	FldId = "CategoryId";
			public const string	FldName = "CategoryName";
			public const string	FldColor = "CategoryColor";
			public const string	FldCreated = "Created";
			public const string	FldLastMod = "LastModified";
			public const int	FldIdIndex = 0;
			public const int	FldNameIndex = 1;
			public const int	FldColorIndex = 2;
			public const int	FldCreatedIndex = 3;
			public const int	FldLastModIndex = 4;

            public static string[]          Fields;

            public static DbType[]          Types;

            public static int[]             Sizes;
		
			/// <summary>
			/// Runs before any static field of the struct is first read. This guarantees that
			/// DataDef, which reads Sizes while building its CREATE TABLE text, sees filled arrays.
			/// A size of -1 means the column has no length.
			/// </summary>
			static tabNameCategories()
			{
                Fields = new string[] {FldId, FldName, FldColor, FldCreated, FldLastMod};

                Types = new DbType[]{DbType.Int32,
                                    DbType.String, 
                                    DbType.Int32,
                                    DbType.DateTime, 
                                    DbType.DateTime};

                // CategoryNameMaxLen sets the NVARCHAR length of CategoryName in
                // DataDef.s_SqlCategoriesTable.
                Sizes = new int[] {-1, FormListMgr.CategoryNameMaxLen, -1, -1, -1};
			}
		}

		public partial struct tabNameNotes
		{
			/// <summary>
			/// Names for the Notes table. The constants under the note below are not in Fields, so
			/// they never reach generated SQL.
			/// </summary>
			public const string	TableName = "Notes";
			public const string	FldId = "UniqueId";
			public const string	FldCategory = "Category";
			public const string	FldCreated = "Created";
			public const string	FldLastMod = "LastModified";
			public const string	FldNoteDate = "NoteDate";
			public const string	FldPrivate = "Private";
			public const string	FldNoteText = "NoteText";
			public const string	FldNoteRTF = "NoteRTF";
			public const string	FldKeyword = "Keyword";
			public const string	FldContact = "ContactName";
			public const string	FldFollowup = "Followup";
			public const string	FldHasVoice = "HasVoiceMemo";
			public const string	FldArchived = "Archived";
			
			// the below fields are no longer being used.
			public const string	FldImageFollowup = "ImageFollowup";
			public const string	FldImagePrivate = "ImagePrivate";
			public const string	FldImageVoice = "ImageImageVoice";
			
			/// <summary>
			/// Ordinals 0 through 12 match the order of Fields, Types and Sizes below, and the
			/// column order of the Notes CREATE TABLE.
			/// </summary>
			public const int	FldIdIndex = 0;
			public const int	FldCategoryIndex = 1;
			public const int	FldCreatedIndex = 2;
			public const int	FldLastModIndex = 3;
			public const int	FldNoteDateIndex = 4;
			public const int	FldPrivateIndex = 5;
			public const int	FldNoteTextIndex = 6;
			public const int	FldNoteRTFIndex = 7;
			public const int	FldKeywordIndex = 8;
			public const int	FldContactIndex = 9;
			public const int	FldFollowupIndex = 10;
			public const int	FldHasVoiceIndex= 11;
            public const int    FldArchivedIndex = 12;

            public static string[]          Fields = new string[]{
                                                FldId, FldCategory, FldCreated, FldLastMod,
                                                FldNoteDate, FldPrivate, FldNoteText,
                                                FldNoteRTF, FldKeyword, FldContact,
                                                FldFollowup, FldHasVoice, FldArchived};

            public static DbType[]          Types = new DbType[]{DbType.Int32, DbType.Int32,
    									DbType.DateTime, DbType.DateTime, DbType.DateTime,
                                        DbType.Boolean, DbType.String, DbType.Binary,
                                        DbType.String, DbType.String, DbType.Boolean,
                                        DbType.Boolean, DbType.Boolean};

            /// <summary>
            /// The two 64 entries, at FldKeywordIndex and FldContactIndex, match the NVARCHAR(64)
            /// columns in s_SqlNotesTable.
            /// </summary>
            public static int[]             Sizes = new int[]{-1, -1, -1, -1, -1, -1, -1,
							   -1, 64,
							   64, -1, -1, -1};

		}	
		
		/// <summary>
		/// Names and ordinals for the full Templates table. DtabTemplates loads only the columns in
		/// SelectQuery.m_SqlSelectTemplateStatement, so these ordinals do not index its DataTable
		/// columns.
		/// </summary>
		public struct tabNameTemplates
		{
            public const string TableName = "Templates";
			public const string	FldId = "UniqueId";
			public const string	FldCategory = "Category";
			public const string	FldPrivate = "Private";
			public const string	FldCreated = "Created";
			public const string	FldLastMod = "LastModified";
			public const string	FldCursorLoc = "CursorLocation";
			public const string	FldTime = "TemplateTime";
			public const string	FldName = "Name";
			public const string	FldText = "TemplateText";
			public const string	FldKeyword = "Keyword";
			public const string	FldContact = "ContactName";
			public const string	FldFollowup = "Followup";
			public const string	FldViewMode = "ViewMode";
			
			public const int	FldIdIndex = 0;
			public const int	FldCategoryIndex = 1;
			public const int	FldPrivateIndex = 2;
			public const int	FldCreatedIndex = 3;
			public const int	FldLastModIndex = 4;
			public const int	FldCursorLocIndex = 5;
			public const int	FldTimeIndex = 6;
			public const int	FldNameIndex = 7;
			public const int	FldTextIndex = 8;
			public const int	FldKeywordIndex = 9;
			public const int	FldContactIndex = 10;
			public const int	FldFollowupIndex = 11;
			public const int	FldViewModeIndex = 12;

            public static string[]          Fields = new string[]{
                                                FldId, FldCategory, FldPrivate, FldCreated, FldLastMod,
                                                FldCursorLoc, FldTime, FldName, FldText, FldKeyword,
                                                FldContact, FldFollowup, FldViewMode};

            /// <summary>
            /// TemplateText is Binary here and IMAGE in the table, unlike the NText used for note
            /// text.
            /// </summary>
            public static DbType[]          Types = new DbType[]{DbType.Int32, DbType.Int32, DbType.Boolean,
                                        DbType.DateTime, DbType.DateTime, DbType.Int32, DbType.DateTime,
                                        DbType.String, DbType.Binary, DbType.String, DbType.String,
                                        DbType.Boolean, DbType.Int32};

            public static int[]             Sizes = new int[]{-1, -1, -1, -1, -1, -1, -1, 
							   64, -1, 64, 64, -1, -1};

		}
		
		/// <summary>
		/// Names and ordinals for Filters. Followup and Private are Int32 here and INTEGER in the
		/// table, not BIT as in the other tables.
		/// </summary>
		public struct tabNameFilters
		{
			public const string	TableName = "Filters";
			public const string	FldId = "UniqueId";
			public const string	FldName = "Name";
			public const string	FldSearchText = "SearchText";
			public const string	FldCaseSensitive = "CaseSensitive";
			public const string	FldMatchWord = "MatchWord";
			public const string	FldKeyword = "Keyword";
			public const string	FldContact = "ContactName";
			public const string	FldFollowup = "Followup";
			public const string	FldPrivate = "Private";
			
			public const int	FldIdIndex = 0;
			public const int	FldNameIndex = 1;
			public const int	FldSearchTextIndex = 2;
			public const int	FldCaseSensitiveIndex = 3;
			public const int	FldMatchWordIndex = 4;
			public const int	FldKeywordIndex = 5;
			public const int	FldContactIndex= 6;
            public const int    FldFollowupIndex = 7;
            public const int    FldPrivateIndex = 8;

            public static string[]          Fields = new string[]{
                                                FldId, FldName, FldSearchText, FldCaseSensitive,
                                                FldMatchWord, FldKeyword,
                                                FldContact, FldFollowup, FldPrivate};

            public static DbType[]          Types = new DbType[]{DbType.Int32, DbType.String, DbType.String,
                                        DbType.Boolean, DbType.Boolean, DbType.String, DbType.String,
                                        DbType.Int32, DbType.Int32};

            /// <summary>
            /// Sizes 20, 80 and 64 match Name NVARCHAR(20), SearchText NVARCHAR(80), and Keyword
            /// and ContactName NVARCHAR(64).
            /// </summary>
            public static int[]             Sizes = new int[]{-1, 20, 80, -1, -1, 64,
							   64, -1, -1};
		}

		/// <summary>
		/// Names for SyncObjects. There is one row per synced object, keyed by Type (a
		/// SyncObjectTypes value) plus TypeId (that object's id).
		/// </summary>
		public struct tabNameSyncObjects
		{
			public const string	TableName = "SyncObjects";
			public const string	FldId = "UniqueId";
			public const string	FldType = "Type";
			public const string	FldTypeId = "TypeId";
			public const string	FldDeleted = "Deleted";
			public const string	FldModBitPartner1 = "ModBitPartner1";
			public const string	FldModBitPartner2 = "ModBitPartner2";
			public const string	FldModBitInSync = "ModBitInSync";
			
			public const int	FldIdIndex = 0;
			public const int	FldTypeIndex = 1;
			public const int	FldTypeIdIndex = 2;
			public const int	FldDeletedIndex = 3;
			public const int	FldModBitPartner1Index = 4;
			public const int	FldModBitPartner2Index = 5;
			public const int	FldModBitInSyncIndex = 6;

            public static string[]          Fields = new string[]{
                                                FldId, FldType, FldTypeId, FldDeleted,
                                                FldModBitPartner1, FldModBitPartner2, FldModBitInSync};

            /// <summary>
            /// Type is Int16 to match the SMALLINT column. The four flags are Boolean to match the
            /// BIT columns.
            /// </summary>
            public static DbType[]          Types = new DbType[]{DbType.Int32, DbType.Int16, DbType.Int32,
                                        DbType.Boolean, DbType.Boolean, DbType.Boolean, DbType.Boolean};

            public static int[]             Sizes = new int[]{-1, -1, -1, -1, -1, -1, -1};
		}

		/// <summary>
		/// Select texts for the three adapters. The command builders derive their insert, update
		/// and delete SQL from these column lists.
		/// </summary>
		private struct SelectQuery
		{
			public static string m_SqlSelectCategoryStatement =
				"SELECT CategoryId,CategoryName,CategoryColor,Created,LastModified" +
				" FROM Categories";

			public static string m_SqlSelectFilterStatement =
				"SELECT UniqueId,Name,SearchText,CaseSensitive,MatchWord,Keyword,ContactName,Followup,Private"+
				" FROM Filters";

			/// <summary>
			/// Loads only the listed template columns. Category, Private, TemplateTime,
			/// TemplateText, Keyword, ContactName and Followup are never loaded into DtabTemplates.
			/// </summary>
			public static string m_SqlSelectTemplateStatement =
				"SELECT UniqueId,Created,LastModified,"+
                "CursorLocation,Name,ViewMode " +
				" FROM Templates";
			}

		/// <summary>
		/// CREATE TABLE texts used by CreateNotezDatabase. SQL Server CE runs one statement per
		/// command, so each table is a separate string.
		/// </summary>
		private struct DataDef
		{
			/// <summary>
			/// CategoryId is not an IDENTITY column. Ids are supplied by the code: 0 for the
			/// unfiled category, and 1 and 2 for the demo categories created in
			/// CreateNotezDatabase.
			/// </summary>
			public static string s_SqlCategoriesTable =
				"" +
				" CREATE TABLE Categories ( "+
				" CategoryId INTEGER, "+
				" CategoryName NVARCHAR(" + 
					tabNameCategories.Sizes[tabNameCategories.FldNameIndex].ToString() + ") NOT NULL, "+
				" CategoryColor INTEGER, "+
				" Created DATETIME NOT NULL, "+
				" LastModified DATETIME NOT NULL"+
				"," +
				"    CONSTRAINT Categories_PKEY PRIMARY KEY (CategoryId)" +
				" )";

			/// <summary>
			/// UniqueId is IDENTITY. BuildInsertStatement leaves such a column out of the insert
			/// list when it is passed as identityField.
			/// </summary>
			public static string s_SqlNotesTable =
				"CREATE TABLE Notes ("+
				" UniqueId INTEGER IDENTITY, "+
				" Category INTEGER, "+
				" Created DATETIME NOT NULL, "+
				" LastModified DATETIME NOT NULL, "+
				" NoteDate DATETIME NOT NULL, "+
				" Private BIT, "+
				" NoteText NTEXT, "+
				" NoteRTF IMAGE, "+
				" Keyword NVARCHAR(64), "+
				" ContactName NVARCHAR(64), "+
				" Followup BIT, "+
				" HasVoiceMemo BIT, "+
                " Archived BIT DEFAULT 0"+
				"," +
				"    CONSTRAINT Notes_PKEY PRIMARY KEY (UniqueId)" +
				" )";

            public static string s_SqlTemplatesTable =
                "CREATE TABLE Templates ("+
                " UniqueId INTEGER IDENTITY,"+
                "Category INTEGER,"+
                "Private BIT,"+
                "Created DATETIME NOT NULL, "+
                " LastModified DATETIME NOT NULL,"+
                "CursorLocation INTEGER,"+
                "TemplateTime DATETIME,"+
                "Name NVARCHAR(64),"+
                "TemplateText IMAGE,"+
                "Keyword NVARCHAR(64), "+
                "ContactName NVARCHAR(64), "+
                "Followup BIT, "+
                "ViewMode INTEGER," +
                "    CONSTRAINT Templates_PKEY PRIMARY KEY (UniqueId)" +
                " )";

			/// <summary>
			/// UniqueId is not IDENTITY. The Quick Filter row is inserted with the explicit id
			/// FormListMgr.FilterIdQuickFilter.
			/// </summary>
			public static string s_SqlFilterTable =
				"CREATE TABLE Filters ("+
				" UniqueId INTEGER, "+
				" Name NVARCHAR(20), "+
				" SearchText NVARCHAR(80), "+
				" CaseSensitive BIT, "+
				" MatchWord BIT, "+
				" Keyword NVARCHAR(64), "+
				" ContactName NVARCHAR(64), "+
                " Followup INTEGER, "+
                " Private INTEGER, "+
				"    CONSTRAINT Filters_PKEY PRIMARY KEY (UniqueId)" +
				" )";

			/// <summary>
			/// The defaults mark a new row as modified for both partners and not yet in sync.
			/// UpdateSyncObjectTable writes the same values explicitly on both its update and
			/// insert paths.
			/// </summary>
			public static string s_SqlSyncObjectTable =
				"CREATE TABLE SyncObjects ("+
				" UniqueId INTEGER IDENTITY, "+
				" Type SMALLINT, "+
				" TypeId INTEGER, "+
				" Deleted BIT DEFAULT '0', "+
				" ModBitPartner1 BIT DEFAULT '1', "+
				" ModBitPartner2 BIT DEFAULT '1', "+
				" ModBitInSync BIT DEFAULT '0', "+
                "    CONSTRAINT SyncObjects_PKEY PRIMARY KEY (UniqueId)" +
				" )";

            /// <summary>
            /// A name/value store. CreateNotezDatabase writes a single Version row into it.
            /// </summary>
            public static string s_SqlMiscValuesTable =
                "CREATE TABLE MiscValues ("+
                " ParameterName NVARCHAR(32)  NOT NULL,"+
                " ParameterValue NVARCHAR(128) NOT NULL"+ 
                "," +
                "    CONSTRAINT MiscValues_PKEY PRIMARY KEY (ParameterName)" +
                " )";
        }

		/// <summary>
		/// These numbers are stored in SyncObjects.Type. Open deletes rows with the literal Type =
		/// 1, which is Category.
		/// </summary>
		public enum SyncObjectTypes
		{
			Category = 1,
			Template = 2,
			Note = 3
		}

        public struct fieldDef
        {
            public string Name;
            public DbType Type;
            public int Size;
        }

        /// <summary>
        /// Names and ordinals for the MiscValues key/value table.
        /// </summary>
        public struct tabNameMiscValues
        {
            public const string TableName = "MiscValues";
            public const string FldParamName = "ParameterName";
            public const string FldParamValue = "ParameterValue";

            public const int FldParamNameIndex = 0;
            public const int FldParamValueIndex = 1;

            /// <summary>
            /// Written as the Version row when a database is created; nothing in this program reads
            /// it back.
            /// </summary>
            public const int DbCurrentVersion = 4;
        }
        #endregion

		/// <summary>
		/// Opening fires after CheckConnectionState opens the connection, and after Open completes
		/// the one-time schema check. Closing fires before Close shuts the connection.
		/// </summary>
		public event EventHandler Opening;
		public event EventHandler Closing;

		/// <summary>
		/// A bit mask with the low 15 bits set.
		/// </summary>
		public const int TemplateModBitsAllFieldsModified = 0x7FFF;

		/// <summary>
		/// The connection has no connection string yet. Open or CreateNotezDatabase must set one
		/// before any data access.
		/// </summary>
		public DayNotezDb()
		{
			m_DbConn = new SqlCeConnection();
			m_DataSet = new DataSet("DayNotezDB");
		}

		/// <summary>
		/// The finalizer path only drops the connection reference. It leaves the event and
		/// connection objects to their own finalizers.
		/// </summary>
		~DayNotezDb()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// bDisposing is true from Dispose() and false from the finalizer. Only the true path
		/// releases the event and disposes the connection.
		/// </summary>
		protected void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				// The flag is cleared first because UnlockDbEvent keeps the event held while it is
				// set.
				m_LockDbFromSync = false;
				UnlockDbEvent();

                if (m_DbEventWaitHandle != null)
                {
                    m_DbEventWaitHandle.Close();
                    m_DbEventWaitHandle = null;
                }

				// Release the sql conection
				if (m_DbConn != null)
				{
					try
					{
						m_DbConn.Dispose();
					}
					catch (Exception)
					{
					}
				}
			}
			// Nulled on both paths. After disposal, IsOpen, Close and any data access on this
			// instance throw NullReferenceException.
			m_DbConn = null;
		}

		//======================================================================
		// Properties
		//

		public bool IsOpen
		{
			// Any state other than Closed counts as open, including the connecting and broken
			// states.
			get	{return !(m_DbConn.State == ConnectionState.Closed);}
		}

		private string GetKey
		{
			get
			{
				// The password is computed from s_Key rather than stored whole.
				StringBuilder sbuiltKey = new StringBuilder(s_Key);

				// Adds (index + 6) to each character. For example, character 0 gains 6 and
				// character 10 gains 16.
				for (char x=(char)0; x < sbuiltKey.Length; x++)
					sbuiltKey[x] = (char)(sbuiltKey[x] + (ushort)(x+6));

				// Fixed tweaks at positions 3, 7, 12, 17, 20 and 23. The seed therefore must have
				// at least 24 characters, or these indexers throw.
				sbuiltKey[3] = (char)(sbuiltKey[3] + 2);
				sbuiltKey[7] = (char)(sbuiltKey[7] + 9);
				sbuiltKey[12] = (char)(sbuiltKey[12] - 5);
				sbuiltKey[17] = (char)(sbuiltKey[17] + 3);
				sbuiltKey[20] = (char)(sbuiltKey[20] + 5);
				sbuiltKey[23] = (char)(sbuiltKey[23] - 15);

				return sbuiltKey.ToString();
			}
		}

		/// <summary>
		/// Resets the attributes of the sync marker file in the Windows folder to Normal, which
		/// lets the sync side see that data changed. Does nothing unless m_SyncRequired is set.
		/// </summary>
		public void NotifySyncSSP()
		{
			if (m_SyncRequired)
			{
				try
				{
                    // Find the Windows folder
                    string strWindowsDir = string.Empty;
                    try
                    {
                        OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.Windows);
                    }
                    catch
                    {
                    }
                    if (strWindowsDir == string.Empty)
                    {
                        strWindowsDir = @"\Windows";
                    }

					// The marker file sits directly in the folder chosen above.
					string syncFileName = strWindowsDir + @"\DordenexDnzSync.dat";

					// Reset the file attributes
					if (File.Exists(syncFileName))
					{
						FileInfo syncFileInfo = new FileInfo(syncFileName);
						// Setting Normal clears read-only, hidden and archive bits. This updates
						// the file's attributes without rewriting its contents.
						syncFileInfo.Attributes = FileAttributes.Normal;
					}

					// If any step above throws, the catch leaves m_SyncRequired true, so the next
					// Close tries again.
					m_SyncRequired = false;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Order matters here. Listeners hear Closing while the connection is still open, the
		/// connection closes, the shared event is released, and then the marker file is touched for
		/// any sync changes.
		/// </summary>
		public void Close()
		{
			if (Closing != null)
			{
				Closing(this, EventArgs.Empty);
			}
			m_DbConn.Close();

            // A no-op while LockDbFromSync holds the database; see UnlockDbEvent.
            UnlockDbEvent();

			if (m_SyncRequired)
			{
				NotifySyncSSP();
			}
		}

		//--------------------
		// Data Access

		public SqlCeCommand Command(string queryStr)
		{
			// Opens the connection if needed, which may block on the shared event or on a missing
			// file.
			CheckConnectionState();

			// A new command is created for every call and replaces the m_Command reference.
			// Callers that fill parameters afterwards depend on m_Command being the command just
			// made.
			m_Command = new SqlCeCommand(queryStr, Connection());
			return m_Command;
		}

		public SqlCeConnection Connection()
		{
			CheckConnectionState();
			return m_DbConn;
		}

		/// <summary>
		/// The result has the form "Data Source=&lt;dbName&gt;;Password=&lt;computed key&gt;".
		/// Create and Compact append the encryption option to it.
		/// </summary>
		private string GetConnectionString(string dbName)
		{
			return "Data Source=" + dbName + ";Password=" + GetKey;
		}
		

		//======================================================================
		// Events
		//
		public void LockDbFromSync(bool bLock)
		{
			// LockDbFromSync(true) holds the event indefinitely and blocks sync-triggered closes.
			// LockDbFromSync(false) lifts the hold and runs any close that was deferred meanwhile.
			m_LockDbFromSync = bLock;
			if (bLock)
			{
                // Waits with no timeout, in one-second slices, until the event is acquired.
                LockDbEvent(-1);
			}
			else
			{
				// Clearing the flag first lets Close, through UnlockDbEvent, actually release the
				// event.
				if (m_DeferredLockDuringSync)
				{
					m_DeferredLockDuringSync = false;
					Close();
				}
			}
		}

		/// <summary>
		/// Raised by the message filter when sync starts. The connection is closed at once, which
		/// releases the event, unless a lock is held. In that case the close runs later in
		/// LockDbFromSync(false).
		/// </summary>
		private void WinMsgFilter_DnzSyncing(object sender, EventArgs e)
		{
			if (m_LockDbFromSync)
			{
				m_DeferredLockDuringSync = true;
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Each assignment subscribes the handler again. Assigning the same filter twice makes one
		/// notification call Close twice.
		/// </summary>
		public WinMsgFilter MsgFilter
		{
			set
			{
				value.DnzSyncing += new EventHandler(WinMsgFilter_DnzSyncing);
			}
		}

        /// <summary>
        /// Opens or creates the machine-wide named event "DnzDbAccessEventObj", created signaled
        /// and auto-reset. One successful wait takes it, and the next waiter blocks until
        /// UnlockDbEvent calls Set.
        /// </summary>
        private OpenNETCF.Threading.EventWaitHandle DbEventWaitHandle
        {
            get
            {
                if (m_DbEventWaitHandle == null)
                {
                    bool created;
                    m_DbEventWaitHandle = 
                        new OpenNETCF.Threading.EventWaitHandle(true, OpenNETCF.Threading.EventResetMode.AutoReset,
                        "DnzDbAccessEventObj",
                        out created);
                    // created is false when another process already made the event. The instance
                    // still uses that shared event.
                    if (created)
                    {
                        StatusLog.Trace("DayNotezDb: New Event object created.");
                    }
                    StatusLog.Trace("DayNotezDb::DbEventWaitHandle: Created db access event handle.");
                }
                return m_DbEventWaitHandle;
            }
        }

        /// <summary>
        /// Tries to take the shared event and returns whether this instance now holds it. A timeout
        /// of -1 waits without limit. It returns true at once if the event is already held.
        /// </summary>
        public bool LockDbEvent(int millisecondsTimeout)
        {
            if (!m_bDbEventLocked)
            {
                OpenNETCF.Threading.EventWaitHandle eventWaitHandle = DbEventWaitHandle;
                if (eventWaitHandle != null)
                {
                    // Waits happen in slices of at most 1000 ms. For 5000 ms, the first wait takes
                    // 1000 ms and leaves 4000. For 0, a single zero-length check is made and the
                    // retry loop is skipped.
                    int millisecondsSingleTimeout = 1000;
                    if (millisecondsTimeout != -1)
                    {
                        millisecondsSingleTimeout = Math.Min(1000, millisecondsTimeout);
                        millisecondsTimeout -= millisecondsSingleTimeout;
                    }
                    // Because the event is auto-reset, a successful wait also clears it for every
                    // other holder of the name.
                    m_bDbEventLocked = eventWaitHandle.WaitOne(millisecondsSingleTimeout, false);
                    if (!m_bDbEventLocked && millisecondsTimeout != 0)
                    {
                        StatusLog.Log("DayNotezDb: LockDbEvent: Event not signaled. Waiting for sync to complete.");
                        // Each pass closes the handle, sleeps one slice, reopens the event by
                        // name, and polls it without waiting. With 5000 ms the loop sleeps four
                        // times (remaining 3000, 2000, 1000, 0), about five seconds in all.
                        while (!m_bDbEventLocked && (millisecondsTimeout != 0 && eventWaitHandle != null))
                        {
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            m_DbEventWaitHandle = null;

                            millisecondsSingleTimeout = 1000;
                            if (millisecondsTimeout != -1)
                            {
                                millisecondsSingleTimeout = Math.Min(1000, millisecondsTimeout);
                                millisecondsTimeout -= millisecondsSingleTimeout;
                            }
                            ThreadEx.Sleep(millisecondsSingleTimeout);

                            eventWaitHandle = DbEventWaitHandle;
                            if (eventWaitHandle != null)
                            {
                                // A zero timeout makes this a poll. The sleep above supplies the
                                // delay.
                                m_bDbEventLocked = eventWaitHandle.WaitOne(0, false);
                            }
                        }
                        StatusLog.Log("DayNotezDb: LockDbEvent: Wait complete. Lock state is {0}.", m_bDbEventLocked.ToString());
                    }
                }
            }
            // This is also true when the call found the event already held.
            return m_bDbEventLocked;
        }

        /// <summary>
        /// Signals the event so another waiter can take it. This is skipped while LockDbFromSync
        /// holds the database or when this instance does not hold the event.
        /// </summary>
        private void UnlockDbEvent()
        {
            if (m_bDbEventLocked && !m_LockDbFromSync)
            {
                OpenNETCF.Threading.EventWaitHandle eventWaitHandle = DbEventWaitHandle;
                if (eventWaitHandle != null)
                {
                    eventWaitHandle.Set();
                    m_bDbEventLocked = false;
                }
            }
        }

		/// <summary>
		/// Makes sure the file exists and the connection is open before any command runs. Command,
		/// Connection, ExecuteNonQuery, ExecuteScalar, BeginTransaction and ReloadDataTables all
		/// call it.
		/// </summary>
		private void CheckConnectionState()
		{
            // Shows the MsgCheckStorageCard message again and again until the file appears. The
            // caller cannot continue while the file is missing.
            while (!File.Exists(m_DbConn.Database))
            {
                System.Windows.Forms.MessageBox.Show(
                    String.Format(DayNotezForm.DnzGetString("MsgCheckStorageCard"), m_DbConn.Database),
                    DayNotezForm.DnzGetString("ProgramName"), MessageBoxButtons.OK, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);
            }
			if (m_DbConn.State == ConnectionState.Closed)
			{
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // Tries for five seconds, logs the delay, then waits without limit. The
                    // connection is not opened until the event is held.
                    if (!LockDbEvent(5000))
                    {
                        StatusLog.Log("DayNotezDb::CheckConnectionState: Waiting for db access event.");
                        LockDbEvent(-1);
                    }

                    // Runs while the connection is still closed, because compaction renames and
                    // replaces the file.
                    DoDbMaintenance(m_DbConn.Database);

                    m_DbConn.Open();
                    if (m_DbConn.State == ConnectionState.Closed)
                    {
                        // if the connection isn't open, assume the db is being opened by another
                        // thread. Wait till operation is complete before returning
                        StatusLog.Log("Waiting to open DayNotez db.");
                        // If Open returned without opening, it is retried every 250 ms with no
                        // limit.
                        while (m_DbConn.State == ConnectionState.Closed)
                        {
                            Thread.Sleep(250);
                            m_DbConn.Open();
                        }
                        StatusLog.Log("Db open succeeded.");
                    }
                    // Fires on every reopen here. Listeners may rebuild state that depends on the
                    // connection.
                    if (Opening != null)
                    {
                        Opening(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
			}
		}

		/// <summary>
		/// Builds a complete database in a temporary file, renames it to dbName only if every step
		/// succeeded, and then opens it. Returns false and deletes the temporary file on any error.
		/// </summary>
		public bool CreateNotezDatabase(string dbName, bool bEncrypt)
		{
			// For example, "\Data\Notes.sdf" becomes "\Data\Notes.tmp.sdf". A half-built file
			// never carries the real name.
			string tmpDBName = Path.ChangeExtension(dbName, "tmp.sdf");

			bool bRetVal = true;
			try
			{
				File.Delete(tmpDBName);
			}
			catch
			{
			}

			StatusLog.Trace("CreateNotezDatabase: Creating db.");
			SqlCeEngine ceEngine = new SqlCeEngine();
			// Only the engine's connection string carries the encrypt option. Later connections to
			// the file use the same password without it.
			ceEngine.LocalConnectionString = GetConnectionString(tmpDBName) + ";encrypt database=" + 
				(bEncrypt ? "TRUE" : "FALSE");
			ceEngine.CreateDatabase();
			ceEngine.Dispose();

			// The connection now points at the temporary file. CheckConnectionState therefore
			// finds it open, and UpdateSyncObjectTable calls write into this file.
			m_DbConn.ConnectionString = GetConnectionString(tmpDBName);

			StatusLog.Trace("CreateNotezDatabase: Openning db.");
			m_DbConn.Open();

			//------------------------------------------
			// Create tables
			//

			StatusLog.Trace("CreateNotezDatabase: Creating command.");
			m_Command2 = m_DbConn.CreateCommand();
			StatusLog.Trace("CreateNotezDatabase: Created command.");
			try
			{
				// note, you have to execute each command separately.
				m_Command2.CommandText = DataDef.s_SqlCategoriesTable;
				// Each CREATE TABLE runs as its own command, in the order of the DataDef fields.
				m_Command2.ExecuteNonQuery();

				m_Command2.CommandText = DataDef.s_SqlNotesTable;
				m_Command2.ExecuteNonQuery();

				m_Command2.CommandText = DataDef.s_SqlTemplatesTable;
				m_Command2.ExecuteNonQuery();

				m_Command2.CommandText = DataDef.s_SqlFilterTable;
				m_Command2.ExecuteNonQuery();

				m_Command2.CommandText = DataDef.s_SqlSyncObjectTable;
				m_Command2.ExecuteNonQuery();

                m_Command2.CommandText = DataDef.s_SqlMiscValuesTable;
                m_Command2.ExecuteNonQuery();

                // Records DbCurrentVersion under the parameter name Version.
                m_Command2.CommandText = 
                    "INSERT INTO MiscValues (ParameterName, ParameterValue) " +
                    "VALUES(\'Version\', \'" +
                    tabNameMiscValues.DbCurrentVersion + "\')";
                m_Command2.ExecuteNonQuery();

                // Seeds the single filter row with the flag and numeric columns set to 0, leaving
                // SearchText, Keyword and ContactName null.
                m_Command2.CommandText = "INSERT INTO Filters ("
                    + " UniqueId, Name, CaseSensitive, MatchWord, Private, Followup)"
                    + " VALUES(\'" + FormListMgr.FilterIdQuickFilter + "\', 'Quick Filter', '0', '0', '0', '0')";
                m_Command2.ExecuteNonQuery();

				// Positional ? placeholders. Parameter order below must follow the column list:
				// id, name, created, lastModified.
				m_Command2.CommandText = "INSERT INTO Categories ("+
					" CategoryId, "+
					" CategoryName, "+
					" Created, "+
					" LastModified)"
					+" VALUES(?, ?, ?, ?)";

				int currentId = 0;
				DateTime dateTime = new DateTime(2005, 7, 15, 7, 15, 0);
				DateTime lastModifiedDateTime = dateTime;

				// The unfiled category takes id 0 and gets no SyncObjects row. Open also deletes
				// any such row it finds.
				m_Command2.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = currentId;
				m_Command2.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = 
					DayNotezForm.DnzGetString("DefCatUnfiled");
				m_Command2.Parameters.Add("@created", System.Data.SqlDbType.DateTime).Value = dateTime;
				m_Command2.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = lastModifiedDateTime;
				// Caps the name parameter at 16 characters. The same prepared command is reused
				// for the demo category names.
				m_Command2.Parameters[1].Size = 16;
				m_Command2.Prepare();

     			m_Command2.ExecuteNonQuery();
                currentId++;

                // if there's no command line argument for no demo categories, create the demo cats
                const string DemoCategoriesSkipArg = "CreateEmptyDb";
                int i;
                int nJustFound = -1;
                // Any argument that merely contains "CreateEmptyDb" as a substring skips the demo
                // categories and the welcome note. nJustFound stays -1 when there are no
                // arguments.
                for (i = 0; i < FormDayNotezMain.DayNotezMain.CmdLineArgs.Length; i++)
                {
                    nJustFound = FormDayNotezMain.DayNotezMain.CmdLineArgs[i].IndexOf(DemoCategoriesSkipArg);
                    if (nJustFound >= 0)
                    {
                        break;
                    }
                }
                if (nJustFound < 0)
                {
                    StatusLog.Trace("CreateNotezDatabase: Creating default categories.");
                    // Each demo category is one second after the previous, for example 07:15:01
                    // for Business and 07:15:02 for Personal.
                    dateTime = lastModifiedDateTime = dateTime.AddSeconds(1);    // make sure the dates are not the same
                    m_Command2.Parameters[0].Value = currentId;
                    m_Command2.Parameters[1].Value = DayNotezForm.DnzGetString("DefCatBusiness");
                    m_Command2.Parameters[2].Value = dateTime;
                    m_Command2.Parameters[3].Value = lastModifiedDateTime;
                    // Business takes id 1 and its sync row records 1. currentId then advances to 2
                    // for Personal.
                    m_Command2.ExecuteNonQuery();

                    // Add sync info
                    UpdateSyncObjectTable(SyncObjectTypes.Category, currentId++, true, false);

                    dateTime = lastModifiedDateTime = dateTime.AddSeconds(1);    // make sure the dates are not the same
                    m_Command2.Parameters[0].Value = currentId;
                    m_Command2.Parameters[1].Value = DayNotezForm.DnzGetString("DefCatPersonal");
                    m_Command2.Parameters[2].Value = dateTime;
                    m_Command2.Parameters[3].Value = lastModifiedDateTime;
                    m_Command2.ExecuteNonQuery();

                    // Add sync info
                    UpdateSyncObjectTable(SyncObjectTypes.Category, currentId++, true, false);

				    // The same command object is repointed to the Notes insert. The category
				    // parameters are cleared below before the note parameters are added.
				    m_Command2.CommandText = "INSERT INTO Notes ("+
					    " Created, "+
					    " LastModified, "+
					    " NoteDate, "+
					    " NoteText, "+
					    " NoteRTF, "+
					    " Category, "+
					    " ContactName, "+
					    " Keyword, "+
					    " Private, "+
					    " Followup"+
					    ")"
					    +" VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

				    StatusLog.Trace("CreateNotezDatabase: Creating welcome note.");
				    // Notes.UniqueId is IDENTITY and this is the first note, so its sync row
				    // assumes the first identity value, 1.
				    currentId = 1;
				    int category = FormListMgr.CategoryIdUnfiled;
				    DateTime noteDateTime = DateTime.Now;
				    DateTime noteDateTimeCreated = noteDateTime;
				    DateTime noteDateTimeModified = noteDateTime;
				
				    string noteText = DayNotezForm.DnzGetString("WelcomeNoteText");
                    // Each character is cut to its low byte. The resource text is passed to
                    // RichInk as RTF bytes.
                    byte[] pwText = new byte[noteText.Length];
				    for (int i2 = 0; i2 < noteText.Length; i2++)
				    {
					    pwText[i2] = (byte)noteText[i2];
				    }

				    // RichInk converts the RTF into Pocket Word ink bytes for NoteRTF and into
				    // plain text for NoteText. Both formats are read before the control is
				    // disposed.
				    OpenNETCF.Windows.Forms.RichInk note = new OpenNETCF.Windows.Forms.RichInk();
				    note.Initialize();
				    if (pwText.Length > 0)
				    {
					    note.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.RTF;
					    note.Data = pwText;
				    }
				    note.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.PocketWordInk;
				    byte[] noteRichInkBytes = (byte[])note.Data;
				    note.Format = OpenNETCF.Windows.Forms.RichInk.RichInkFormat.UText;
				    string noteTextText = note.Text;
				    note.Dispose();

				    // Clear command parameters
				    m_Command2.Parameters.Clear();

				    // Parameter order must match the ten ? placeholders: created, modified, date,
				    // text, rtf, category, contact, keyword, private, followup.
				    m_Command2.Parameters.Add("@createTime", noteDateTimeCreated);
				    m_Command2.Parameters.Add("@modTime", noteDateTimeModified);
				    m_Command2.Parameters.Add("@date", noteDateTime);
				    m_Command2.Parameters.Add("@text", noteTextText);
				    m_Command2.Parameters.Add("@rtf", noteRichInkBytes);
				    m_Command2.Parameters.Add("@category", category);
				    m_Command2.Parameters.Add("@contact", "");
				    m_Command2.Parameters.Add("@keyword", "");
				    m_Command2.Parameters.Add("@private", false);
				    m_Command2.Parameters.Add("@followup", false);

				    // DbType is set first and then overridden with SqlDbType for text, image and
				    // category, so the provider binds NText, Image and Int.
				    m_Command2.Parameters[0].DbType = DbType.DateTime;
				    m_Command2.Parameters[1].DbType = DbType.DateTime;
				    m_Command2.Parameters[2].DbType = DbType.DateTime;
				    m_Command2.Parameters[3].DbType = DbType.String;
				    m_Command2.Parameters[4].DbType = DbType.Binary;
				    m_Command2.Parameters[5].DbType = DbType.UInt32;
				    m_Command2.Parameters[6].DbType = DbType.String;
				    m_Command2.Parameters[7].DbType = DbType.String;
				    m_Command2.Parameters[8].DbType = DbType.Boolean;
				    m_Command2.Parameters[9].DbType = DbType.Boolean;

				    m_Command2.Parameters[3].SqlDbType = System.Data.SqlDbType.NText;
				    m_Command2.Parameters[4].SqlDbType = System.Data.SqlDbType.Image;
				    m_Command2.Parameters[5].SqlDbType = System.Data.SqlDbType.Int;

				    m_Command2.Prepare();
				    // After Prepare, all three dates are set to the same current time, replacing
				    // the values captured before RichInk ran.
				    m_Command2.Parameters[0].Value = m_Command2.Parameters[1].Value = 
					    m_Command2.Parameters[2].Value = DateTime.Now;
				    m_Command2.Parameters[3].Value = noteTextText;
				    m_Command2.Parameters[4].Value = noteRichInkBytes;
				    m_Command2.Parameters[5].Value = FormListMgr.CategoryIdUnfiled;    // unfiled
                    m_Command2.Parameters[8].Value = false;
                    m_Command2.Parameters[9].Value = false;
				    m_Command2.ExecuteNonQuery();

                    // Add sync info
                    UpdateSyncObjectTable(SyncObjectTypes.Note, currentId++, true, false);
					
				    StatusLog.Trace("CreateNotezDatabase: Created welcome note.");
                }
			}
			catch (SqlCeException se)
			{
				// The message shows only the first 40 characters of the failing statement.
				ShowErrors(se, "Unable to create database table with statement:\r\n" +
					m_Command2.CommandText.Substring(0, 40) + "..." + "\r\nReason:\r\n");
				bRetVal = false;
			}
            catch (Exception dbexc)
            {
                FormDayNotezMain.ShowErrors("CreateNotezDatabase: Caught exception. \r\nLast SQL command string: " +
                    m_Command2.CommandText + "\r\nException: " + dbexc.Message);
                bRetVal = false;
            }
            finally
			{
				// Cleanup runs on every path. The command is disposed, then Close fires Closing,
				// releases the event and, because sync rows were added, touches the marker file.
				m_Command2.Dispose();
				m_Command2 = null;

				StatusLog.Trace("CreateNotezDatabase: Db initialization finished; renaming db.");

				// Tell other app classes that the database is closed
				Close();

				// Rename the db.
				if (bRetVal)
				{
					StatusLog.Trace("CreateNotezDatabase: Renaming db.");
					// File.Move throws if dbName already exists. The exception leaves the method
					// with the temporary file in place.
					File.Move(tmpDBName, dbName);

					// The first compaction is scheduled two days later. DoDbMaintenance in the
					// Open below keeps that date because it is within 14 days.
					DayNotezOptions.Options.NextDbCompact = DateTime.Now.AddDays(2);

					// Open's result is not checked here, so the return value reflects only
					// creation and renaming.
					Open(dbName);
				}
				else
				{
					StatusLog.Trace("CreateNotezDatabase: Deleting db due to error during creation.");
					try
					{
						File.Delete(tmpDBName);
					}
					catch
					{
					}
				}
			}

			StatusLog.Trace("CreateNotezDatabase: Exiting.");

			return bRetVal;
		}

		/// <summary>
		/// Each table is loaded on first access and then cached in m_DataSet. The same caching
		/// applies to DtabFilters and DtabTemplates.
		/// </summary>
		public DataTable DtabCategories
		{
			get
			{
				if (m_dtabCategories == null)
				{
					InitializeCategories();
				}
				return m_dtabCategories;
			}

		}

		public DataTable DtabFilters
		{
			get
			{
				if (m_dtabFilters == null)
				{
					InitializeFilters();
				}
				return m_dtabFilters;
			}

		}
		public DataTable DtabTemplates
		{
			get
			{
				if (m_dtabTemplates == null)
				{
					InitializeTemplates();
				}
				return m_dtabTemplates;
			}

		}

        /// <summary>
        /// Compacts when the scheduled date has passed and schedules the next run 14 days out. A
        /// date more than 14 days ahead is pulled back to 14 days. For example, a date 30 days
        /// ahead becomes today plus 14.
        /// </summary>
        private void DoDbMaintenance(string dbName)
        {
            DateTime dtNextCompact = DateTime.Now.AddDays(14);

            // first, check for valid date
            if (DayNotezOptions.Options.NextDbCompact < DateTime.Now)
            {
                // Compaction always requests encryption, matching the encrypted file created by
                // CreateNotezDatabase.
                Compact(dbName, true);
                DayNotezOptions.Options.NextDbCompact = dtNextCompact;
            }
            else if (DayNotezOptions.Options.NextDbCompact > dtNextCompact)
            {
                DayNotezOptions.Options.NextDbCompact = dtNextCompact;
            }
        }

		/// <summary>
		/// Command() already runs CheckConnectionState, so the explicit call only repeats the file
		/// and state check. The same applies to ExecuteScalar.
		/// </summary>
		public void ExecuteNonQuery(string queryStr)
		{
			CheckConnectionState();
			SqlCeCommand sqlCommand = Command(queryStr);
			sqlCommand.ExecuteNonQuery();
		}

		public object ExecuteScalar(string queryStr)
		{
			CheckConnectionState();
			SqlCeCommand sqlCommand = Command(queryStr);
			return sqlCommand.ExecuteScalar();
		}

		/// <summary>
		/// Loads Categories into m_DataSet and appends a display-only row for all categories.
		/// Errors are shown to the user and leave whatever was loaded.
		/// </summary>
		private void InitializeCategories()
		{
			m_daptCategories = new SqlCeDataAdapter(SelectQuery.m_SqlSelectCategoryStatement,
				Connection());
			m_cbldCategories = new SqlCeCommandBuilder(m_daptCategories);
			// FillSchema copies columns and the primary key from the select. Rows.Find in
			// RemoveCategoryRecord depends on that key.
			m_daptCategories.FillSchema(m_DataSet, System.Data.SchemaType.Mapped, "Categories");
			m_dtabCategories = m_DataSet.Tables["Categories"];
			// Column 0 is CategoryId, per the select text.
			m_dtabCategories.Columns[0].AutoIncrement = true;
			m_dtabCategories.CaseSensitive = true;
			try
			{
				m_daptCategories.Fill(m_DataSet, "Categories");
				// The extra row uses FormListMgr.CategoryIdAllCategories as its id.
				DataRow row = DtabCategories.NewRow();
				row["CategoryId"] = FormListMgr.CategoryIdAllCategories;
				row["CategoryName"] = DayNotezForm.DnzGetString("DefCatAllCategories");
				row["Created"] = DateTime.Now;
				row["LastModified"] = DateTime.Now;
				DtabCategories.Rows.Add(row);
				// AcceptChanges marks the row Unchanged, so UpdateCategories never inserts it into
				// the database.
				row.AcceptChanges();
			}
			catch (SqlCeException sqlcterr)
			{
				ShowErrors(sqlcterr, "Error loading Categories table.\r\n Reason: ");
			}
			catch (Exception exc)
			{
				m_dtabCategories.GetErrors();
				bool bGotDbEx = false;

				StringBuilder sberr = new StringBuilder();
				sberr.AppendFormat(NumberFormatInfo.CurrentInfo,
					"Error loading Categories table.\r\nReason {0}\r\n", exc.Message);
				if (!bGotDbEx)
				{
					FormDayNotezMain.ShowErrors(sberr.ToString());
				}
			}
			// Re-reads the table from the DataSet so the field is set even after a load error.
			m_dtabCategories = m_DataSet.Tables["Categories"];
		}
        /// <summary>
        /// Loads Filters. No synthetic row is added, unlike for Categories and Templates.
        /// </summary>
        private void InitializeFilters()
        {
            m_daptFilters = new SqlCeDataAdapter(SelectQuery.m_SqlSelectFilterStatement,
                Connection());
            m_cbldFilters = new SqlCeCommandBuilder(m_daptFilters);
            m_daptFilters.FillSchema(m_DataSet, System.Data.SchemaType.Mapped, "Filters");
            m_dtabFilters = m_DataSet.Tables["Filters"];
            m_dtabFilters.Columns["UniqueId"].AutoIncrement = true;
            m_dtabFilters.CaseSensitive = true;
            // The defaults match the values CreateNotezDatabase writes for the Quick Filter, so
            // rows added in memory start in the same state.
            m_dtabFilters.Columns["CaseSensitive"].DefaultValue = false;
            m_dtabFilters.Columns["MatchWord"].DefaultValue = false;
            m_dtabFilters.Columns["Followup"].DefaultValue = 0;
            m_dtabFilters.Columns["Private"].DefaultValue = 0;
            try
            {
                m_daptFilters.Fill(m_DataSet, "Filters");
            }
            catch (SqlCeException se)
            {
                ShowErrors(se, "Error loading Filters table.\r\n Reason: ");
            }
            catch (Exception exc)
            {
                m_dtabFilters.GetErrors();
                bool bGotDbEx = false;

                StringBuilder sberr = new StringBuilder();
                sberr.AppendFormat(NumberFormatInfo.CurrentInfo,
                    "Error loading Filters table.\r\nReason {0}\r\n", exc.Message);
                if (!bGotDbEx)
                {
                    FormDayNotezMain.ShowErrors(sberr.ToString());
                }
            }
            m_dtabFilters = m_DataSet.Tables["Filters"];
        }
        /// <summary>
        /// Loads the partial Templates columns and appends a display-only "none selected" row with
        /// id FormListMgr.TemplateIdNoneSelected.
        /// </summary>
        private void InitializeTemplates()
        {
            m_daptTemplates = new SqlCeDataAdapter(SelectQuery.m_SqlSelectTemplateStatement,
                Connection());
            m_cbldTemplates = new SqlCeCommandBuilder(m_daptTemplates);
            m_daptTemplates.FillSchema(m_DataSet, System.Data.SchemaType.Mapped, "Templates");
            m_dtabTemplates = m_DataSet.Tables["Templates"];
            // AutoIncrement is off, so new template rows must be given their UniqueId by the
            // caller.
            m_dtabTemplates.Columns["UniqueId"].AutoIncrement = false;
            m_dtabTemplates.CaseSensitive = true;
            try
            {
                m_daptTemplates.Fill(m_DataSet, "Templates");
                DataRow row = DtabTemplates.NewRow();
                row["UniqueId"] = FormListMgr.TemplateIdNoneSelected;
                row["Name"] = DayNotezForm.DnzGetString("DefTmpltNoneSelected");
                row["Created"] = DateTime.Now;
                row["LastModified"] = DateTime.Now;
                DtabTemplates.Rows.Add(row);
                // Marked Unchanged so UpdateTemplates does not write the placeholder row.
                row.AcceptChanges();
            }
            catch (SqlCeException se)
            {
                ShowErrors(se, "Error loading Templates table.\r\n Reason: ");
            }
            catch (Exception exc)
            {
                m_dtabTemplates.GetErrors();
                bool bGotDbEx = false;

                StringBuilder sberr = new StringBuilder();
                sberr.AppendFormat(NumberFormatInfo.CurrentInfo,
                    "Error loading Templates table.\r\nReason {0}\r\n", exc.Message);
                if (!bGotDbEx)
                {
                    FormDayNotezMain.ShowErrors(sberr.ToString());
                }
            }
            m_dtabTemplates = m_DataSet.Tables["Templates"];
        }
		/// <summary>
		/// Takes the shared event, runs maintenance, and opens with retries. Once per process it
		/// also makes sure the unfiled category exists and has no sync row. The event stays held
		/// until Close or Dispose.
		/// </summary>
		public bool Open(string dbName)
		{
			try
			{
                LockDbEvent(-1);

				m_DbConn.ConnectionString = GetConnectionString(dbName);

                // Database is read from the connection string just set, so compaction targets the
                // file about to be opened.
                DoDbMaintenance(m_DbConn.Database);

                const int MaxTries = 5;
				bool bOpened = false;
				int tries = MaxTries;
				// A SqlCeException with that HResult is retried after 250 ms while tries remains.
				// That allows six attempts in all: five retries take tries from 5 to 0, and a
				// sixth failure is rethrown to the outer catch.
				while (!bOpened)
				{
					try
					{
						m_DbConn.Open();
						bOpened = true;
					}
                    catch (System.Data.SqlServerCe.SqlCeException se)
                    {
                        // check for ERROR_ACCESS_DENIED
                        if (se.HResult == -2147467259 && tries > 0)
                        {
                            tries--;

                            // desktop sync may have locked the db
                            System.Threading.Thread.Sleep(250);
                        }
                        else
                        {
                            // rethrow unmanaged exception
                            throw;
                        }
                    }
				}

				// If the database name changes, need to clear out the cached command
				m_Command = m_DbConn.CreateCommand();

				// After one successful pass this block is skipped, and Opening is then not raised
				// from Open.
				if (!bIsDbVersionChecked)
				{
					// Check the database format and upgrade as necessary
					if (bOpened)
					{
						try
						{
							// Database version 2 addition - need to create category 0 because
							// previous versions (version 1) did not have it. Check for
							// category 0's existence and add it to the database if
							// necessary.

							m_Command.CommandText = 
								"SELECT CategoryId FROM Categories WHERE CategoryId = 0";
							// ExecuteScalar returns null when no row matches, which means category
							// 0 is missing.
							object unfiledExists = m_Command.ExecuteScalar();

							if (unfiledExists == null)
							{
								StatusLog.Log("Open: Unfiled category missing. Unfiled record will be recreated.");
								int currentId = 0;
								try
								{
									// Missing the unfiled category. Recreate.
									DateTime dateTime = new DateTime(2005, 7, 15, 7, 15, 0);
									DateTime lastModifiedDateTime = dateTime;

									m_Command.CommandText = "INSERT INTO Categories ("+
										" CategoryId, "+
										" CategoryName, "+
										" Created, "+
										" LastModified)"
										+" VALUES(?, ?, ?, ?)";

									// The same fixed date as in CreateNotezDatabase, with the name
									// capped at 16 characters.
									m_Command.Parameters.Add("@id", currentId);
									m_Command.Parameters.Add("@name", DayNotezForm.DnzGetString("DefCatUnfiled"));
									m_Command.Parameters.Add("@created", dateTime);
									m_Command.Parameters.Add("@lastModified", lastModifiedDateTime);

									m_Command.Parameters[0].DbType = DbType.Int32;
									m_Command.Parameters[1].DbType = DbType.String;
									m_Command.Parameters[1].Size = 16;
									m_Command.Parameters[2].DbType = DbType.DateTime;
									m_Command.Parameters[3].DbType = DbType.DateTime;

									m_Command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;

									m_Command.Prepare();

									// A failed insert is only logged. The DELETE below and the
									// version flag still run.
									int ret = m_Command.ExecuteNonQuery();
									if (ret != 1)
									{
										StatusLog.Log("Open: Failed to recreate the unfiled category. ExecuteNonQuery returned <{0}>.", ret);
									}
								}
								catch (SqlCeException)
								{
									StatusLog.Log("Open: Error thrown while recreate the unfiled category.");
								}
							}

							// delete the unfiled sync object, if it exists. 
							// it wasn't supposed to be created from the Update method called during 
							// the db upgrade to version 2.
							m_Command.CommandText =
								"DELETE FROM SyncObjects WHERE Type = 1 AND TypeId = 0";
							// Sync rows are removed only for Type 1 (category) and TypeId 0, which
							// is the unfiled category.
							int nRowsAffected = m_Command.ExecuteNonQuery();
							if (nRowsAffected > 0)
							{
								StatusLog.Log("Open: Removed unfiled SyncObjects record.");
							}
							// Set version flag
							bIsDbVersionChecked = true;

							if (Opening != null)
							{
								Opening(this, EventArgs.Empty);
							}

						}

						catch (SqlCeException se)
						{
							ShowErrors(se, "Unable to update db schema with command:\r\n" +
								m_Command.CommandText.Substring(0, 40) + "..." + "\r\nReason:\r\n");
						}
						finally 
						{ 
							// Cleared after the check, whether it succeeded or not. The next
							// Command() call creates a new one.
							m_Command.Dispose(); m_Command = null;
						}
					}
				}
			}
			catch (SqlCeException dbex)
			{
				// Only a SqlCeException makes Open return false. Other exceptions are shown, and
				// the method still returns true.
				ShowErrors(dbex, "Unable to open database at " + dbName + ". Reason: ");
				return false;
			}
			catch (Exception dbexc)
			{
                FormDayNotezMain.ShowErrors("Unable to open database: " + dbexc.Message);
			}
			return true;
		}
		/// <summary>
		/// Shows the inner exception first. It then shows one message per SqlCeError, each starting
		/// with prefixText, so one failure can produce several dialogs.
		/// </summary>
		public void ShowErrors(SqlCeException e, string prefixText)
		{
			SqlCeErrorCollection errorCollection = e.Errors;
			StringBuilder bld = new StringBuilder();
			Exception inner = e.InnerException;
			// Enumerate errors to display messages.
			if (inner != null)
			{
				FormDayNotezMain.ShowErrors("Inner Exception: " + inner.ToString());
			}

			foreach (SqlCeError err in errorCollection)
			{
				bld.Append("\r\n Error Code: " + err.HResult.ToString("X"));
				bld.Append("\r\n Minor Err: " + err.NativeError);
				if (err.Message.Length > 0)
					bld.Append("\r\n Message: " + err.Message);
				if (err.Source.Length > 0)
					bld.Append("\r\n Source: " + err.Source);
				// Adds a plain-language meaning, and sometimes a suggestion, for a few known
				// native error codes.
				switch (err.NativeError)
				{
					case 25017:
						bld.Append("\r\n Meaning: The database file is corrupted.");
						bld.Append("\r\n Suggestion: Restore a known good backup copy or " +
							"try renaming the database file and open DayNotez to automatically " +
							"create a new empty database.");
						break;
					case 25035:
						bld.Append("\r\n Meaning: There is a file sharing violation. " +
							"A different process might be using the file.");
						bld.Append("\r\n Suggestion: Try soft resetting your device and re-attempt the operation.");
						break;
					case 27750:
						bld.Append("\r\n Meaning: Cannot load sscemw20.dll or ssceca20.dll is missing or not registered.");
						bld.Append("\r\n Suggestion: Please reinstall the Microsoft SQLCE software.");
						break;
					case 28550:
						bld.Append("\r\n Meaning: The SQL Server CE database cannot be compacted.");
						break;
					case 28558:
						bld.Append("\r\n Meaning: SQL Server CE encountered problems in creating the SQL Server CE database.");
						break;
				} //  switch (err.NativeError)
    									
				foreach (int numpar in err.NumericErrorParameters)
				{
					if (numpar != 0)
						bld.Append("\r\n Num. Par. : " + numpar);
				}
				foreach (string errpar in err.ErrorParameters)
				{
					if (String.Empty != errpar)
						bld.Append("\r\n Err. Par. : " + errpar);
				}
				// The builder is emptied after each error, so each dialog contains one error only.
				if (prefixText != string.Empty)
				{
					FormDayNotezMain.ShowErrors(prefixText + bld.ToString());
				}
				else
				{
					FormDayNotezMain.ShowErrors(bld.ToString());
				}
				bld.Remove(0, bld.Length);
			}  // foreach

		}
		/// <summary>
		/// Writes pending Categories changes through the builder-generated commands. Returns true
		/// when at least one row was affected.
		/// </summary>
		public bool UpdateCategories()
		{
			int nRetVal = 0;

			// HasChanges covers the whole DataSet. A pending filter or template edit alone still
			// leads into Update, which then affects zero category rows.
			if (m_DataSet.HasChanges())
			{
				// The open transaction, if any, is attached only for this call and detached
				// afterwards.
				m_daptCategories.SelectCommand.Transaction = m_Transaction;
				// Makes the builder regenerate its commands from the current select before Update
				// runs.
				m_cbldCategories.RefreshSchema();
				nRetVal = m_daptCategories.Update(m_DataSet, "Categories");
				m_daptCategories.SelectCommand.Transaction = null;
			}
			return nRetVal != 0;
		}
		public bool UpdateFilters()
		{
			int nRetVal = 0;

			if (m_DataSet.HasChanges()) 
			{
				m_daptFilters.SelectCommand.Transaction = m_Transaction;
				m_cbldFilters.RefreshSchema();
				nRetVal = m_daptFilters.Update(m_DataSet, "Filters");
				m_daptFilters.SelectCommand.Transaction = null;
			}
			return nRetVal != 0;
		}

		public bool UpdateTemplates()
		{
			int nRetVal = 0;

			if (m_DataSet.HasChanges())
			{
				m_daptTemplates.SelectCommand.Transaction = m_Transaction;
				m_cbldTemplates.RefreshSchema();
				nRetVal = m_daptTemplates.Update(m_DataSet, "Templates");
				m_daptTemplates.SelectCommand.Transaction = null;
			}
			return nRetVal != 0;
		}

		/// <summary>
		/// Takes the row out of the cached table. Rows.Remove detaches it instead of marking it
		/// Deleted, so UpdateCategories sends no DELETE for it. m_dtabCategories must already be
		/// loaded.
		/// </summary>
		public void RemoveCategoryRecord(int id)
		{
			object[] keys = new object[]{id}; 
			// Find searches on the primary key set by FillSchema and returns null when no row has
			// the id.
			DataRow row = m_dtabCategories.Rows.Find(keys);
			if (row != null)
				m_dtabCategories.Rows.Remove(row);
		}

		public void RemoveTemplateRecord(int id)
		{
			object[] keys = new object[]{id}; 
			DataRow row = m_dtabTemplates.Rows.Find(keys);
			if (row != null)
				m_dtabTemplates.Rows.Remove(row);
		}

		/// <summary>
		/// Refills only the Categories and Templates tables whose adapters already exist. Fill
		/// merges database rows into the cached rows by primary key.
		/// </summary>
		public void ReloadDataTables()
		{
			try
			{
				CheckConnectionState();
				if (m_daptCategories != null)
				{
					m_daptCategories.SelectCommand.Transaction = m_Transaction;
					m_daptCategories.Fill(m_DataSet, "Categories");
					m_daptCategories.SelectCommand.Transaction = null;
				}
				if (m_daptTemplates != null)
				{
					m_daptTemplates.SelectCommand.Transaction = m_Transaction;
					m_daptTemplates.Fill(m_DataSet, "Templates");
					m_daptTemplates.SelectCommand.Transaction = null;
				}
			}
			catch (SqlCeException dbex)
			{
				ShowErrors(dbex, "Error reloading category and template data tables.\r\n Reason: ");
			}
			catch (Exception exc)
			{
				m_dtabFilters?.GetErrors();
				bool bGotDbEx = false;

				StringBuilder sberr = new StringBuilder();
				sberr.AppendFormat(NumberFormatInfo.CurrentInfo,
					"Error reloading category and template data tables.\r\nReason {0}\r\n", exc.Message);
				if (!bGotDbEx)
				{
					FormDayNotezMain.ShowErrors(sberr.ToString());
				}
			}
		}

		/// <summary>
		/// Builds a positional INSERT over fields, skipping identityField. For SyncObjects with
		/// UniqueId as identity it yields "INSERT INTO SyncObjects (Type, TypeId, Deleted,
		/// ModBitPartner1, ModBitPartner2, ModBitInSync) Values (?, ?, ?, ?, ?, ?)".
		/// </summary>
		public SqlCeCommand BuildInsertStatement(string table, string[] fields, DbType[] types, string identityField)
		{
			StringBuilder bldr = new StringBuilder();
			StringBuilder fldbldr = new StringBuilder();
			bool bFirst = true;
			bldr.Append("INSERT INTO " + table + " (");
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i] != identityField)
				{
					if (!bFirst) 
					{
						bldr.Append(", ");
						fldbldr.Append(", ");
					}
					else 
					{
						bFirst = false;
					}

					bldr.Append(fields[i]);
					fldbldr.Append("?");
				}
				// else skip identify field in insert
			}
			bldr.Append(") Values (");
			bldr.Append(fldbldr.ToString());
			bldr.Append(")");
			// The result is left in m_Command, which the loop below fills and the method returns.
			Command(bldr.ToString());
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i] != identityField)
				{
					// Each parameter is created as Int and then retyped from types. The parameters
					// follow the column order with the identity column removed, so Parameters[0]
					// is the first non-identity field.
					SqlCeParameter parm = new SqlCeParameter(fields[i], System.Data.SqlDbType.Int);
					parm.DbType = types[i];
					m_Command.Parameters.Add(parm);
				}
			}
			return m_Command;
		}
		/// <summary>
		/// Builds a positional UPDATE that sets every field except identityField and filters on
		/// identityField. For Categories this gives "CategoryName=? , CategoryColor=? , Created=? ,
		/// LastModified=?  Where CategoryId=? ".
		/// </summary>
		public SqlCeCommand BuildUpdateStatement(string table, string[] fields, DbType[] types, string identityField)
		{
			StringBuilder bldr = new StringBuilder();
			int identityIndex = 0;
			bool first = true;
			bldr.Append("UPDATE " + table + " SET ");
			for (int i = 0; i < fields.Length; i++)
			{
				// Do not update the Id field
				if (fields[i] != identityField)
				{
					if (!first) 
					{ 
						bldr.Append(", "); 
					}
					else
					{
						first = false;
					}
					bldr.Append(fields[i]); 
					bldr.Append("=? ");
				}
				else
				{
					identityIndex = i;
				}
			}
			// The identity placeholder comes last, so its parameter is added after all the SET
			// parameters.
			bldr.Append(" Where ");
			bldr.Append(identityField);
			bldr.Append("=? ");

			Command(bldr.ToString());
			for (int i = 0; i < fields.Length; i++)
			{
				if (i != identityIndex)
				{
					SqlCeParameter parm = new SqlCeParameter(fields[i], System.Data.SqlDbType.Int);
					parm.DbType = types[i];
					m_Command.Parameters.Add(parm);
				}
			}
			// Added by name and type, then retyped. It must remain the final parameter to match
			// the last ?.
			m_Command.Parameters.Add(fields[identityIndex], types[identityIndex]);
			m_Command.Parameters[fields[identityIndex]].DbType = types[identityIndex];

			return m_Command;
		}

		/// <summary>
		/// Marks the sync row for (type, typeId) as changed on both partners. New objects get an
		/// inserted row. Existing ones get an UPDATE, and any exception during that UPDATE falls
		/// through to an insert.
		/// </summary>
		public void UpdateSyncObjectTable(SyncObjectTypes type, int typeId, bool bIsNew, bool bIsDeleted)
		{
			if (!bIsNew)
			{
				string cmd = String.Empty;
				try
				{
					// Each update also resets both partner bits to 1 and the in-sync bit to 0.
					cmd =
						"UPDATE SyncObjects SET "
						+ "Deleted=?, ModBitPartner1=1, ModBitPartner2=1, ModBitInSync=0 "
						+ " Where " + tabNameSyncObjects.FldType + "=? AND "
						+ tabNameSyncObjects.FldTypeId + "=?";
					Command(cmd);
					// Parameter order must match the placeholders: Deleted, then Type, then
					// TypeId. The Types array gives Boolean, Int16 and Int32.
					m_Command.Parameters.Add(tabNameSyncObjects.FldDeleted, bIsDeleted);
					m_Command.Parameters.Add(tabNameSyncObjects.FldType, (int)type);
					m_Command.Parameters.Add(tabNameSyncObjects.FldTypeId, typeId);
					m_Command.Parameters[0].DbType = DayNotezDb.tabNameSyncObjects.Types[DayNotezDb.tabNameSyncObjects.FldDeletedIndex];
					m_Command.Parameters[1].DbType = DayNotezDb.tabNameSyncObjects.Types[DayNotezDb.tabNameSyncObjects.FldTypeIndex];
					m_Command.Parameters[2].DbType = DayNotezDb.tabNameSyncObjects.Types[DayNotezDb.tabNameSyncObjects.FldTypeIdIndex];
					// An UPDATE that matches no row returns 0 without throwing. Only an exception
					// switches to the insert path below.
					m_Command.ExecuteNonQuery();

					m_SyncRequired = true;

					StatusLog.Trace("DayNotezDb: Updated Sync Objects table Type=<{0}> TypeId=<{1}> IsNew=<{2}> IsDeleted=<{3}>",
						(int)type, typeId, bIsNew, bIsDeleted);
				}
				catch (Exception)
				{
					// see below
					bIsNew = true;
				}
				finally
				{
					if (m_Command != null)
					{
						m_Command.Dispose();
					}
				}
			}
			// if the update-only failed, it might mean the obj was created by the Fill
			// (for optimistic concurrency), so add it.
			if (bIsNew)
			{
				try
				{
					StatusLog.Trace("DayNotezDb: Inserting new record into Sync Objects table Type=<{0}> TypeId=<{1}> IsNew=<{2}> IsDeleted=<{3}>",
						type, typeId, bIsNew, bIsDeleted);
					// SyncObjects.UniqueId is IDENTITY and is left out. Parameters 0 to 5 are
					// Type, TypeId, Deleted, ModBitPartner1, ModBitPartner2 and ModBitInSync.
					BuildInsertStatement("SyncObjects", tabNameSyncObjects.Fields,
						tabNameSyncObjects.Types,
						tabNameSyncObjects.FldId);
					// Values follow that order: the object type, its id, the deleted flag, true
					// for both partners, and false for in sync.
					m_Command.Parameters[0].Value = (int)type;
					m_Command.Parameters[1].Value = typeId;
					m_Command.Parameters[2].Value = bIsDeleted;
					m_Command.Parameters[3].Value = true;
					m_Command.Parameters[4].Value = true;
					m_Command.Parameters[5].Value = false;

					m_Command.ExecuteNonQuery();

					m_SyncRequired = true;
				}
				catch (SqlCeException sqlcterr)
				{
					// Insert failures are shown to the user, not thrown, and m_SyncRequired stays
					// as it was.
					ShowErrors(sqlcterr, string.Empty);
				}
				catch (Exception exc)
				{
					FormDayNotezMain.ShowErrors(exc);
				}
				finally
				{
					if (m_Command != null)
					{
						m_Command.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// The shared instance is created on first access and kept for the life of the process.
		/// </summary>
		public static DayNotezDb Db
		{
			get
			{
				if (s_Db == null)
				{
					s_Db = new DayNotezDb();
				}
				return s_Db;
			}
		}
		private static DayNotezDb s_Db;

		//Transaction functions
		public void BeginTransaction()
		{
			CheckConnectionState();
			// Only one transaction at a time. A second call while one is open keeps the existing
			// transaction.
			if (m_Transaction == null)
			{
				m_Transaction = m_DbConn.BeginTransaction();
			}
		}

		public void Commit()
		{
			// Skipped when no transaction exists or the connection is not open. In the second case
			// m_Transaction keeps its value.
			if (m_Transaction != null && m_DbConn.State == ConnectionState.Open)
			{
				m_Transaction.Commit();
				m_Transaction = null;
			}
		}

		public void Rollback()
		{
			// Expects BeginTransaction to have been called, and clears the field once rolled back.
			m_Transaction.Rollback();
			m_Transaction = null;
		}

		/// <summary>
		/// Compacts dbName into "&lt;name&gt;.tmp.sdf" and swaps the compacted file in. It then
		/// copies that file's bytes into "&lt;name&gt;.tmp2.sdf" and moves the copy back to dbName.
		/// On error both temporary names are deleted. Returns true only if every step ran.
		/// </summary>
		public bool Compact(string dbName, bool bEncrypt)
		{
			bool bRetVal = false;

			// For "\Data\Notes.sdf" the two names are "\Data\Notes.tmp.sdf" and
			// "\Data\Notes.tmp2.sdf". Both are deleted first so the engine and the moves do not
			// find them present.
			string tmpDBName = Path.ChangeExtension(dbName, "tmp.sdf");
			string origDBName = Path.ChangeExtension(dbName, "tmp2.sdf");

			try
			{
				// Delete the possible temp databases
				try
				{
					File.Delete(tmpDBName);
				}
				catch
				{
				}
				try
				{
					File.Delete(origDBName);
				}
				catch
				{
				}
				StatusLog.Trace("Ensured temp files do not exist.");

				// Compact into a temp file, because if something happens
				// to the connection while it is being compacted, the dB will be hosed.
				// Get the size of the original database
				long in_size = new FileInfo(dbName).Length;
				StatusLog.Trace("Saved original file size.");

                // Compact the database info
				// The engine, and below the streams, are closed however the work ends, so the
				// cleanup can delete the files.
				using (SqlCeEngine conv = new SqlCeEngine())
				{
					// The source and the destination strings use the same password and encryption
					// option.
					conv.LocalConnectionString = GetConnectionString(dbName) + ";encrypt database=" +
							(bEncrypt ? "TRUE" : "FALSE");

					// Compact to the tmp db
					conv.Compact(GetConnectionString(tmpDBName)+ ";encrypt database=" + 
							(bEncrypt ? "TRUE" : "FALSE"));
					conv.Dispose();
				}
				StatusLog.Trace("Compacted db.");

				// After these two moves the original sits at the tmp2 name and the compacted file
				// holds dbName.
				File.Move(dbName, origDBName);
				File.Move(tmpDBName, dbName);
				StatusLog.Trace("Renamed compacted db.");


				// Using file streams because the deleted file was appearing in the file system
				// for a while after being deleted !?!
				using (FileStream inStr = new FileStream(dbName, FileMode.Open))
				using (FileStream outStr = new FileStream(origDBName, FileMode.Create))
				{
					// Copies the compacted file in 4096-byte blocks over the tmp2 file.
					// FileMode.Create truncates the original there first.
					BinaryReader br = new BinaryReader(inStr);
					BinaryWriter bw = new BinaryWriter(outStr);
					int size = 4096;
					StatusLog.Trace("Created file streams.");

					byte[] data;
					// ReadBytes returns an empty array at end of file, which ends the loop.
					while ((data = br.ReadBytes(size)) != null && data.Length > 0)
					{
						bw.Write(data);
					}
					StatusLog.Trace("Copied compacted db.");
					br.Close();
					inStr.Close();
					bw.Close();
					outStr.Close();
				}

				StatusLog.Trace("Closed file streams.");

				// The compacted file at dbName is removed, and its byte copy at the tmp2 name
				// takes the name back.
				File.Delete(dbName);
				File.Move(origDBName, dbName);

				StatusLog.Trace("Renamed original db back; compacted operation finished.");

				// Check to see how much space we saved
				long finalSize = new FileInfo(dbName).Length;

				// Integer percentage of the starting size. For example, 1,000,000 bytes reduced to
				// 600,000 logs 40%, and fractions are cut off.
				StatusLog.Log("Compacted db; New Size: {0} Percent Reduction: {1}%",
					finalSize, ((in_size - finalSize) * 100) / in_size);

				bRetVal = true;

			}
			catch (SqlCeException sqlerr)
			{
                StatusLog.LogLastSkippedMsg();
				ShowErrors(sqlerr, "SQL Error compacting the DayNotez database: ");

				// Delete the possible temp databases
				try
				{
					File.Delete(tmpDBName);
				}
				catch
				{
				}
				try
				{
					File.Delete(origDBName);
				}
				catch
				{
				}
			}
			catch (Exception err)
			{
                StatusLog.LogLastSkippedMsg();
				StatusLog.Log("Error compacting the DayNotez database: " + err.Message);

				// Delete the possible temp databases
				try
				{
					File.Delete(tmpDBName);
				}
				catch
				{
				}
				try
				{
					File.Delete(origDBName);
				}
				catch
				{
				}
			}
			return bRetVal;
		}
	}
}
