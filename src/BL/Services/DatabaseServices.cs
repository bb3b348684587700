/*
 * Wraps the shared Dal instance for the launch count, donate flag, client IP and database schema
 * upgrades. Upgrade reads the stored schema version and returns null when it is already "4".
 * Otherwise it first copies the database file to a timestamped backup and, if that copy fails,
 * asks the user whether to go on. It then runs every step from the stored version up to 4 in
 * order.
 */
#region

using System;
using System.IO;
using System.Windows;
using YAWD.Data;
using YAWD.Utils;

#endregion

namespace YAWD.BL.Services
{
    internal static class DatabaseServices
    {
        #region Methods

        /// <summary>
        /// Backups the db.
        /// </summary>
        /// <returns>true if successful else false </returns>
        private static bool BackupDb(string strConnectionString)
        {
            try
            {
                if (string.IsNullOrEmpty(strConnectionString)) return false;

                // Turns the connection string into a file path: for example Data
                // Source="db\yawd.db" loses its prefix, its quotes become spaces, and Trim leaves
                // db\yawd.db.
                var dbfilePath = strConnectionString.Replace("Data Source=", "");
                dbfilePath = dbfilePath.Replace('"', ' ').Trim();
                // The folder is everything before the last separator; a path with no separator
                // makes Substring throw, and the catch below returns false.
                var applicationfolderpath = dbfilePath.Substring(0, dbfilePath.LastIndexOf(Path.DirectorySeparatorChar)).Trim();
                // Path.Combine returns the second argument unchanged when it is rooted, so only a
                // relative path is resolved against the current directory.
                applicationfolderpath = Path.Combine(Environment.CurrentDirectory, applicationfolderpath);
                applicationfolderpath = Path.GetFullPath(applicationfolderpath);
                if (!Directory.Exists(applicationfolderpath + "Backup")) Directory.CreateDirectory(applicationfolderpath + "Backup");
                // ToFileTime gives each backup its own name, and overwrite is true, so a name
                // clash cannot fail the copy.
                File.Copy(dbfilePath, applicationfolderpath + "Backup\\" + "dbBackup_" + DateTime.Now.ToFileTime() + ".bck", true);

                return true;
            }
            catch (Exception e)
            {
                // Every failure is logged with the connection string and reported as false, which
                // Upgrade turns into the user prompt.
                e.LogException(strConnectionString);
                return false;
            }
        }

        /// <summary>
        /// Returns the stored launch count read through Dal.GetLaunch.
        /// </summary>
        public static int GetCount()
        {
            return Dal.GetInstance.GetLaunch();
        }

        public static bool GetDonate()
        {
            return Dal.GetInstance.GetDonate();
        }

        /// <summary>
        /// Gets the Ip of the client
        /// </summary>
        /// <returns>Ip as string</returns>
        public static string GetIp()
        {
            return Dal.GetInstance.GetIp();
        }

        public static void UpdateCount(int count)
        {
            Dal.GetInstance.UpdateCount(count);
        }

        public static void UpdateDonate()
        {
            Dal.GetInstance.UpdateDonate();
        }

        /// <summary>
        /// Upgrades the DataBase.
        /// </summary>
        /// <returns>if not null return the new version else null</returns>
        public static int? Upgrade()
        {
            var instance = Dal.GetInstance;
            var dbver = instance.GetDbVersion();
            // "4" is the newest schema, so null means nothing was done.
            if (dbver == "4") return null;
            //Backup Db
            var backupresult = BackupDb(Dal.ConnectionString);
            // Answering No leaves the schema untouched and returns null; Yes upgrades without a
            // backup.
            if (!backupresult)
            {
                var answer =
                    MessageBox.Show(
                        ((App)Application.Current).LoadedLanguageResourceDictionary["BackupErrorMessageConfirmation"].ToString(), "YAWD",
                        MessageBoxButton.YesNo);
                if (answer == MessageBoxResult.No) return null;
            }

            //Have to Update
            switch (dbver)
            {
                // A null version means there is no configuration table yet, so it is created
                // before all four steps run; each step expects the one before it.
                case null:
                    instance.CreateConfigurationTable();
                    instance.UpgradeDb0To1();
                    instance.UpgradeDb1To2();
                    instance.UpgradeDb2To3();
                    instance.UpgradeDb3To4();
                    return 4;
                case "0":
                    instance.UpgradeDb0To1();
                    instance.UpgradeDb1To2();
                    instance.UpgradeDb2To3();
                    instance.UpgradeDb3To4();
                    return 4;
                case "1":
                    instance.UpgradeDb1To2();
                    instance.UpgradeDb2To3();
                    instance.UpgradeDb3To4();
                    return 4;
                case "2":
                    instance.UpgradeDb2To3();
                    instance.UpgradeDb3To4();
                    return 4;
                case "3":
                    instance.UpgradeDb3To4();
                    return 4;
                // An unrecognised version returns 1 and runs no upgrade step.
                default:
                    return 1;
            }
        }

        #endregion
    }
}
