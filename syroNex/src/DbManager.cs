/*
 * Keeps a local SQLite database file for the app, copying a bundled asset into the app folder when
 * the file is missing, and reads and writes two tables in it. One table holds a single user-state
 * row kept at ID 1, and the other holds string settings keyed by property name. Each query method
 * opens its own connection on the path built in the constructor and catches every exception.
 * Failures come back as a default object, an empty dictionary or false. The clsTable types at the
 * end give the row shapes that SQLite maps to these tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

namespace syroNex
{
    public class DbManager
    {
        /// <summary>
        /// Joined to the app folder to form _dbPath; EnsureDbFileExists also strips "/" plus this
        /// name from that path to get the folder back.
        /// </summary>
        string _DB_FILE_NAME = "SCANNER_001.db";
        string _dbPath = string.Empty;

        /// <summary>
        /// The path must be set before EnsureDbFileExists runs, since that method treats an empty
        /// path as a failure and copies nothing.
        /// </summary>
        public DbManager()
        {
			_dbPath = clsApplication.AppContext.GetFolderPath();
			_dbPath = Path.Combine(_dbPath, _DB_FILE_NAME);

            EnsureDbFileExists();
        }

		#region DbHelpers 
		/// <summary>
		/// Creates the app folder if needed, then copies the bundled SCANNER_001.db asset into it,
		/// replacing any file already at that path.
		/// </summary>
		public static void WriteHardCodedDB()
		{
			DirectoryInfo myAppFolder = new DirectoryInfo(clsApplication.AppContext.GetFolderPath());
			if (!myAppFolder.Exists)
			{
				myAppFolder.Create();
			}

			using Stream dbStream = clsApplication.AppContext.Assets.Open("SCANNER_001.db");
			byte[] buffer;

			using (var ms = new MemoryStream())
			{
				// The asset is read in 16 KB chunks into memory until Read returns 0, then written
				// to disk in one call.
				byte[] buff = new byte[16 * 1024]; // 16Kb
				int read = 0;
				while ((read = dbStream.Read(buff, 0, buff.Length)) > 0)
					ms.Write(buff, 0, read);
				buffer = ms.ToArray();
			}
			File.WriteAllBytes(clsApplication.AppContext.GetFolderPath() + "/SCANNER_001.db", buffer);
		}
		#endregion

		#region dbWrapper
		/// <summary>
		/// Ensures the DB file exists, copying the bundled one if it is missing
		/// </summary>
		private bool EnsureDbFileExists()
        {
            // Starts true and turns false only when the path is empty or the copy throws; a file
            // that already exists is left as it is.
            bool dbFileReady = true;

			//File exists??
			if (!string.IsNullOrEmpty(_dbPath))
			{
				// For a path like folder/SCANNER_001.db, removing "/SCANNER_001.db" leaves folder,
				// which is created if absent.
				var myAppFolder = new DirectoryInfo(_dbPath.Replace("/" + _DB_FILE_NAME, string.Empty));
				if (!myAppFolder.Exists)
				{
					myAppFolder.Create();
				}

				var mydbFile = new FileInfo(_dbPath);
				if (!mydbFile.Exists)
				{
					try
					{
						DbManager.WriteHardCodedDB();
					}
					catch (Exception ex)
					{
						dbFileReady = false;
					}
				}
			}
			else
			{
				dbFileReady = false;
			}
            return dbFileReady;
        }

		/// <summary>
		/// Builds the state and key-value tables from the row classes; sqlite-net's CreateTable
		/// creates a table only when it does not already exist.
		/// </summary>
		private async void createTables()
		{
			var db = new SQLiteConnection(_dbPath, true);
			db.CreateTable<clsTableState>();
			db.CreateTable<clsTableKeyValueDictionary>();
			db.Close();

		}
		#endregion



		#region helpers
		static string serialize(object obj)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
		}

		#endregion

		#region getters
		/// <summary>
		/// Reads the row with ID 1 and copies its fields, password included, into a clsUserState.
		/// With no row, or on any exception, the default clsUserState is returned instead.
		/// </summary>
		public x_AndroidViews.clsUserState getState()
		{
			x_AndroidViews.clsUserState retVal = new x_AndroidViews.clsUserState();
			string query = $"SELECT * FROM clsTableState WHERE ID = 1;";

			try
			{
				var dbCon = new x_commonDatabaseLayerAndroidSQLite.dbSQLiteAsync(_dbPath);

				var rows = dbCon.GetDataTable(new TableMapping(typeof(clsTableState)), query);

				if (rows != null && rows.Count > 0 && rows[0] is clsTableState stateTable)
				{
					retVal = new x_AndroidViews.clsUserState(stateTable.Username,
						stateTable.Password,
						stateTable.HostProvider,
						stateTable.Organization,
						stateTable.Language, 
						stateTable.ShouldAutoLogin,
						stateTable.IsInitialized,
						stateTable.SelectedFleet);
				}
			}
			catch (Exception ex)
			{
			}

			return retVal == null ? new x_AndroidViews.clsUserState() : retVal;
		}

		/// <summary>
		/// Get  KEYVALUE DICTIONARY Setting
		/// </summary>
		public Dictionary<string, string> getKVPropertyDictionary()
		{
			// If rows is null the foreach throws and the caught exception leaves the dictionary
			// empty; an exception partway through keeps the pairs already added.
			Dictionary<string, string> outputDict = new Dictionary<string, string>();
			string query = $"SELECT * FROM clsTableKeyValueDictionary;";

			try
			{
				var dbCon = new x_commonDatabaseLayerAndroidSQLite.dbSQLiteAsync(_dbPath);

				var rows = dbCon.GetDataTable(new TableMapping(typeof(clsTableKeyValueDictionary)), query);

				foreach(clsTableKeyValueDictionary row in rows)
				{
					// Indexer assignment rather than Add, so a repeated Property keeps the last
					// value instead of throwing.
					outputDict[row.Property] = row.Value;
				}
			}
			catch (Exception ex)
			{
			}

			return outputDict;
		}
		#endregion
		#region setters KEYVALUEDICT
		/// <summary>
		/// Upserts by key: looks the property up with a bound parameter, inserts when nothing
		/// matches, otherwise updates the row whose primary key Property equals propertyKey. Any
		/// exception gives false.
		/// </summary>
		public bool setKVPair(string propertyKey, string value)
		{
			string query = "SELECT Property FROM clsTableKeyValueDictionary where Property=?;";
			var kvPair = new clsTableKeyValueDictionary(propertyKey, value);
			try
			{
				var dbCon = new x_commonDatabaseLayerAndroidSQLite.dbSQLiteAsync(_dbPath);

				var rows = dbCon.GetDataTable(new TableMapping(typeof(clsTableKeyValueDictionary)), query, new object[] { propertyKey });

				//If table does not contain this property, insert
				if ((null != rows) && (rows.Count == 0))
				{
					return dbCon.Insert(kvPair, typeof(clsTableKeyValueDictionary));
				}
				return dbCon.Update(kvPair, typeof(clsTableKeyValueDictionary));
			}
			catch(Exception ex)
			{
			}
			return false;
		}
		#endregion

		#region setters too
		/// <summary>
		/// Seeds row 1 with empty fields, English and both flags off; ExecuteAsync returns the rows
		/// affected, so 1 gives true. If row 1 already exists, the primary-key conflict throws and
		/// the method returns false.
		/// </summary>
		public async Task<bool> initState()
		{
			try
			{
				string query = $" insert into clsTableState(ID, Username, Password, HostProvider, Organization, Language, ShouldAutoLogin, IsInitialized, SelectedFleet) values(1, '', '', '', '', 'English', '0', '0', '');";
				var db = new SQLiteAsyncConnection(_dbPath, true);

				var result = await db.ExecuteAsync(query);

				if (result != 0)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
			}

			return false;
		}

		/// <summary>
		/// When auto-login is off, the Password on the caller's own state object is cleared, not
		/// just the stored copy.
		/// </summary>
		public async Task<bool> updateState(x_AndroidViews.clsUserState state)
		{
			// Flags are stored as "1" or "0" strings, the same form as the '0' defaults written by
			// initState.
			string shouldAutoLogin;
			if (state.ShouldAutoLogin) { shouldAutoLogin = "1"; }
			else {
				shouldAutoLogin = "0";
				state.Password = string.Empty;
			}

			string isInitialized;
			if (state.IsInitialized) { isInitialized = "1"; } else { isInitialized = "0"; }
			try
			{
				// The password column is always written as an empty string, so no password is kept
				// in the database. The seven ? placeholders bind in order to Username, Host,
				// Organization, Language, shouldAutoLogin, isInitialized and SelectedFleet below.
				string query = "insert or replace into clsTableState(ID, Username, Password, HostProvider, Organization, Language, ShouldAutoLogin, IsInitialized, SelectedFleet) values(1, ?, '', ?, ?, ?, ?, ?, ?);";
				var db = new SQLiteAsyncConnection(_dbPath, true);

				var result = await db.ExecuteAsync(query, state.Username, state.Host, state.Organization, state.Language, shouldAutoLogin, isInitialized, state.SelectedFleet);

				// Insert or replace on ID 1 writes a row whether or not one existed, so only a
				// result of 0 reaches the InsertAsync fallback below.
				if (result != 0)
				{
					return true;
				}
				else
				{
					//Cannot Update (no such record), Let's Add one
					var tableState = new clsTableState(state.Username,
						string.Empty,
						state.Host,
						state.Organization,
						state.Language, 
						state.ShouldAutoLogin,
						state.IsInitialized,
						state.SelectedFleet);

					// The fallback row leaves ID to AutoIncrement, stores an empty password and
					// maps state.Host to HostProvider.
					var result2 = await db.InsertAsync(tableState);
					if (result2 != 0)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
			}

			return false;
		}

		/// <summary>
		/// Removes every state row and returns true only when at least one was deleted, so an empty
		/// table gives false, the same as an exception.
		/// </summary>
		public async Task<bool> deleteState()
		{

			try
			{
				string query = $"DELETE FROM clsTableState;";
				var db = new SQLiteAsyncConnection(_dbPath, true);

				var result = await db.ExecuteAsync(query);

				if (result != 0)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
			}

			return false;
		}
		#endregion
	}

	/// <summary>
	/// Parent class for tables with local auto-increment var
	/// </summary>
	public class clsTableIncremental : clsTable
	{
		/// <summary>
		/// Auto-increment primary key for subclasses; the copy constructor carries it over, and
		/// GetTableData reports it as the only entry.
		/// </summary>
		[PrimaryKey, Indexed, AutoIncrement]
		public int LocalId { get; set; }

		#region constructors
		public clsTableIncremental()
		{
		}

		public clsTableIncremental(clsTableIncremental table) : base(table)
		{
			LocalId = table.LocalId;
		}

		#endregion

		public override Dictionary<string, string> GetTableData()
		{
			Dictionary<string, string> mydict = new Dictionary<string, string>();
			mydict.Add(nameof(LocalId), LocalId.ToString());
			return mydict;
		}

		public override string GetTableName()
		{
			return $"{nameof(clsTableIncremental)}";
		}
	}

	/// <summary>
	/// Base row type whose copy constructor copies nothing and whose GetTableData returns an empty
	/// dictionary; a subclass overrides these to expose its own fields.
	/// </summary>
	public class clsTable
	{
		#region constructors
		public clsTable()
		{

		}
		public clsTable(clsTable table)
		{

		}

		#endregion

		public virtual Dictionary<string, string> GetTableData()
		{
			Dictionary<string, string> mydict = new Dictionary<string, string>();
			return mydict;
		}

		public virtual string GetTableName()
		{
			return $"{nameof(clsTable)}";
		}
	}


	public class clsTableKeyValueDictionary : clsTable
	{
		/// <summary>
		/// Primary key of the settings table, and the column setKVPair's Update matches on.
		/// </summary>
		[PrimaryKey]
		public string Property { get; set; } = string.Empty;
		public string Value { get; set; } = string.Empty;

		#region constructors
		public clsTableKeyValueDictionary()
		{
		}

		public clsTableKeyValueDictionary(string property, string value)
		{
			Property = property;
			Value = value;
		}
		#endregion
	}


	public class clsTableState: clsTable
	{
		/// <summary>
		/// The single state row is written with ID 1 by both initState and updateState's insert or
		/// replace, and getState reads only that ID.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public string Username { get; set; }
		public string Password { get; set; }
		public string HostProvider { get; set; }
		public string Organization { get; set; }
		public string Language { get; set; }
		public bool ShouldAutoLogin { get; set; }
		public bool IsInitialized { get; set; }
		public string SelectedFleet { get; set; }

		#region constructors
		/// <summary>
		/// These defaults are the same values initState inserts into a new row.
		/// </summary>
		public clsTableState()
		{
			Username = string.Empty;
			Password = string.Empty;
			HostProvider = string.Empty;
			Organization = string.Empty;
			Language = "English";
			ShouldAutoLogin = false;
			IsInitialized = false;
			SelectedFleet = string.Empty;
		}

		public clsTableState(string username, 
			string password,
			string hostProvider,
			string organization,
			string language,
			bool shouldAutoLogin,
			bool isInitialized,
			string selectedFleet)
		{
			Username = username;
			Password = password;
			HostProvider = hostProvider;
			Organization = organization;
			Language = language;
			ShouldAutoLogin = shouldAutoLogin;
			IsInitialized = isInitialized;
			SelectedFleet = selectedFleet;
		}

		#endregion

		/// <summary>
		/// Formats ID, the account fields including Password, the language and the auto-login flag;
		/// IsInitialized is not part of the text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[Row: " +
				"ID={0}," +
				"username = {1}," +
				"password={2}, " +
				"provider={3}, " +
				"organization = {4}, " +
				"language = {5}], " +
				"auto- login = {6}" +
				", selected Fleet = {7}",
				ID, Username, Password, HostProvider, Organization, Language, ShouldAutoLogin, SelectedFleet);
		}
	}
}
