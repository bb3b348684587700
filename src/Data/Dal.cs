/*
 * Keeps one shared data-access object that opens a new SQLite connection for each call, using a
 * connection string chosen once when the type is first touched. The string comes from the user
 * setting DatabasePath when it is set, otherwise from the "YawdContext" entry in the app config;
 * if that file is missing, a Yawd.db under the Personal folder is tried and, when found, written
 * back to user settings. Public methods read and write a key/value Configuration table (Version,
 * Donate, Launch, IP), the IncludedFolder and ExcludedFiles tables and a Resolution table, and
 * several getters insert a default row the first time a key is missing. The UpgradeDbXToY methods
 * change the schema one step at a time and record each new version in Configuration, so they must
 * run in ascending order from the value GetDbVersion reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using YAWD.Utils;

namespace YAWD.Data
{
    /// <summary>
    /// Holds no connection or other resource between calls: every method builds, opens and disposes
    /// its own SQLiteConnection from _connectionString, so calls share nothing but that string and
    /// the database file.
    /// </summary>
    public class Dal : IDisposable
    {
        /// <summary>
        /// Built by the static constructor. If the private constructor throws, for example the
        /// FileNotFoundException when neither database file exists, the runtime wraps it in a
        /// TypeInitializationException on first use of any static member, and the type stays
        /// unusable for the rest of the application domain.
        /// </summary>
        private static readonly Dal DalInstance;
        /// <summary>
        /// Static and written only by the constructor, so every method and the ConnectionString
        /// property see the same value once the singleton exists.
        /// </summary>
        private static string _connectionString;

        /// <summary>
        /// Runs once, before GetInstance or ConnectionString is first read, which is what makes the
        /// constructor's file check happen at that moment.
        /// </summary>
        static Dal()
        {
            DalInstance = new Dal();
        }

        private Dal()
        {
            // DatabasePath holds a whole connection string rather than a bare path, since the
            // fallback branch below stores a rewritten connection string into it. A non-empty
            // setting wins over the app config entry.
            _connectionString = string.IsNullOrEmpty(Properties.Settings.Default.DatabasePath) ? ConfigurationManager.ConnectionStrings["YawdContext"].ConnectionString : Properties.Settings.Default.DatabasePath;

            // The value returned by ParseConnectionString is used as the database file path;
            // GetFullPath resolves a relative one against the process's current directory before
            // the existence check.
            var fullFilePath = Path.GetFullPath(_connectionString.ParseConnectionString());
            if (!File.Exists(fullFilePath))
            {
                // Fallback location: a Yawd folder inside the user's Personal special folder, with
                // the fixed file name Yawd.db.
                fullFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Yawd", "Yawd.db");
                if (!File.Exists(fullFilePath))
                {
                    // Neither the configured file nor the fallback exists; the message tells the
                    // user to pick a database in the options.
                    throw new FileNotFoundException("Can't find Database : "+ fullFilePath + ". Please go to options to change it");
                }
                // The config file is opened only to test that an appSettings section exists; the
                // connection string is switched to the fallback path only inside that branch.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var appSettings =  (AppSettingsSection)configuration.GetSection("appSettings");
                if (appSettings!=null)
                {
                    // Builds the new connection string by swapping the missing file path for the
                    // fallback path inside the connection string in use. The result is saved to
                    // user settings so later launches find the fallback file directly.
                    Properties.Settings.Default.DatabasePath = _connectionString.Replace(_connectionString.ParseConnectionString(), fullFilePath);
                    // Save persists the user settings, so the next launch's constructor takes the
                    // DatabasePath branch straight away.
                    Properties.Settings.Default.Save();
                    // Read back from the setting so the field and the saved value stay identical.
                    _connectionString = Properties.Settings.Default.DatabasePath;
                }
            }
           
        }
        /// <summary>
        /// Upsert into Configuration. The table has no unique key, so keeping one row per key
        /// depends on this lookup: GetConfiguration runs first on its own separate connection, and
        /// the command becomes an INSERT when it returns null and an UPDATE otherwise. Because
        /// GetConfiguration also returns null after a SQLiteException, a failed lookup leads to an
        /// INSERT attempt.
        /// </summary>
        public void AddConfiguration(string key, string value)
        {
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteConnection.Open();
                    if (GetConfiguration(key) == null)
                        sqLiteCommand.CommandText = @"INSERT INTO Configuration (Key, Value) 
                                                   VALUES(@param1,@param2)";
                    else
                        sqLiteCommand.CommandText = "UPDATE Configuration SET Value=@param2 WHERE Key=@param1";
                    var parameter1 = new SQLiteParameter("@param1", DbType.String) { Value = key };
                    var parameter2 = new SQLiteParameter("@param2", DbType.String) { Value = value };
                    sqLiteCommand.Parameters.Add(parameter1);
                    sqLiteCommand.Parameters.Add(parameter2);
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.Parameters.Clear();
                }
            }

        }
        /// <summary>
        /// Return the database instance
        /// </summary>
        public static Dal GetInstance
        {
            get { return DalInstance; }
        }

        /// <summary>
        /// Plain CREATE TABLE with no IF NOT EXISTS, so a second call on the same database fails
        /// with a SQLiteException. Key is not unique; AddConfiguration and InsertIp are the shown
        /// code that avoids duplicate keys.
        /// </summary>
        public void CreateConfigurationTable()
        {
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "CREATE TABLE Configuration (Key VARCHAR(50) NOT NULL, Value VARCHAR(50) NOT NULL)";
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Return the database version number
        /// </summary>
        /// <returns></returns>
        public string GetDbVersion()
        {
            // Returns the Version value as text. With no Version row, or an empty value, the
            // result is "0", which is the starting point for UpgradeDb0To1; after that step it
            // returns "1". A missing Configuration table is not caught here and surfaces as a
            // SQLiteException.
            using (
                   var sqLiteConnection =
                       new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "Select Value from Configuration where Key='Version'";
                    sqLiteConnection.Open();
                    using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        var version = string.Empty;
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            version = rdr.GetString(0);
                        }
                        if (version == string.Empty) version = "0";
                        return version;
                    }
                }
            }
        }

        /// <summary>
        /// Reading this static property also triggers the static constructor, so it can throw the
        /// same TypeInitializationException as GetInstance when no database file is found.
        /// </summary>
        public static string ConnectionString => _connectionString;

        /// <summary>
        /// Add excluded wallpaper file to DB
        /// </summary>
        /// <param name="filePath"></param>
        public void AddExcludeWallpaper(string filePath)
        {
            // Each call stores a new row under a fresh GUID Id with no duplicate check, so
            // excluding the same path twice makes GetExcludeWallPaper return 2 for it.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "INSERT INTO ExcludedFiles (Id,FilePath)VALUES(@param1,@param2)";
                    sqLiteCommand.Parameters.Add(new SQLiteParameter("@param1", DbType.String) { Value = Guid.NewGuid().ToString() });
                    sqLiteCommand.Parameters.Add(new SQLiteParameter("@param2", DbType.String) { Value = filePath });
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Add included folder to DB
        /// </summary>
        /// <param name="folderPath"></param>
        public void AddIncludeFolder(string folderPath, string folderType)
        {
            // Inserts one folder row under a new Guid Id and does not check for an existing row;
            // GetIncludeFolder can count matches beforehand. folderType is stored as given, and
            // only 'Wallpaper', 'ScreenSaver' or NULL are read back by the folder list queries.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "INSERT INTO IncludedFolder (Id,FolderPath,FolderType) VALUES(@param1,@param2,@param3)";
                    var parameter0 = new SQLiteParameter("@param1", DbType.String) { Value = Guid.NewGuid() };
                    var parameter1 = new SQLiteParameter("@param2", DbType.String) { Value = folderPath };
                    var parameter2 = new SQLiteParameter("@param3", DbType.String) { Value = folderType };
                    sqLiteCommand.Parameters.Add(parameter0);
                    sqLiteCommand.Parameters.Add(parameter1);
                    sqLiteCommand.Parameters.Add(parameter2);
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Delete an included folder
        /// </summary>
        /// <param name="folderPath"></param>
        public void DeleteIncludeFolder(string folderPath, string folderType)
        {
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    // Also matches rows whose FolderType is NULL, the value left in rows that
                    // existed before UpgradeDb2To3 added the column. For example, deleting
                    // ("D:\Pics", "ScreenSaver") also removes a NULL-typed "D:\Pics" row, which
                    // GetIncludeFolders treats as a wallpaper folder.
                    sqLiteCommand.CommandText = "Delete from IncludedFolder where FolderPath=@param1 AND (FolderType=@param2 OR FolderType IS NULL)";
                    var parameter1 = new SQLiteParameter("@param1", DbType.String) { Value = folderPath };
                    var parameter2 = new SQLiteParameter("@param2", DbType.String) { Value = folderType };
                    sqLiteCommand.Parameters.Add(parameter1);
                    sqLiteCommand.Parameters.Add(parameter2);
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Return select key of configuration table
        /// </summary>
        /// <param name="key"></param>
        /// <returns>value</returns>
        public string GetConfiguration(string key)
        {
            // Declared outside try so that finally can release whatever was created before a
            // failure; disposal runs in reverse order of creation: reader, command, connection.
            SQLiteConnection sqLiteConnection = null;
            SQLiteCommand sqLiteCommand = null;
            SQLiteDataReader rdr = null;
            try
            {
                sqLiteConnection = new SQLiteConnection(_connectionString);
                sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteCommand.CommandType = CommandType.Text;
                // The connection is opened before the query text is set; order does not matter
                // here because nothing runs until ExecuteReader.
                sqLiteConnection.Open();
                sqLiteCommand.CommandText = "Select Value from Configuration where Key=@param1";
                sqLiteCommand.Parameters.Add(new SQLiteParameter("@param1", DbType.String) { Value = key });
                rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow);
                string value = null;
                if (rdr.HasRows)
                {
                    rdr.Read();
                    // The indexer plus ToString turns a database NULL into an empty string rather
                    // than null, so null from this method means "no row" or "query failed".
                    value = rdr[0].ToString();
                }

                return value;

            }
            catch (SQLiteException)
            {
                // Any SQLiteException, such as a missing Configuration table, is reported the same
                // way as a missing key.
                return null;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr.Dispose();
                }
                if (sqLiteCommand != null) sqLiteCommand.Dispose();
                if (sqLiteConnection != null)
                {
                    sqLiteConnection.Close();
                    sqLiteConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// Return the included folder
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="folderType"></param>
        /// <returns>Number of included folder</returns>
        public int GetIncludeFolder(string folderPath, string folderType)
        {
            // Returns how many rows match the path with the given type or a NULL type. A path
            // stored once with NULL and once as 'Wallpaper' gives 2 for folderType 'Wallpaper' and
            // 1 for 'ScreenSaver'.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = @"Select Count(*) 
                                                    FROM IncludedFolder 
                                                    WHERE FolderPath=@param1 
                                                    AND (FolderType IS NULL OR FolderType=@param2)";
                    var parameter1 = new SQLiteParameter("@param1", DbType.String) { Value = folderPath };
                    var parameter2 = new SQLiteParameter("@param2", DbType.String) { Value = folderType };
                    sqLiteCommand.Parameters.Add(parameter1);
                    sqLiteCommand.Parameters.Add(parameter2);
                    sqLiteConnection.Open();
                    using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        var result = 0;
                        // Count(*) yields one row even when nothing matches, so in practice this
                        // branch reads 0 or more rather than leaving the default.
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            result = rdr.GetInt32(0);
                        }
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Return donate value from configuration
        /// </summary>
        /// <returns>donate</returns>
        public bool GetDonate()
        {
            // Starts empty so that a missing Donate row and a blank value take the same path
            // below.
            var value = string.Empty;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "Select Value from Configuration where Key='Donate'";
                    sqLiteConnection.Open();
                    using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            value = rdr.GetString(0);
                        }
                    }
                }
            }

            // First read with no usable value: a Donate row holding 'False' is inserted and false
            // returned. Because Key is not unique, a blank existing row leads to a second Donate
            // row alongside it.
            if (string.IsNullOrWhiteSpace(value))
            {
                InsertDonate();
                return false;
            }
            // Only the exact text "False" reads as false; "True", "false" in lower case or any
            // other text reads as true.
            return value != "False";
        }

        /// <summary>
        /// Return a list of resolutions
        /// </summary>
        public IList<string> GetEnabledResolutions()
        {
            // Returns null rather than an empty list when no resolution is enabled, and callers
            // must handle that.
            List<string> resolutions = null;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteCommand.CommandType = CommandType.Text;
                // Enabled=1 matches the '1' text written by the upgrade steps because SQLite gives
                // a column declared boolean numeric affinity, which stores '1' as the integer 1.
                sqLiteCommand.CommandText = "Select Name from Resolution WHERE Enabled=1";
                sqLiteConnection.Open();
                using (var rdr = sqLiteCommand.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        resolutions = new List<string>();
                        while (rdr.Read()) resolutions.Add(rdr.GetString(0));
                    }
                }
            }
            return resolutions;

        }

        /// <summary>
        /// Return if wallapaper path is exclude or not
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public int GetExcludeWallPaper(string filepath)
        {
            // Returns a count rather than a flag: 0 means not excluded, and duplicates from
            // AddExcludeWallpaper raise it above 1. The match is exact text with SQLite's default
            // case-sensitive comparison, so "C:\a.jpg" and "c:\a.jpg" are different paths.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "Select Count(*) from ExcludedFiles where FilePath=@param1";
                    sqLiteConnection.Open();
                    var parameter1 = new SQLiteParameter("@param1", DbType.String) { Value = filepath };
                    sqLiteCommand.Parameters.Add(parameter1);
                    using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        var result = 0;
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            result = rdr.GetInt32(0);
                        }

                        return result;
                    }
                }
            }

        }

        /// <summary>
        /// Return All included folders
        /// </summary>
        public IList<string> GetIncludeFolders()
        {
            // Stays null, not an empty list, when no row matches, so callers must check for null
            // before iterating.
            List<string> names = null;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteCommand.CommandType = CommandType.Text;
                // Rows with a NULL FolderType, which predate UpgradeDb2To3, are treated as
                // wallpaper folders along with those typed 'Wallpaper'.
                sqLiteCommand.CommandText = "Select FolderPath from IncludedFolder WHERE FolderType IS NULL OR FolderType='Wallpaper'";
                sqLiteConnection.Open();
                using (var rdr = sqLiteCommand.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        names = new List<string>();
                        while (rdr.Read()) names.Add(rdr.GetString(0));
                    }
                }

            }
            return names;
        }

        /// <summary>
        /// Return wallpaper screensaver folders
        /// </summary>
        public IList<string> GetScreenSaverFolders()
        {
            List<string> names = null;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteCommand.CommandType = CommandType.Text;
                // Only rows explicitly typed 'ScreenSaver' are returned; NULL-typed rows never
                // appear here. The result is null when none exist.
                sqLiteCommand.CommandText = "Select FolderPath from IncludedFolder WHERE FolderType='ScreenSaver'";
                sqLiteConnection.Open();
                using (var rdr = sqLiteCommand.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        names = new List<string>();
                        while (rdr.Read()) names.Add(rdr.GetString(0));
                    }
                }

            }
            return names;
        }

        /// <summary>
        /// Return IP from configuration
        /// </summary>
        /// <returns>IP</returns>
        public string GetIp()
        {
            try
            {
                // Empty until a non-null IP value is read; a missing row and a NULL value both
                // fall through to the refresh below.
                var ipFromDb = string.Empty;
                using (var sqLiteConnection = new SQLiteConnection(_connectionString))
                {
                    using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                    {
                        sqLiteCommand.CommandType = CommandType.Text;
                        sqLiteConnection.Open();
                        sqLiteCommand.CommandText = "Select Value from Configuration where Key='IP'";
                        using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                if (!rdr.IsDBNull(0)) ipFromDb = rdr.GetString(0);
                            }
                        }
                    }
                }

                Regex checkIpRegex =
                    new Regex(
                        @"^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[0-9]{1,2})(\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[0-9]{1,2})){3}$");
                // A blank value, one beginning with the 203.0.113. prefix, or one failing the
                // regex causes a fresh lookup through Util.GetExternalIp instead of using the
                // stored value.
                if (string.IsNullOrWhiteSpace(ipFromDb) || ipFromDb.StartsWith("203.0.113.")
                    || !checkIpRegex.IsMatch(ipFromDb))
                {
                    var ip = Util.GetExternalIp();
                    if (!string.IsNullOrWhiteSpace(ip))
                    {
                        // The fetched address is stored and returned without going through the
                        // regex; when the lookup gives a blank result, nothing is stored and an
                        // empty string comes back.
                        InsertIp(ip);
                        return ip;
                    }
                    return string.Empty;
                }
                return ipFromDb;
            }
            catch (Exception)
            {

                // Any exception here, whether from the query, a missing table or the external
                // lookup, yields an empty string, the same result as a failed lookup.
                return string.Empty;
            }
        }

        /// <summary>
        /// Return application launch
        /// </summary>
        /// <returns>launch count</returns>
        public int GetLaunch()
        {
            // Empty until a Launch row is read, so a missing row and a blank value are handled
            // together below.
            var value = string.Empty;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "Select Value from Configuration where Key='Launch'";
                    sqLiteConnection.Open();
                    using (var rdr = sqLiteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            value = rdr.GetString(0);
                        }
                    }
                }
            }

            // First launch with no usable value: a Launch row of '1' is inserted and 1 returned,
            // which gives UpdateCount a row to update later.
            if (string.IsNullOrWhiteSpace(value))
            {
                InsertLaunchCount();
                return 1;
            }
            // A stored "5" returns 5; a non-numeric value throws FormatException from
            // Convert.ToInt32, and this method does not catch it.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Returns every Resolution row, enabled or not, as Resolution objects in a non-generic
        /// IList, or null when the table is empty. Id and Name are read as strings and Enabled as a
        /// boolean.
        /// </summary>
        public IList GetResolutions()
        {
            List<Resolution> resolutions = null;
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteCommand.CommandType = CommandType.Text;
                sqLiteCommand.CommandText = "Select Id,Name,Enabled from Resolution";
                sqLiteConnection.Open();
                using (var rdr = sqLiteCommand.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        resolutions = new List<Resolution>();
                        while (rdr.Read())
                        {
                            var resolution = new Resolution
                            {
                                Id = rdr.GetString(0),
                                Name = rdr.GetString(1),
                                Enabled = rdr.GetBoolean(2)
                            };
                            resolutions.Add(resolution);
                        }
                    }
                }
            }
            return resolutions;
        }
        /// <summary>
        /// Insert donate value in configuration
        /// </summary>
        private void InsertDonate()
        {
            // Called from GetDonate when no usable Donate value exists; a plain INSERT, so it adds
            // a row even if a blank Donate row is already present.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "INSERT INTO Configuration (Key,Value)VALUES('Donate','False')";
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                }
            }

        }
        /// <summary>
        /// Insert a new ip in configuration
        /// </summary>
        /// <param name="ip"></param>
        private void InsertIp(string ip)
        {
            // Runs two statements on one open connection: every IP row is deleted, then one is
            // inserted, so at most one IP row remains after success. They are not wrapped in a
            // transaction; if the insert fails the old row is already gone, and the next GetIp
            // call fetches again.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteConnection.Open();
                    sqLiteCommand.CommandText = "Delete FROM Configuration Where Key='IP'";
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = "INSERT INTO Configuration (Key,Value)VALUES('IP',@param1)";
                    sqLiteCommand.Parameters.Add(new SQLiteParameter("@param1", DbType.String) { Value = ip });
                    sqLiteCommand.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Insert launch value in configuration
        /// </summary>
        private void InsertLaunchCount()
        {
            // Called from GetLaunch when no usable Launch value exists; it seeds the counter at
            // '1'.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "INSERT INTO Configuration (Key,Value)VALUES('Launch','1')";
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Update donate value in configuration
        /// </summary>
        public void UpdateDonate()
        {
            // Updates every Donate row and inserts none, so it changes nothing until GetDonate has
            // created the row.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteConnection.Open();
                sqLiteCommand.CommandType = CommandType.Text;
                sqLiteCommand.CommandText = "UPDATE Configuration SET Value='True' WHERE Key='Donate';";
                sqLiteCommand.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Update count in configuration
        /// </summary>
        /// <param name="count"></param>
        public void UpdateCount(int count)
        {
            // Writes the value passed in as text; it does not add to the stored count, so the
            // caller supplies the new total, for example GetLaunch() + 1. Like UpdateDonate, it
            // has no effect until a Launch row exists.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                var sqLiteCommand = sqLiteConnection.CreateCommand();
                sqLiteConnection.Open();
                sqLiteCommand.CommandType = CommandType.Text;
                sqLiteCommand.CommandText = "UPDATE Configuration SET Value='" + count + "' WHERE Key='Launch';";
                sqLiteCommand.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Only Enabled is written, located by Id; a changed Name on the passed object is not
        /// saved.
        /// </summary>
        public void UpdateResolution(Resolution resolution)
        {
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "UPDATE Resolution Set Enabled=@param1 Where Id=@param2";
                    var parameter1 = new SQLiteParameter("@param1", DbType.Boolean) { Value = resolution.Enabled };
                    sqLiteCommand.Parameters.Add(parameter1);
                    sqLiteCommand.Parameters.Add(new SQLiteParameter("@param2", DbType.String) { Value = resolution.Id });
                    sqLiteConnection.Open();
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Upgrade version 0 database to version 1
        /// </summary>
        public void UpgradeDb0To1()
        {
            // Creates Resolution if absent and seeds 19 enabled sizes, then inserts the Version
            // row with '1'. Name is UNIQUE and these are plain INSERTs outside a transaction, so
            // running it again fails at the first existing name, leaving the earlier rows and no
            // new Version row.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteConnection.Open();
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = @"CREATE TABLE IF NOT EXISTS Resolution (
                                                          Id       varchar(50) PRIMARY KEY NOT NULL,
                                                          Name     varchar(50) NOT NULL UNIQUE,
                                                          Enabled  boolean NOT NULL
                                                        );";
                    sqLiteCommand.ExecuteNonQuery();
                    // Each row gets a fresh GUID Id; Enabled is written as the text '1', which the
                    // boolean column stores as 1.
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "2560x1600");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "2560x1440");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1920x1200");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1920x1080");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1680x1050");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1600x1200");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1600x900");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1440x900");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1366x768");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1280x1024");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1280x960");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1280x800");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1280x768");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1152x864");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1024x768");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "1024x600");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "800x600");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "640x960");
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "320x480");
                    sqLiteCommand.ExecuteNonQuery();
                    // INSERT rather than UPDATE: this step creates the Version row that later
                    // steps update, so it must come first.
                    sqLiteCommand.CommandText = "INSERT INTO Configuration (Key,Value)VALUES('Version','1')";
                    sqLiteCommand.ExecuteNonQuery();

                }
            }
        }

        /// <summary>
        /// Adds one more size and sets Version to '2'. The CREATE is a no-op when the table exists,
        /// and INSERT OR IGNORE skips the row when the name is already there, so repeating this
        /// step does not fail.
        /// </summary>
        public void UpgradeDb1To2()
        {
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteConnection.Open();
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = @"CREATE TABLE IF NOT EXISTS Resolution (
                                                          Id       varchar(50) PRIMARY KEY NOT NULL,
                                                          Name     varchar(50) NOT NULL UNIQUE,
                                                          Enabled  boolean NOT NULL
                                                        );";
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = string.Format("INSERT OR IGNORE INTO Resolution (Id,Name,Enabled)VALUES('{0}','{1}','1')", Guid.NewGuid(), "3402x2268");
                    sqLiteCommand.ExecuteNonQuery();
                    // UPDATE only changes an existing Version row; without the row inserted by
                    // UpgradeDb0To1, the version stays unchanged.
                    sqLiteCommand.CommandText = "UPDATE Configuration SET Value='2' WHERE Key='Version';";
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Add Type column to IncludedFolder
        /// </summary>
        public void UpgradeDb2To3()
        {
            // Adding a column that already exists fails in SQLite, so this step cannot be
            // repeated. Existing folder rows get a NULL FolderType, which is why the folder
            // queries treat NULL as a wallpaper folder.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteConnection.Open();
                    sqLiteCommand.CommandType = CommandType.Text;
                    sqLiteCommand.CommandText = "ALTER TABLE IncludedFolder ADD COLUMN FolderType varchar(50);";
                    sqLiteCommand.ExecuteNonQuery();
                    sqLiteCommand.CommandText = "UPDATE Configuration SET Value='3' WHERE Key='Version';";
                    sqLiteCommand.ExecuteNonQuery();
                }

            }
        }
        /// <summary>
        /// Sqlite doesn't support DROP COLUMN .. !!
        /// This command does remove an unecessary column
        /// </summary>
        public void UpgradeDb3To4()
        {
            // Rebuilds IncludedFolder with only Id, FolderPath and FolderType, which removes any
            // other column from the old table.
            using (var sqLiteConnection = new SQLiteConnection(_connectionString))
            {
                using (var sqLiteCommand = sqLiteConnection.CreateCommand())
                {
                    sqLiteConnection.Open();
                    sqLiteCommand.CommandType = CommandType.Text;
                    // All four statements go through one ExecuteNonQuery. The copy requires
                    // FolderPath to be non-null and Id to be unique in the old rows, since the new
                    // table declares FolderPath NOT NULL and Id as the primary key.
                    sqLiteCommand.CommandText = @"CREATE TABLE IncludedFolder2 (Id varchar(50) PRIMARY KEY NOT NULL, FolderPath  text NOT NULL, FolderType varchar(50));
                                                  INSERT INTO IncludedFolder2 (Id, FolderPath, FolderType) SELECT Id, FolderPath, FolderType FROM IncludedFolder;
                                                  DROP TABLE IncludedFolder;
                                                  ALTER TABLE IncludedFolder2 RENAME TO IncludedFolder;  ";
                    sqLiteCommand.ExecuteNonQuery();
                    // Runs only after the rebuild succeeds, because an exception in the rebuild
                    // skips this statement and leaves Version at '3'.
                    sqLiteCommand.CommandText = "UPDATE Configuration SET Value='4' WHERE Key='Version';";
                    sqLiteCommand.ExecuteNonQuery();
                }

            }
        }
        /// <summary>
        /// Suppressing finalization is the only effect; there are no connections to release because
        /// each method disposes its own.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
